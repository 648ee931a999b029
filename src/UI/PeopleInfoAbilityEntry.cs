/*
 * Fills one ability row of a people info panel with an ability icon, title and value text,
 * recolours the value by an enabled flag, and shows the sub-text object only for the resource
 * production percentage ability.
 */
using Obbenor.Game.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class PeopleInfoAbilityEntry : MonoBehaviour
    {
        public UIAbilitySpriteList SpriteList;
        public Text TitleText;
        public Text ValueText;
        public GameObject SubTextObject;
        public UIColorScaler DisableColorScaler;
        public Color DisabledColor;
        public Color ValueColor;
        public Color TitleColor;
        
        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void SetText(RefugeeAbilityType ability,string titleText, string valueText, bool enable)
        {
            SpriteList.ChangeImage(ability);
            TitleText.text = titleText;
            ValueText.text = valueText;
            // The scaler receives the inverse of enable, so it gets true when the row is disabled.
            DisableColorScaler.ChangeColor(!enable);

            if (enable)
            {
                ValueText.color = ValueColor;
            }
            else
            {
                ValueText.color = DisabledColor;
            }
            
            // Checks the current state first, so SetActive runs only when visibility actually has
            // to change.
            if (SubTextObject.activeSelf != (ability == RefugeeAbilityType.ResourceProductionPct))
                SubTextObject.SetActive( ability == RefugeeAbilityType.ResourceProductionPct);
        }
        
    }
}

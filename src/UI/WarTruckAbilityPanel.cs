/*
 * Looks up ability toggles by entity name or sub-ability type, and sizes the panel to fit the
 * activated toggles. The height comes from the number of grid rows the activated toggles fill,
 * using the layout group's constraint count as the number of items per row.
 */
using UnityEngine;
using UnityEngine.UI;    
using Obbenor.Game.IOC;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using Obbenor.Game.Tutorial;

namespace Obbenor.Game.UI
{
  public class WarTruckAbilityPanel : MonoBehaviour
  {
    #pragma warning disable 0649
    public RectTransform PanelTransform;
    public GridLayoutGroup PanelLayoutGroup;
    public WarTruckAbilityToggleUI[] AbilityList;
    #pragma warning restore 0649

    const float LinePerHeight = 110f;

    /// <summary>
    /// Returns null when no toggle matches; because the loop does not break, the last match wins.
    /// </summary>
    public WarTruckAbilityToggleUI GetAbilityToggleUI(string entityName)
    {
      WarTruckAbilityToggleUI result = null;

      for (int i = 0; i < AbilityList.Length; i++)
      {
        if (entityName == AbilityList[i].EntityName)
          result = AbilityList[i];
      }

      return result;
    }

    public void SetPanelSize()
    {
      int abilityCount = 0;

      for (int i = 0, n = AbilityList.Length; i < n; i++)
      {
        if(AbilityList[i].IsActivated())
          abilityCount++;
      }

      // Rounds up the division: 5 active toggles with 3 per row gives 1 full row plus a remainder,
      // so 2 rows and a height of 220.
      int lineCount = abilityCount / PanelLayoutGroup.constraintCount;
      lineCount = abilityCount % PanelLayoutGroup.constraintCount == 0 ? lineCount : lineCount + 1;

      Vector2 panelBackgroundSize = PanelTransform.sizeDelta;
      panelBackgroundSize.y = lineCount * LinePerHeight;
      PanelTransform.sizeDelta = panelBackgroundSize;
    }

    /// <summary>
    /// Only sub-ability UIs that exist and report Initialized are considered; the first match is
    /// returned, or null if none.
    /// </summary>
    public WarTruckSubAbilityToggleUI GetSubAbilityToggleUI(SubAbilityType subAbilityType)
    {
      WarTruckSubAbilityToggleUI subAbility = null;

      for(int i = 0; i < AbilityList.Length; i ++)
      {
        if (AbilityList[i].SubAbilityUI != null
            && AbilityList[i].SubAbilityUI.Initialized() 
            && AbilityList[i].SubAbilityUI.GetAbilityType() == subAbilityType)
        {
          subAbility = AbilityList[i].SubAbilityUI;
          break;
        }
      }

      return subAbility;
    }
  }
}

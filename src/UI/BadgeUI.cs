using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// A count bubble, shown only while the count is above zero.
    /// </summary>
    public class BadgeUI : MonoBehaviour
    {
        public GameObject BadgeObject;
        public Text CountText;

        public void SetBadge(int count)
        {
            BadgeObject.SetActive(count > 0);

            if (count > 0)
            {
                CountText.text = count.ToString();
            }
        }
    }
}

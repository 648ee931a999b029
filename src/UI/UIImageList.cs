/*
 * Holds an inspector-assigned array of Images for other components to reach.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class UIImageList : MonoBehaviour
    {
        public Image[] ImageList;
    }
}

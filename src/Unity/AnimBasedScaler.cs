using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// A ground range marker whose children are animated; this object is scaled on the ground
    /// plane so that the marker covers the given radius.
    /// </summary>
    public class AnimBasedScaler : MonoBehaviour
    {
        /// <summary>
        /// The scale that makes the marker one unit in radius.
        /// </summary>
        public float ScalePerUnit = 1f;

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetSize(float radius)
        {
            float scale = radius * ScalePerUnit;
            transform.localScale = new Vector3(scale, transform.localScale.y, scale);
        }
    }
}

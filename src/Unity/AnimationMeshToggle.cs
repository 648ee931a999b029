using UnityEngine;

//Controls toggle of visibility of mesh on animation complete
namespace Obbenor.Game.Unity
{
    public class AnimationMeshToggle : MonoBehaviour
    {
        public GameObject MeshToToggle;
        public bool SetActive; 

        /// <summary>
        /// Sets the mesh to the configured state, not the opposite one; a missing mesh does
        /// nothing.
        /// </summary>
        public void ToggleMesh()
        {
            if (MeshToToggle != null)
            {
                MeshToToggle.SetActive(SetActive);
            }
        }
    }
}

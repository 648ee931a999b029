using UnityEngine;
using Obbenor.Game.World;
using UnityEngine.UI;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// A class that prompts a world developer to setup spawns in his world via gizmos
    /// </summary>
    [ExecuteInEditMode]
    public class Spawn : MonoBehaviour
    {
        /// <summary>
        /// The text shown on the marker label in the editor.
        /// </summary>
        public string ObjectToSpawn;
        [Header("Pawns")]
        public int NumberToSpawn = 1;
        public GameObject SpawnArea;
        public bool RepeatSpawn;
        public int TotalToSpawn;
        public float RepeatInterval = 10;

        [Header("Structures")]
        public bool IsStructure;
        public bool FillArea;

        private Text textComponent;

        /// <summary>
        /// Markers exist only for editing, so they switch themselves off in play mode.
        /// </summary>
        void Start()
        {
            if (Application.isPlaying)
                gameObject.SetActive(false);  
        }

        void Update()
        {
            // force gizmo to update in scene view if in editor mode            
            if (!Application.isPlaying)
            {
                if (textComponent == null)
                {
                    // Expects a Text component somewhere under this object; without one the next
                    // line fails.
                    textComponent = transform.GetComponentInChildren<Text>();
                }

                // The label is written only when it differs from ObjectToSpawn, so the scene is
                // not changed every frame.
                if (textComponent.text != ObjectToSpawn)
                {
                    textComponent.text = ObjectToSpawn;                                        
                }                
            }
        }
    }
}

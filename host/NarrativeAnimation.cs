// Stands in for the intro narrative scene's animation, which is absent: when it has run its
// length it moves on to Home, as the animation's last event would.
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using UnityEngine;

namespace Obbenor.Host
{
    public class NarrativeAnimation : MonoBehaviour
    {
        public float Seconds;

        private float startTime;

        private void Start()
        {
            startTime = Time.time;
        }

        private void Update()
        {
            if (Time.time - startTime >= Seconds)
            {
                enabled = false;
                MainContext.Instance.GetInstance<SceneNavigationManager>().LoadScene(Scene.Home);
            }
        }
    }
}

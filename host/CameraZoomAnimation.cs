// Stands in for the world camera's zoom animation, which is absent: when the camera's initial
// movement has run its length, the animation enters its zoom state, whose behaviour hands the
// camera to the player.
using Obbenor.Game.Unity;
using UnityEngine;

namespace Obbenor.Host
{
    public class CameraZoomAnimation : MonoBehaviour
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
                new ZoomStateHandler().OnStateEnter(GetComponent<WorldCamera>().ZoomAnimator, new AnimatorStateInfo(), 0);
            }
        }
    }
}

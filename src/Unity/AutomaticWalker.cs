/*
 * Walks the object back and forth between StartPoint and EndPoint at Speed units per second,
 * facing its current target, and updates the child Animator's MoveSpeed only when Speed has
 * changed since the last frame.
 */
using UnityEngine;
using Obbenor.Game.World;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
    public class AutomaticWalker: MonoBehaviour
    {
        public Vector3 StartPoint = new Vector3(0, 0, 0);
        public Vector3 EndPoint = new Vector3(-10, 0, 0);
        public float Speed = 1.0f;

        private float currentSpeed;
        /// <summary>
        /// Starts true, so the first leg heads to StartPoint rather than EndPoint.
        /// </summary>
        private bool goingToStart = true;

        protected void Update()
        {
            if (currentSpeed != Speed)
            {
                currentSpeed = Speed;
                GetComponentInChildren<Animator>().SetFloat("MoveSpeed", currentSpeed);
            }

            Vector3 endPoint = goingToStart ? StartPoint : EndPoint;
            var dist = Time.deltaTime * Speed;

            gameObject.transform.position += (endPoint - gameObject.transform.position).normalized * dist;
            
            // And face direction we're walking
            Quaternion q = new Quaternion();
            q.SetLookRotation(endPoint - gameObject.transform.position, Vector3.up);

            gameObject.transform.rotation = q;

            // Turns around once less than one frame's step remains, e.g. Speed 1 with a deltaTime
            // of 0.02 turns within 0.02 units of the target.
            if ((endPoint - gameObject.transform.position).magnitude < dist)
                goingToStart = !goingToStart;
        }
    }
}

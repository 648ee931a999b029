/*
 * Drives a war truck's catapult. Zombie meshes are cloned onto sockets. A throw then turns the
 * catapult toward the target, plays the throw animation, destroys the clones and eases the
 * rotation back. Start must run before PutZombieOnCatapult, since it creates the clone list and
 * measures the default facing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
    public class WarTruckCatapult : MonoBehaviour
    {
        private const string ThrowTriggerName = "Throw";

        public List<GameObject> CatapultSockets;
        public GameObject CatapultObject;
        public GameObject PointInForwardDirection;
        
        public float ResetStartTime;
        public float ResetDuration;

        private List<GameObject> zombiesOnCatapult;

        private Vector3 defaultLookVector;

        private static Context context => MainContext.Instance;

        private ILoggerHandler logger => context.GetInstance<ILoggerHandler>(true);

        public void Start()
        {
            zombiesOnCatapult = new List<GameObject>();
            // The default facing is the horizontal direction from the catapult to the forward
            // marker, or world forward when there is no marker. Zeroing y makes aiming ignore
            // height.
            defaultLookVector = PointInForwardDirection != null ? PointInForwardDirection.transform.position - CatapultObject.transform.position : Vector3.forward;
            defaultLookVector.y = 0;
        }

        public void PutZombieOnCatapult(GameObject originalZombieMesh)
        {
            if (CatapultSockets.Count == 0)
            {
                logger.LogWarning("War truck has no catapult sockets");
                return;
            }

            GameObject zombieMesh = Instantiate(originalZombieMesh);
            zombieMesh.SetActive(true);

            // Sockets are filled round robin by clone count: with 3 sockets, the fourth zombie
            // goes back to socket 0.
            GameObject catapultSocket = CatapultSockets[zombiesOnCatapult.Count % CatapultSockets.Count];

            zombieMesh.transform.position = catapultSocket.transform.position;
            zombieMesh.transform.rotation = catapultSocket.transform.rotation;
            zombieMesh.transform.SetParent(catapultSocket.transform);

            zombiesOnCatapult.Add(zombieMesh);
        }

        public void FireCatapult(Vector3 target)
        {
            Vector3 lookVector = target - CatapultObject.transform.position;
            lookVector.y = 0;

            // FromToRotation gives a world-space turn. Multiplying it by the inverse of the
            // parent's rotation turns it into the local rotation the catapult needs.
            Quaternion parentRotationOffset = CatapultObject.transform.parent != null ? Quaternion.Inverse(CatapultObject.transform.parent.rotation) : Quaternion.identity;
            CatapultObject.transform.localRotation = parentRotationOffset * Quaternion.FromToRotation(defaultLookVector, lookVector);

            CatapultObject.GetComponent<Animator>().SetTrigger(ThrowTriggerName);
            for (int i = 0; i < zombiesOnCatapult.Count; i++)
            {
                Destroy(zombiesOnCatapult[i]);
            }
            zombiesOnCatapult.Clear(); 

            StartCoroutine(ResetRotation(CatapultObject.transform.localRotation));
        }

        /// <summary>
        /// Waits ResetStartTime, then lerps from the fired rotation toward local identity over
        /// ResetDuration. With a duration of zero or less, no lerp step runs.
        /// </summary>
        IEnumerator ResetRotation(Quaternion rotationOffset)
        {
            yield return new WaitForSeconds(ResetStartTime);

            float timeElapsed = 0;
            while (timeElapsed < ResetDuration)
            {
                CatapultObject.transform.localRotation = Quaternion.Lerp(rotationOffset, Quaternion.identity, timeElapsed / ResetDuration);
                timeElapsed += Time.deltaTime;
                yield return null;
            }
        }
    }
}

/*
 * Keeps one logger object alive across scene loads and forwards messages to the Crashlytics log.
 */
using Fabric.Crashlytics;
using System.Collections;
using UnityEngine;

namespace Obbenor.Game.Util
{
    /// <summary>
    /// Keeps a single instance alive across scenes that forwards log messages to Crashlytics.
    /// </summary>
    public class CrashlysticManager : MonoBehaviour
    {
        public static CrashlysticManager Instance { get; private set; }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            StartCoroutine(SetInstance());
        }

        /// <summary>
        /// Destroys the previous instance's object, then yields a frame at a time while Instance is
        /// still non-null before assigning itself.
        /// </summary>
        IEnumerator SetInstance()
        {
            if (Instance != null)
            {
                DestroyObject(Instance.gameObject);
            }
            while (Instance != null)
                yield return null;
            Instance = this;
        }

        public void SendCrashLog(string message)
        {
            Crashlytics.Log(message);
        }
    }
}

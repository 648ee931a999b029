/*
 * Unity component that reaches the shared GameCenterManager through a static property; its Start
 * does nothing.
 */
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class IOSGameCenter : MonoBehaviour
    {
        private static GameCenterManager gameCenterManager { get { return GameCenterManager.Instance; } }

        // Use this for initialization
        void Start()
        {

        }

    }
}

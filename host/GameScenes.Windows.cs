// The UI windows' objects, which the code shows with SetActive(true) when the window opens: they
// start inactive, as in the scenes.
using System;
using UnityEngine;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // A window's manager, each of its window objects (given by the setters) hidden under it.
        static T Window<T>(string name, params Action<T, GameObject>[] windowObjects) where T : Component
        {
            T manager = Root<T>(name);
            foreach (Action<T, GameObject> windowObject in windowObjects)
            {
                windowObject(manager, Hidden(manager, "UIObject"));
            }
            return manager;
        }
    }
}

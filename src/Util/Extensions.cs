using System;
using System.Collections.Generic;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Util
{
    /// <summary>
    /// Conversions between the engine's 3D positions and the simulation's ground-plane Vec2 (engine
    /// x and z), and component lookup helpers.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Drops the height: (x, y, z) gives (x, z).
        /// </summary>
        public static Vec2 Vec2(this Vector3 vector)
        {
            return new Vec2(vector.x, vector.z);
        }

        /// <summary>
        /// Places the point on the ground: (x, y) gives (x, 0, y).
        /// </summary>
        public static Vector3 Vector3(this Vec2 vector)
        {
            return new Vector3(vector.x, 0f, vector.y);
        }

        /// <summary>
        /// Calls SetActive only when the state changes.
        /// </summary>
        public static void SetActiveIfNot(this GameObject gameObject, bool active)
        {
            if (gameObject.activeSelf != active)
            {
                gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Drops the part of the time below whole seconds.
        /// </summary>
        public static DateTime RoundToSeconds(this DateTime time)
        {
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
        }

        public static string WithEndSlash(this string path)
        {
            return path.EndsWith("/") ? path : path + "/";
        }

        public static string WithoutStartSlash(this string path)
        {
            return path.TrimStart('/');
        }

        /// <summary>
        /// The T components on the object itself and on all of its children.
        /// </summary>
        public static List<T> GetComponentsIncludingOwn<T>(this GameObject gameObject)
        {
            return new List<T>(gameObject.GetComponentsInChildren<T>());
        }
    }
}

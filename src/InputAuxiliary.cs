/*
 * Static touch helpers read Unity's touch list and turn screen points into points on the world's y
 * = 0 plane, as seen through the main camera. The position helpers feed GetWorldPosFromScreenPos.
 * The phase tests scan every current touch, except IsSingleInputUp, which needs exactly one. With
 * no touches, the positions fall back to the screen origin and the phase tests return false,
 * except AreAllInputsUp, which returns true. UpdateClickTime passes a touch that has just begun on
 * to LastClickTime.
 */
using UnityEngine;

namespace Obbenor.Game
{
    namespace Unity
    {
        public static class InputAuxiliary
        {
            public static Vector3 GetWorldPosFromScreenPos(Vector3 screenPos)
            {
                Ray ray = Camera.main.ScreenPointToRay(screenPos);
                Vector3 dir = ray.direction;
                // Intersects the ray with the plane y = 0: the ray reaches it after origin.y /
                // -dir.y units along dir. Example: origin y = 10 and dir.y = -0.5 give 20 units,
                // so the result's y is 10 + 20 * -0.5 = 0.
                return ray.origin + ray.origin.y / -dir.y * dir;
            }

            public static Vector3 GetSingleInputWorldPos()
            {
                return GetWorldPosFromScreenPos(GetSingleInputScreenPos());
            }

            public static Vector3 GetSingleInputScreenPos()
            {
                // Only the first touch is read, and its Vector2 position becomes a Vector3 with z
                // = 0. With no touches the screen origin is returned, and callers still project
                // that point into the world.
                if (Input.touchCount > 0)
                {
                    return Input.GetTouch(0).position;
                }
                return Vector3.zero;
            }

            public static Vector3 GetMedianInputWorldPos()
            {
                return GetWorldPosFromScreenPos(GetMedianInputScreenPos());
            }

            public static Vector3 GetMedianInputScreenPos()
            {
                if (Input.touchCount > 0)
                {
                    Vector2 pos = Vector2.zero;
                    for (int fingerIndex = 0; fingerIndex < Input.touchCount; fingerIndex++)
                    {
                        pos += Input.GetTouch(fingerIndex).position;
                    }
                    // Returns the average of all touch positions: touches at (100, 200) and (300,
                    // 400) give (200, 300).
                    return pos / Input.touchCount;
                }
                return Vector3.zero;
            }

            public static bool IsSingleInputDown()
            {
                if (Input.touchCount > 0)
                {
                    // True when any touch began this frame, however many touches there are.
                    for (int fingerIndex = 0; fingerIndex < Input.touchCount; fingerIndex++)
                    {
                        if (Input.GetTouch(fingerIndex).phase == TouchPhase.Began)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            public static bool IsSingleInputHeldDown()
            {
                if (Input.touchCount > 0)
                {
                    for (int fingerIndex = 0; fingerIndex < Input.touchCount; fingerIndex++)
                    {
                        // Any one touch that is stationary or moving is enough.
                        if (Input.GetTouch(fingerIndex).phase == TouchPhase.Stationary
                            || Input.GetTouch(fingerIndex).phase == TouchPhase.Moved)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            // Returns true if one or more input is lifted (even if there are other touches that are still held down)
            public static bool IsInputUp()
            {
                // Only Ended counts here, so a Canceled touch does not make this true.
                if (Input.touchCount > 0)
                {
                    for (int fingerIndex = 0; fingerIndex < Input.touchCount; fingerIndex++)
                    {
                        if (Input.GetTouch(fingerIndex).phase == TouchPhase.Ended)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            // Returns true if the input is lifted only if only one input is present
            public static bool IsSingleInputUp()
            {
                if (Input.touchCount != 1)
                {
                    return false;
                }
                // A lone touch that was canceled returns false.
                return Input.GetTouch(0).phase == TouchPhase.Ended;
            }

            // Returns true if ALL inputs are lifted
            public static bool AreAllInputsUp()
            {
                // With no touches this returns true, and a touch counts as up when it has ended or
                // been canceled.
                if (Input.touchCount > 0)
                {
                    for (int fingerIndex = 0; fingerIndex < Input.touchCount; fingerIndex++)
                    {
                        if (Input.GetTouch(fingerIndex).phase != TouchPhase.Ended
                            && Input.GetTouch(fingerIndex).phase != TouchPhase.Canceled)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            public static void UpdateClickTime()
            {
                for (int fingerIndex = 0; fingerIndex < Input.touchCount; fingerIndex++)
                {
                    // The early return refreshes the time only once per call, however many touches
                    // began.
                    if (Input.GetTouch(fingerIndex).phase == TouchPhase.Began)
                    {
                        LastClickTime.UpdateClickTime();
                        return;
                    }
                }
            }
        }
    }
}

/*
 * Scrolls the world camera while a dragged item is held near a screen edge. CheckDragCorner is
 * called with each new drag position. It stores that position in a shared field, converts it to
 * viewport space and, for each edge the point lies within 10% of, starts one coroutine through
 * TaskManager unless that edge's coroutine is already running. Each coroutine re-reads the shared
 * field every frame and nudges the camera at a rate that rises the closer the point gets to the
 * border. It clears its handle when the point leaves the band or the stop condition turns false.
 */
using System;
using System.Collections;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class ScreenScrollDuringDrag
    {
        #region private fields

        /// <summary>
        /// Width of the edge band in viewport units (0 to 1). A point within 0.1 of a border counts
        /// as at that edge, and the same value is the divisor that normalises the depth into the
        /// band.
        /// </summary>
        private const float DistanceFromEdge = 0.1f;
        /// <summary>
        /// Size of each camera nudge on the x and z axes; each edge's element fixes the sign per
        /// axis.
        /// </summary>
        private const float MovingAmount = 0.5f;

        /// <summary>
        /// Latest drag position in world space. It is written on every CheckDragCorner call and
        /// read by every running edge coroutine, so they follow the drag without being restarted.
        /// </summary>
        private Vector3 currentDragPosition;
        /// <summary>
        /// One element per edge, created on first use and then reused; a non-null TargetCoroutine
        /// on it means that edge is already scrolling.
        /// </summary>
        private EdgeScrollElement leftEdgeScrolling;
        private EdgeScrollElement rightEdgeScrolling;
        private EdgeScrollElement topEdgeScrolling;
        private EdgeScrollElement bottomEdgeScrolling;

        #endregion

        #region private props

        /// <summary>
        /// Resolved from MainContext on every access, as are the two managers below, so nothing is
        /// cached here.
        /// </summary>
        private Context context
        {
            get { return MainContext.Instance; }
        }

        private TaskManager taskManager
        {
            get { return context.GetInstance<TaskManager>(); }
        }

        private HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(); }
        }

        #endregion

        #region custom methods

        /// <summary>
        /// Meant to be called for each drag update. Left and right exclude each other, as do top
        /// and bottom, so at most two coroutines start per call, one per axis, and a corner
        /// position scrolls diagonally. Example: viewport (0.05, 0.95) starts the left and bottom
        /// coroutines.
        /// </summary>
        public void CheckDragCorner(Vector3 currentDragPos, Camera cameraToUse, Func<bool> dragStopCondition)
        {
            // Stored before any checks so coroutines already running pick up this position on
            // their next frame.
            currentDragPosition = currentDragPos;

            Vector3 currentDragViewPort = cameraToUse.WorldToViewportPoint(currentDragPos);

            if (CheckLeftEdge(currentDragViewPort))
            {
                if (leftEdgeScrolling == null)
                {
                    leftEdgeScrolling = CreateEdgeScrollElement(-MovingAmount, MovingAmount, CheckLeftEdge, GetLeftDistanceFromEdge);
                }

                // Nothing is started when this edge already has a running coroutine; the running
                // one sees the new position through currentDragPosition.
                if (leftEdgeScrolling.TargetCoroutine == null)
                {
                    leftEdgeScrolling.TargetCoroutine = taskManager.StartCoroutine(EdgeScrolling(leftEdgeScrolling, currentDragViewPort, cameraToUse, dragStopCondition));
                }
            }
            else if (CheckRightEdge(currentDragViewPort))
            {
                if (rightEdgeScrolling == null)
                {
                    rightEdgeScrolling = CreateEdgeScrollElement(MovingAmount, -MovingAmount, CheckRightEdge, GetRightDistanceFromEdge);
                }

                if (rightEdgeScrolling.TargetCoroutine == null)
                {
                    rightEdgeScrolling.TargetCoroutine = taskManager.StartCoroutine(EdgeScrolling(rightEdgeScrolling, currentDragViewPort, cameraToUse, dragStopCondition));
                }
            }

            if (CheckTopEdge(currentDragViewPort))
            {
                if (topEdgeScrolling == null)
                {
                    topEdgeScrolling = CreateEdgeScrollElement(-MovingAmount, -MovingAmount, CheckTopEdge, GetTopDistanceFromEdge);
                }

                if (topEdgeScrolling.TargetCoroutine == null)
                {
                    topEdgeScrolling.TargetCoroutine = taskManager.StartCoroutine(EdgeScrolling(topEdgeScrolling, currentDragViewPort, cameraToUse, dragStopCondition));
                }
            }
            else if (CheckBottomEdge(currentDragViewPort))
            {
                if (bottomEdgeScrolling == null)
                {
                    bottomEdgeScrolling = CreateEdgeScrollElement(MovingAmount, MovingAmount, CheckBottomEdge, GetBottomDistanceFromEdge);
                }

                if (bottomEdgeScrolling.TargetCoroutine == null)
                {
                    bottomEdgeScrolling.TargetCoroutine = taskManager.StartCoroutine(EdgeScrolling(bottomEdgeScrolling, currentDragViewPort, cameraToUse, dragStopCondition));
                }
            }
        }

        /// <summary>
        /// Runs until the viewport position leaves this element's edge band or dragStopCondition
        /// returns false. The band test uses the position read on the previous frame, or the
        /// passed-in one on the first pass.
        /// </summary>
        private IEnumerator EdgeScrolling(EdgeScrollElement element, Vector3 currentDragViewPortPos, Camera cameraToUse, Func<bool> dragStopCondition)
        {
            // Starts at 0.35, the largest interval repeatTime can take, so the accumulated time
            // already meets any interval on the first frame.
            float time = 0.35f;

            while (element.CompareAction(currentDragViewPortPos) && dragStopCondition())
            {
                currentDragViewPortPos = cameraToUse.WorldToViewportPoint(currentDragPosition);
                
                // Interval between nudges: 0.35 s just inside the band, shrinking linearly to 0.05
                // s at the border. Example: viewport x 0.05 on the left edge gives distance 0.5
                // and 0.35 - 0.3 * 0.5 = 0.2 s.
                float repeatTime = 0.35f - (0.35f - 0.05f) * element.GetDistanceAction(currentDragViewPortPos);

                time += Time.deltaTime;
                if (UpdateTime.UpdateTimeInaccurately(repeatTime, ref time))
                {
                    // Moves the camera by this edge's fixed x/z step, with a zero y component.
                    homeSiteManager.WorldCamera.UpdatePassiveDragging(new Vector3(element.MovingAmountX, 0, element.MovingAmountZ));
                }

                yield return null;
            }

            // Clearing the handle lets a later CheckDragCorner call start this edge again.
            element.TargetCoroutine = null;
        }

        private bool CheckLeftEdge(Vector3 viewportPosition)
        {
            return viewportPosition.x <= DistanceFromEdge;
        }

        /// <summary>
        /// Depth into the left band as a value from 0 to 1: 0 at x = 0.1 and 1 at x = 0 or beyond,
        /// because the clamp caps the difference at 0.1. Example: x 0.03 gives 0.07 / 0.1 = 0.7.
        /// </summary>
        private float GetLeftDistanceFromEdge(Vector3 viewPortPosition)
        {
            var dis = Mathf.Clamp(DistanceFromEdge - viewPortPosition.x, 0, DistanceFromEdge);
            return dis / DistanceFromEdge;
        }

        private bool CheckRightEdge(Vector3 viewportPosition)
        {
            return viewportPosition.x >= (1 - DistanceFromEdge);
        }

        /// <summary>
        /// Mirror of the left case, measured from x = 0.9. For example, x 0.97 gives 0.7, and
        /// anything past 1 is clamped to 1.
        /// </summary>
        private float GetRightDistanceFromEdge(Vector3 viewPortPosition)
        {
            var dis = Mathf.Clamp(viewPortPosition.x - (1 - DistanceFromEdge), 0, DistanceFromEdge);
            return dis / DistanceFromEdge;
        }

        /// <summary>
        /// Matches viewport y within 0.1 of 0; the top and bottom distance helpers mirror the left
        /// and right ones on the y axis.
        /// </summary>
        private bool CheckTopEdge(Vector3 viewportPosition)
        {
            return viewportPosition.y <= DistanceFromEdge;
        }

        private float GetTopDistanceFromEdge(Vector3 viewPortPosition)
        {
            var dis = Mathf.Clamp(DistanceFromEdge - viewPortPosition.y, 0, DistanceFromEdge);
            return dis / DistanceFromEdge;
        }

        private bool CheckBottomEdge(Vector3 viewportPosition)
        {
            return viewportPosition.y >= (1 - DistanceFromEdge);
        }

        private float GetBottomDistanceFromEdge(Vector3 viewPortPosition)
        {
            var dis = Mathf.Clamp(viewPortPosition.y - (1 - DistanceFromEdge), 0, DistanceFromEdge);
            return dis / DistanceFromEdge;
        }
        
        /// <summary>
        /// Bundles one edge's camera step signs with its band test and depth function, so
        /// EdgeScrolling handles every edge the same way.
        /// </summary>
        private EdgeScrollElement CreateEdgeScrollElement(float moveAmountX, float moveAmountZ, Func<Vector3, bool> compareAction, Func<Vector3, float> getDistanceAction)
        {
            var newEdgeScrollElement = new EdgeScrollElement()
            {
                TargetCoroutine = null,
                MovingAmountX = moveAmountX,
                MovingAmountZ = moveAmountZ,
                CompareAction = compareAction,
                GetDistanceAction = getDistanceAction
            };

            return newEdgeScrollElement;
        }

        #endregion

        #region private class

        /// <summary>
        /// Per-edge state shared between CheckDragCorner and the coroutine it starts;
        /// TargetCoroutine doubles as the running flag.
        /// </summary>
        private class EdgeScrollElement
        {
            public Coroutine TargetCoroutine;
            public float MovingAmountX;
            public float MovingAmountZ;
            public Func<Vector3, bool> CompareAction;
            public Func<Vector3, float> GetDistanceAction;
        }

        #endregion
    }
}

using Obbenor.Game.World;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Util
{
    /// <summary>
    /// Class to control changes in wall in the map before a new building is beaing built.
    /// </summary>
    public class WallConstruction : MonoBehaviour
    {
        /// <summary>
        /// List of all wall in that map.
        /// Must be order from lower limit to upper limit.
        /// </summary>
        [SerializeField] public List<GameObject> WallConstructionSegments = new List<GameObject>();

        /// <summary> Position on the lower limit. </summary>
        [SerializeField] public Transform LowerLimitTransform;

        /// <summary> Position for the upper limit. </summary>
        [SerializeField] public Transform UpperLimitTransform;

        /// <summary> The lower limit value of the map. </summary>
        private Vec2 lowerLimit;

        /// <summary> The upper limit value of the map. </summary>
        private Vec2 upperLimit;

        /// <summary> The upper limit value of the map subtracted with the lower limit. </summary>
        private float upperLimitValue;

        /// <summary> Vector indicating the line direction of the walls. </summary>
        private Vec2 lineDirection;

        /// <summary>
        /// Stores the distance to the lower limit in all walls.
        /// </summary>
        private List<float> defaultWallSegmentPositions = new List<float>();

        /// <summary>
        /// Half the width of a wall segment along the line.
        /// </summary>
        private const float ConstructionSegmentHalfWidth = 2;

        private void Awake()
        {
            // Initialize the internal variables.
            lowerLimit = LowerLimitTransform.position.Vec2();
            // Both limit transforms must be assigned before Awake runs, or this throws.
            upperLimit = UpperLimitTransform.position.Vec2();
            // If both limits sit at the same point the direction has zero length and every
            // projection below becomes meaningless.
            lineDirection = (upperLimit - lowerLimit).normalized;
            // Line length used by the limit check; a wall whose centre is 2 from either end still
            // fits.
            upperLimitValue = (upperLimit - lowerLimit).magnitude;

            // Sort all wall from the lower limit to upper limit.
            WallConstructionSegments.Sort((x, y) =>
                (x.transform.position - this.LowerLimitTransform.position).sqrMagnitude.CompareTo((y.transform.position - this.LowerLimitTransform.position).sqrMagnitude));

            //Storing all wall segment positions.
            defaultWallSegmentPositions = new List<float>(WallConstructionSegments.Count);
            // Offsets are measured along the line after sorting, so index order matches position
            // order, which the left and right shifts rely on.
            for (int wallIndex = 0; wallIndex < WallConstructionSegments.Count; ++wallIndex)
            {
                // Projection onto the line: with lower limit at (0,0) and direction (1,0), a wall
                // at (10,3) stores 10.
                Vec2 dist = WallConstructionSegments[wallIndex].transform.position.Vec2() - lowerLimit;
                defaultWallSegmentPositions.Add(Vec2.Dot(dist, lineDirection));
            }
        }

        /// <summary>
        /// Function to toggle wall change when a building is being built.
        /// </summary>
        /// <param name="enable"> Boolean indicating if the structure will be built. </param>
        /// <param name="quarantineStation"> The structure that will be built. </param>
        public void ToggleWallConstructionObjects(bool enable, Structure quarantineStation)
        {
            // Check if it is toggling on.
            if (enable == false)
            {
                // Turning off hides the whole object and leaves the walls where they are.
                this.gameObject.SetActive(false);
                return;
            }
            else
            {
                this.gameObject.SetActive(true);
            }

            // Check if there is a Quarantine Station.
            if (quarantineStation != null)
            {
                // Every call starts from the stored default positions, so repeated calls never
                // accumulate offsets.
                UpdateWithQS(quarantineStation);
            }
            else
            {
                UpdateWithoutQS();
            }
        }

        /// <summary>
        /// Updates the segment wall position if there is no Quarantine Station being built.
        /// </summary>
        private void UpdateWithoutQS()
        {
            for (int wallIndex = 0; wallIndex < WallConstructionSegments.Count; ++wallIndex)
            {
                SetObjectToPosition(WallConstructionSegments[wallIndex].transform, defaultWallSegmentPositions[wallIndex]);
                WallConstructionSegments[wallIndex].SetActive(true);
            }

            // Ensure if no wall has exceeded the limit.
            CheckSegmentsOverTheLimits();
        }

        /// <summary>
        /// Updates the segment wall position if there is a Quarantine Station being built.
        /// </summary>
        /// <param name="quarantineStation"></param>
        private void UpdateWithQS(Structure quarantineStation)
        {
            // Position in line for the left and right of the Quarantine Station.
            float dist = Vec2.Dot(quarantineStation.Position - lowerLimit, lineDirection);
            // The station footprint is GridSizeX wide centred on its projection: centre 20 and
            // size 6 gives the range 17 to 23.
            float leftPosition = dist - quarantineStation.GridSizeX / 2f;
            float rightPosition = dist + quarantineStation.GridSizeX / 2f;
            
            // Position of the first sementWall to the left and right.
            int firstLeftSegmentWall = -1;
            // Stay -1 when no edge between shown and hidden walls exists, so that side is not
            // shifted.
            int firstRightSegmentWall = -1;

            // Check every wall segment that is in conflict with the QS.
            for (int wallIndex = 0; wallIndex < WallConstructionSegments.Count; ++wallIndex)
            {
                // Reset first so the overlap test and shifts use default positions.
                SetObjectToPosition(WallConstructionSegments[wallIndex].transform, defaultWallSegmentPositions[wallIndex]);

                // Defining the position of wall in the line.
                float leftLine = defaultWallSegmentPositions[wallIndex] - ConstructionSegmentHalfWidth;
                // Each wall spans 4 along the line, so a wall at 15 covers 13 to 17.
                float rightLine = defaultWallSegmentPositions[wallIndex] + ConstructionSegmentHalfWidth;

                // Check is there is a conlict.
                WallConstructionSegments[wallIndex].SetActive(rightLine < leftPosition || leftLine > rightPosition);

                // Check if there was a change in wall.
                if (wallIndex >= 1 && WallConstructionSegments[wallIndex - 1].activeInHierarchy && !WallConstructionSegments[wallIndex].activeInHierarchy)
                {
                    // Last shown wall before a hidden run; if several gaps exist, the last one
                    // found wins.
                    firstLeftSegmentWall = wallIndex - 1;
                }
                if (wallIndex >= 1 && !WallConstructionSegments[wallIndex - 1].activeInHierarchy && WallConstructionSegments[wallIndex].activeInHierarchy)
                {
                    // First shown wall after a hidden run.
                    firstRightSegmentWall = wallIndex;
                }
            }

            // Make the new wall segment on the left side.
            if (firstLeftSegmentWall != -1)
            {
                // Shifts the left neighbour so its right edge touches the station's left edge, and
                // moves every earlier wall by the same amount to keep their spacing.
                float diff = (leftPosition - ConstructionSegmentHalfWidth) - defaultWallSegmentPositions[firstLeftSegmentWall];
                for (int wallIndex = firstLeftSegmentWall; wallIndex >= 0; --wallIndex)
                {
                    SetObjectToPosition(WallConstructionSegments[wallIndex].transform, defaultWallSegmentPositions[wallIndex] + diff);
                }
            }

            // Make the new wall segment on the right side.
            if (firstRightSegmentWall != -1)
            {
                // Same rule on the right: the first wall after the gap moves so its left edge
                // touches the station's right edge, and all later walls follow.
                float diff = (rightPosition + ConstructionSegmentHalfWidth) - defaultWallSegmentPositions[firstRightSegmentWall];
                for (int wallIndex = firstRightSegmentWall; wallIndex < WallConstructionSegments.Count; ++wallIndex)
                {
                    SetObjectToPosition(WallConstructionSegments[wallIndex].transform, defaultWallSegmentPositions[wallIndex] + diff);
                }
            }

            // Ensure if no wall has exceeded the limit.
            CheckSegmentsOverTheLimits();
        }

        /// <summary>
        /// Check if there is any wall that poked over the limit.
        /// </summary>
        private void CheckSegmentsOverTheLimits()
        {
            for (int wallIndex = 0; wallIndex < WallConstructionSegments.Count; ++wallIndex)
            {
                float dist = Vec2.Dot(WallConstructionSegments[wallIndex].transform.position.Vec2() - lowerLimit, lineDirection);
                // Walls pushed past either end are hidden rather than clamped, so the row can lose
                // pieces at the ends.
                if (dist - ConstructionSegmentHalfWidth < 0 || dist + ConstructionSegmentHalfWidth > upperLimitValue)
                {
                    WallConstructionSegments[wallIndex].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Set the position of the target to the position of the target to the new position
        /// in the same direction of the line given the magnitude given by value.
        /// </summary>
        /// <param name="target"> The target to be repositioned. </param>
        /// <param name="value"> The magnitude of the distance. </param>
        private void SetObjectToPosition(Transform target, float value)
        {
            // Moves only in the ground plane; the height of the target is kept.
            Vector3 newPost = (lowerLimit + (lineDirection * value)).Vector3();
            newPost.y = target.position.y;
            target.position = newPost;
        }
    }
}

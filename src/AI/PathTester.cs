using System;
using System.Collections.Generic;
using UnityEngine;

using Obbenor.Game;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Util;

using Obbenor.Game.World;

namespace Obbenor.Game.AI
{
    public class PathTester : MonoBehaviour
    {
        public GameObject StartPointer;
        public GameObject GoalPointer;
        public int FramesPerUpdate = 10;
        public float ShowPathTime = 0.3f;
        public float WallCostMultiplier = 10.0f;

        public bool OutputComputeTime = false;
        public bool UseOnlyLineTest = false;

        int framesUntilUpdate;

        /// ///////////////////////////////////////////
        /// TEST FUNCTION BLOCK
        /// Use to class testing as much as possible.
        /// Implement functions here.
        /// 

        private static Obbenor.Game.IOC.Context context { get { return Obbenor.Game.IOC.MainContext.Instance; } }

        private WorldGrid navGrid { get { return context.GetInstance<WorldEngine>().World.NavGrid; } }

        /// ///////////////////////////////////////////
        /// UNITY UPDATE
        /// DO NOT EDIT.
        /// 

        private void Update()
        {
            // TEST CODE RUN
            if (StartPointer != null && GoalPointer != null)
            {
                if ((framesUntilUpdate -= 1) <= 0)
                {
                    if (!UseOnlyLineTest)
                    {
                        FindPath();
                    }
                    else
                    {
                        TestLine();
                    }

                    framesUntilUpdate = FramesPerUpdate;
                }
            }
        }

        /// ///////////////////////////////////////////
        /// STATIC METHOD BLOCK
        /// Put methods here that can be used other places.
        /// Write methods as static only.
        /// 

        public static MeshRegion.TraversalCostMultiplier GetCostMultiplierDelegate(float wallCost)
        {
            return new MeshRegion.TraversalCostMultiplier(delegate (MeshRegion region)
            {
                if (!region.IsClear)
                {
                    return wallCost;
                }
                return 1.0f;
            });
        }

        /// ///////////////////////////////////////////
        /// TEST METHOD BLOCK
        /// Use: Draw Line to test
        /// 

        private void FindPath()
        {
            Vec2 start = Extensions.Vec2(StartPointer.transform.position);
            Vec2 goal = Extensions.Vec2(GoalPointer.transform.position);

            DateTime t = DateTime.Now;
            List<NavNode> control = AStarSolver.FindPath(navGrid, start, goal, GetCostMultiplierDelegate(WallCostMultiplier));
            if (OutputComputeTime)
            {
                Debug.Log("Path computed in " + (DateTime.Now - t).TotalMilliseconds + "ms");
            }


            // Draw the control path
            for (int c = 0; c < control.Count - 1; c++)
            {
                Debug.DrawLine(control[c].Position.Vector3(), control[c + 1].Position.Vector3(), Color.green, ShowPathTime);
            }
        }

        private void TestLine()
        {
            Vector3 start = StartPointer.transform.position;
            start.y = 0;
            Vector3 goal = GoalPointer.transform.position;
            goal.y = 0;

            bool isWalkable = navGrid.NavMesh.IsLineOnMesh(start.Vec2(), goal.Vec2(), true);

            Debug.DrawLine(start, goal, isWalkable ? Color.green : Color.red, ShowPathTime);
        }
    }
}

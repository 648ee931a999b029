/*
 * Spawns a burst of collecting icons and reports when they start reaching their target.
 * StartEffect sizes the burst from level and collect rate, presets one randomized move-up time per
 * icon in a queue, and starts spawning. Update then releases up to SpawnNumberPerTime icons per
 * SpawnInterval, and each icon takes the next queued time. Every icon calls OnStartCollecting when
 * its flight ends: the first call passes the predicted spread of arrival times to the caller, and
 * the last destroys this manager.
 */
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class CollectingEffectManager : MonoBehaviour
    {
        public GameObject IconObject;
        public GameObject[] ResourceIconObject;
        public Transform SpawnParent;

        public int MaxLevelSpawnNumber;
        public int MinLevelSpawnNumber;

        public float SpawnInterval;
        public int SpawnNumberPerTime;
        public float SpawnRadius;
        public float MinRadius;
        public float MoveUpTime;
        public float FlyTime;

        public float MoveUpDegree;
        public float MoveUpOffsetDegree;

        public bool IsWorldObject;

        private int spawnNumber;
        private int currentSpawnNumber;

        private bool doSpawning;

        private float time;

        private Vector3 spawnPosition;

        private Transform flyTargetTransform;
        private Action<float> onStartCollecting;

        private float totalCollectingTime;
        private bool sentStartCollecting;

        private int collectedIcon;

        private Camera uiCamera;

        private static Context context { get { return MainContext.Instance; } }

        private Queue<float> predefinedMoveUpTime = new Queue<float>();
        /// <summary>
        /// Move-up times vary by ±10% around MoveUpTime, as GetRandomMoveUpTime computes.
        /// </summary>
        private const float RandomMoveTimeRate = 0.1f;

        private System.Random rand = new System.Random();

        public void SetToResourceIcon(Currency currency)
        {
            int type = (int)currency;

            // A currency value without a matching entry leaves the current IconObject in place.
            if (type < ResourceIconObject.Length)
            {
                IconObject = ResourceIconObject[type];
            }
        }

        public void SetUICamera(Camera camera)
        {
            uiCamera = camera;
        }

        public void SetToUIPosition(Vector3 position)
        {
            SpawnParent.position = position;
        }

        public void ResetProperty(int maxLevelSpawnNumber, int minLevelSpawnNumber, float moveUpDegree, float moveUpOffsetDegree)
        {
            MaxLevelSpawnNumber = maxLevelSpawnNumber;
            MinLevelSpawnNumber = minLevelSpawnNumber;
            MoveUpDegree = moveUpDegree;
            MoveUpOffsetDegree = moveUpOffsetDegree;
        }

        private void Update()
        {
            if (doSpawning == true && UpdateTime.UpdateTimeAccurately(SpawnInterval, ref time))
            {
                int amountToSpawn = SpawnNumberPerTime;

                // The last wave takes whatever remains: with 7 icons and 3 per wave, the waves are
                // 3, 3 and 1, after which spawning stops.
                if (currentSpawnNumber < SpawnNumberPerTime)
                {
                    amountToSpawn = currentSpawnNumber;
                }

                currentSpawnNumber -= amountToSpawn;

                Spawn(amountToSpawn);

                if (currentSpawnNumber <= 0)
                {
                    doSpawning = false;
                }
            }
        }

        private void Spawn(int number)
        {
            for (int i = 0; i < number; i++)
            {
                float randFactorRadius = (float)rand.NextDouble();
                float randFactorDegree = (float)rand.NextDouble();

                // The radius is uniform between MinRadius and SpawnRadius. The angle is uniform
                // over MoveUpDegree degrees starting at MoveUpOffsetDegree, and is converted to
                // radians for Cos and Sin.
                float radius = (randFactorRadius * (SpawnRadius - MinRadius)) + MinRadius;
                float degree = (randFactorDegree * MoveUpDegree) + MoveUpOffsetDegree;
                degree *= Mathf.Deg2Rad;

                GameObject eachObject = Instantiate(IconObject, SpawnParent);
                // Placed at the parent's position first, so the local offset below is measured
                // from that spot.
                eachObject.transform.position = SpawnParent.position;

                Vector3 eachPosition = Vector3.zero;
                eachPosition.x = eachObject.transform.localPosition.x + eachPosition.x + (Mathf.Cos(degree) * radius);
                eachPosition.y = eachObject.transform.localPosition.y + eachPosition.y + (Mathf.Sin(degree) * radius);

                // The order matches SetUpMoveUpTime, and the queue holds one entry per icon, so
                // each spawned icon gets the time that was used to predict its arrival.
                float randomMoveUpTime = predefinedMoveUpTime.Dequeue();

                CollectingEffectBehaviour eachBehaviour = eachObject.GetComponent<CollectingEffectBehaviour>();
                eachBehaviour.SetUICamera(uiCamera);
                // OnStartCollecting is passed as the finish callback, so it runs once per icon.
                eachBehaviour.StartAnimation(randomMoveUpTime, FlyTime, IsWorldObject, eachObject.transform.localPosition, eachPosition, flyTargetTransform, OnStartCollecting);
            }
        }

        public void StartEffect (Transform flyTargetTransform, Action<float> onStartCollecting)
        {
            int maxLevel = 1;
            int level = 1;
            float collectRate = 1;

            StartEffect(maxLevel, level, collectRate, flyTargetTransform, onStartCollecting);
        }

        public void StartEffect(int maxLevel, int level, float collectRate, Transform flyTargetTransform, Action<float> onStartCollecting)
        {
            this.flyTargetTransform = flyTargetTransform;
            this.onStartCollecting = onStartCollecting;

            int maximumNumberToSpawn = GetMaxSpawnNumber(maxLevel, level);
            spawnNumber = GetSpawnNumberByCollectRate(maximumNumberToSpawn, collectRate);

            currentSpawnNumber = spawnNumber;
            doSpawning = true;

            time = SpawnInterval;

            // Must run after spawnNumber is final, since it fills one queue entry per icon to be
            // spawned.
            SetUpMoveUpTime(spawnNumber);
        }

        private void SetUpMoveUpTime (int countToSpawn)
        {
            predefinedMoveUpTime.Clear();

            // Starts high so that the first Min always replaces it.
            float preFirstCollectTime = 9999;
            float preLastCollectTime = 0;

            for (int i = 0; i < countToSpawn; i++)
            {   
                float pseudoRandom = GetRandomMoveUpTime();
                // Wave index of icon i, so its predicted arrival is wave × SpawnInterval + move-up
                // time + FlyTime. With interval 0.2, move-up 0.5 and fly 0.4, an icon in the
                // second wave arrives at 1.1.
                int preWave = i / SpawnNumberPerTime;

                preFirstCollectTime = Mathf.Min(preFirstCollectTime, SpawnInterval * preWave + pseudoRandom + FlyTime);
                preLastCollectTime = Mathf.Max(preLastCollectTime, SpawnInterval * preWave + pseudoRandom + FlyTime);

                predefinedMoveUpTime.Enqueue(pseudoRandom);
            }

            // Spread between the earliest and latest predicted arrival, reported to the caller
            // when collecting starts.
            totalCollectingTime = preLastCollectTime - preFirstCollectTime;
        }

        private float GetRandomMoveUpTime()
        {
            // The scale factor is r × 0.2 + 0.9 for r in [0, 1), so a MoveUpTime of 0.5 yields
            // 0.45 up to just under 0.55.
            return MoveUpTime * (((float)rand.NextDouble() * RandomMoveTimeRate * 2) + (1f - RandomMoveTimeRate));
        }

        private int GetMaxSpawnNumber(float maxLevel, float level)
        {
            float minLevelSpawnNumber = MinLevelSpawnNumber;
            float maxLevelSpawnNumber = MaxLevelSpawnNumber;
            float maxSpawnNumber = 0;

            if (maxLevel == 1)
            {
                maxSpawnNumber = minLevelSpawnNumber;
            }
            else
            {
                // Equals min + (max − min) × √((level − 1)/(maxLevel − 1)). With min 5, max 20,
                // maxLevel 5 and level 3 it is 5 + 15 × 0.707 ≈ 15.6, truncated to 15. Level 1
                // gives min, and level maxLevel gives max.
                maxSpawnNumber = minLevelSpawnNumber + ((maxLevelSpawnNumber - minLevelSpawnNumber) * (Mathf.Sqrt((level - 1) * (maxLevel - 1)) / (maxLevel - 1)));
            }

            return (int)maxSpawnNumber;
        }

        private int GetSpawnNumberByCollectRate (float maxSpawnNumber, float rate)
        {
            // Scales by the square root of the rate, so a rate of 0.25 halves 15 to 7.5, which
            // truncates to 7.
            float spawnNumber = Mathf.Max(maxSpawnNumber * Mathf.Sqrt(rate), 1); // Minimum number is 1

            return (int)spawnNumber;
        }

        private void OnStartCollecting()
        {
            if (sentStartCollecting == false)
            {
                // A lone icon has no spread, so SpawnInterval is reported instead of 0.
                if (spawnNumber == 1)
                {
                    totalCollectingTime = SpawnInterval;
                }

                if (onStartCollecting != null)
                {
                    onStartCollecting.Invoke(totalCollectingTime);
                }

                sentStartCollecting = true;
            }

            collectedIcon++;

            if (collectedIcon >= spawnNumber)
            {
                Destroy(this.gameObject);
            }
        }
    }
}

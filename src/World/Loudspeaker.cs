/*
 * Holds a loudspeaker's radius settings copied from its data and grows CurrentRadius in steps over
 * time. Each Tick adds the elapsed time, and once more than IntervalTime has built up, the radius
 * gains IncreasedRadius, capped at RadiusMax. ResetLoudspeakerRadius returns the radius to
 * InitialRadius.
 */
using System;
using Obbenor.Game.Data;

namespace Obbenor.Game.World
{
    public class Loudspeaker
    {
        private float radiusTimer;



        public Loudspeaker(LoudspeakerData loudspeakerData, float triggerRadiusDelta = 0f)
        {
            RadiusMax = loudspeakerData.RadiusMax;
            InitialRadius = loudspeakerData.InitialRadius;
            TriggerArea = loudspeakerData.TriggerArea;
            WalksSpeedBonus = loudspeakerData.Walkspeed;
            // triggerRadiusDelta changes only the growth per step, not the starting or maximum
            // radius.
            IncreasedRadius = loudspeakerData.IncreasedRadius + triggerRadiusDelta;
            IntervalTime = loudspeakerData.IntervalTime;
            CurrentRadius = InitialRadius;
        }

        public bool IsActive { get; private set; }
        public float RadiusMax { get; set; }
        public float InitialRadius { get; set; }
        public float TriggerArea { get; set; }
        public float WalksSpeedBonus { get; set; }
        public float IncreasedRadius { get; set; }
        public float IntervalTime { get; set; }
        public float CurrentRadius { get; set; }

        public void Tick(float deltaSeconds)
        {
            this.radiusTimer += deltaSeconds;

            // The strict > and the reset to 0 drop any leftover time. With IntervalTime 2 and
            // ticks of 0.5 s, the radius grows on every fifth tick, when the total reaches 2.5.
            if (radiusTimer > IntervalTime)
            {
                CurrentRadius = Math.Min(RadiusMax, CurrentRadius + IncreasedRadius);
                radiusTimer = 0f;
            }
        }

        public void SetActive(bool active)
        {
            this.IsActive = active;
        }

        public void ResetLoudspeakerRadius()
        {
            CurrentRadius = InitialRadius;
        }
    }
}

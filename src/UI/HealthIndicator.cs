/*
 * Displays a slider bar over a world object that tracks its armor while any armor remains and its
 * health otherwise, with the fill colored by object kind and the bar width set by pawn size or
 * headquarters status. Initialize must run before UpdateStatus, because it stores the world object
 * and world engine, picks the color kind and seeds cachedValue. Each UpdateStatus compares the
 * current value with cachedValue, shows the bar on a change and starts a 0.5 second slide of the
 * slider toward the new value. Outside combat the bar hides again once a second passes without
 * change.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.UI
{
    public class HealthIndicator : ObjectStatusIndicator, IUIPool
    {
        public enum ColorType
        {
            Structure,
            People,
            Zombie
        }

        /// <summary>
        /// Stored by Initialize; UpdateStatus reads its Mode each frame.
        /// </summary>
        private Obbenor.Game.World.WorldEngine worldEngine;
        public GameObject HealthObject;
        public Slider HealthSlider;
        public RectTransform HealthSliderTransform;
        public Image SliderFillImage;

        public Color MaxHealthStructureColor;
        public Color MaxHealthZombieColor;
        public Color ArmorZombieColor;

        private SmoothValueInterpolation valueInterpolator = new SmoothValueInterpolation();
        private WorldObject worldObject;
        private ColorType objectColorType;

        /// <summary>
        /// Value seen at the end of the previous UpdateStatus, used to detect changes between
        /// frames.
        /// </summary>
        private float cachedValue;
        /// <summary>
        /// Refreshed on every change and on every frame of a running interpolation, so the hide
        /// delay counts from when the slide ends.
        /// </summary>
        private float lastChangeTime;
        private const float FullHealthBarDisappearDelay = 1f;

        private const float BigPawnHealthBarLength = 2f;
        private const float SmallPawnHealthBarLength = 1.4f;
        private const float HQBuildingHealthBarLength = 2.6f;

        private static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>();
            }
        }

        public override void Initialize(GameObject visualObject, WorldObject worldObject, bool firstTime)
        {
            var structure = worldObject as Structure;
            // Walls skip the base setup but still get the rest of this method.
            if (structure == null || structure != null && !structure.IsWall())
            {
                base.Initialize(visualObject, worldObject, firstTime);
            }
            this.worldObject = worldObject;
            this.worldEngine = context.GetInstance<Obbenor.Game.World.WorldEngine>();
            SetObjectColorType();

            // Seeding the cache here keeps the first UpdateStatus from treating the starting value
            // as a change.
            cachedValue = GetCurrentValue();

            HealthObject.SetActive(false);
            HealthSlider.maxValue = GetMaxHealthValue();
            HealthSlider.value = GetCurrentValue();

            SetLengthOfSlider();
        }

        public override void UpdateStatus(float deltaSeconds)
        {
            bool isCombat = worldEngine.Mode == WorldEngine.SimMode.Combat;
            // In combat a hidden object keeps its bar off and skips everything below, including
            // the cache update, so a change made while hidden is picked up once it is visible
            // again.
            if (isCombat && !worldObject.Visible)
            {
                HealthObject.SetActiveIfNot(false);
                return;
            }

            float value = GetCurrentValue();

            // A rise in value, or a new maximum, resets the slider range before the slide starts,
            // so the bar does not clip at the old maximum.
            if (cachedValue < value || !Mathf.Approximately(HealthSlider.maxValue, GetMaxHealthValue()))
            {
                // The health of this object will be restored
                HealthSlider.maxValue = GetMaxHealthValue();
            }

            if (!Mathf.Approximately(cachedValue, value))
            {
                lastChangeTime = Time.time;
                if (worldObject.Visible || !isCombat)
                {
                    HealthObject.SetActiveIfNot(value > 0);
                }
            }

            // Update color
            SliderFillImage.color = GetCurrentColorByHealth(GetCurrentValue() / GetMaxHealthValue());

            // Smoothness
            if (HealthObject.activeSelf && !Mathf.Approximately(value, cachedValue))
            {
                // Runs only while the bar is shown, so a change that turns the bar off (value 0)
                // starts no slide.
                valueInterpolator.Initialize(cachedValue, value, 0.5f);
            }

            // In combat the bar stays up; elsewhere it hides after FullHealthBarDisappearDelay
            // without change, e.g. a slide ending at t=10.5 keeps it visible until just past
            // t=11.5.
            if (!isCombat)
            {
                if (Time.time - lastChangeTime > FullHealthBarDisappearDelay)
                {
                    HealthObject.SetActiveIfNot(false);
                }
            }

            // Cache current value.
            cachedValue = GetCurrentValue();

            if (valueInterpolator.IsRunning)
            {
                valueInterpolator.Update(deltaSeconds);
                HealthSlider.value = valueInterpolator.CurrentValue;
                lastChangeTime = Time.time;
            }
        }

        /// <summary>
        /// Pawns count as People when static data has PeopleVariantsData under their name and as
        /// Zombie otherwise; all non-pawns are Structure.
        /// </summary>
        private void SetObjectColorType()
        {
            // Objects which is not building
            if (worldObject.IsPawn())
            {
                // If it has a people variant, it is people
                var data = staticData.GetFirstDataComponent<PeopleVariantsData>(worldObject.Name);
                if (data == null)
                {
                    // else if it isn't people, it is zombie
                    objectColorType = ColorType.Zombie;
                }
                else
                {
                    objectColorType = ColorType.People;
                }
            }
            else
            {
                // Building object
                objectColorType = ColorType.Structure;
            }
        }

        /// <summary>
        /// Any remaining armor wins over the color kind; Structure and People share one color, and
        /// healthRatio does not change the result.
        /// </summary>
        private Color GetCurrentColorByHealth(float healthRatio)
        {
            Color color = new Color();

            // If it has a armor, armor zombie
            if (worldObject.Armor > 0)
            {
                return ArmorZombieColor;
            }

            switch (objectColorType)
            {
                case ColorType.Structure:
                case ColorType.People:
                    color = MaxHealthStructureColor;
                    break;
                case ColorType.Zombie:
                    color = MaxHealthZombieColor;
                    break;
            }
            return color;
        }

        /// <summary>
        /// Pairs with GetMaxHealthValue on the same Armor &gt; 0 test, so value and maximum always
        /// come from one source, e.g. armor 30 of 50 shows as 30/50 even at full health.
        /// </summary>
        private float GetCurrentValue()
        {
            if (worldObject.Armor > 0)
            {
                return worldObject.Armor;
            }

            return worldObject.Health;
        }

        private float GetMaxHealthValue()
        {
            if (worldObject.Armor > 0)
            {
                return worldObject.MaxArmor;
            }
            return worldObject.MaxHealth;
        }

        public override void OnDeath()
        {
            HealthObject.SetActive(false);
        }

        /// <summary>
        /// Only the width changes; structures that are not headquarters keep the prefab's width.
        /// </summary>
        private void SetLengthOfSlider()
        {
            if (worldObject.IsPawn())
            {
                var pawn = (Pawn)worldObject;
                if (pawn.IsBigObject())
                {
                    ChangeLengthOfSlider(BigPawnHealthBarLength);
                }
                else
                {
                    ChangeLengthOfSlider(SmallPawnHealthBarLength);
                }
            }
            else if (worldObject.IsStructure())
            {
                var structure = worldObject as Structure;
                bool isHQ = structure != null && structure.HasTag(StructureTag.Headquarters);
                if (isHQ)
                {
                    ChangeLengthOfSlider(HQBuildingHealthBarLength);
                }
            }
        }

        private void ChangeLengthOfSlider(float length)
        {
            var deltaXY = HealthSliderTransform.sizeDelta;
            deltaXY.x = length;
            HealthSliderTransform.sizeDelta = deltaXY;
        }

        /// <summary>
        /// Reports the bar's state rather than this component's GameObject.
        /// </summary>
        public bool IsActive()
        {
            return HealthObject.activeSelf;
        }

        public GameObject GetObject()
        {
            return base.gameObject;
        }

        public void PoolObjectEnable()
        {
        }

        public void PoolObjectDisable()
        {
        }
    }
}

/*
 * Static helpers for UI code. They format TimeSpan values as compact unit strings, with or without
 * rich-text size tags, and build sprites and war-truck ability view data. They also map rect
 * transforms to and from screen space, interpolate colors, selection-sort lists with nulls moved
 * to the end, and floor numbers for display. No state is shared beyond a few static constants, so
 * the helpers can be called in any order.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.UI;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Util {
    public class UiUtil {
        public static Color InsufficientResourceTextColor = new Color(0.84f, 0.15f, 0.24f);
        public static Color SufficientResourceTextColor = Color.white;
        
        private const string ShopAnimationTriggerName = "Shop";
        
        /// <summary>
        /// A Unity rich-text size tag; formatting with 20 and "m" gives
        /// "&lt;size=20&gt;m&lt;/size&gt;", so only the unit letter is resized.
        /// </summary>
        private const string FontSizeContentFormat = "<size={0}>{1}</size>";
        
        public const float ReferenceWidth = 1334;
        public const float ReferenceHeight = 750;

        /// <summary>
        /// Builds a space-separated string of non-zero units. For 1d 2h 3m 4s it gives "1d 2h 3m",
        /// because seconds are dropped once the span reaches an hour; with full set it gives "1d 2h
        /// 3m 4s". Negative spans are formatted by their magnitude, and the sign appears only when
        /// addSign is set and the span is non-zero, so -90s with addSign gives "-1m 30s".
        /// </summary>
        public static string GetTimeStringWithStringBuilder(TimeSpan time, bool full = false, bool addSign = false, bool allowDays = true) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            TimeSpan calculateSpan = time;
            bool isNegativeTimeSpan = false;
            if (time.TotalSeconds < 0) {
                isNegativeTimeSpan = true;
                // Later steps read the components of the positive magnitude, and the original sign
                // survives only in isNegativeTimeSpan.
                calculateSpan = TimeSpan.FromSeconds(Math.Abs(time.TotalSeconds));
            }
            if (allowDays && calculateSpan.TotalDays >= 1) {
                sb.AppendFormat("{0}d", calculateSpan.Days);
            }

            // Without days the whole span's hours are shown, so 1d 2h reads "26h".
            int hours = allowDays ? calculateSpan.Hours : (int)calculateSpan.TotalHours;
            if (hours >= 1) {
                if (sb.Length > 0) {
                    sb.Append(" ");
                }
                sb.AppendFormat("{0}h", hours);
            }

            if (calculateSpan.Minutes >= 1) {
                if (sb.Length > 0) {
                    sb.Append(" ");
                }
                sb.AppendFormat("{0}m", calculateSpan.Minutes);
            }

            if (!full) {
                if (calculateSpan.TotalHours < 1) {
                    // Seconds are shown when non-zero, or as "0s" when nothing else was written,
                    // so the result is never empty; a zero span gives "0s".
                    if (calculateSpan.Seconds >= 1 || (sb.Length == 0 && calculateSpan.Seconds >= 0)) {
                        if (sb.Length > 0) {
                            sb.Append(" ");
                        }
                        sb.AppendFormat("{0}s", calculateSpan.Seconds);
                    }
                }
            } else {
                if (calculateSpan.Seconds >= 1 || (sb.Length == 0 && calculateSpan.Seconds >= 0)) {
                    if (sb.Length > 0) {
                        sb.Append(" ");
                    }
                    sb.AppendFormat("{0}s", calculateSpan.Seconds);
                }
            }

            if (addSign && sb.Length > 0 && calculateSpan.TotalSeconds > 0) {
                if (isNegativeTimeSpan) {
                    sb.Insert(0, "-");
                } else {
                    sb.Insert(0, "+");
                }
            }

            return sb.ToString();
        }



        /// <summary>
        /// Follows the same unit rules, but always shows days, puts "-" first for negative spans
        /// and adds a space only after hours. Each unit letter is wrapped in a size tag, so 75
        /// seconds at size 20 gives
        /// "1&lt;size=20&gt;m&lt;/size&gt;15&lt;size=20&gt;s&lt;/size&gt;".
        /// </summary>
        public static string GetTimeStringWithStringBuilderAndTextSize(TimeSpan time, int timeUnitFontSize, bool full = false) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            TimeSpan calculateSpan = time;
            if (time.TotalSeconds < 0) {
                sb.Append("-");
                calculateSpan = TimeSpan.FromSeconds(Math.Abs(time.TotalSeconds));
            }

            if (calculateSpan.TotalDays >= 1) {
                sb.AppendFormat("{0}{1}", calculateSpan.Days, string.Format(FontSizeContentFormat, timeUnitFontSize, "d"));
            }

            if (calculateSpan.Hours >= 1) {
                sb.AppendFormat("{0}{1} ", calculateSpan.Hours, string.Format(FontSizeContentFormat, timeUnitFontSize, "h"));
            }

            if (calculateSpan.Minutes >= 1) {
                sb.AppendFormat("{0}{1}", calculateSpan.Minutes, string.Format(FontSizeContentFormat, timeUnitFontSize, "m"));
            }

            if (!full) {
                if (calculateSpan.TotalHours < 1) {
                    if (calculateSpan.Seconds >= 1 || (sb.Length == 0 && calculateSpan.Seconds >= 0)) {
                        sb.AppendFormat("{0}{1}", calculateSpan.Seconds, string.Format(FontSizeContentFormat, timeUnitFontSize, "s"));
                    }
                }
            } else {
                if (calculateSpan.Seconds >= 1 || (sb.Length == 0 && time.Seconds >= 0)) {
                    sb.AppendFormat("{0}{1}", calculateSpan.Seconds, string.Format(FontSizeContentFormat, timeUnitFontSize, "s"));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The sprite covers the whole texture, with its pivot at the centre (0.5, 0.5).
        /// </summary>
        public static Sprite CreateSpriteFromTexture2D(Texture2D texture2D) {
            return Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Picks the UI data subclass that matches data.AbilityType. Any type not listed in the
        /// switch yields null, so callers must handle a null result.
        /// </summary>
        public static WarTruckAbilityUIData CreateWarTruckAbilityUIData(Data.WarTruckAbilityData data) {
            WarTruckAbilityUIData uiData = null;
            switch (data.AbilityType) {
                case WarTruckAbility.AbilityType.BloodBomb:
                    uiData = new WarTruckBloodBombUIData(data);
                    break;
                case WarTruckAbility.AbilityType.ZombieCatapult:
                    uiData = new WarTruckCatapultUIData(data);
                    break;
                case WarTruckAbility.AbilityType.ChemicalBomb:
                    uiData = new WarTruckChemicalBombUIData(data);
                    break;
                case WarTruckAbility.AbilityType.LaunchFlare:
                    uiData = new WarTruckFlareUIData(data);
                    break;
                case WarTruckAbility.AbilityType.FireWeapon:
                    uiData = new WarTruckRocketUIData(data);
                    break;
            }
            return uiData;
        }

        /// <summary>
        /// Blends linearly from minColor at ratio 0 to maxColor at ratio 1, alpha included. The
        /// ratio is not clamped, so values outside 0..1 extrapolate.
        /// </summary>
        public static Color ColorInterpolation(Color maxColor, Color minColor, float ratio) {
            Color interpolatedColor = new Color();
            interpolatedColor = minColor + (maxColor - minColor) * ratio;
            return interpolatedColor;
        }
        
        /// <summary>
        /// Returns the screen-space centre of the rect by averaging the screen positions of its
        /// four world corners, with z set to 0.
        /// </summary>
        public static Vector3 GetScreenPositionOfRectTransform(RectTransform rectTransform, Camera screenCamera) {
            Vector3[] wcArray = new Vector3[4];
            rectTransform.GetWorldCorners(wcArray);

            Vector2 screenPos = Vector2.zero;

            for(int i = 0; i < wcArray.Length; i++) {
                screenPos += RectTransformUtility.WorldToScreenPoint(screenCamera, wcArray[i]);
            }

            return new Vector3(screenPos.x, screenPos.y, 0) / 4;
        }
        
        public static string GetShopAnimationTriggerName() {
            return ShopAnimationTriggerName;
        }

        public static bool CheckCameraRenderUIValid(Vector3 screenPos, RectTransform targetTransform, Camera screenCamera) {
            // ScreenToWorldPoint takes screenPos.z as the distance from the camera. The point is
            // then moved into the target's local space, where the rect lies around the pivot.
            screenPos = targetTransform.InverseTransformPoint(screenCamera.ScreenToWorldPoint(screenPos));
            Vector3 targetLocalPos = Vector3.zero;
            // targetLocalPos becomes the rect's top-left corner in local space. With width 100,
            // height 40 and pivot (0.5, 0.5), the checked ranges are x from -50 to 50 and y from
            // -20 to 20.
            targetLocalPos.x -= targetTransform.rect.width * targetTransform.pivot.x;
            targetLocalPos.y += targetTransform.rect.height * (1 - targetTransform.pivot.y);

            if (screenPos.x >= targetLocalPos.x && screenPos.x <= targetLocalPos.x + targetTransform.rect.width && screenPos.y <= targetLocalPos.y && screenPos.y >= targetLocalPos.y - targetTransform.rect.height) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Repeatedly scans the remaining items and keeps the current pick unless comparison(pick,
        /// other) returns true, which switches the pick to other. The pick fills the next slot and
        /// is nulled in a working array copy, so the input list is untouched. With (a, b) =&gt; a.X
        /// &gt; b.X the result is ascending by X. Input nulls become trailing nulls, and a null
        /// list or comparison returns null.
        /// </summary>
        public static List<T> SelectionSort<T>(List<T> list, Func<T, T, bool> comparison) where T : class {
            if (list == null || comparison == null) {
                return null;
            }

            T[] array = list.ToArray();
            int arrayLength = array.Length;
            T[] resultArray = new T[arrayLength];
            int firstNullIndex = 0;
            for (int i = 0; i < arrayLength; i++) {
                int tempIndex = 0;
                T tempT = null;

                for (int j = 0; j < arrayLength; j++) {
                    if (array[j] == null) {
                        continue;
                    }
                    if (tempT == null) {
                        tempT = array[j];
                        tempIndex = j;
                        continue;
                    }

                    bool result = comparison(tempT, array[j]);
                    if (result) {
                        tempT = array[j];
                        tempIndex = j;
                    }
                }
                if (tempT != null) {
                    resultArray[i] = tempT;
                    array[tempIndex] = null;
                } else {
                    firstNullIndex = i;
                    break;
                }
            }

            for (int i = 0; i < arrayLength; i++) {
                if (array[i] != null) {
                    resultArray[firstNullIndex] = array[i];
                    firstNullIndex++;
                }
            }

            return new List<T>(resultArray);
        }
        
        /// <summary>
        /// Mathf.Floor rounds toward negative infinity, so 2.9 shows as 2 and -1.5 as -2.
        /// </summary>
        public static float ConvertDataForDisplay(float value) {
            return Mathf.Floor(value);
        }
        
        /// <summary>
        /// Values strictly between -0.1 and 0.1 are floored to two decimals and all others to one,
        /// so 0.0567 gives 0.05 and 12.38 gives 12.3.
        /// </summary>
        public static float ConvertDamageForDisplay(float value) {
            if (value > -0.1f && value < 0.1f) {
                return UnityMathUtil.Floor(value, 2);
            } else {
                return UnityMathUtil.Floor(value, 1);
            }
            
        }
    }
}

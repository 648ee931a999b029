/*
 * Renders one row of the battle log list and turns pointer input into a selection.
 * BattleLogScrollRect calls Initialize with itself and a click handler, then calls UpdateContent
 * with each record the row shows. The row picks a defense or attack layout by comparing the
 * attacker's name with the local user's, mirroring its graphics when needed, and asks the scroll
 * rect whether its DataIndex is the selected one. Pointer events drive a press animation. A tap
 * reports the row back unless the pointer moved too far, and drag events go on to the scroll rect
 * so that dragging a row still scrolls the list.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class BattleLogEntry :
        ScrollRectCell<BattleLogRecordForUI>,
        IPointerDownHandler, IPointerUpHandler,
        IPointerEnterHandler, IPointerExitHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        public Text BattleStateText;
        public RectTransform BattleStateTransfrom;
        public Text BattleTimeText;
        public RectTransform BattleTimeTransform;
        public Text TrophyPointText;
        public RectTransform TrophyContentTransfrom;
        public Image BackgroundImage;
        public RectTransform BackgroundTransform;
        public RectTransform ShadowImageTransform;
        public Color WinBackgroundColor;
        public Color LoseBackgroundColor;

        public UITransformAnimation ButtonAnimator;
        public Button EntryButton;
        public GameObject ToggledImage;

        public Vector3 SelectedScale;
        public Vector3 DeselectedScale;

        private const string PositiveTrophyFormat = "+{0:n0}";
        private const string DefenseWinDescription = "defense_won";
        private const string DefenseLoseDescription = "defense_lost";
        private const string AttackWinDescription = "attack_won";
        private const string AttackLoseDescription = "attack_lost";
        private const string BattleTimeDescription = "battle_time_description";

        private Action<BattleLogEntry> onClick;
        private BattleLogScrollRect battleLogScrollRect;

        /// <summary>
        /// dragDistance holds a squared length, so this limit allows about 44.7 units of pointer
        /// travel (44.7² ≈ 2000) before a release stops counting as a click.
        /// </summary>
        private const float maxClickDistance = 2000f;
        /// <summary>
        /// Reset to zero on each pointer down and updated during drags; OnClicked reads it to tell
        /// a tap from a scroll.
        /// </summary>
        private float dragDistance;
        /// <summary>
        /// True between pointer down and pointer up; OnPointerEnter uses it to restore the pressed
        /// look when the pointer comes back while still held.
        /// </summary>
        private bool isClicked = false;
        /// <summary>
        /// Holds the selection last applied by SetToggledState, and OnClicked also sets it; the
        /// enter and exit handlers animate only rows where it is true.
        /// </summary>
        private bool isToggled = false;

        private static Context context { get { return MainContext.Instance; } }

        private UserDataModel userData { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }
        public BattleLogRecordForUI LogRecord { get; private set; }

        /// <summary>
        /// Must run before UpdateContent or OnClicked, since both use battleLogScrollRect;
        /// BattleLogScrollRect calls it when the cell is created.
        /// </summary>
        public void Initialize(BattleLogScrollRect battleLogScrollRect, Action<BattleLogEntry> onClick)
        {
            this.battleLogScrollRect = battleLogScrollRect;
            this.onClick = onClick;
        }

        /// <summary>
        /// Every visual property is set here, and the layout methods check the current mirror state
        /// before flipping, so calling this again with another record leaves the row consistent.
        /// </summary>
        public override void UpdateContent(BattleLogRecordForUI cellData)
        {
            LogRecord = cellData;

            // A record whose attacker name differs from the local user's name is treated as a
            // defense, so the name comparison alone decides the side.
            if (LogRecord.Record.AttackerName != userData.Name)
            {
                DisplayDefenseLog();
            }
            else
            {
                DisplayAttackLog();
            }

            // Positive rewards get a plus sign and group separators, so 1234 becomes "+1,234" in
            // an English culture; zero and negatives use plain "{0}", so -12 stays "-12".
            string trophyFormat = (LogRecord.Record.TrophyReward > 0) ? PositiveTrophyFormat : "{0}";
            TrophyPointText.text = string.Format(trophyFormat, LogRecord.Record.TrophyReward);

            
            // The time elapsed since the battle, measured by the game's clock, is formatted and
            // inserted into the localized battle_time_description template.
            TimeSpan timeSpan = GlobalManager.Instance.GetTime() - LogRecord.Record.BattleTime;
            BattleTimeText.text = string.Format(localizationManager.GetString(BattleTimeDescription), UiUtil.GetTimeStringWithStringBuilder(timeSpan));

            // The highlight follows the scroll rect's selected index, not the record, so a row
            // looks selected exactly when its DataIndex is the selected one.
            SetToggledState(battleLogScrollRect.IsSelectedIndex(DataIndex));
        }

        private void DisplayDefenseLog()
        {
            // Defense rows use a non-negative background x scale; a negative scale left from an
            // attack layout is flipped back.
            if (BackgroundTransform.localScale.x < 0f)
            {
                ReverseUI();
            }

            BattleStateText.alignment = TextAnchor.MiddleLeft;
            BattleTimeText.alignment = TextAnchor.MiddleLeft;

            // For a defense, a score of zero or less means the defender held, so 0 shows
            // defense_won and 1 or more shows defense_lost.
            if (LogRecord.Record.Score <= 0)
            {
                BattleStateText.text = localizationManager.GetString(DefenseWinDescription);
                BackgroundImage.color = WinBackgroundColor;
            }
            else
            {
                BattleStateText.text = localizationManager.GetString(DefenseLoseDescription);
                BackgroundImage.color = LoseBackgroundColor;
            }
        }

        private void DisplayAttackLog()
        {
            // Attack rows use a negative background x scale; a positive one is flipped so the row
            // mirrors the defense layout.
            if (BackgroundTransform.localScale.x > 0f)
            {
                ReverseUI();
            }

            BattleStateText.alignment = TextAnchor.MiddleRight;
            BattleTimeText.alignment = TextAnchor.MiddleRight;

            // An attack counts as won for any score above zero, matching the defense rule from the
            // other side.
            if (LogRecord.Record.Score > 0)
            {
                BattleStateText.text = localizationManager.GetString(AttackWinDescription);
                BackgroundImage.color = WinBackgroundColor;
            }
            else
            {
                BattleStateText.text = localizationManager.GetString(AttackLoseDescription);
                BackgroundImage.color = LoseBackgroundColor;
            }
        }

        /// <summary>
        /// Negates x on each transform, so two calls restore the original layout: the background
        /// and shadow are mirrored, the trophy block moves to the opposite side, and the two text
        /// transforms are flipped as well.
        /// </summary>
        private void ReverseUI()
        {
            BackgroundTransform.localScale = new Vector3(BackgroundTransform.localScale.x * -1f, BackgroundTransform.localScale.y, BackgroundTransform.localScale.z);
            ShadowImageTransform.localScale = new Vector3(ShadowImageTransform.localScale.x * -1f, ShadowImageTransform.localScale.y, ShadowImageTransform.localScale.z);
            
            TrophyContentTransfrom.localPosition = new Vector3(TrophyContentTransfrom.localPosition.x * -1f, TrophyContentTransfrom.localPosition.y, TrophyContentTransfrom.localPosition.z);
            
            BattleStateTransfrom.localScale = new Vector3(BattleStateTransfrom.localScale.x * -1f, BattleStateTransfrom.localScale.y, BattleStateTransfrom.localScale.z);
            BattleTimeTransform.localScale = new Vector3(BattleTimeTransform.localScale.x * -1f, BattleTimeTransform.localScale.y, BattleTimeTransform.localScale.z);
        }

        public void SetToggledState(bool selected)
        {
            // Selected rows take SelectedScale, show ToggledImage and hide the shadow; deselected
            // rows do the opposite.
            CellRectTransform.localScale = selected ? SelectedScale : DeselectedScale;
            ToggledImage.SetActive(selected);
            ShadowImageTransform.gameObject.SetActive(!selected);
            isToggled = selected;
        }

        public void OnClicked()
        {
            // A release after a drag longer than maxClickDistance is a scroll, so nothing happens,
            // not even the tap sound.
            if(dragDistance > maxClickDistance)
            {
                return;
            }

            if (!isToggled)
            {
                isToggled = true;
            }

            // isToggled was just forced true, so only the selection test decides here: tapping the
            // row that is already selected plays the sound but does not call onClick again.
            if (!battleLogScrollRect.IsSelectedIndex(DataIndex) && isToggled == true)
            {
                ToggledImage.SetActive(true);
                onClick?.Invoke(this);
            }
            audioManager.PlayOneShot(Unity.CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1f, string.Empty);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            isClicked = true;
            ButtonAnimator.PlayAnimation("Pressed");
            // Each new press starts its own drag measurement from zero.
            dragDistance = 0f;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isClicked = false;
            ButtonAnimator.PlayAnimation("Normal");
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Moving back over a toggled row while the pointer is still down shows the pressed
            // state again.
            if (isToggled && isClicked)
            {
                ButtonAnimator.PlayAnimation("Pressed");
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (isToggled)
            {
                ButtonAnimator.PlayAnimation("Normal");
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // The row takes drag events itself, so it passes them on to the list's ScrollRect to
            // keep scrolling working when a drag starts on a row.
            battleLogScrollRect.ScrollRectUI.OnBeginDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            battleLogScrollRect.ScrollRectUI.OnEndDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Squared distance from the press point, stored for OnClicked before the event goes on
            // to the scroll view.
            dragDistance = (eventData.position - eventData.pressPosition).sqrMagnitude;
            battleLogScrollRect.ScrollRectUI.OnDrag(eventData);
        }
    }
}

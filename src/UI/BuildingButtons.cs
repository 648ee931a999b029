/*
 * Keeps a row of building action buttons laid out under a shared background. SetButton moves a
 * button between an inactive pool (ButtonList) and the active list, switches its GameObject on or
 * off and sets a dirty flag. Update then runs one layout pass, which sorts active buttons by their
 * Type value, widens the background and spaces the buttons evenly around the centre. Background
 * visibility changes only when UpdateBackgroundActive is called. GetButton maps each Type to its
 * Button field for activation and listener changes.
 */
using System.Collections.Generic;

using Obbenor.Game.Core;
using Obbenor.Game.Data;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Obbenor.Game.UI
{
    public class BuildingButtons : MonoBehaviour
    {
        /// <summary>
        /// Numeric values, not declaration order, set the left-to-right order: Cancel (10) comes
        /// first and InstantComplete (200) last.
        /// </summary>
        public enum Type
        {
            Upgrade = 30,
            Collect = 40,
            Quarantine = 45,
            Research = 41,
            Banking = 60,
            Protect = 70,
            Remove = 80,
            Mission = 90,
            InstantComplete = 200,
            Cancel = 10,
            Reinforce = 42,
        }

        public Image Background;
        public float WidthPerButton;

        public Button UpgradeButton;
        public Button ResearchButton;
        public Button RemoveButton;
        public Button ResourceCollectButton;
        public Button QuarantineStationButton;
        public Button BankingButton;
        public Button ProtectButton;
        public Button MissionButton;
        public Button InstantCompleteButton;
        public Button CancelButton;
        public Button ReinforceButton;

        /// <summary>
        /// Pool of known but inactive buttons; it starts empty, and a button enters it on its first
        /// activation request.
        /// </summary>
        List<Button> ButtonList = new List<Button>();

        List<ButtonElement> ActiveButtonList = new List<ButtonElement>();
        /// <summary>
        /// Starts true so the first frame lays out whatever is active; several SetButton calls in
        /// one frame cost only one layout pass.
        /// </summary>
        bool isUpdated = true;

        // 버튼의 인덱스가 인터페이스에 반영될 순서대로 나열되어야함.
        struct ButtonElement
        {
            public Button Button;
            public Type Type;
        }

        void Update()
        {
            if (isUpdated == true)
            {
                UpdateBackground();
                isUpdated = false;
            }
        }

        public void SetButton(Type buttonType, bool active)
        {
            if (active == true)
            {
                ActiveButton(buttonType);
            }
            else
            {
                InactiveButton(buttonType);
            }
        }

        /// <summary>
        /// Moves the button from the pool to the active list. A button in neither list is added to
        /// the pool and the method calls itself once to activate it. A button that is already
        /// active is left as is, so repeated calls add no duplicates.
        /// </summary>
        void ActiveButton(Type buttonType)
        {
            bool find = false;

            Button button = GetButton(buttonType);

            for (int i = ButtonList.Count - 1; i >= 0 && (find == false); --i)
            {
                if (ButtonList[i] == button)
                {
                    ButtonElement element = new ButtonElement();
                    element.Button = button;
                    element.Type = buttonType;

                    ButtonList.RemoveAt(i);
                    ActiveButtonList.Add(element);

                    button.gameObject.SetActive(true);
                    isUpdated = true;
                    find = true;
                }
            }

            if (find == false)
            {
                find = false;
                foreach(var e in ActiveButtonList)
                {
                    if(e.Button == button)
                    {
                        find = true;
                    }
                }

                if (find == false)
                {
                    ButtonList.Add(button);

                    ActiveButton(buttonType);
                }
            }
        }

        /// <summary>
        /// Removes every active entry of this type and returns its button to the pool, hidden; a
        /// type that was never activated is left untouched.
        /// </summary>
        void InactiveButton(Type buttonType)
        {
            for (int i = ActiveButtonList.Count - 1; i >= 0; --i)
            {
                if (ActiveButtonList[i].Type == buttonType)
                {
                    Button button =  ActiveButtonList[i].Button;

                    ButtonList.Add(button);
                    button.gameObject.SetActive(false);
                    isUpdated = true;

                    ActiveButtonList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Changes the background's active state only when it disagrees with whether any button is
        /// active.
        /// </summary>
        public void UpdateBackgroundActive()
        {
            if (ActiveButtonList.Count == 0 && Background.gameObject.activeSelf == true)
            {
                Background.gameObject.SetActive(false);
            }
            else if (ActiveButtonList.Count > 0 && Background.gameObject.activeSelf == false)
            {
                Background.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// With no active buttons the background keeps its last size, and button positions are not
        /// touched.
        /// </summary>
        void UpdateBackground()
        {
            int activeCount = ActiveButtonList.Count;

            if (activeCount == 0)
            {
                return;
            }

            // 정렬
            ActiveButtonList.Sort((ButtonElement item1, ButtonElement item2) =>
                {
                    // Ascending by enum value; the subtraction cannot overflow for these small
                    // values.
                    return (int)item1.Type - (int)item2.Type;
                });

            float buttonWidth = WidthPerButton;

            // 넓이 변경
            Vector2 size = Background.rectTransform.sizeDelta;
            // The background is exactly as wide as the active buttons placed side by side.
            size.x = buttonWidth * activeCount;

            Background.rectTransform.sizeDelta = size;

            // 버튼 이동
            float offset = -(buttonWidth * 0.5f) * (activeCount - 1);

            // Positions are centred on zero: with three buttons of width 100 the offset is -100,
            // giving x positions -100, 0 and 100.
            for (int i = 0; i < activeCount; ++i)
            {
                Vector3 position = ActiveButtonList[i].Button.transform.localPosition;
                position.x = offset + (buttonWidth * i);

                ActiveButtonList[i].Button.transform.localPosition = position;
            }
        }

        public bool IsActivated(Type buttonType)
        {
            return ActiveButtonList.Exists((ButtonElement item) =>
            {
                return (item.Type == buttonType);
            });
        }

        public int ActivatedButtonCount()
        {
            return ActiveButtonList.Count;
        }

        /// <summary>
        /// Does nothing when GetButton finds no button for the type; the same holds for
        /// RemoveAllListeners.
        /// </summary>
        public void AddClickListener(Type buttonType, UnityAction action)
        {
            Button button = GetButton(buttonType);

            if (button != null)
            {
                button.onClick.AddListener(action);
            }
        }

        public void RemoveAllListeners(Type buttonType)
        {
            Button button = GetButton(buttonType);

            if (button != null)
            {
                button.onClick.RemoveAllListeners();
            }
        }

        // 버튼 얻기.
        public Button GetButton(Type buttonType)
        {
            // Stays null for a Type value without a case, or when the matching field is
            // unassigned.
            Button button = null;

            switch (buttonType)
            {
                case Type.Upgrade:
                       button = UpgradeButton;
                    break;

                case Type.Collect:
                       button = ResourceCollectButton;
                    break;

                case Type.Quarantine:
                       button = QuarantineStationButton;
                    break;

                case Type.Research:
                       button = ResearchButton;
                    break;

                case Type.Banking:
                       button = BankingButton;
                    break;

                case Type.Protect:
                       button = ProtectButton;
                    break;

                case Type.Remove:
                       button = RemoveButton;
                    break;

                case Type.Mission:
                       button = MissionButton;
                    break;

                case Type.InstantComplete:
                       button = InstantCompleteButton;
                    break;

                case Type.Cancel:
                       button = CancelButton;
                    break;

                case Type.Reinforce:
                       button = ReinforceButton;
                    break;
            }

            return button;
        }
    }
}

/*
 * Drives the loading bar from the bootstrap manager's events. The total step count sets the
 * slider's maximum, and each task moves it forward by one and shows that task's message. Init must
 * run before bootstrapping reports its steps, and Unload pushes the last step and detaches both
 * handlers. A particle drop replays when the load value changes and is kept at or before the bar's
 * end.
 */
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game
{
    namespace Unity
    {
        public class LoadingProgress : MonoBehaviour
        {
            public Slider LoadingSlider;
            public Text BootstrapText;
            public Text LoadingText;
            public ParticleSystem BloodDrop;
            public RectTransform EndOfSliderBar;

            int bootstrapStepsCount;
            int count = 0;

            BootstrapManager bootstrapManager;

            public void Init(LocalizationManager localizationManager)
            {
                bootstrapManager = UnityContext.Instance.GetInstance<BootstrapManager>();
                bootstrapManager.OnNextTask += UpdateBar;
                bootstrapManager.OnAllStepAdded += SetTotalCount;
                // The label's current text is used as the localization key.
                LoadingText.text = localizationManager.GetString(LoadingText.text);

                BootstrapText.gameObject.SetActive(false);
            }

            private void UpdateBar(string msg)
            {
                BootstrapText.text = msg;
                LoadingSlider.value++;
            }

            public void Unload()
            {
                // The last bootstrap message is shown as a final step that fills the bar: with
                // five steps it shows message index 4.
                UpdateBar(bootstrapManager.BootstrapMessages[bootstrapStepsCount - 1]);
                bootstrapManager.OnNextTask -= UpdateBar;
                bootstrapManager.OnAllStepAdded -= SetTotalCount;
            }

            private void SetTotalCount(int totalCount)
            {
                bootstrapStepsCount = totalCount;
                LoadingSlider.maxValue = totalCount;
            }

            float lastSliderValue;
            public void OnLoadProgressChanged(float value)
            {
                // The effect restarts only when the value has moved more than 0.005 since the last
                // restart.
                if (BloodDrop != null && Mathf.Abs(value - lastSliderValue) > 0.005f)
                {
                    lastSliderValue = value;
                    BloodDrop.Stop();
                    BloodDrop.Play();

                    // The drop is kept from moving past the slider's end on the x axis.
                    if (BloodDrop.transform.position.x > EndOfSliderBar.position.x)
                    {
                        Vector3 pos = BloodDrop.transform.position;
                        pos.x = EndOfSliderBar.position.x;
                        BloodDrop.transform.position = pos;
                    }
                }
            }
        }
    }
}

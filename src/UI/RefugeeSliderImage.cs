/*
 * Swaps a UI image's sprite according to a 0 to 1 value, using percent thresholds.
 */
using UnityEngine;

namespace Obbenor.Game.UI
{
	public class RefugeeSliderImage : MonoBehaviour {

		#region Define
		[System.Serializable]
		public struct ColorStage
		{
			public float Percent;
			public Color ColorValue;
		}
		[System.Serializable]
		public struct ImageStage
		{
			public float Percent;
			public Sprite SpriteImage;
		}
		#endregion
		#region Properties
		public UnityEngine.UI.Image TargetImage;
		[SerializeField]
		[Tooltip("NOTE : Make sure descending order")]
		public ImageStage[] ImageStages;

		/// <summary>
		/// The value is scaled to a percent, and the first stage whose Percent is strictly below it
		/// wins. With stages 75, 50 and 0, a value of 0.6 gives 60, which selects the 50 stage.
		/// When no stage matches, the sprite is left unchanged.
		/// </summary>
		[ExecuteInEditMode]
		public void OnValueChanged(float percentageValue)
		{
			int currentStage = -1;
			Sprite currentImage = null;
			percentageValue *= 100;

			for (int i = 0; i < ImageStages.Length; ++i) {
				if (percentageValue > ImageStages [i].Percent) {
					//NOTE : Display the latest stage
					currentImage = ImageStages [i].SpriteImage;
					currentStage = i;
					break;
				}
			}

			if (currentStage >= 0) {
				TargetImage.sprite = currentImage;
			}
		}
		#endregion
	}
}

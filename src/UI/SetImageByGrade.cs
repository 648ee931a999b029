/*
 * Sets an Image's sprite to the one paired with a given grade in a serialized list; the first
 * matching entry wins, and an unlisted grade leaves the current sprite unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Data;
using System.Collections.Generic;

namespace Obbenor.Game.UI
{
	public class SetImageByGrade : MonoBehaviour 
	{
		[System.Serializable]
		public struct GradeImageItem
		{
			public GradeEnum Grade;
			public Sprite Image;
		}

		public Image ImageToControl;
		public List<GradeImageItem> RefugeeGradeSprites = new List<GradeImageItem>();

		public void SetImage(GradeEnum grade)
		{
			for (int i = 0;i < RefugeeGradeSprites.Count;i++)
			{
				if (RefugeeGradeSprites[i].Grade == grade)
				{
					ImageToControl.sprite = RefugeeGradeSprites[i].Image;
					return;
				}
			}
		}
	}
}

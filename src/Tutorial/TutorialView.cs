/*
 * Serves as the base for tutorial screens. Complete hides the view, changes the local user's
 * tutorial flags as the inspector lists say, and sends the whole updated list with
 * UpdateTutorialFlagsCommand.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;

namespace Obbenor.Game.Tutorial 
{
	public class TutorialView : MonoBehaviour 
	{

		private static Context context { get { return MainContext.Instance; } }
		private UserDataModel userDataModel { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
		private TutorialManager tutorialManager { get { return context.GetInstance<TutorialManager>(); } }
		
		public List<String> FlagsToAddOnComplete;
		public List<String> FlagsToRemoveOnComplete;

		/// <summary>
		/// Additions run before removals, so a flag in both lists ends up removed. Example: flags
		/// [A, B], add [C, A] and remove [B] give [A, C]. Nothing is sent when both lists are
		/// empty, and neither list may be null.
		/// </summary>
		public virtual void Complete()
		{
			this.gameObject.SetActive (false);
			if (FlagsToAddOnComplete.Count > 0 || FlagsToRemoveOnComplete.Count > 0)
			{
				for (int i = 0; i < FlagsToAddOnComplete.Count; i++)
				{
					if (!userDataModel.TutorialFlags.Contains(FlagsToAddOnComplete[i]))
					{
						userDataModel.TutorialFlags.Add(FlagsToAddOnComplete[i]);
					}
				}
				userDataModel.TutorialFlags.RemoveAll((string flag) => {
					return FlagsToRemoveOnComplete.Contains(flag);
				});
				var updateFlagsCommand = new UpdateTutorialFlagsCommand(userDataModel.TutorialFlags);
				updateFlagsCommand.Send();
			}
		}
	}
}

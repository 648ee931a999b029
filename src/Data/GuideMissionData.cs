/*
 * Holds the maximum number of guide mission slots and the list of guide missions. Each mission has
 * a main id, an id, an HQ level and a type. It also has a condition and a dependency, each a
 * Number with a Name, and text for its main, title, description and completion states. A required
 * currency and a reward list complete each mission.
 */
namespace Obbenor.Game.Data
{
	using System;
	using System.Collections.Generic;
	using Obbenor.Game.Core;

	public class GuideMissionDataComponent : StaticDataComponent
	{
		public int MaxMissionSlot = 0;
		public List<GuideMissionData> GuideMissionList;
	}

	[Serializable]
	public class GuideMissionData
	{
		public int MainId = 0;
		public int Id = 0;
		public int HQLevel = 0;

		public GuideMissionType MissionType;

		public GuideMissionCondition Condition;
		public GuideMissionCondition Dependency;

		public string MainMissionText;
		public string TitleText;
		public string DescriptionText;
		public string MainCompletionText;
		public string CompletionText;

		public bool ShowProgress = false;

		public CurrencyAmount RequiredCurrency;

		public List<CurrencyAmount> Reward;
	}

	[Serializable]
	public class GuideMissionCondition
	{
		public int Number = 0;
		public string Name;
	}
}

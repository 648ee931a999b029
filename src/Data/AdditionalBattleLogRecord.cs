/*
 * Carries extra battle-log data: a list of destroyed building entries and a throwing-zombie count,
 * both reset by the constructor.
 */
using System;
using System.Collections.Generic; 

namespace Obbenor.Game.Data
{
	public class AdditionalBattleLogRecord
	{
		public List<String> DestroyedBuildings;
		public int ThrowingZombiesCount;


		public AdditionalBattleLogRecord()
		{
			DestroyedBuildings = new List<string>();
			ThrowingZombiesCount = 0;

		}

	}
}

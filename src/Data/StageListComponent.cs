/*
 * Static data listing stages, each by name and the path of its file.
 */
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
	public class StageListComponent : StaticDataComponent
	{
		public List<StageFileData> Stages;
	}


	[Serializable]
	public class StageFileData
	{
		public string StageName;
		public string StageFilePath;
	}
}

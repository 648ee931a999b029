/*
 * Component that holds a builder tool type per object, defaulting to None.
 */
using Obbenor.Game.AI;
using UnityEngine;

namespace Obbenor.Game.Util
{
	public class BuilderTool : MonoBehaviour
	{
		public BuilderBehaviour.ToolType InstrumentType = BuilderBehaviour.ToolType.None;
	}
}

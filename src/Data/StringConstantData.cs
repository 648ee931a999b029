using System;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
	/// <summary>
	/// Fields left unset keep the placeholder name MyConstant and an empty Value.
	/// </summary>
	public class StringConstantData : StaticDataComponent
    {
        const string DefaultConstantName = "MyConstant";
		// Corresponds to the name of this component
		public string ConstantName = DefaultConstantName;
		// The word or phrase corresponding to the specified language
		// Defaults to English
		public string Value = String.Empty;
	}
}

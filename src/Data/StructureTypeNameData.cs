/*
 * Static data holding one type name for a structure entity.
 */
using Obbenor.Game.AI;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    public class StructureTypeNameData : StaticDataComponent
    {
        public string TypeName;
    }
}

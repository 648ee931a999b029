/*
 * A named boolean constant whose defaults are the name MyConstant and the value false.
 */
namespace Obbenor.Game.Data
{
    public class BoolConstantData : StaticDataComponent
    {
        private const string DefaultConstantName = "MyConstant";

        public string ConstantName = DefaultConstantName;
        public bool Value = false;
    }
}

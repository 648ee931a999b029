/*
 * A named integer constant whose defaults are the name MyConstant and the value 0.
 */
namespace Obbenor.Game.Data
{
    public class IntConstantData : StaticDataComponent
    {
        private const string DefaultConstantName = "MyConstant";

        public string ConstantName = DefaultConstantName;
        public int Value = 0;
    }
}

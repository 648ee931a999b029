/*
 * A named float constant whose defaults are the name MyConstant and the value 0.
 */
namespace Obbenor.Game.Data
{
    public class FloatConstantData : StaticDataComponent
    {
        private const string DefaultConstantName = "MyConstant";

        public string ConstantName = DefaultConstantName;
        public float Value = 0;
    }
}

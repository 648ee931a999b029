/*
 * A generic mutable pair whose two typed values are set and read through properties.
 */
namespace Obbenor.Game.Util {
    public class Tuple<Type1, Type2> {
        public Tuple() { }
        public Type1 Object1 { get; set; }
        public Type2 Object2 { get; set; }
    }
}

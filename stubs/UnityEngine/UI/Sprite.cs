// Stand-in for UnityEngine.Sprite: a named part of a texture; it keeps what it was made with.
namespace UnityEngine {
    public sealed class Sprite : Object {
        public Texture texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture texture, Rect rect, Vector2 pivot) {
            return new Sprite { texture = texture, rect = rect };
        }
    }
}

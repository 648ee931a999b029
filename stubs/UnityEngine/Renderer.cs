// Stand-in for UnityEngine's rendering types: Renderer, Material, Shader and textures keep what the
// callers set and read back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine {
    public class Material : Object {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) {
            shader = source.shader;
            name = source.name;
            foreach(KeyValuePair<string, object> p in source.properties)
                properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex_ST_Offset", Vector2.zero); } set { properties["_MainTex_ST_Offset"] = value; } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_ST_Scale", Vector2.one); } set { properties["_MainTex_ST_Scale"] = value; } }

        T Get<T>(string name, T fallback) {
            object v;
            return properties.TryGetValue(name, out v) ? (T)v : fallback;
        }
        /// <summary>
        /// This is true only for names set on this material or copied from its source, whereas
        /// Unity answers from the shader's properties.
        /// </summary>
        public bool HasProperty(string name) { return properties.ContainsKey(name); }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public int GetInt(string name) { return Get(name, 0); }
        public void SetInt(string name, int value) { properties[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
    }

    public class Shader : Object {
        /// <summary>
        /// Always gives a new shader, even for an unknown name, whereas Unity gives null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { DXT1, PVRTC_RGBA4 }

    public class Texture2D : Texture {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            this.width = width;
            this.height = height;
        }
    }

    public class Mesh : Object { }

    public class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
        // The filter's own mesh; assigning it sets the shared one too, as in Unity.
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component {
        Material sharedMaterialValue;
        Material materialInstance;
        Material[] sharedMaterialsValue;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Always false here, whereas Unity reports true while any camera sees the renderer.
        /// </summary>
        public bool isVisible { get { return false; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
        /// <summary>
        /// This is a zero-size box at the transform's position, not the world bounds of the drawn
        /// mesh that Unity gives.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public Material sharedMaterial {
            get { return sharedMaterialValue; }
            set { sharedMaterialValue = value; materialInstance = null; }
        }
        // The renderer's own copy of its material, made on first use.
        public Material material {
            get {
                if(materialInstance == null)
                    materialInstance = sharedMaterialValue != null ? new Material(sharedMaterialValue) : new Material((Shader)null);
                return materialInstance;
            }
            set { materialInstance = value; sharedMaterialValue = value; }
        }
        public Material[] sharedMaterials {
            get { return sharedMaterialsValue ?? (sharedMaterialValue == null ? new Material[0] : new[] { sharedMaterialValue }); }
            set { sharedMaterialsValue = value; }
        }
        public Material[] materials {
            // Once set, this gives back that same array uncopied, whereas Unity's getter gives the
            // renderer's own copies of the materials.
            get { return sharedMaterialsValue ?? new[] { material }; }
            set { sharedMaterialsValue = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer {
        public float widthMultiplier { get; set; } = 1f;
    }
}

// Stand-in for the Unity engine: Shader, Material and MaterialPropertyBlock. They keep the
// properties that are set and give them back; no shader runs.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

    // A shader stands for its name; Find hands out one per name.
    public sealed class Shader : Object {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static Shader() { StandIn.World.ResetStatics += shaders.Clear; }
        Shader(string name) { this.name = name; }
        /// <summary>
        /// Each name gets one shader, which later calls hand back, so a shader is returned for any
        /// name; Unity's Shader.Find gives null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) {
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader(name);
            return s;
        }
    }

    // Named values as a shader reads them: colours and vectors share one slot, as do ints and floats.
    internal sealed class PropertySheet {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public readonly HashSet<string> keywords = new HashSet<string>();

        public void Set(string name, object value) => values[name] = value;
        public T Get<T>(string name) => values.TryGetValue(name, out object v) ? (T)v : default;
        public void Clear() => values.Clear();
        public void CopyFrom(PropertySheet other) {
            foreach (var pair in other.values) values[pair.Key] = pair.Value;
            keywords.UnionWith(other.keywords);
        }
    }

    public class Material : Object {
        internal PropertySheet props = new PropertySheet();

        public Shader shader { get; set; }
        /// <summary>
        /// Fixed at one whatever the shader; in Unity it is the number of passes in the material's
        /// shader.
        /// </summary>
        public int passCount => 1;

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }

        public void SetFloat(string name, float value) => props.Set(name, value);
        public void SetInt(string name, int value) => props.Set(name, (float)value);
        public void SetColor(string name, Color value) => props.Set(name, (Vector4)value);
        public void SetVector(string name, Vector4 value) => props.Set(name, value);
        public void SetMatrix(string name, Matrix4x4 value) => props.Set(name, value);
        public void SetTexture(string name, Texture value) => props.Set(name, value);
        public void SetFloatArray(string name, float[] values) => props.Set(name, values.ToArray());
        public void SetVectorArray(string name, Vector4[] values) => props.Set(name, values.ToArray());
        public void SetMatrixArray(string name, Matrix4x4[] values) => props.Set(name, values.ToArray());
        /// <summary>
        /// The offset is kept under a key of its own, so GetVector of the texture's _ST vector does
        /// not see it; in Unity the offset is that vector's z and w.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 value) => props.Set(name + "_ST.offset", value);

        public float GetFloat(string name) => props.Get<float>(name);
        public int GetInt(string name) => (int)props.Get<float>(name);
        public Color GetColor(string name) => props.Get<Vector4>(name);
        public Vector4 GetVector(string name) => props.Get<Vector4>(name);
        public Matrix4x4 GetMatrix(string name) => props.Get<Matrix4x4>(name);
        public Texture GetTexture(string name) => props.Get<Texture>(name);
        public float[] GetFloatArray(string name) => props.Get<float[]>(name);
        public Vector4[] GetVectorArray(string name) => props.Get<Vector4[]>(name);
        public Matrix4x4[] GetMatrixArray(string name) => props.Get<Matrix4x4[]>(name);
        public Vector2 GetTextureOffset(string name) => props.Get<Vector2>(name + "_ST.offset");

        public void EnableKeyword(string keyword) => props.keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => props.keywords.Contains(keyword);

        // Drawing is the GPU's work: the pass is "set" and nothing is drawn.
        public bool SetPass(int pass) => pass >= 0 && pass < passCount;

        internal override Object CloneObject() {
            var copy = (Material)base.CloneObject();
            copy.props = new PropertySheet();
            copy.props.CopyFrom(props);
            return copy;
        }
    }

    // Per-renderer overrides; a renderer keeps a copy of the block it is given.
    public sealed class MaterialPropertyBlock {
        internal readonly PropertySheet props = new PropertySheet();

        public void SetFloat(string name, float value) => props.Set(name, value);
        public void SetColor(string name, Color value) => props.Set(name, (Vector4)value);
        public void SetVector(string name, Vector4 value) => props.Set(name, value);
        public void SetTexture(string name, Texture value) => props.Set(name, value);
        public void SetFloatArray(string name, float[] values) => props.Set(name, values.ToArray());

        public float GetFloat(string name) => props.Get<float>(name);
        public Vector4 GetVector(string name) => props.Get<Vector4>(name);
        public Color GetColor(string name) => props.Get<Vector4>(name);
        public Matrix4x4 GetMatrix(string name) => props.Get<Matrix4x4>(name);
        public Texture GetTexture(string name) => props.Get<Texture>(name);
        public float[] GetFloatArray(string name) => props.Get<float[]>(name);
        public void Clear() => props.Clear();
    }
}

// Stand-ins for Unity's materials, renderers, colliders and layers (Unity engine). Nothing is drawn:
// a material keeps its shader's property values, a renderer its material and enabled state.
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            name = shader != null ? shader.name : "Default-Material";
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f); }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float f) ? f : 0f; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
        public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
        public Vector2 GetTextureOffset(string name) { return offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero; }
        public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
        public Vector2 GetTextureScale(string name) { return scales.TryGetValue(name, out Vector2 v) ? v : Vector2.one; }

        /// <summary>Reads a .mat asset: {"shader": "Name", "colors": {"_Color": [r,g,b,a]}, "floats": {"_X": 1}}.</summary>
        internal static Material Read(JsonElement json)
        {
            var material = new Material(json.TryGetProperty("shader", out JsonElement s) ? Shader.Find(s.GetString()) : null);
            if (json.TryGetProperty("colors", out JsonElement cs))
            {
                foreach (JsonProperty c in cs.EnumerateObject()) material.SetColor(c.Name, (Color)AssetFiles.Convert(c.Value, typeof(Color), null));
            }
            if (json.TryGetProperty("floats", out JsonElement fs))
            {
                foreach (JsonProperty f in fs.EnumerateObject()) material.SetFloat(f.Name, f.Value.GetSingle());
            }
            return material;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material sharedMaterialField;
        [SerializeField] private bool enabledField = true;
        private bool instanced;

        public bool enabled { get { return enabledField; } set { enabledField = value; } }

        /// <summary>
        /// There is no setter here, while Unity's Renderer.sharedMaterial can also be assigned.
        /// </summary>
        public Material sharedMaterial { get { return sharedMaterialField; } }

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    // The copy keeps the source material's name, whereas Unity names the instanced
                    // material with " (Instance)" appended.
                    sharedMaterialField = sharedMaterialField != null ? new Material(sharedMaterialField) : new Material((Shader)null);
                    instanced = true;
                }
                return sharedMaterialField;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public struct LayerMask
    {
        private static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>The index of a built-in layer, -1 for an unknown name.</summary>
        public static int NameToLayer(string layerName)
        {
            // Only Unity's built-in layer names are known, so a layer added in the project's
            // settings gives -1 here, where Unity would return its index.
            return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(layerNames, layerName);
        }
    }

    public partial class RenderTexture
    {
        /// <summary>Host side: the material the last Blit drew this texture with (its shader is not run).</summary>
        public Material blitMaterial { get; internal set; }
    }

    public static partial class Graphics
    {
        /// <summary>Copies source into dest and records the material, whose _MainTex becomes source.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            if (mat != null)
            {
                mat.mainTexture = source;
            }
            Blit(source, dest);
            if (dest != null)
            {
                dest.blitMaterial = mat;
            }
        }
    }
}

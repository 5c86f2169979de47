// Stand-in for the Unity engine's assets: textures, sprites, materials, shaders, meshes, renderers and Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SystemLanguage
    {
        Chinese, English, French, German, Italian, Japanese, Korean, Polish, Portuguese, Russian, Spanish, Turkish,
        ChineseSimplified, ChineseTraditional, Unknown
    }

    public partial class Texture : Object
    {
        // The GPU-side pixels, bottom row first; kept even when the CPU copy is released.
        internal Color[] pixelData = new Color[0];
        internal int widthValue, heightValue;
        public int width => widthValue;
        public int height => heightValue;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;

        internal void Resize(int w, int h)
        {
            widthValue = w;
            heightValue = h;
            pixelData = new Color[w * h];
        }
    }

    public partial class Texture2D : Texture
    {
        private byte[] rawData;
        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; } = true;
        public int mipmapCount { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
        }

        private void CheckReadable()
        {
            if (!isReadable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
        }

        public Color[] GetPixels() { CheckReadable(); return (Color[])pixelData.Clone(); }
        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors.Length != pixelData.Length) throw new ArgumentException("Array size must be at least width*height.");
            Array.Copy(colors, pixelData, colors.Length);
        }
        /// <summary>
        /// Unity's GetPixel wraps or clamps out-of-range coordinates according to wrapMode; this
        /// stub always clamps, so Repeat is ignored.
        /// </summary>
        public Color GetPixel(int x, int y) { CheckReadable(); return pixelData[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color color) { CheckReadable(); if (x >= 0 && y >= 0 && x < width && y < height) pixelData[y * width + x] = color; }
        /// <summary>
        /// Unity uploads pending pixel writes to the GPU and rebuilds mipmaps here; in this stub
        /// pixel writes take effect at once and no mip levels are built, so a missing Apply goes
        /// unnoticed.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            CheckReadable();
            if (makeNoLongerReadable) isReadable = false;
        }
        public bool Reinitialize(int width, int height) { Resize(width, height); rawData = null; return true; }

        public void LoadRawTextureData(byte[] data)
        {
            CheckReadable();
            if (format != TextureFormat.RGBA32) { rawData = (byte[])data.Clone(); return; }
            if (data.Length < width * height * 4) throw new ArgumentException("Not enough data provided.");
            for (int i = 0; i < pixelData.Length; i++)
                pixelData[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }
        public byte[] GetRawTextureData()
        {
            CheckReadable();
            if (format != TextureFormat.RGBA32) return rawData == null ? new byte[0] : (byte[])rawData.Clone();
            var bytes = new byte[pixelData.Length * 4];
            for (int i = 0; i < pixelData.Length; i++)
            {
                Color32 c = pixelData[i];
                bytes[i * 4] = c.r; bytes[i * 4 + 1] = c.g; bytes[i * 4 + 2] = c.b; bytes[i * 4 + 3] = c.a;
            }
            return bytes;
        }

        // Marks the texture as block-compressed; the pixels stay as they are.
        public void Compress(bool highQuality) { CheckReadable(); format = TextureFormat.DXT5; }

        // Copies a rectangle of the active RenderTexture into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var from = RenderTexture.active ?? throw new InvalidOperationException("ReadPixels needs an active RenderTexture.");
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= from.width || sy >= from.height || dx >= width || dy >= height) continue;
                    pixelData[dy * width + dx] = from.pixelData[sy * from.width + sx];
                }
        }

        // Decodes PNG/JPG (and other formats StbImageSharp reads) into RGBA32 pixels.
        internal bool Decode(byte[] data, bool markNonReadable)
        {
            ImageResult image;
            // Unity replaces the texture with a small error image when the data cannot be decoded;
            // this stub returns false and leaves the size, format and pixels untouched.
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            Resize(image.Width, image.Height);
            format = TextureFormat.RGBA32;
            rawData = null;
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    pixelData[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            isReadable = !markNonReadable;
            return true;
        }
    }

    public static partial class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.Decode(data, markNonReadable);
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Decode(data, false);
    }

    public partial class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Resize(width, height);
            this.format = format;
        }
        /// <summary>
        /// Unity keeps a pool and may hand back a texture that was released earlier; this stub
        /// makes a new one on every call, and ReleaseTemporary destroys it outright.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
    }

    public static partial class Graphics
    {
        // Copies the source's pixels into the target, scaled by nearest sampling.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Unity's Blit also makes dest the active render target; this stub leaves
            // RenderTexture.active as it was, so a following ReadPixels still reads the old
            // target.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width, sy = y * source.height / dest.height;
                    int i = sy * source.width + sx;
                    dest.pixelData[y * dest.width + x] = i < source.pixelData.Length ? source.pixelData[i] : Color.clear;
                }
        }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        // In pixels from the rect's lower-left corner, as Unity gives it.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
    }

    public partial class Shader : Object
    {
        // A shader named like this among the live ones, else a new one of that name.
        public static Shader Find(string name) =>
            live.OfType<Shader>().FirstOrDefault(s => s.name == name) ?? new Shader { name = name };
    }

    public partial class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            textureScales = new Dictionary<string, Vector2>(source.textureScales);
            textureOffsets = new Dictionary<string, Vector2>(source.textureOffsets);
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            keywords = new HashSet<string>(source.keywords);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        // A property exists once it has been given a value.
        public bool HasProperty(string name) => textures.ContainsKey(name) || colors.ContainsKey(name) || floats.ContainsKey(name);
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public string[] GetTexturePropertyNames() => textures.Keys.ToArray();
        public Vector2 GetTextureScale(string name) => textureScales.TryGetValue(name, out var v) ? v : Vector2.one;
        public void SetTextureScale(string name, Vector2 value) => textureScales[name] = value;
        public Vector2 GetTextureOffset(string name) => textureOffsets.TryGetValue(name, out var v) ? v : Vector2.zero;
        public void SetTextureOffset(string name, Vector2 value) => textureOffsets[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : new Color(0f, 0f, 0f, 0f);
        public void SetColor(string name, Color value) => colors[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public partial class Mesh : Object
    {
        private Vector3[] verticesValue = new Vector3[0];
        private int[] trianglesValue = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public bool isReadable { get; private set; } = true;

        public Vector3[] vertices { get => (Vector3[])verticesValue.Clone(); set => verticesValue = (Vector3[])value.Clone(); }
        public int vertexCount => verticesValue.Length;
        /// <summary>
        /// Unity meshes can hold several submeshes; here the count is always 1, and GetIndexCount
        /// ignores its argument.
        /// </summary>
        public int subMeshCount => 1;
        public int[] triangles
        {
            get => (int[])trianglesValue.Clone();
            set
            {
                // Unity also rejects an index count that is not a multiple of three; this stub
                // accepts it, and RecalculateTangents then skips the leftover indices.
                if (value.Any(i => i < 0 || i >= verticesValue.Length || indexFormat == IndexFormat.UInt16 && i > 65535))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                trianglesValue = (int[])value.Clone();
            }
        }
        public uint GetIndexCount(int submesh) => (uint)trianglesValue.Length;

        public void RecalculateBounds()
        {
            if (verticesValue.Length == 0) { bounds = new Bounds(); return; }
            var result = new Bounds(verticesValue[0], Vector3.zero);
            foreach (var v in verticesValue) result.Encapsulate(v);
            bounds = result;
        }

        // Per-vertex tangents from the UV directions of the triangles that use each vertex.
        public void RecalculateTangents()
        {
            var sums = new Vector3[verticesValue.Length];
            for (int t = 0; t + 2 < trianglesValue.Length && uv.Length == verticesValue.Length; t += 3)
            {
                int a = trianglesValue[t], b = trianglesValue[t + 1], c = trianglesValue[t + 2];
                Vector3 e1 = verticesValue[b] - verticesValue[a], e2 = verticesValue[c] - verticesValue[a];
                Vector2 d1 = uv[b] - uv[a], d2 = uv[c] - uv[a];
                float det = d1.x * d2.y - d2.x * d1.y;
                if (Math.Abs(det) < 1e-12f) continue;
                var tangent = (e1 * d2.y - e2 * d1.y) / det;
                sums[a] += tangent; sums[b] += tangent; sums[c] += tangent;
            }
            var result = new Vector4[verticesValue.Length];
            for (int i = 0; i < result.Length; i++)
            {
                var n = i < normals.Length ? normals[i] : Vector3.zero;
                var t = (sums[i] - n * Vector3.Dot(n, sums[i])).normalized;
                // Unity sets w to 1 or -1 from the handedness of the UV basis; this stub always
                // writes 1, so mirrored UVs get the wrong bitangent sign.
                result[i] = new Vector4(t.x, t.y, t.z, 1f);
            }
            tangents = result;
        }

        /// <summary>
        /// After Unity releases the CPU copy, reading vertices or triangles fails; this stub keeps
        /// the data and only clears isReadable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }
    }

    public partial class Renderer : Component
    {
        private Material[] materialsValue = new Material[0];
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        // Unity hands out a copy of the array; assigning replaces it.
        public Material[] sharedMaterials { get => (Material[])materialsValue.Clone(); set => materialsValue = (Material[])value.Clone(); }
        public Material sharedMaterial
        {
            get => materialsValue.Length > 0 ? materialsValue[0] : null;
            set { if (materialsValue.Length == 0) materialsValue = new Material[1]; materialsValue[0] = value; }
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public static partial class Resources
    {
        // Every live object of the type: scene objects, inactive ones and assets alike.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().Where(o => !o.destroyed).ToArray();
    }

    public partial class Canvas : Behaviour
    {
        // The outermost Canvas above this one (or this one).
        public Canvas rootCanvas
        {
            get
            {
                Canvas result = this;
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c) result = c;
                return result;
            }
        }

        // Rebuilds the mesh of every active, enabled Graphic.
        public static void ForceUpdateCanvases()
        {
            foreach (var graphic in Object.live.OfType<UI.Graphic>().ToArray())
                if (!graphic.destroyed && graphic.isActiveAndEnabled) graphic.RebuildMesh();
        }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.VFX
{
    public partial class VisualEffectAsset : UnityEngine.Object { }

    // Keeps the exposed properties by name; the simulation itself is only a playing flag.
    public partial class VisualEffect : UnityEngine.Behaviour
    {
        private readonly System.Collections.Generic.Dictionary<string, object> properties = new System.Collections.Generic.Dictionary<string, object>();
        public VisualEffectAsset visualEffectAsset { get; set; }
        public bool pause { get; set; }
        public float playRate { get; set; } = 1f;
        public bool playing { get; private set; }

        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void Reinit() => playing = true;
        public bool HasGradient(string name) => properties.TryGetValue(name, out var v) && v is UnityEngine.Gradient;
        public void SetGradient(string name, UnityEngine.Gradient gradient) => properties[name] = gradient;
        public UnityEngine.Gradient GetGradient(string name) => properties.TryGetValue(name, out var v) ? v as UnityEngine.Gradient : null;
        /// <summary>
        /// Unity's Has methods check the asset's exposed properties; here a name counts only after
        /// a Set call of the same type, and Set accepts any name.
        /// </summary>
        public bool HasFloat(string name) => properties.TryGetValue(name, out var v) && v is float;
        public void SetFloat(string name, float f) => properties[name] = f;
        public float GetFloat(string name) => properties.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public bool HasVector2(string name) => properties.TryGetValue(name, out var v) && v is Vector2;
        public void SetVector2(string name, Vector2 v) => properties[name] = v;
        public Vector2 GetVector2(string name) => properties.TryGetValue(name, out var v) && v is Vector2 vec ? vec : Vector2.zero;
    }
}

/*
 * Loads replacement textures for a given palette from gzip files listed in a tab-separated
 * manifest next to the plugin assembly, falling back to the game's own texture whenever none
 * applies. The manifest is read once into a map from a "palette|name|WxH" key to a file name. Get
 * builds that key from the source texture, decodes the matching file into a mipmapped DXT5 texture
 * after checking its header, size and length, and caches whatever it returns. That includes the
 * original texture when no replacement is used, so each key is logged and decoded at most once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace Obmevik.ExpandedPostgame
{
    internal static class PackagedTextures
    {
        /// <summary>
        /// Textures live in assets/textures beside the plugin's DLL, so the folder moves with the
        /// installed assembly.
        /// </summary>
        private static readonly string folder = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "assets", "textures");
        private static readonly Dictionary<string, string> files = new Dictionary<string, string>();
        private static readonly Dictionary<string, Texture> loaded = new Dictionary<string, Texture>();
        /// <summary>
        /// Set on the first call so the manifest is read at most once, even when it is missing.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// The key pairs palette, texture name and size, so the same texture name at another size
        /// or in another palette gets its own entry, e.g. "winter|Grass|512x512".
        /// </summary>
        private static string Key(string palette, string name, int width, int height)
        {
            return palette + "|" + name + "|" + width.ToString() + "x" + height.ToString();
        }

        private static void Initialize()
        {
            if (initialized) return;
            // The flag is set before reading, so if parsing throws partway the manifest is not
            // read again and only the entries parsed so far stay in the map.
            initialized = true;
            string manifestPath = Path.Combine(folder, "manifest.tsv");
            if (!File.Exists(manifestPath)) { Plugin.Instance.Log("Packaged textures missing; using original game textures."); return; }
            foreach (string line in File.ReadAllLines(manifestPath))
            {
                // Each line holds five tab-separated fields: palette, Base64 of the UTF-8 texture
                // name, width, height and the compressed file name. Lines with any other field
                // count are skipped, and a later line with the same key replaces an earlier one.
                string[] fields = line.Split('\t');
                if (fields.Length != 5) continue;
                string name = Encoding.UTF8.GetString(Convert.FromBase64String(fields[1]));
                files[Key(fields[0], name, int.Parse(fields[2]), int.Parse(fields[3]))] = fields[4];
            }
        }

        /// <summary>
        /// The source texture is both the lookup key and the fallback. Every path, including
        /// failures, stores its result in loaded, so a bad file is not retried on later calls.
        /// </summary>
        internal static Texture Get(Texture source, string palette)
        {
            Initialize();
            string key = Key(palette, source.name, source.width, source.height);
            if (loaded.TryGetValue(key, out Texture cached)) return cached;
            Texture2D result = null;
            try
            {
                string compressedFile;
                if (!files.TryGetValue(key, out compressedFile))
                {
                    Plugin.Instance.Log("No packaged texture for " + source.name + " (" + palette + "); keeping original.");
                    return loaded[key] = source;
                }
                // A file name of "-" in the manifest means this texture is deliberately left as
                // the original.
                if (compressedFile == "-") return loaded[key] = source;
                using (FileStream input = File.OpenRead(Path.Combine(folder, compressedFile)))
                using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
                using (BinaryReader reader = new BinaryReader(gzip))
                {
                    // The decompressed stream must start with a fixed four-byte ASCII tag,
                    // followed by width, height and mip count as Int32 values.
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "EPT1") throw new InvalidDataException("Invalid texture header");
                    int width = reader.ReadInt32(), height = reader.ReadInt32(), mipCount = reader.ReadInt32();
                    // The stored size must match the source exactly, since the cache key assumes
                    // the replacement has the same dimensions.
                    if (width != source.width || height != source.height || mipCount < 1 || mipCount > 16)
                        throw new InvalidDataException("Texture dimensions mismatch");
                    int expectedLength = 0;
                    int mipWidth = width, mipHeight = height, counted = 0;
                    // Adds up the DXT5 size of every mip level down to 1x1, at 16 bytes per 4x4
                    // block. For 8x4: 32 + 16 (4x2) + 16 (2x1) + 16 (1x1) = 80 bytes over 4
                    // levels. The checked addition turns overflow into an exception, which the
                    // catch turns into the fallback.
                    while (true)
                    {
                        expectedLength = checked(expectedLength + Math.Max(1, (mipWidth + 3) / 4) * Math.Max(1, (mipHeight + 3) / 4) * 16);
                        counted++;
                        if (mipWidth == 1 && mipHeight == 1) break;
                        mipWidth = Math.Max(1, mipWidth / 2); mipHeight = Math.Max(1, mipHeight / 2);
                    }
                    if (mipCount != counted) throw new InvalidDataException("Incomplete mip chain");
                    byte[] bytes = reader.ReadBytes(expectedLength);
                    // A short read or any byte left after the expected data both count as a bad
                    // file.
                    if (bytes.Length != expectedLength || reader.Read() != -1)
                        throw new InvalidDataException("Texture data length mismatch");
                    result = new Texture2D(width, height, TextureFormat.DXT5, true);
                    result.LoadRawTextureData(bytes);
                    // No mip regeneration, since every level came from the file. The CPU-side copy
                    // is released once the texture is uploaded.
                    result.Apply(false, true);
                    result.wrapMode = source.wrapMode; result.filterMode = source.filterMode; result.anisoLevel = source.anisoLevel;
                    result.name = source.name + " " + palette;
                    return loaded[key] = result;
                }
            }
            catch (Exception exception)
            {
                // Destroys a texture that was created but failed partway, so it does not linger
                // before the original is returned instead.
                if (result != null) UnityEngine.Object.Destroy(result);
                Plugin.Instance.Log("Packaged texture unavailable for " + source.name + ": " + exception.Message);
                return loaded[key] = source;
            }
        }
    }
}

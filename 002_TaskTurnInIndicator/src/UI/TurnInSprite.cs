/*
 * Loads the two icon images from PNG files embedded in the plugin assembly and turns them into
 * sprites on first use. Each result is kept by file name for the rest of the session. A missing or
 * undecodable image is logged once and yields null, and the icon builders then build no icon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using TaskTurnInIndicator.Logging;
using UnityEngine;

namespace TaskTurnInIndicator.UI
{
    internal static class TurnInSprite
    {
        private static readonly Dictionary<string, Sprite> Loaded = new Dictionary<string, Sprite>();

        /// <summary>
        /// The icon shown on trader task rows.
        /// </summary>
        internal static Sprite TaskRow
        {
            get { return Get("status-handover.png"); }
        }

        /// <summary>
        /// The icon shown on trader portraits.
        /// </summary>
        internal static Sprite TraderPortrait
        {
            get { return Get("traders-cards-handover.png"); }
        }

        private static Sprite Get(string fileName)
        {
            if (Loaded.TryGetValue(fileName, out Sprite sprite))
            {
                return sprite;
            }

            sprite = Load(fileName);
            // Null results are cached too, so a failed load is neither retried nor logged again.
            Loaded[fileName] = sprite;
            return sprite;
        }

        private static Sprite Load(string fileName)
        {
            try
            {
                // The resource looked up is the literal prefix plus the file name; an image
                // embedded under any other name is reported as missing.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TaskTurnInIndicator." + fileName))
                {
                    if (stream == null)
                    {
                        TurnInLog.Warn($"The turn-in icon '{fileName}' is missing from the plugin; it won't be shown.");
                        return null;
                    }

                    var bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);

                    // The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG's
                    // own dimensions.
                    var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
                    {
                        name = $"{nameof(TaskTurnInIndicator)} {fileName}",
                        filterMode = FilterMode.Bilinear,
                        wrapMode = TextureWrapMode.Clamp,
                    };
                    // Passing true marks the texture non-readable after upload, freeing its
                    // CPU-side copy of the pixels.
                    if (!texture.LoadImage(bytes, true))
                    {
                        TurnInLog.Warn($"The turn-in icon '{fileName}' could not be decoded; it won't be shown.");
                        return null;
                    }

                    // The sprite covers the whole texture, with a centred pivot and 100 pixels per
                    // unit.
                    Sprite sprite = Sprite.Create(
                        texture,
                        new Rect(0f, 0f, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f),
                        pixelsPerUnit: 100f);
                    sprite.name = Path.GetFileNameWithoutExtension(fileName);
                    return sprite;
                }
            }
            catch (Exception ex)
            {
                TurnInLog.Error($"Failed to load the turn-in icon '{fileName}'", ex);
                return null;
            }
        }
    }
}

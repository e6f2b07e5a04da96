/*
 * Extends a popup colour picker so that its palettes come from small JSON files in the local
 * folder, with nine built-in palettes as a fallback, and so that certain colours get fixed display
 * names. Construction clears the control's palettes and reads Palettes.valmemex for the names of
 * palettes marked visible. It adds each name in file order: a built-in palette when the name
 * matches, otherwise one loaded from Palettes\<name>.valmemex, which may also request a derived
 * gradient palette added right after it. Any failure or an empty result replaces everything with
 * the first three built-in palettes, and the selected colour becomes the first colour of the first
 * non-empty palette.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using DevExpress.Xpf.Editors;

namespace ZaltaLix.Controls
{
    public class VALMEMEXPopupColorEdit : PopupColorEdit
    {
        /// <summary>
        /// Supplies the two reference colours that the naming handler reads on every call.
        /// </summary>
        TrimbleShim shim;
        /// <summary>
        /// Cap of 1,048,576 bytes for any settings or palette file. A file of exactly this size is
        /// still read, and anything larger is treated as unreadable.
        /// </summary>
        const long MaxPaletteFileSizeBytes = 1024L * 1024L;

        /// <summary>
        /// Palettes are built first, then the naming handler is attached, then the shim is created.
        /// The handler is the only member shown that uses the shim.
        /// </summary>
        public VALMEMEXPopupColorEdit() : base()
        {
            InitializeCustomPalettes();

            this.GetColorName += VALMEMEXGetColorName;

            shim = new TrimbleShim();
        }

        /// <summary>
        /// Compares all four channels against each candidate in turn, and the first match wins, so
        /// the order of the branches matters. A colour that matches nothing leaves ColorName as it
        /// was. For example, opaque (255,165,42,42) is named "Brown" unless the by-layer colour has
        /// those same channels, in which case the by-layer name is used.
        /// </summary>
        private void VALMEMEXGetColorName(object sender, GetColorNameEventArgs eArgs)
        {
            // Read on every event, so names follow whatever the shim reports at that moment rather
            // than a value captured once.
            System.Drawing.Color byLayerColor = shim.ByLayerColor;
            System.Drawing.Color byBlockColor = shim.ByBlockColor;

            // =By Layer
            if (eArgs.Color.A == byLayerColor.A
                && eArgs.Color.R == byLayerColor.R
                && eArgs.Color.G == byLayerColor.G
                && eArgs.Color.B == byLayerColor.B)
                eArgs.ColorName = byLayerColor.Name;

            // = By Block -> Which is black
            else if (eArgs.Color.A == 0
                && eArgs.Color.R == 0
                && eArgs.Color.G == 0
                && eArgs.Color.B == 0)
                eArgs.ColorName = byBlockColor.Name;

            // = By Block
            else if (eArgs.Color.A == byBlockColor.A
                && eArgs.Color.R == byBlockColor.R
                && eArgs.Color.G == byBlockColor.G
                && eArgs.Color.B == byBlockColor.B)
                eArgs.ColorName = byBlockColor.Name;

            // = Brown
            else if (eArgs.Color.A == 255 && eArgs.Color.R == 165 && eArgs.Color.G == 42 && eArgs.Color.B == 42)
                eArgs.ColorName = "Brown";

            // = Magenta
            else if (eArgs.Color.A == 255 && eArgs.Color.R == 255 && eArgs.Color.G == 0 && eArgs.Color.B == 255)
                eArgs.ColorName = "Magenta";

            // = Green
            else if (eArgs.Color.A == 255 && eArgs.Color.R == 0 && eArgs.Color.G == 255 && eArgs.Color.B == 0)
                eArgs.ColorName = "Green";

            // = Medium Green
            else if (eArgs.Color.A == 255 && eArgs.Color.R == 0 && eArgs.Color.G == 128 && eArgs.Color.B == 0)
                eArgs.ColorName = "Medium Green";

            // = Aquamarine
            else if (eArgs.Color.A == 255 && eArgs.Color.R == 127 && eArgs.Color.G == 255 && eArgs.Color.B == 212)
                eArgs.ColorName = "Aquamarine";

            // = Cyan
            else if (eArgs.Color.A == 255 && eArgs.Color.R == 0 && eArgs.Color.G == 255 && eArgs.Color.B == 255)
                eArgs.ColorName = "Cyan";
        }

        /// <summary>
        /// Called once from the constructor. The default palette list is built before the try block
        /// so that the catch can still fall back to it.
        /// </summary>
        private void InitializeCustomPalettes()
        {
            InitializePaletteCollection();
            // Removes whatever palettes the collection already holds, so only the palettes added
            // below are shown.
            Palettes.Clear();

            // Re-do what we're doing so that we don't include every default, also use the default colors we want
            // regardless of palette settings to establish each color we want shown by default
            ColumnCount = 11;
            ShowDefaultColorButton = false;
            ShowNoColorButton = false;
            ShowMoreColorsButton = false;
            ShowAlphaChannel = false;
            // Starting colour. It stays in place only if no palette added below has any colour.
            this.Color = System.Windows.Media.Colors.White;

            List<CustomPalette> defaultPalettes = createDefaultPalettes();

            try
            {
                string localFolder = FileUtilities.GetLocalFolder();
                // The visibility settings file sits directly in the local folder. Custom palette
                // files sit in its Palettes subfolder.
                string visibleSettingsFile = Path.Combine(localFolder, "Palettes.valmemex");

                List<string> visiblePaletteNames;
                // A missing, oversized or malformed settings file means the three default palettes
                // are used and nothing further is read.
                if (!TryReadVisiblePaletteNames(visibleSettingsFile, out visiblePaletteNames))
                {
                    AddDefaultPalettes(defaultPalettes);
                    return;
                }

                // Palettes appear in the order the names appear in the file. A name listed twice
                // is added twice, because nothing here checks for duplicates.
                foreach (string paletteName in visiblePaletteNames)
                {
                    CustomPalette customPalette;
                    List<System.Windows.Media.Color> customColors;
                    bool buildGradientPalette;

                    // Built-in names are checked first, so a custom file that shares a built-in
                    // palette's name is never loaded.
                    if (TryAddDefaultPalette(defaultPalettes, paletteName))
                        continue;

                    // A custom palette that cannot be found or parsed is skipped silently, and the
                    // remaining names are still processed.
                    if (!TryLoadCustomPalette(localFolder, paletteName, out customPalette, out customColors, out buildGradientPalette))
                        continue;

                    Palettes.Add(customPalette);

                    // The gradient is added directly after its source palette. It is skipped when
                    // no colour rows parsed, because there would be nothing to derive it from.
                    if (buildGradientPalette && customColors.Count > 0)
                        buildGradient(customColors);
                }

                // Reached with nothing added when the file has no visibility property, lists no
                // visible names, or names only palettes that all failed to load.
                if (Palettes.Count == 0)
                {
                    AddDefaultPalettes(defaultPalettes);
                    return;
                }

                // The selected colour comes from the palettes actually loaded, for example the
                // first colour of the first custom palette.
                SetColorFromFirstAvailablePalette();
            }
            catch
            {
                // No errors for this. If it fails, the local folder may not exist. 
                // We'll just skip the checks
                Palettes.Clear();
                // Any exception, even one thrown after some palettes were added, discards the
                // partial result and falls back to the defaults.
                AddDefaultPalettes(defaultPalettes);
            }
        }

        /// <summary>
        /// Expects {"defaultPaletteVisibility": [["Name", true], ...]}. Returns false when the file
        /// is unreadable, is not a JSON object, or holds a non-array property; in each of those
        /// cases the list is empty.
        /// </summary>
        private bool TryReadVisiblePaletteNames(String palettesFile, out List<String> visiblePaletteNames)
        {
            visiblePaletteNames = new List<String>();

            try
            {
                String json;
                if (!TryReadPaletteFile(palettesFile, out json))
                    return false;

                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    JsonElement root = document.RootElement;
                    if (root.ValueKind != JsonValueKind.Object)
                        return false;

                    JsonElement paletteVisibility;
                    // A missing property still counts as success, returning an empty list. The
                    // caller then ends with no palettes and falls back to the defaults.
                    if (!root.TryGetProperty("defaultPaletteVisibility", out paletteVisibility))
                        return true;

                    if (paletteVisibility.ValueKind != JsonValueKind.Array)
                        return false;

                    foreach (JsonElement row in paletteVisibility.EnumerateArray())
                    {
                        // Rows that are not arrays or have fewer than two elements are ignored.
                        // Any elements after the second are ignored too.
                        if (row.ValueKind != JsonValueKind.Array || row.GetArrayLength() < 2)
                            continue;

                        JsonElement key = row[0];
                        JsonElement value = row[1];

                        if (key.ValueKind != JsonValueKind.String)
                            continue;

                        // Only real JSON booleans count. A string such as "true" skips the row.
                        // For example, [["Greyscale", true], ["Mine", false], ["x"]] yields just
                        // ["Greyscale"].
                        if (value.ValueKind != JsonValueKind.True && value.ValueKind != JsonValueKind.False)
                            continue;

                        if (!value.GetBoolean())
                            continue;

                        String paletteKey = key.GetString();
                        // Blank or whitespace-only names are dropped here and so never reach the
                        // lookups.
                        if (!String.IsNullOrWhiteSpace(paletteKey))
                            visiblePaletteNames.Add(paletteKey);
                    }

                    return true;
                }
            }
            catch
            {
                visiblePaletteNames = new List<String>();
                return false;
            }
        }

        /// <summary>
        /// Matches names exactly and case-sensitively, and adds only the first built-in palette
        /// with that name. Returns false for a blank name or one with no match, so the caller then
        /// tries a custom file.
        /// </summary>
        private bool TryAddDefaultPalette(List<CustomPalette> defaultPalettes, String paletteName)
        {
            if (String.IsNullOrWhiteSpace(paletteName))
                return false;

            foreach (CustomPalette defaultPalette in defaultPalettes)
            {
                if (defaultPalette.Name != paletteName)
                    continue;

                Palettes.Add(defaultPalette);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs Palettes\&lt;name&gt;.valmemex under the local folder, holding a "colors" array
        /// and an optional boolean "_gradient". Colour rows that fail to parse are dropped
        /// silently, so a file with only bad rows still yields an empty palette and returns true.
        /// On any failure all outputs are reset, and the method returns false.
        /// </summary>
        private bool TryLoadCustomPalette(String folder, String paletteName, out CustomPalette palette, out List<System.Windows.Media.Color> colors, out bool buildGradientPalette)
        {
            palette = null;
            colors = new List<System.Windows.Media.Color>();
            buildGradientPalette = false;

            try
            {
                String paletteFile;
                // Rejects names that could point outside the Palettes folder before any file
                // access happens.
                if (!TryGetCustomPaletteFilePath(folder, paletteName, out paletteFile))
                    return false;

                String json;
                if (!TryReadPaletteFile(paletteFile, out json))
                    return false;

                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    JsonElement root = document.RootElement;
                    if (root.ValueKind != JsonValueKind.Object)
                        return false;

                    JsonElement customColors;
                    if (!root.TryGetProperty("colors", out customColors) || customColors.ValueKind != JsonValueKind.Array)
                        return false;

                    // Rows that do not parse are dropped, so the palette keeps only the valid
                    // colours, in file order.
                    foreach (JsonElement colorRow in customColors.EnumerateArray())
                    {
                        System.Windows.Media.Color customColor;
                        if (TryReadColor(colorRow, out customColor))
                            colors.Add(customColor);
                    }

                    JsonElement gradientElement;
                    // A "_gradient" value that is not a JSON boolean is ignored, leaving the
                    // gradient off.
                    if (root.TryGetProperty("_gradient", out gradientElement)
                        && (gradientElement.ValueKind == JsonValueKind.True || gradientElement.ValueKind == JsonValueKind.False))
                    {
                        buildGradientPalette = gradientElement.GetBoolean();
                    }
                }

                // The palette is named after the entry in the settings file, not after anything
                // inside the palette file.
                palette = new CustomPalette(paletteName, colors);
                return true;
            }
            catch
            {
                palette = null;
                colors = new List<System.Windows.Media.Color>();
                buildGradientPalette = false;
                return false;
            }
        }

        /// <summary>
        /// Returns false for a blank path, a missing file, or one over the size cap. Read errors
        /// such as denied access, or the file vanishing between the check and the read, are caught
        /// and also return false.
        /// </summary>
        private bool TryReadPaletteFile(String path, out String json)
        {
            json = null;

            try
            {
                if (String.IsNullOrWhiteSpace(path))
                    return false;

                FileInfo fileInfo = new FileInfo(path);
                // Length is the size on disk in bytes, so the cap limits bytes rather than decoded
                // characters.
                if (!fileInfo.Exists || fileInfo.Length > MaxPaletteFileSizeBytes)
                    return false;

                json = File.ReadAllText(fileInfo.FullName);
                return true;
            }
            catch
            {
                json = null;
                return false;
            }
        }

        /// <summary>
        /// Builds &lt;folder&gt;\Palettes\&lt;name&gt;.valmemex and returns it only if its resolved
        /// full path still lies inside the Palettes directory.
        /// </summary>
        private bool TryGetCustomPaletteFilePath(String folder, String paletteName, out String paletteFile)
        {
            paletteFile = null;

            if (String.IsNullOrWhiteSpace(folder) || String.IsNullOrWhiteSpace(paletteName))
                return false;

            // Invalid file-name characters include the directory separators, so a name such as
            // "a\b" is rejected at this point.
            if (paletteName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;

            try
            {
                String paletteDirectory = Path.Combine(folder, "Palettes");
                String candidatePaletteFile = Path.Combine(paletteDirectory, paletteName + ".valmemex");

                // Trailing separators are trimmed so the prefix below ends in exactly one
                // separator.
                String paletteDirectoryFull = Path.GetFullPath(paletteDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // The separator is appended so that a sibling directory whose name merely starts
                // with "Palettes", such as "Palettes2", does not pass the check. With folder C:\L,
                // the prefix is C:\L\Palettes\ and C:\L\Palettes\Mine.valmemex passes.
                String allowedPrefix = paletteDirectoryFull + Path.DirectorySeparatorChar;
                String candidateFullPath = Path.GetFullPath(candidatePaletteFile);

                // Compared ignoring case, since the same directory can be written with different
                // letter case.
                if (!candidateFullPath.StartsWith(allowedPrefix, StringComparison.OrdinalIgnoreCase))
                    return false;

                paletteFile = candidateFullPath;
                return true;
            }
            catch
            {
                paletteFile = null;
                return false;
            }
        }

        /// <summary>
        /// Each row must be an object with a string "color" property. Other properties are ignored,
        /// and anything else returns false with Transparent as the output.
        /// </summary>
        private bool TryReadColor(JsonElement row, out System.Windows.Media.Color color)
        {
            color = System.Windows.Media.Colors.Transparent;

            if (row.ValueKind != JsonValueKind.Object)
                return false;

            JsonElement colorElement;
            if (!row.TryGetProperty("color", out colorElement) || colorElement.ValueKind != JsonValueKind.String)
                return false;

            return TryParseArgbHexColor(colorElement.GetString(), out color);
        }

        /// <summary>
        /// Accepts only "#AARRGGBB", with alpha first. For example, "#80FF0000" gives A=128, R=255,
        /// G=0, B=0. The six-digit "#RRGGBB" form fails the length check.
        /// </summary>
        private bool TryParseArgbHexColor(String hex, out System.Windows.Media.Color color)
        {
            color = System.Windows.Media.Colors.Transparent;

            if (hex == null || hex.Length != 9 || hex[0] != '#')
                return false;

            byte a, r, g, b;
            // All four pairs must parse. A single bad pair rejects the whole colour, and the
            // output stays Transparent.
            if (!byte.TryParse(hex.Substring(1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out a)
                || !byte.TryParse(hex.Substring(3, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out r)
                || !byte.TryParse(hex.Substring(5, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out g)
                || !byte.TryParse(hex.Substring(7, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b))
            {
                return false;
            }

            color = System.Windows.Media.Color.FromArgb(a, r, g, b);
            return true;
        }

        /// <summary>
        /// Only the first three built-in palettes are shown by default (TBC, Greyscale and
        /// VALMEMEX), so the order in createDefaultPalettes decides which ones these are.
        /// </summary>
        private void AddDefaultPalettes(List<CustomPalette> defaultPalettes)
        {
            Palettes.Clear();

            // Math.Min guards against a list shorter than three. An empty list adds nothing and
            // leaves the colour White.
            int paletteCount = Math.Min(3, defaultPalettes.Count);
            for (int i = 0; i < paletteCount; i++)
                Palettes.Add(defaultPalettes[i]);

            SetColorFromFirstAvailablePalette();
        }

        /// <summary>
        /// Picks the first colour of the first palette that has any colours, skipping empty ones.
        /// If every palette is empty, or there are none, the colour falls back to White.
        /// </summary>
        private void SetColorFromFirstAvailablePalette()
        {
            foreach (CustomPalette palette in Palettes)
            {
                if (palette.Colors.Count > 0)
                {
                    this.Color = palette.Colors[0];
                    return;
                }
            }

            this.Color = System.Windows.Media.Colors.White;
        }

        /// <summary>
        /// Scales each channel toward black by factor, truncating toward zero; with 0.9, R=200
        /// becomes 180. Alpha is not carried over, because FromRgb always yields an opaque colour.
        /// The clamp keeps factors outside 0..1 within byte range.
        /// </summary>
        private System.Windows.Media.Color darkenColor(System.Windows.Media.Color color, float factor)
        {
            float r = color.R * factor;
            float g = color.G * factor;
            float b = color.B * factor;

            byte x = (byte)Math.Min(255, Math.Max(0, (int)r));
            byte y = (byte)Math.Min(255, Math.Max(0, (int)g));
            byte z = (byte)Math.Min(255, Math.Max(0, (int)b));

            return System.Windows.Media.Color.FromRgb(x, y, z);
        }


        /// <summary>
        /// Moves each channel the given fraction of the way toward 255. With 0.6, R=100 becomes 100
        /// + 155 × 0.6 = 193, and 255 stays 255. The result is opaque regardless of the source
        /// alpha.
        /// </summary>
        private System.Windows.Media.Color lightenColor(System.Windows.Media.Color color, float factor)
        {
            float r = color.R + (255 - color.R) * factor;
            float g = color.G + (255 - color.G) * factor;
            float b = color.B + (255 - color.B) * factor;

            byte x = (byte)Math.Min(255, Math.Max(0, (int)r));
            byte y = (byte)Math.Min(255, Math.Max(0, (int)g));
            byte z = (byte)Math.Min(255, Math.Max(0, (int)b));
            return System.Windows.Media.Color.FromRgb(x, y, z);
        }

        /// <summary>
        /// Produces one unnamed palette of four rows: lightened by 0.6, lightened by about 0.3,
        /// darkened by 0.9, darkened by about 0.6. For three input colours, each row is 3 colours
        /// plus 8 white, giving 44 entries.
        /// </summary>
        private void buildGradient(List<System.Windows.Media.Color> colors)
        {
            if (colors == null || colors.Count == 0) { return; }

            List<System.Windows.Media.Color> gradientColors = new List<System.Windows.Media.Color>();
            List<System.Windows.Media.Color> darkenedColors = new List<System.Windows.Media.Color>();

            // Both factors drop by 0.3 after the first pass. Float subtraction makes the second
            // values only approximately 0.3 and 0.6, so truncated channels can land one below the
            // exact figure.
            float lightenFactor = 0.6f;
            float darkenFactor = 0.9f;

            // Two passes, each adding a lightened row and a darkened row padded with white to the column count;
            // the darkened rows are appended after the lightened ones
            for (int i = 0; i < 2; i++)
            {
                int count = 0;
                foreach (System.Windows.Media.Color color in colors)
                {
                    gradientColors.Add(lightenColor(color, lightenFactor));
                    darkenedColors.Add(darkenColor(color, darkenFactor));
                    count++;
                }
                lightenFactor -= 0.3f;
                darkenFactor -= 0.3f;

                // Pads the row with white up to the column count so that the next row starts in
                // the first column. A source with more colours than ColumnCount gets no padding,
                // and its rows wrap.
                while (count < ColumnCount)
                {
                    gradientColors.Add(System.Windows.Media.Colors.White);
                    darkenedColors.Add(System.Windows.Media.Colors.White);
                    count++;
                }
            }

            // Darkened rows are collected separately so that they follow both lightened rows
            // rather than interleaving with them.
            gradientColors.AddRange(darkenedColors);
            CustomPalette customPalette = new CustomPalette(null, gradientColors);
            this.Palettes.Add(customPalette);
        }

        /// <summary>
        /// Builds fresh palette instances on each call. The list order matters, because the first
        /// three entries are the fallback set. The names must match the settings file exactly for
        /// TryAddDefaultPalette to find them.
        /// </summary>
        private List<CustomPalette> createDefaultPalettes()
        {
            // Eleven colours fill exactly one row. Brown, Green, Medium Green, Aquamarine, Cyan
            // and Magenta also get display names from the naming handler; the other five do not.
            CustomPalette tbcPalette = new CustomPalette("TBC Palette", new List<System.Windows.Media.Color>()
            {
                System.Windows.Media.Color.FromArgb(255, 255, 0, 0), // Red
                System.Windows.Media.Color.FromArgb(255, 165, 42, 42), // Brown
                System.Windows.Media.Color.FromArgb(255, 255, 165, 0), // Orange
                System.Windows.Media.Color.FromArgb(255, 255, 255, 0), // Yellow
                System.Windows.Media.Color.FromArgb(255, 0, 255, 0), // Green
                System.Windows.Media.Color.FromArgb(255, 0, 128, 0), // Medium Green
                System.Windows.Media.Color.FromArgb(255, 127, 255, 212), // Aquamarine
                System.Windows.Media.Color.FromArgb(255, 0, 255, 255), // Cyan
                System.Windows.Media.Color.FromArgb(255, 0, 0, 255), // Blue
                System.Windows.Media.Color.FromArgb(255, 128, 0, 128), // Purple
                System.Windows.Media.Color.FromArgb(255, 255, 0, 255) // Magenta
            });

            // Eleven steps from black to white. The opaque black here has alpha 255, so it does
            // not match the transparent-black branch in the naming handler.
            CustomPalette greyScale = new CustomPalette("Greyscale", new List<System.Windows.Media.Color>()
            {
                System.Windows.Media.Color.FromArgb(255, 0, 0, 0),
                System.Windows.Media.Color.FromArgb(255, 15, 15, 15),
                System.Windows.Media.Color.FromArgb(255, 45, 45, 45),
                System.Windows.Media.Color.FromArgb(255, 75, 75, 75),
                System.Windows.Media.Color.FromArgb(255, 105, 105, 105),
                System.Windows.Media.Color.FromArgb(255, 135, 135, 135),
                System.Windows.Media.Color.FromArgb(255, 165, 165, 165),
                System.Windows.Media.Color.FromArgb(255, 195, 195, 195),
                System.Windows.Media.Color.FromArgb(255, 225, 225, 225),
                System.Windows.Media.Color.FromArgb(255, 240, 240, 240),
                System.Windows.Media.Color.FromArgb(255, 255, 255, 255)
            });

            // Fifty-five colours, which fill five rows of eleven.
            CustomPalette valmemexPalette = new CustomPalette("VALMEMEX Palette", new List<System.Windows.Media.Color>()
            {
                System.Windows.Media.Color.FromArgb(255, 255, 217, 217), System.Windows.Media.Color.FromArgb(255, 242, 223, 223), System.Windows.Media.Color.FromArgb(255, 243, 234, 217),
                System.Windows.Media.Color.FromArgb(255, 243, 243, 217), System.Windows.Media.Color.FromArgb(255, 217, 243, 217), System.Windows.Media.Color.FromArgb(255, 217, 236, 217),
                System.Windows.Media.Color.FromArgb(255, 230, 243, 239), System.Windows.Media.Color.FromArgb(255, 217, 240, 243), System.Windows.Media.Color.FromArgb(255, 217, 217, 255),
                System.Windows.Media.Color.FromArgb(255, 236, 217, 236), System.Windows.Media.Color.FromArgb(255, 255, 217, 255), System.Windows.Media.Color.FromArgb(255, 255, 166, 166),
                System.Windows.Media.Color.FromArgb(255, 219, 170, 170), System.Windows.Media.Color.FromArgb(255, 224, 199, 153), System.Windows.Media.Color.FromArgb(255, 228, 228, 166),
                System.Windows.Media.Color.FromArgb(255, 153, 224, 153), System.Windows.Media.Color.FromArgb(255, 153, 204, 153), System.Windows.Media.Color.FromArgb(255, 197, 228, 218),
                System.Windows.Media.Color.FromArgb(255, 153, 214, 224), System.Windows.Media.Color.FromArgb(255, 153, 153, 255), System.Windows.Media.Color.FromArgb(255, 204, 153, 204),
                System.Windows.Media.Color.FromArgb(255, 255, 153, 255), System.Windows.Media.Color.FromArgb(255, 255, 102, 102), System.Windows.Media.Color.FromArgb(255, 192, 106, 106),
                System.Windows.Media.Color.FromArgb(255, 201, 157, 76), System.Windows.Media.Color.FromArgb(255, 209, 209, 102), System.Windows.Media.Color.FromArgb(255, 102, 209, 102),
                System.Windows.Media.Color.FromArgb(255, 76, 166, 76), System.Windows.Media.Color.FromArgb(255, 155, 209, 191), System.Windows.Media.Color.FromArgb(255, 76, 183, 200),
                System.Windows.Media.Color.FromArgb(255, 102, 102, 255), System.Windows.Media.Color.FromArgb(255, 172, 89, 172), System.Windows.Media.Color.FromArgb(255, 255, 115, 255),
                System.Windows.Media.Color.FromArgb(255, 255, 0, 0), System.Windows.Media.Color.FromArgb(255, 165, 42, 42), System.Windows.Media.Color.FromArgb(255, 178, 115, 0),
                System.Windows.Media.Color.FromArgb(255, 178, 178, 0), System.Windows.Media.Color.FromArgb(255, 0, 178, 0), System.Windows.Media.Color.FromArgb(255, 0, 128, 0),
                System.Windows.Media.Color.FromArgb(255, 88, 178, 148), System.Windows.Media.Color.FromArgb(255, 0, 152, 177), System.Windows.Media.Color.FromArgb(255, 0, 0, 255),
                System.Windows.Media.Color.FromArgb(255, 128, 0, 128), System.Windows.Media.Color.FromArgb(255, 255, 0, 255), System.Windows.Media.Color.FromArgb(255, 200, 0, 0),
                System.Windows.Media.Color.FromArgb(255, 129, 33, 33), System.Windows.Media.Color.FromArgb(255, 142, 92, 0), System.Windows.Media.Color.FromArgb(255, 140, 140, 0),
                System.Windows.Media.Color.FromArgb(255, 0, 120, 0), System.Windows.Media.Color.FromArgb(255, 0, 90, 0), System.Windows.Media.Color.FromArgb(255, 64, 140, 116),
                System.Windows.Media.Color.FromArgb(255, 0, 108, 118), System.Windows.Media.Color.FromArgb(255, 0, 0, 150), System.Windows.Media.Color.FromArgb(255, 90, 0, 90),
                System.Windows.Media.Color.FromArgb(255, 185, 0, 185)
            });

            // This palette and the ones after it have fewer than eleven colours, so each fills one
            // partial row. They appear only when a settings file names them as visible.
            CustomPalette tbcOptionsPalette = new CustomPalette("TBC Options Palette", new List<System.Windows.Media.Color>()
            {
                System.Windows.Media.Color.FromArgb(255, 255, 142, 255), System.Windows.Media.Color.FromArgb(255, 255, 0, 0), System.Windows.Media.Color.FromArgb(255, 128, 0, 255),
                System.Windows.Media.Color.FromArgb(255, 255, 128, 0)
            });

            CustomPalette tbcGlobalSettingsPalette = new CustomPalette("VALMEMEX Global Settings Palette", new List<System.Windows.Media.Color>()
            {
                System.Windows.Media.Color.FromArgb(255, 0, 0, 255), System.Windows.Media.Color.FromArgb(255, 255, 255, 0), System.Windows.Media.Color.FromArgb(255, 255, 0, 255),
                System.Windows.Media.Color.FromArgb(255, 255, 0, 0), System.Windows.Media.Color.FromArgb(255, 0, 255, 0), System.Windows.Media.Color.FromArgb(255, 0, 128, 0)
            });

            CustomPalette tbcToleranceAndQaSettingsPalette = new CustomPalette("VALMEMEX Tolerance and QA Settings", new List<System.Windows.Media.Color>()
            {
                System.Windows.Media.Color.FromArgb(255, 144, 238, 144), System.Windows.Media.Color.FromArgb(255, 255, 199, 84), System.Windows.Media.Color.FromArgb(255, 240, 128, 128),
                System.Windows.Media.Color.FromArgb(255, 150, 208, 242), System.Windows.Media.Color.FromArgb(255, 255, 255, 130)
            });

            CustomPalette tbcCutFillMapSettingsPalette = new CustomPalette("VALMEMEX Cut Fill Map Settings", new List<System.Windows.Media.Color>()
            {
                System.Windows.Media.Color.FromArgb(255, 255, 0, 0), System.Windows.Media.Color.FromArgb(255, 0, 0, 255), System.Windows.Media.Color.FromArgb(255, 0, 0, 0)
            });

            CustomPalette smartProfileDepthBracketSettingsPalette = new CustomPalette("VALMEMEX Smart Profile - Depth Bracket Settings", new List<System.Windows.Media.Color>()
            {
                System.Windows.Media.Color.FromArgb(255, 0, 128, 0), System.Windows.Media.Color.FromArgb(255, 0, 0, 255), System.Windows.Media.Color.FromArgb(255, 255, 165, 0),
                System.Windows.Media.Color.FromArgb(255, 128, 0, 128), System.Windows.Media.Color.FromArgb(255, 255, 0, 0)
            });

            CustomPalette tbcUtilityColorSettingsPalette = new CustomPalette("VALMEMEX Utility Color Settings", new List<System.Windows.Media.Color>()
            {
                System.Windows.Media.Color.FromArgb(255, 0, 255, 0), System.Windows.Media.Color.FromArgb(255, 178, 115, 0), System.Windows.Media.Color.FromArgb(255, 0, 128, 255),
                System.Windows.Media.Color.FromArgb(255, 166, 166, 0), System.Windows.Media.Color.FromArgb(255, 0, 255, 255), System.Windows.Media.Color.FromArgb(255, 255, 0, 0),
                System.Windows.Media.Color.FromArgb(255, 255, 127, 0)
            });

            // Index order sets which palettes fall back by default (the first three) and which is
            // tried first when names are looked up.
            return new List<CustomPalette>()
            {
                tbcPalette,
                greyScale,
                valmemexPalette,
                tbcOptionsPalette,
                tbcGlobalSettingsPalette,
                tbcToleranceAndQaSettingsPalette,
                tbcCutFillMapSettingsPalette,
                smartProfileDepthBracketSettingsPalette,
                tbcUtilityColorSettingsPalette
            };
        }
    }
}

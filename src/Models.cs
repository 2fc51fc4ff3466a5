/*
 * Defines the data for a set of docks: a collection of dock profiles, each holding layout and
 * appearance settings plus an ordered list of tiles. A tile may carry a subgrid, a keyboard macro,
 * recycle-bin icons or a note, and subgrid tiles convert to and from top-level tiles. Every model
 * has a Clone that yields a copy sharing no mutable object with its source, so an edited copy
 * leaves the original untouched. IndicatorColorSettings reads the system colorization color and
 * reduces any color string to the "#RRGGBB" shape that the rest of the code parses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace QuickStartGadget
{
    /// <summary>
    /// One dock tile; its payloads are separate objects, each copied by Clone, so they are never
    /// shared between a tile and its copy.
    /// </summary>
    internal sealed class TileModel
    {
        public string Kind { get; set; }
        public string Label { get; set; }
        public string Target { get; set; }
        public string IconSource { get; set; }
        public SubgridModel Subgrid { get; set; }
        public KeyboardMacroModel Macro { get; set; }
        public RecycleBinModel RecycleBin { get; set; }
        public NoteModel Note { get; set; }

        /// <summary>
        /// Strings are shared because they are immutable; each non-null payload gets its own Clone,
        /// and a null payload stays null in the copy.
        /// </summary>
        public TileModel Clone()
        {
            return new TileModel
            {
                Kind = Kind,
                Label = Label,
                Target = Target,
                IconSource = IconSource,
                Subgrid = Subgrid == null ? null : Subgrid.Clone(),
                Macro = Macro == null ? null : Macro.Clone(),
                RecycleBin = RecycleBin == null ? null : RecycleBin.Clone(),
                Note = Note == null ? null : Note.Clone()
            };
        }
    }

    /// <summary>
    /// Tile inside a subgrid; it has no Kind and no Subgrid property, so in this model a subgrid
    /// cannot contain another subgrid.
    /// </summary>
    internal sealed class SubgridTileModel
    {
        public string Label { get; set; }
        public string Target { get; set; }
        public string IconSource { get; set; }
        public KeyboardMacroModel Macro { get; set; }
        public RecycleBinModel RecycleBin { get; set; }
        public NoteModel Note { get; set; }

        public SubgridTileModel Clone()
        {
            return new SubgridTileModel
            {
                Label = Label,
                Target = Target,
                IconSource = IconSource,
                Macro = Macro == null ? null : Macro.Clone(),
                RecycleBin = RecycleBin == null ? null : RecycleBin.Clone(),
                Note = Note == null ? null : Note.Clone()
            };
        }

        /// <summary>
        /// Builds a top-level tile with deep-copied payloads; Kind is left null and Subgrid is set
        /// null, since a subgrid tile carries neither.
        /// </summary>
        public TileModel ToTileModel()
        {
            return new TileModel
            {
                Label = Label,
                Target = Target,
                IconSource = IconSource,
                Subgrid = null,
                Macro = Macro == null ? null : Macro.Clone(),
                RecycleBin = RecycleBin == null ? null : RecycleBin.Clone(),
                Note = Note == null ? null : Note.Clone()
            };
        }

        /// <summary>
        /// Reverse of ToTileModel: the tile's Kind and Subgrid are dropped, so a round trip through
        /// both methods loses them. tile must not be null.
        /// </summary>
        public static SubgridTileModel FromTileModel(TileModel tile)
        {
            return new SubgridTileModel
            {
                Label = tile.Label,
                Target = tile.Target,
                IconSource = tile.IconSource,
                Macro = tile.Macro == null ? null : tile.Macro.Clone(),
                RecycleBin = tile.RecycleBin == null ? null : tile.RecycleBin.Clone(),
                Note = tile.Note == null ? null : tile.Note.Clone()
            };
        }
    }

    internal sealed class NoteModel
    {
        public string Text { get; set; }

        /// <summary>
        /// MemberwiseClone is a full copy here because the only property is an immutable string.
        /// </summary>
        public NoteModel Clone()
        {
            return (NoteModel)MemberwiseClone();
        }
    }

    internal sealed class RecycleBinModel
    {
        public string EmptyIconSource { get; set; }
        public string FullIconSource { get; set; }

        /// <summary>
        /// A shallow copy suffices since both properties are strings.
        /// </summary>
        public RecycleBinModel Clone()
        {
            return (RecycleBinModel)MemberwiseClone();
        }

        public static RecycleBinModel CreateDefault()
        {
            return new RecycleBinModel
            {
                EmptyIconSource = "",
                FullIconSource = ""
            };
        }
    }

    internal sealed class KeyboardMacroEvent
    {
        public int DelayMs { get; set; }
        public int VirtualKey { get; set; }
        public bool KeyDown { get; set; }

        /// <summary>
        /// All three properties are value types, so MemberwiseClone yields an independent event.
        /// </summary>
        public KeyboardMacroEvent Clone()
        {
            return (KeyboardMacroEvent)MemberwiseClone();
        }
    }

    internal sealed class KeyboardMacroModel
    {
        public int StartDelayMs { get; set; }
        public string Script { get; set; }
        public List<KeyboardMacroEvent> Events { get; set; }

        /// <summary>
        /// MemberwiseClone copies StartDelayMs and Script; Events is then replaced by a new list of
        /// cloned events, and a null Events becomes an empty list rather than null.
        /// </summary>
        public KeyboardMacroModel Clone()
        {
            KeyboardMacroModel clone = (KeyboardMacroModel)MemberwiseClone();
            clone.Events = new List<KeyboardMacroEvent>();
            if (Events != null)
            {
                foreach (KeyboardMacroEvent macroEvent in Events)
                {
                    clone.Events.Add(macroEvent.Clone());
                }
            }

            return clone;
        }

        /// <summary>
        /// A StartDelayMs of 3000 means a three-second wait; the empty Events list lets callers add
        /// events without a null check.
        /// </summary>
        public static KeyboardMacroModel CreateDefault()
        {
            return new KeyboardMacroModel
            {
                StartDelayMs = 3000,
                Script = "",
                Events = new List<KeyboardMacroEvent>()
            };
        }
    }

    internal sealed class SubgridModel
    {
        public string Title { get; set; }
        public int Columns { get; set; }
        public int Rows { get; set; }
        public List<SubgridTileModel> Tiles { get; set; }

        /// <summary>
        /// Tiles must not be null, since it is enumerated directly; the copy gets a new list of
        /// cloned tiles, so changing either subgrid's tiles leaves the other alone.
        /// </summary>
        public SubgridModel Clone()
        {
            SubgridModel clone = (SubgridModel)MemberwiseClone();
            clone.Tiles = new List<SubgridTileModel>();
            foreach (SubgridTileModel tile in Tiles)
            {
                clone.Tiles.Add(tile.Clone());
            }

            return clone;
        }

        /// <summary>
        /// A 3 by 2 subgrid has room for six tiles; only the title depends on the language flag.
        /// </summary>
        public static SubgridModel CreateDefault(bool english)
        {
            return new SubgridModel
            {
                Title = english ? "SUBGRID" : "UNTERGRID",
                Columns = 3,
                Rows = 2,
                Tiles = new List<SubgridTileModel>()
            };
        }
    }

    /// <summary>
    /// Settings for one dock profile; CreateDefault always fills Tiles with a list, and Clone
    /// relies on Tiles being non-null.
    /// </summary>
    internal sealed class GadgetSettings
    {
        public string ProfileId { get; set; }
        public string ProfileName { get; set; }
        public bool Enabled { get; set; }
        public int Columns { get; set; }
        public int Rows { get; set; }
        public int Gap { get; set; }
        public int TileSize { get; set; }
        public string Title { get; set; }
        public string Language { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public bool Collapsed { get; set; }
        public string DockEdge { get; set; }
        public bool DockAutoHide { get; set; }
        public bool ShowOnAllDesktops { get; set; }
        public bool CloseSubgridOnTileClick { get; set; }
        public bool BackgroundOnlyTransparency { get; set; }
        public string DockOrientation { get; set; }
        public string DockAlignment { get; set; }
        public int MagnificationPercent { get; set; }
        public int AnimationDurationMs { get; set; }
        public bool DockLocked { get; set; }
        public bool ShowHoverLabels { get; set; }
        public string SideHoverPosition { get; set; }
        public string DockSkinPath { get; set; }
        public string RunningIndicatorColor { get; set; }
        public bool ShowDockAccentLine { get; set; }
        public List<TileModel> Tiles { get; set; }

        /// <summary>
        /// MemberwiseClone copies every scalar and string property; Tiles is the only mutable one,
        /// so it is rebuilt from cloned tiles. Tiles must not be null.
        /// </summary>
        public GadgetSettings Clone()
        {
            GadgetSettings clone = (GadgetSettings)MemberwiseClone();
            clone.Tiles = new List<TileModel>();
            foreach (TileModel tile in Tiles)
            {
                clone.Tiles.Add(tile.Clone());
            }

            return clone;
        }

        public static GadgetSettings CreateDefault()
        {
            string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // labels and targets are parallel arrays paired by index in the loop below, so targets
            // must be at least as long as labels; both hold eight entries.
            string[] labels = { "DOKUMENTE", "DOWNLOADS", "BILDER", "DESKTOP", "PROJEKTE", "ARCHIV", "NETZWERK", "SYSTEM" };
            string[] targets =
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                System.IO.Path.Combine(profile, "Downloads"),
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                @"C:\Projekte",
                @"D:\Archiv",
                @"\\SERVER\Freigabe",
                @"C:\"
            };

            // The "N" format gives 32 hex digits without hyphens, so each default profile gets its
            // own id. Language "de" makes Localization.English false, which matches the German
            // tile labels.
            GadgetSettings settings = new GadgetSettings
            {
                ProfileId = "dock-" + Guid.NewGuid().ToString("N"),
                ProfileName = "Dock 1",
                Enabled = true,
                Columns = 8,
                Rows = 1,
                Gap = 6,
                TileSize = 72,
                Title = "FLICKDOCK",
                Language = "de",
                Left = -1,
                Top = -1,
                Collapsed = false,
                DockEdge = "None",
                DockAutoHide = true,
                ShowOnAllDesktops = false,
                CloseSubgridOnTileClick = false,
                BackgroundOnlyTransparency = false,
                DockOrientation = "Auto",
                DockAlignment = "Center",
                MagnificationPercent = 150,
                AnimationDurationMs = 180,
                DockLocked = false,
                ShowHoverLabels = true,
                SideHoverPosition = "Auto",
                DockSkinPath = "",
                RunningIndicatorColor = IndicatorColorSettings.WindowsAccentHex(),
                ShowDockAccentLine = false,
                Tiles = new List<TileModel>()
            };

            // Replaces the DockEdge from the initializer, so a default dock ends up on the Bottom
            // edge.
            settings.DockEdge = "Bottom";
            // Eight tiles fill the 8 by 1 grid exactly; IconSource starts empty while Kind and
            // every payload stay null.
            for (int i = 0; i < labels.Length; i++)
            {
                settings.Tiles.Add(new TileModel { Label = labels[i], Target = targets[i], IconSource = "" });
            }

            return settings;
        }
    }

    /// <summary>
    /// The constructor creates Docks so a new collection can be filled and cloned without a null
    /// check; Clone deep-copies each dock through GadgetSettings.Clone.
    /// </summary>
    internal sealed class DockProfileCollection
    {
        public List<GadgetSettings> Docks { get; set; }

        public DockProfileCollection()
        {
            Docks = new List<GadgetSettings>();
        }

        public DockProfileCollection Clone()
        {
            DockProfileCollection clone = new DockProfileCollection();
            foreach (GadgetSettings dock in Docks)
            {
                clone.Docks.Add(dock.Clone());
            }

            return clone;
        }
    }

    /// <summary>
    /// Colors are kept as "#RRGGBB" strings; Normalize enforces that shape and Parse turns it into
    /// an opaque Color.
    /// </summary>
    internal static class IndicatorColorSettings
    {
        internal const string DefaultHex = "#2A94FF";

        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        private static extern int DwmGetColorizationColor(out uint colorizationColor, out bool opaqueBlend);

        /// <summary>
        /// DwmGetColorizationColor returns 0 on success and packs the color as 0xAARRGGBB; the
        /// shifts keep red, green and blue and drop alpha, so 0xC0112233 becomes "#112233". A
        /// nonzero result or any exception from the call falls back to DefaultHex.
        /// </summary>
        internal static string WindowsAccentHex()
        {
            try
            {
                uint color;
                bool opaqueBlend;
                if (DwmGetColorizationColor(out color, out opaqueBlend) == 0)
                {
                    return string.Format("#{0:X2}{1:X2}{2:X2}", (color >> 16) & 0xff, (color >> 8) & 0xff, color & 0xff);
                }
            }
            catch
            {
            }

            return DefaultHex;
        }

        /// <summary>
        /// After trimming, six hex digits are accepted with or without a leading '#' and returned
        /// uppercase with '#': " 2a94ff " becomes "#2A94FF".
        /// </summary>
        internal static string Normalize(string value, string fallback = DefaultHex)
        {
            string text = (value ?? "").Trim();
            if (text.Length == 6)
            {
                text = "#" + text;
            }

            int parsed;
            // AllowHexSpecifier rejects signs and non-hex characters, so "#12G456" fails here and
            // goes to the fallback.
            if (text.Length == 7 && text[0] == '#' && int.TryParse(text.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out parsed))
            {
                return "#" + text.Substring(1).ToUpperInvariant();
            }

            // An invalid value falls through to the fallback, or to DefaultHex when the fallback
            // equals the value, so the recursion ends: Normalize("xyz", "bad") goes to
            // Normalize("bad", DefaultHex), then to Normalize(DefaultHex, DefaultHex), which is
            // valid.
            return Normalize(fallback == value ? DefaultHex : fallback, DefaultHex);
        }

        /// <summary>
        /// Normalize returns a valid seven-character "#RRGGBB" string in every case, so the fixed
        /// substrings stay in range; the three-argument FromArgb gives alpha 255.
        /// </summary>
        internal static Color Parse(string value)
        {
            string normalized = Normalize(value);
            return Color.FromArgb(
                Convert.ToInt32(normalized.Substring(1, 2), 16),
                Convert.ToInt32(normalized.Substring(3, 2), 16),
                Convert.ToInt32(normalized.Substring(5, 2), 16));
        }
    }
}

/*
 * Checks the dock's pure rules with direct calls through the using static imports. These cover
 * popup and note-viewer placement on a fixed 1600×900 work area, color normalizing, deep cloning,
 * application-target and running-process matching, and the fallback order for skin backgrounds.
 * Only the skin test touches the disk: it builds a skin folder, deletes files one by one and
 * restores nothing but the removed folder.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Xunit;
using static QuickStartGadget.DockSkinManager;
using static QuickStartGadget.NoteViewerForm;
using static QuickStartGadget.SubgridPopupForm;
using static QuickStartGadget.IndicatorColorSettings;
using static QuickStartGadget.ShellTools;

namespace QuickStartGadget.Tests
{
    public class RuleTests
    {
        static readonly Rectangle Screen = new Rectangle(0, 0, 1600, 900);

        [Fact]
        public void SubgridPopupSitsOutsideTheDockedEdgeThenBesideTheAnchorThenAwayFromTheOwner()
        {
            Size popup = new Size(200, 150);
            // Docked at the bottom, the popup goes above the dock and is centered on the anchor: x
            // = 550 − 100 = 450, y = 780 − 150 − 8 = 622.
            Assert.Equal(new Point(450, 622), ChoosePopupLocation(new Rectangle(500, 780, 100, 108), popup, Screen, 8, new Rectangle(400, 780, 600, 120), "Bottom"));
            // Docked at the top, y = 110 + 8 = 118 lies below the dock rather than below the
            // anchor. The centered x of 1475 is clamped to 1600 − 200 = 1400.
            Assert.Equal(new Point(1400, 118), ChoosePopupLocation(new Rectangle(1550, 0, 50, 100), popup, Screen, 8, new Rectangle(1000, 0, 600, 110), "top"));
            // Docked left, x = 110 + 8 = 118. The centered y of 35 − 75 = −40 is clamped to 0.
            Assert.Equal(new Point(118, 0), ChoosePopupLocation(new Rectangle(0, 10, 100, 50), popup, Screen, 8, new Rectangle(0, 0, 110, 600), "Left"));
            // With no dock, the popup goes right of the anchor at 150 + 8 = 158, top-aligned with
            // it.
            Assert.Equal(new Point(158, 100), ChoosePopupLocation(new Rectangle(100, 100, 50, 50), popup, Screen, 8));
            // The right side would end past 1600, so it goes left instead: 1500 − 8 − 200 = 1292.
            Assert.Equal(new Point(1292, 100), ChoosePopupLocation(new Rectangle(1500, 100, 50, 50), popup, Screen, 8));
            // Nothing fits: the clamped candidates that miss the owner come first.
            Rectangle small = new Rectangle(0, 0, 400, 300), anchor = new Rectangle(150, 100, 100, 100);
            // The right candidate at 258 is clamped to 400 − 200 = 200, giving (200, 100).
            Assert.Equal(new Point(200, 100), ChoosePopupLocation(anchor, new Size(200, 200), small, 8));
            // Clamped right at (200, 100), the popup would overlap the owner at y 100 to 120. The
            // left candidate of −58 clamps to 0, which only touches the owner's edge, so it wins.
            Assert.Equal(new Point(0, 100), ChoosePopupLocation(anchor, new Size(200, 200), small, 8, new Rectangle(200, 0, 200, 120), "None"));
        }

        [Fact]
        public void NoteViewerOpensCenteredAboveItsTileFlipsBelowAndStaysInTheWorkArea()
        {
            Size window = new Size(520, 350);
            // Centered above: x = 550 − 260 = 290, y = 600 − 350 − 8 = 242.
            Assert.Equal(new Point(290, 242), ChooseLocation(new Rectangle(500, 600, 100, 100), window, Screen, 8));
            // The negative gap behaves as 0. There is no room above, so the viewer goes below at
            // 100 + 100 = 200.
            Assert.Equal(new Point(290, 200), ChooseLocation(new Rectangle(500, 100, 100, 100), window, Screen, -5));
            // There is no room above, so it goes below at 150 + 8 = 158. The centered x of 1315 is
            // clamped to 1600 − 520 = 1080.
            Assert.Equal(new Point(1080, 158), ChooseLocation(new Rectangle(1550, 100, 50, 50), window, Screen, 8));
            // Neither above nor below fits the 700-tall anchor, so the result is clamped into the
            // area: x 0, y = 900 − 350 = 550.
            Assert.Equal(new Point(0, 550), ChooseLocation(new Rectangle(0, 200, 50, 700), window, Screen, 8));
        }

        [Fact]
        public void IndicatorColorsBecomeSixUpperCaseHexDigitsOrTheFallback()
        {
            // Surrounding spaces are trimmed, '#' is added and the digits are upper-cased. With no
            // fallback given, #2A94FF is used.
            Assert.Equal("#2A94FF", Normalize(" 2a94ff "));
            Assert.Equal("#ABCDEF", Normalize("#abcdef", "#000000"));
            foreach (string bad in new[] { "#FFF", "red", null, "#12345G", "# 12345", "#+12345" })
            {
                Assert.Equal("#102030", Normalize(bad, "#102030"));
                // An invalid fallback is itself replaced by #2A94FF, and Parse of any bad input
                // yields that color.
                Assert.Equal("#2A94FF", Normalize(bad, "zzz"));
                Assert.Equal(Color.FromArgb(0x2A, 0x94, 0xFF), Parse(bad));
            }
        }

        [Fact]
        public void ClonedModelsShareNothingWithTheOriginal()
        {
            var original = GadgetSettings.CreateDefault();
            original.Tiles[0].Subgrid = new SubgridModel { Tiles = new List<SubgridTileModel> { new SubgridTileModel { Label = "A", Note = new NoteModel { Text = "n" }, Macro = new KeyboardMacroModel { Events = new List<KeyboardMacroEvent> { new KeyboardMacroEvent { VirtualKey = 65 } } } } } };
            original.Tiles[1].RecycleBin = new RecycleBinModel { FullIconSource = "full.png" };
            GadgetSettings clone = original.Clone();
            SubgridTileModel inner = clone.Tiles[0].Subgrid.Tiles[0];
            // Changes every nested level of the clone and then clears its lists. The original must
            // still show its values, the default tile 2 label and all 8 tiles.
            inner.Label = "B"; inner.Note.Text = "changed"; inner.Macro.Events[0].VirtualKey = 66; inner.Macro.Events.Clear();
            clone.Tiles[0].Subgrid.Tiles.Clear(); clone.Tiles[1].RecycleBin.FullIconSource = ""; clone.Tiles[2].Label = "X"; clone.Tiles.Clear();
            SubgridTileModel kept = original.Tiles[0].Subgrid.Tiles[0];
            Assert.Equal(new object[] { "A", "n", 65, "full.png", "BILDER", 8 }, new object[] { kept.Label, kept.Note.Text, kept.Macro.Events[0].VirtualKey, original.Tiles[1].RecycleBin.FullIconSource, original.Tiles[2].Label, original.Tiles.Count });
            // Even a fresh macro's clone must have a non-null Events list.
            Assert.NotNull(new KeyboardMacroModel().Clone().Events);
        }

        [Fact]
        public void OnlyExeAndComTargetsCountAsApplicationsAndMatchRunningProcessesByName()
        {
            System.Environment.SetEnvironmentVariable("FLICKDOCK_TOOLS", "/opt/tools");
            // A quoted path keeps its spaces and drops the arguments that follow it.
            Assert.Equal("/opt/My Tools/run.exe", ResolveApplicationTarget("\"/opt/My Tools/run.exe\" --flag"));
            // The input is trimmed, the variable is expanded, and an upper-case COM extension
            // still counts.
            Assert.Equal("/opt/tools/edit.COM", ResolveApplicationTarget(" %FLICKDOCK_TOOLS%/edit.COM "));
            // Null, blank, empty quotes, a non-application file, a folder and an unquoted path
            // followed by arguments all yield null.
            foreach (string other in new[] { null, " ", "\"\"", "/home/user/report.txt", "/home/user", "run.exe --flag" }) Assert.Null(ResolveApplicationTarget(other));
            string self = Process.GetCurrentProcess().ProcessName;
            HashSet<string> running = RunningApplicationKeys();
            // Matching uses only the file name, ignoring case and folder, against the running
            // processes' names. A null set means not running.
            Assert.True(IsApplicationRunning("\"/elsewhere/" + self.ToUpperInvariant() + ".exe\"", running));
            Assert.False(IsApplicationRunning("/elsewhere/" + self + ".txt", running));
            Assert.False(IsApplicationRunning("/elsewhere/no-such-flickdock-program.exe", running));
            Assert.False(IsApplicationRunning("/elsewhere/" + self + ".exe", null));
        }

        [Fact]
        public void SkinBackgroundFallsBackFromEdgeImageToNxbackIniCommonNamesAndFirstImage()
        {
            string folder = Path.Combine(SettingsStore.BaseFolder, "Data", "Skins", "Order");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(Path.Combine(folder, "theme"));
            foreach (string file in new[] { "a.png", "bg.png", "dock.png", "nxback.png", "nxbackleft.png", "skin.ini", Path.Combine("theme", "face.png") })
                File.WriteAllText(Path.Combine(folder, file), file == "skin.ini" ? "[Dock]\nBackground = \"images/face.png\"" : "");
            string skin = Path.Combine("Data", "Skins", "Order");
            // Left finds nxbackleft.png. Each Right call runs before that round's deletion, so the
            // results step down from nxback.png to the ini's face.png, then dock.png, then bg.png.
            // Bottom finally falls back to the first image, a.png.
            var chosen = new List<string> { ResolveBackground(skin, "Left") };
            foreach (string removed in new[] { "nxback.png", "skin.ini", "dock.png", "bg.png" })
            {
                chosen.Add(ResolveBackground(skin, "Right"));
                File.Delete(Path.Combine(folder, removed));
            }
            chosen.Add(ResolveBackground(skin, "Bottom"));
            Assert.Equal(new[] { "nxbackleft.png", "nxback.png", "face.png", "dock.png", "bg.png", "a.png" }, chosen.ConvertAll(Path.GetFileName));
            // A skin path that climbs out of the skins folder resolves to null, as does an empty
            // one.
            Assert.Null(ResolveBackground(Path.Combine(skin, "..", "..", "Icons"), "Top"));
            Assert.Null(ResolveBackground("", "Top"));
            Directory.Delete(folder, true);
        }
    }
}

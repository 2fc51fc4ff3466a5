/*
 * Checks start-up behavior. A first start through DockManagerContext shows one dock with the eight
 * default tiles and writes the profiles file. A profile with nested subgrid, macro and note data
 * survives a save and reload through SettingsStore. The single-instance guard is tested across
 * real processes started with mono: one started while this process holds the guard must exit, and
 * one left running must keep others from acquiring it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QuickStartGadget.Tests
{
    public class StartupTests
    {
        [Fact]
        public void FirstStartShowsOneDockWithTheDefaultTilesAndWritesTheProfiles()
        {
            // Reset deletes the profiles file, so the context meets a first start and must create
            // the file itself.
            TestSupport.Reset();
            DockManagerContext context = new DockManagerContext();
            LauncherForm dock = Application.OpenForms.OfType<LauncherForm>().Single();
            Assert.Equal(new[] { "DOKUMENTE", "DOWNLOADS", "BILDER", "DESKTOP", "PROJEKTE", "ARCHIV", "NETZWERK", "SYSTEM" },
                Enumerable.Range(0, 8).Select(index => TestSupport.Tile(dock, index).TileLabel));
            Assert.True(File.Exists(TestSupport.ProfilesFile));
            context.ExitThread();
        }

        [Fact]
        public void ProfileSavedThroughTheStoreComesBackFromANewLoad()
        {
            TestSupport.Reset();
            GadgetSettings settings = GadgetSettings.CreateDefault();
            settings.Title = "WORK"; settings.Left = 120; settings.Top = 340;
            settings.Tiles[0].Subgrid = new SubgridModel { Title = "TOOLS", Columns = 2, Rows = 1, Tiles = new List<SubgridTileModel> { new SubgridTileModel { Label = "LIST", Target = "/bin/ls", Note = new NoteModel { Text = "inner" } } } };
            settings.Tiles[1].Macro = new KeyboardMacroModel { StartDelayMs = 500, Script = "Hi{ENTER}", Events = new List<KeyboardMacroEvent>() };
            settings.Tiles[2].Note = new NoteModel { Text = "remember" };
            // LoadAll reads the file again, so every compared value has made a round trip through
            // it.
            SettingsStore.Save(settings);

            GadgetSettings loaded = SettingsStore.LoadAll().Docks.Single();
            Assert.Equal(new object[] { settings.ProfileId, "WORK", 120, 340 }, new object[] { loaded.ProfileId, loaded.Title, loaded.Left, loaded.Top });
            Assert.Equal("TOOLS", loaded.Tiles[0].Subgrid.Title);
            Assert.Equal("/bin/ls", loaded.Tiles[0].Subgrid.Tiles[0].Target);
            Assert.Equal("inner", loaded.Tiles[0].Subgrid.Tiles[0].Note.Text);
            Assert.Equal("Hi{ENTER}", loaded.Tiles[1].Macro.Script);
            Assert.Equal("remember", loaded.Tiles[2].Note.Text);
            // All tile labels come back in the same order.
            Assert.Equal(settings.Tiles.Select(tile => tile.Label), loaded.Tiles.Select(tile => tile.Label));
        }

        [Fact]
        public void SecondProcessStopsWhileTheGuardIsHeld()
        {
            TestSupport.Reset();
            // The program's own assembly, started under mono as a separate process.
            string program = typeof(LauncherForm).Assembly.Location;
            using (SingleInstanceGuard guard = SingleInstanceGuard.CreateForCurrentUser())
            {
                // While this process holds the guard, a second start must end within 15 s.
                Assert.True(guard.TryAcquire());
                using (Process second = Process.Start(new ProcessStartInfo("mono", "\"" + program + "\"") { UseShellExecute = false }))
                    Assert.True(second.WaitForExit(15000));
            }

            using (Process first = Process.Start(new ProcessStartInfo("mono", "\"" + program + "\"") { UseShellExecute = false }))
            {
                try
                {
                    // Running, it holds the guard, so this process now gets none.
                    Assert.False(first.WaitForExit(4000));
                    // Disposed right away so that this probe never holds the guard itself.
                    using (SingleInstanceGuard other = SingleInstanceGuard.CreateForCurrentUser()) Assert.False(other.TryAcquire());
                }
                finally { first.Kill(); first.WaitForExit(); }
            }

            // After the other process has been killed, the guard can be acquired again.
            using (SingleInstanceGuard after = SingleInstanceGuard.CreateForCurrentUser()) Assert.True(after.TryAcquire());
        }
    }
}

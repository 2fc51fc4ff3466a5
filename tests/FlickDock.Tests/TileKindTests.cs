/*
 * UI tests that drive a dock through TestSupport helpers and check what each tile kind does and
 * what it saves. Each test resets shared state, shows a dock from default settings and opens its
 * editor. It then turns a card into a subgrid, note, macro or recycle-bin tile through that card's
 * dialog, or toggles the startup option. Dialog handlers are registered with WhenShown before the
 * call that opens the dialog. Results are checked by reloading the dock from SettingsStore and by
 * clicking tiles, polling with WaitFor where the effect comes later.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace QuickStartGadget.Tests
{
    public class TileKindTests
    {
        /// <summary>
        /// Opens the configuration from the dock's gear, lets edit work on the editor and its first
        /// card, then saves it.
        /// </summary>
        private static void Configure(LauncherForm dock, Action<EditorForm, TileEditor> edit)
        {
            // The handler is registered before the dock's Configure is called at the end, so it is
            // in place when the editor appears; it edits the first card, then saves through
            // SaveAndClose with a null sender.
            TestSupport.WhenShown<EditorForm>(editor =>
            {
                edit(editor, TestSupport.AllControls(editor).OfType<TileEditor>().First());
                TestSupport.Call(editor, "SaveAndClose", null, EventArgs.Empty);
            });
            TestSupport.Call(dock, "Configure");
        }

        /// <summary>
        /// Calls a card's menu handler and answers the dialog it opens.
        /// </summary>
        private static void EditCard<T>(TileEditor card, string handler, Action<T> answer) where T : Form
        {
            // Registering the answer first lets it run when the card's handler opens its dialog.
            TestSupport.WhenShown(answer);
            TestSupport.Call(card, handler, null, EventArgs.Empty);
        }

        /// <summary>
        /// Shows a dock and makes its first tile a new kind through the card's dialog.
        /// </summary>
        private static LauncherForm DockWithFirstTile<T>(GadgetSettings settings, string handler, Action<T> answer) where T : Form
        {
            LauncherForm dock = TestSupport.ShowDock(settings);
            // The calls nest: the editor opens, the first card's handler opens the kind dialog,
            // answer fills and saves it, and then the editor itself is saved.
            Configure(dock, (editor, card) => EditCard(card, handler, answer));
            return dock;
        }

        private static void Press(Form form, string button) { TestSupport.Find<Button>(form, button).PerformClick(); }

        /// <summary>
        /// Reloads the stored settings and picks the dock by ProfileId; Single throws if no dock or
        /// more than one has that id.
        /// </summary>
        private static GadgetSettings Saved(GadgetSettings settings) { return SettingsStore.LoadAll().Docks.Single(item => item.ProfileId == settings.ProfileId); }

        [Fact]
        public void SubgridTileOpensItsPopupAndLaunchesAPopupTile()
        {
            TestSupport.Reset();
            // The marker is deleted first, so its later existence can only come from the script
            // the popup tile launches.
            string marker = Path.Combine(Path.GetTempPath(), "flickdock-tests", "subgrid-marker");
            File.Delete(marker);
            string script = TestSupport.Script("subgrid-tool", "touch \"" + marker + "\"");
            GadgetSettings settings = GadgetSettings.CreateDefault();
            LauncherForm dock = DockWithFirstTile<SubgridEditorForm>(settings, "EditSubgrid", form =>
            {
                TestSupport.Find<TextBox>(form, "SubgridTitleBox").Text = "TOOLS";
                // Two columns by one row give the two inner cards indexed below: the first gets
                // the script, the second /bin/true.
                TestSupport.Find<NumericUpDown>(form, "SubgridColumns").Value = 2;
                TestSupport.Find<NumericUpDown>(form, "SubgridRows").Value = 1;
                TileEditor[] inner = TestSupport.AllControls(form).OfType<TileEditor>().ToArray();
                TestSupport.Call(inner[0], "SetTarget", script);
                TestSupport.Call(inner[1], "SetTarget", "/bin/true");
                Press(form, "SubgridSaveButton");
            });

            SubgridModel saved = Saved(settings).Tiles[0].Subgrid;
            Assert.Equal("TOOLS", saved.Title);
            Assert.Equal(new[] { script, "/bin/true" }, saved.Tiles.Select(tile => tile.Target));
            TestSupport.Tile(dock, 0).PerformTileClick();
            SubgridPopupForm popup = Application.OpenForms.OfType<SubgridPopupForm>().Single();
            GadgetTile[] tiles = TestSupport.AllControls(popup).OfType<GadgetTile>().ToArray();
            // The expected labels are the target names in upper case, for example /bin/true shows
            // as TRUE.
            Assert.Equal(new[] { "SUBGRID-TOOL", "TRUE" }, tiles.Select(tile => tile.TileLabel));
            tiles[0].PerformTileClick();
            // The launch does not finish within the click, so the marker is polled for.
            Assert.True(TestSupport.WaitFor(() => File.Exists(marker)));
            dock.Dispose();
            File.Delete(marker); File.Delete(script);
        }

        [Fact]
        public void NoteTileShowsItsTextAndKeepsTheTextSavedInTheViewer()
        {
            TestSupport.Reset();
            GadgetSettings settings = GadgetSettings.CreateDefault();
            LauncherForm dock = DockWithFirstTile<NoteEditorForm>(settings, "EditNote", form =>
            {
                TestSupport.Find<TextBox>(form, "NoteText").Text = "buy milk";
                Press(form, "NoteSaveButton");
            });
            Assert.Equal("buy milk", Saved(settings).Tiles[0].Note.Text);

            // The viewer must show the text saved by the editor, and its own save must replace
            // that stored text.
            string shown = null;
            TestSupport.WhenShown<NoteViewerForm>(viewer =>
            {
                TextBox content = TestSupport.Find<TextBox>(viewer, "NoteContent");
                shown = content.Text; content.Text = "buy bread";
                Press(viewer, "NoteSaveButton");
            });
            TestSupport.Tile(dock, 0).PerformTileClick();
            Assert.Equal("buy milk", shown);
            Assert.Equal("buy bread", Saved(settings).Tiles[0].Note.Text);
            dock.Dispose();
        }

        [Fact]
        public void MacroTileCountsDownThenTypesItsScriptIntoTheFocusedTextBox()
        {
            TestSupport.Reset();
            GadgetSettings settings = GadgetSettings.CreateDefault();
            LauncherForm dock = DockWithFirstTile<MacroEditorForm>(settings, "EditMacro", form =>
            {
                // A 1500 ms start delay; after the 200 ms pump about 1300 ms remain, and the test
                // expects the label to read 2 s.
                TestSupport.Find<NumericUpDown>(form, "MacroDelay").Value = 1500;
                TestSupport.Find<TextBox>(form, "MacroScript").Text = "Hello";
                Press(form, "MacroSaveButton");
            });
            KeyboardMacroModel saved = Saved(settings).Tiles[0].Macro;
            Assert.Equal(new object[] { 1500, "Hello" }, new object[] { saved.StartDelayMs, saved.Script });

            TestSupport.Tile(dock, 0).PerformTileClick();
            TestSupport.Pump(200);
            MacroPlaybackForm playback = Application.OpenForms.OfType<MacroPlaybackForm>().Single();
            Assert.Equal("Start in 2 s", TestSupport.Find<Label>(playback, "MacroPlaybackCountdown").Text);
            // The keys go to a dialog opened during the countdown; it closes once they are in.
            using (Form target = new Form { Text = "macro target" })
            using (Timer limit = new Timer { Interval = 6000 })
            {
                // The box gets focus when the dialog is shown so the typed keys land in it, and
                // the limit starts at the same moment.
                TextBox box = new TextBox();
                target.Controls.Add(box);
                target.Shown += delegate { box.Focus(); limit.Start(); };
                // The dialog closes as soon as the whole script has arrived; the 6 second timer
                // closes it anyway if the keys never come, so ShowDialog cannot block the test.
                box.TextChanged += delegate { if (box.Text == "Hello") target.Close(); };
                limit.Tick += delegate { target.Close(); };
                target.ShowDialog();
                Assert.Equal("Hello", box.Text);
            }
            // The playback form is expected to dispose itself shortly after typing ends.
            Assert.True(TestSupport.WaitFor(() => playback.IsDisposed, 500));
            dock.Dispose();
        }

        [Fact]
        public void RecycleBinTileEmptiesAFullTrashAfterAskingAndReportsAnEmptyOne()
        {
            TestSupport.Reset();
            // Pointing XDG_DATA_HOME at a temp folder puts the trash under the test's control; the
            // finally block restores the previous value.
            string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string data = Path.Combine(Path.GetTempPath(), "flickdock-tests", "xdg");
            string icon = Path.Combine(Path.GetTempPath(), "flickdock-tests", "bin.png");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            try
            {
                Directory.CreateDirectory(Path.Combine(data, "Trash", "files"));
                // A 16 by 16 image with one red pixel, saved as the icon file the editor will
                // take.
                using (Bitmap bitmap = new Bitmap(16, 16)) { bitmap.SetPixel(3, 3, Color.Red); bitmap.Save(icon); }
                GadgetSettings settings = GadgetSettings.CreateDefault();
                LauncherForm dock = DockWithFirstTile<RecycleBinEditorForm>(settings, "EditRecycleBin", form =>
                {
                    // With false the icon lands in the empty-bin slot, as the asserts below show:
                    // EmptyIconSource is set and FullIconSource stays empty.
                    TestSupport.Call(form, "SetSource", false, icon);
                    Press(form, "RecycleSaveButton");
                });
                RecycleBinModel saved = Saved(settings).Tiles[0].RecycleBin;
                // The stored source is a path relative to the settings base folder, so the icon
                // was copied there.
                Assert.True(File.Exists(Path.Combine(SettingsStore.BaseFolder, saved.EmptyIconSource)));
                Assert.Equal("", saved.FullIconSource);

                // One file in Trash/files makes the bin count as full.
                File.WriteAllText(Path.Combine(data, "Trash", "files", "old.txt"), "x");
                Assert.True(ShellTools.RecycleBinHasItems());
                string asked = null, told = null;
                // The message box is answered with Yes and its text captured, so the click goes on
                // to empty the bin.
                TestSupport.AnswerMessageBox(DialogResult.Yes, text => asked = text);
                TestSupport.Tile(dock, 0).PerformTileClick();
                Assert.Contains("Papierkorb endgültig leeren?", asked);
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(data, "Trash", "files")));

                // With the bin now empty, the second click only reports and is answered with OK.
                TestSupport.AnswerMessageBox(DialogResult.OK, text => told = text);
                TestSupport.Tile(dock, 0).PerformTileClick();
                Assert.Contains("Der Papierkorb ist bereits leer.", told);
                dock.Dispose();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
                Directory.Delete(data, true); File.Delete(icon);
            }
        }

        [Fact]
        public void StartWithWindowsWritesAndRemovesTheRunValueAndTheEditorShowsIt()
        {
            TestSupport.Reset();
            // Every key from Software down to Run, in order, so the first missing one can be
            // found.
            string[] path = { "Software", @"Software\Microsoft", @"Software\Microsoft\Windows", @"Software\Microsoft\Windows\CurrentVersion", @"Software\Microsoft\Windows\CurrentVersion\Run" };
            Func<string, RegistryKey> open = name => Registry.CurrentUser.OpenSubKey(name);
            // The first key absent before the test; cleanup deletes that whole subtree.
            string created = path.FirstOrDefault(name => { using (RegistryKey key = open(name)) return key == null; });
            // Reads the FlickDock value under Run, or null when the key or value is absent.
            Func<object> value = () => { using (RegistryKey key = open(path[4])) return key == null ? null : key.GetValue("FlickDock"); };
            object before = value();
            // Startup is switched off first so the first editor visit sees an unticked box.
            StartupManager.SetEnabled(false);
            GadgetSettings settings = GadgetSettings.CreateDefault();
            LauncherForm dock = TestSupport.ShowDock(settings);
            try
            {
                System.Collections.Generic.List<bool> shown = new System.Collections.Generic.List<bool>();
                // Each visit records the box state as the editor opens; true or false then sets
                // it, and null only records.
                Action<bool?> configure = tick => Configure(dock, (editor, card) =>
                {
                    CheckBox box = TestSupport.Find<CheckBox>(editor, "StartWithWindowsCheckBox");
                    shown.Add(box.Checked); if (tick.HasValue) box.Checked = tick.Value;
                });
                configure(true);
                // Enabling writes the executable path wrapped in double quotes.
                Assert.Equal("\"" + Application.ExecutablePath + "\"", value());
                configure(false);
                Assert.Null(value());
                configure(null);
                // The three visits see false, then true after the first save, then false after the
                // second.
                Assert.Equal(new[] { false, true, false }, shown);
            }
            finally
            {
                dock.Dispose();
                // If keys had to be created, the whole created subtree goes; otherwise a value
                // present before the test is written back.
                if (created != null) Registry.CurrentUser.DeleteSubKeyTree(created);
                else if (before != null) using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path[4])) key.SetValue("FlickDock", before);
            }
        }

        [Fact]
        public void RemovingSubgridOrNoteTurnsTheCardBackIntoAPlainShortcut()
        {
            TestSupport.Reset();
            GadgetSettings settings = GadgetSettings.CreateDefault();
            // The first two cards start as a subgrid and a note, and the editor is shown directly
            // without a dock.
            settings.Tiles[0].Subgrid = SubgridModel.CreateDefault(false);
            settings.Tiles[1].Note = new NoteModel { Text = "old" };
            using (EditorForm editor = new EditorForm(settings))
            {
                editor.Show();
                TileEditor[] cards = TestSupport.AllControls(editor).OfType<TileEditor>().ToArray();
                EditCard<SubgridEditorForm>(cards[0], "EditSubgrid", form => Press(form, "SubgridRemoveButton"));
                EditCard<NoteEditorForm>(cards[1], "EditNote", form => Press(form, "NoteRemoveButton"));
                foreach (TileEditor card in cards.Take(2))
                {
                    TileModel model = card.SnapshotModel();
                    // After removal each card snapshots as a plain Shortcut with neither model
                    // attached, the target box enabled again and an empty target.
                    Assert.True(model.Subgrid == null && model.Note == null && model.Kind == "Shortcut");
                    Assert.True(TestSupport.Field<TextBox>(card, "target").Enabled);
                    Assert.Equal("", model.Target);
                }
            }
        }
    }
}

/*
 * Drives the dock's forms through their real controls on the test thread. Each test starts with
 * Reset, opens a dock through ShowDock or DockManagerContext, and queues any WhenShown callback
 * before the call that opens a modal window. This order matters because the callback runs from a
 * timer inside that window's modal loop, and the call blocks until the window closes. Values are
 * caught into locals inside those callbacks and asserted once the blocking call returns. Private
 * state is read with Field, and private handlers are invoked with Call, both through reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static QuickStartGadget.Tests.TestSupport;

namespace QuickStartGadget.Tests
{
    public class ManagerAndViewerTests
    {
        /// <summary>
        /// Searches every control nested under root, at any depth, and clicks the first Button
        /// whose caption matches exactly. It throws if no button matches. Because the lookup uses
        /// the localized captions, changing a button's text breaks the tests that click it.
        /// </summary>
        static void Click(Control root, string text) { AllControls(root).OfType<Button>().First(button => button.Text == text).PerformClick(); }

        [Fact]
        public void DockManagerEditsTheProfilesAndApplyShowsExactlyTheEnabledDocks()
        {
            // Deleting the profiles file first means the context starts from defaults, which is
            // why exactly one LauncherForm is expected below.
            Reset();
            var context = new DockManagerContext();
            LauncherForm first = Application.OpenForms.OfType<LauncherForm>().Single();
            string refusal = null; int afterLastDelete = 0;
            // The whole manager script runs inside this callback because Configure blocks in the
            // manager's modal loop. The finally block closes the manager so that Configure returns
            // even when a step throws.
            WhenShown<DockManagerForm>(manager =>
            {
                try
                {
                    // Reads the manager's private working collection, so the dock count after
                    // deleting the only dock can be checked; it is expected to stay 1.
                    var docks = Field<DockProfileCollection>(manager, "working").Docks;
                    var list = Find<ListBox>(manager, "DockProfileList");
                    var enabled = Find<CheckBox>(manager, "DockProfileEnabledCheckBox");
                    Click(manager, "LÖSCHEN"); afterLastDelete = docks.Count;
                    Click(manager, "NEUES DOCK"); Click(manager, "DUPLIZIEREN");
                    // This callback is queued before UMBENENNEN because the name prompt is modal.
                    // It fills the prompt's single TextBox and confirms.
                    WhenShown<NamePrompt>(prompt => { prompt.Controls.OfType<TextBox>().Single().Text = "Werkbank"; Click(prompt, "OK"); });
                    Click(manager, "UMBENENNEN");
                    // The delete confirmation is answered with Yes, queued before the click. This
                    // leaves the two docks that the saved profiles list at the end.
                    list.SelectedIndex = 1; AnswerMessageBox(DialogResult.Yes); Click(manager, "LÖSCHEN");
                    // Unchecks enabled on both docks, so that applying must be refused. The
                    // refusal text is caught from the message box and must contain the
                    // at-least-one-dock rule.
                    foreach (int index in new[] { 0, 1 }) { list.SelectedIndex = index; enabled.Checked = false; }
                    AnswerMessageBox(DialogResult.OK, text => refusal = text); Click(manager, "ÜBERNEHMEN");
                    // Index 1 is still selected after the loop, so this dock is the one saved as
                    // Werkbank:True.
                    enabled.Checked = true;
                    // The editor opens with the title "DOCK 2". Changing it to "BANK" and saving
                    // shows up later as the running dock's Title.
                    WhenShown<EditorForm>(editor => { AllControls(editor).OfType<TextBox>().First(box => box.Text == "DOCK 2").Text = "BANK"; Click(editor, "SPEICHERN"); });
                    Click(manager, "DOCK KONFIGURIEREN");
                    // The accepted apply replaces the dock: the first LauncherForm ends up
                    // disposed, and a new single LauncherForm carries the enabled profile.
                    Click(manager, "ÜBERNEHMEN");
                }
                finally { if (manager.Visible) manager.Close(); }
            });
            // Configure is private, so it is invoked by reflection. Pump then lets the replacement
            // dock appear before the assertions run.
            Call(first, "Configure");
            Pump(500);

            Assert.Equal(1, afterLastDelete);
            Assert.Contains("Mindestens ein Dock muss aktiviert bleiben.", refusal);
            GadgetSettings shown = Field<GadgetSettings>(Application.OpenForms.OfType<LauncherForm>().Single(), "settings");
            Assert.True(first.IsDisposed);
            Assert.Equal(new[] { "Werkbank", "BANK" }, new[] { shown.ProfileName, shown.Title });
            // Reads back what was written to disk: both docks are kept, and only Werkbank is
            // enabled.
            Assert.Equal(new[] { "Dock 1:False", "Werkbank:True" }, SettingsStore.LoadAll().Docks.Select(dock => dock.ProfileName + ":" + dock.Enabled));
            context.ExitThread();
        }

        [Fact]
        public void SubgridPopupOpensBesideItsTileLaunchesTakesDropsFollowsTheDockAndClosesAfterAClick()
        {
            Reset();
            // The marker is deleted first so that its existence later proves the subgrid tile
            // really ran the script.
            string marker = Path.Combine(Path.GetTempPath(), "flickdock-tests", "subgrid.marker");
            File.Delete(marker);
            string script = Script("subgrid.sh", "touch \"" + marker + "\"");
            string icon = Path.Combine(Path.GetTempPath(), "flickdock-tests", "drop.png");
            // A blank 16×16 bitmap serves as an image file to drop as an icon.
            using (var bitmap = new Bitmap(16, 16)) bitmap.Save(icon);
            var settings = GadgetSettings.CreateDefault();
            settings.DockEdge = "None"; settings.Left = 300; settings.Top = 400;
            // The grid is 2×1 but only one tile is given. The second entry read below must
            // therefore be added by the code under test before that read, or the index would
            // throw.
            settings.Tiles[0].Subgrid = new SubgridModel { Title = "TOOLS", Columns = 2, Rows = 1, Tiles = new List<SubgridTileModel> { new SubgridTileModel { Label = "RUN", Target = script } } };
            LauncherForm dock = ShowDock(settings);
            GadgetTile anchor = Tile(dock, 0);
            // Clicking a tile that has a subgrid opens exactly one popup form.
            anchor.PerformTileClick();
            SubgridPopupForm popup = Application.OpenForms.OfType<SubgridPopupForm>().Single();
            Pump(200);
            Rectangle tileBounds = anchor.RectangleToScreen(anchor.ClientRectangle);
            // Right, left and below the tile lie on the dock, so it opens above.
            Assert.Equal(new Point(tileBounds.Left, tileBounds.Top - popup.Height - 8), popup.Location);

            // The first popup tile runs the script. WaitFor polls for up to 5 s while pumping
            // messages.
            PopupTile(popup, 0).PerformTileClick();
            Assert.True(WaitFor(() => File.Exists(marker)));
            SubgridTileModel second = settings.Tiles[0].Subgrid.Tiles[1];
            // Dropping a file on the empty cell sets Target to the full path and Label to the file
            // name without its extension, so "subgrid.sh" becomes "subgrid".
            Drop(PopupTile(popup, 1), script);
            Assert.Equal(new[] { script, "subgrid" }, new[] { second.Target, second.Label });
            string targetIcon = second.IconSource;
            // Dropping an image replaces only the icon. The new IconSource is a path under
            // Data/Icons starting with subgrid01-tile02; only that prefix is checked.
            Drop(PopupTile(popup, 1), icon);
            Assert.NotEqual(targetIcon, second.IconSource);
            Assert.StartsWith(Path.Combine("Data", "Icons", "subgrid01-tile02"), second.IconSource);

            Point before = popup.Location;
            // Moving the dock by (+40, −30) must move the popup by the same offset at once, with
            // no pumping in between.
            dock.Location = new Point(dock.Left + 40, dock.Top - 30);
            Assert.Equal(new Point(before.X + 40, before.Y - 30), popup.Location);
            // The flag is set on the same settings object the dock uses, so the next tile click
            // both launches the tile and disposes the popup.
            settings.CloseSubgridOnTileClick = true;
            PopupTile(popup, 0).PerformTileClick();
            Assert.True(popup.IsDisposed);
            dock.Close();
            foreach (string file in new[] { marker, script, icon }) File.Delete(file);
        }

        [Fact]
        public void NoteViewerShowsTheNotePastesCopiesSavesAndCancelKeepsTheOldText()
        {
            Reset();
            var settings = GadgetSettings.CreateDefault();
            settings.DockEdge = "None"; settings.Tiles[2].Note = new NoteModel { Text = "remember" };
            LauncherForm dock = ShowDock(settings);
            string shown = null, copied = null;
            // Queued before the tile click, because the click blocks while the viewer is open. The
            // second callback is registered only after the first one has fired, so each callback
            // handles one opening.
            WhenShown<NoteViewerForm>(viewer =>
            {
                TextBox content = Find<TextBox>(viewer, "NoteContent");
                // Moving the caret to the end makes the paste append, giving "remember milk".
                shown = content.Text; content.Select(content.TextLength, 0);
                Clipboard.SetText(" milk");
                Find<Button>(viewer, "NotePasteButton").PerformClick();
                // Although nothing is selected, copy is expected to put the whole note text on the
                // clipboard.
                Find<Button>(viewer, "NoteCopyButton").PerformClick();
                copied = Clipboard.GetText();
                // Save writes the text into the tile's note and into the stored profile; both are
                // checked below.
                Find<Button>(viewer, "NoteSaveButton").PerformClick();
            });
            Tile(dock, 2).PerformTileClick();
            // The second opening edits the text and cancels, so the saved "remember milk" must
            // survive.
            WhenShown<NoteViewerForm>(viewer => { Find<TextBox>(viewer, "NoteContent").Text = "dropped"; Find<Button>(viewer, "NoteCancelButton").PerformClick(); });
            Tile(dock, 2).PerformTileClick();

            Assert.Equal(new[] { "remember", "remember milk" }, new[] { shown, copied });
            Assert.Equal("remember milk", settings.Tiles[2].Note.Text);
            Assert.Equal("remember milk", SettingsStore.LoadAll().Docks.Single(item => item.ProfileId == settings.ProfileId).Tiles[2].Note.Text);
            dock.Close();
        }

        [Fact]
        public void SkinsImportUnderUniqueNamesGiveTheEdgeBackgroundAndBadArchivesAreRefusedInTheEditor()
        {
            Reset();
            string skins = Path.Combine(SettingsStore.BaseFolder, "Data", "Skins"), source = Path.Combine(Path.GetTempPath(), "flickdock-tests", "Glass");
            // Removing the skins folder makes the unique names start again from plain "Glass".
            if (Directory.Exists(skins)) Directory.Delete(skins, true);
            Directory.CreateDirectory(source);
            var png = new MemoryStream();
            // One 30×30 bitmap is saved three times: as Glass.png, as nxbackleft.png inside the
            // Glass folder, and into a memory stream that becomes the zip entries.
            using (var bitmap = new Bitmap(30, 30)) { bitmap.Save(source + ".png"); bitmap.Save(Path.Combine(source, "nxbackleft.png")); bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png); }
            Zip(source + ".zip", png.ToArray(), "theme/nxback.png", "theme/nxbacktop.png");
            var settings = GadgetSettings.CreateDefault();
            settings.DockEdge = "Top";
            var imported = new List<string>();
            // Each reason lines up by index with the bad archive Glass0.zip, Glass1.zip or
            // Glass2.zip.
            string[] reasons = { "Unsafe path in skin.", "The skin does not contain a supported background image.", "Skin exceeds the safe import limit." };
            using (EditorForm editor = new EditorForm(settings))
            {
                // A file, a folder and an archive, all named Glass, import as Glass, Glass-2 and
                // Glass-3. DockSkinPath is recorded after each import.
                foreach (string path in new[] { source + ".png", source, source + ".zip" }) { Call(editor, "ImportSkin", path); imported.Add(settings.DockSkinPath); }
                // The text box shows only the folder name, while DockSkinPath holds the relative
                // Data/Skins path.
                Assert.Equal("Glass-3", Find<TextBox>(editor, "DockSkinPathTextBox").Text);
                // The bad archives are: one whose entry climbs out with "..", one with no image,
                // and one with a single entry of 97 << 20 = 101,711,872 zero bytes.
                Zip(source + "0.zip", png.ToArray(), "../escape.png"); Zip(source + "1.zip", png.ToArray(), "readme.txt"); Zip(source + "2.zip", new byte[97 << 20], "huge.png");
                for (int index = 0; index < 3; index++)
                {
                    string text = null;
                    // Queued before each import because the error appears in a modal message box.
                    // The caught text must hold the German prefix followed by the reason.
                    AnswerMessageBox(DialogResult.OK, shown => text = shown);
                    Call(editor, "ImportSkin", source + index + ".zip");
                    Assert.Contains("Der Dock-Skin konnte nicht importiert werden:\r\n\r\n" + reasons[index], text);
                }
            }
            Assert.Equal(new[] { "Glass", "Glass-2", "Glass-3" }.Select(name => Path.Combine("Data", "Skins", name)), imported);
            // The failed imports leave DockSkinPath pointing at Glass-3.
            Assert.Equal(imported[2], settings.DockSkinPath);

            LauncherForm dock = ShowDock(settings);
            // With the Top edge, the backdrop's private skinFile is Glass-3's theme/nxbacktop.png
            // rather than nxback.png.
            Assert.EndsWith(Path.Combine("Glass-3", "theme", "nxbacktop.png"), Field<string>(Field<Form>(dock, "backdrop"), "skinFile"));
            dock.Close();
            Directory.Delete(source, true);
            foreach (string file in new[] { ".png", ".zip", "0.zip", "1.zip", "2.zip" }) File.Delete(source + file);
        }

        [Fact]
        public void EnglishChosenGivesEnglishMenusEditorAndDialogsOtherwiseGerman()
        {
            Reset();
            // The same checks run once per language, and the expected lists are picked by the
            // english flag.
            foreach (string language in new[] { "en", "de" })
            {
                bool english = language == "en";
                var settings = GadgetSettings.CreateDefault();
                // A note on tile 1 lets a NoteViewerForm be built for that tile further down.
                settings.DockEdge = "None"; settings.Language = language; settings.Tiles[1].Note = new NoteModel();
                LauncherForm dock = ShowDock(settings);
                string message = null, prompt = null;
                AnswerMessageBox(DialogResult.OK, text => message = text);
                // The message box raised by clicking tile 4 is answered and caught. It must report
                // that the target was not found.
                Tile(dock, 4).PerformTileClick();
                // Collected in a fixed order: the context menu texts, then the editor title, the
                // viewer's save button, and the manager title. Nine entries in all are compared.
                var texts = dock.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(item => item.Text).ToList();
                using (var editor = new EditorForm(settings.Clone())) texts.Add(editor.Text);
                using (var viewer = new NoteViewerForm(settings.Tiles[1], settings, dock.Bounds)) texts.Add(Find<Button>(viewer, "NoteSaveButton").Text);
                using (var manager = new DockManagerForm(new DockProfileCollection { Docks = { settings } }))
                {
                    texts.Add(manager.Text);
                    // Catches the prompt's caption and button captions, then closes it unanswered
                    // so that RenameDock returns.
                    WhenShown<NamePrompt>(form => { prompt = form.Text + ":" + string.Join(",", form.Controls.OfType<Button>().Select(button => button.Text)); form.Close(); });
                    Call(manager, "RenameDock");
                }
                Assert.Equal(english
                    ? new[] { "Collapse", "Lock dock", "Add separator", "Add spacer", "Configure ...", "Exit", "Configure FlickDock", "SAVE", "Manage FlickDock docks" }
                    : new[] { "Einklappen", "Dock sperren", "Trennlinie hinzufügen", "Abstandshalter hinzufügen", "Konfigurieren ...", "Beenden", "FlickDock konfigurieren", "SPEICHERN", "FlickDock-Docks verwalten" }, texts);
                Assert.Equal(english ? "Rename dock:CANCEL,OK" : "Dock umbenennen:ABBRECHEN,OK", prompt);
                Assert.Contains(english ? "The target was not found:" : "Das Ziel wurde nicht gefunden:", message);
                dock.Close();
            }
        }

        [Fact]
        public void DockShownOnAllVirtualDesktopsKeepsRunningThroughTheDesktopTimer()
        {
            Reset();
            var settings = GadgetSettings.CreateDefault();
            // With this flag set, the dock starts its desktop timer.
            settings.ShowOnAllDesktops = true;
            LauncherForm dock = ShowDock(settings);
            // Each 400 ms tick asks the stand-in's desktop manager; a failing COM activation would abort this process.
            Pump(1300);
            Assert.True(dock.Visible);
            // For the dock's handle, MoveToCurrentDesktop is expected to return false.
            Assert.False(VirtualDesktopFollower.MoveToCurrentDesktop(dock.Handle));
            dock.Close();
        }

        /// <summary>
        /// Writes every name as its own entry holding the same bytes. Zero bytes compress well, so
        /// the 97 MiB entry still yields a small archive file.
        /// </summary>
        static void Zip(string path, byte[] content, params string[] names)
        {
            using (var archive = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                foreach (string name in names)
                    using (Stream stream = archive.CreateEntry(name, CompressionLevel.Fastest).Open()) stream.Write(content, 0, content.Length);
        }

        /// <summary>
        /// Calls the protected OnDragDrop directly with a FileDrop holding one path, so no real
        /// drag operation takes place.
        /// </summary>
        static void Drop(Control target, string path) { Call(target, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.All, DragDropEffects.Link)); }

        /// <summary>
        /// Tiles are taken in their order within SubgridPanel's control collection.
        /// </summary>
        static GadgetTile PopupTile(SubgridPopupForm popup, int index) { return Find<Panel>(popup, "SubgridPanel").Controls.OfType<GadgetTile>().ElementAt(index); }
    }
}

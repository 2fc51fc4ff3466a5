/*
 * Drives the launcher dock through its real controls with xUnit: TestSupport helpers call
 * protected handlers like OnClick and OnDragDrop by name and read private fields such as
 * "settings" and "icon". Most UI tests start from Dock(), which resets shared state, builds
 * English default settings, applies a per-test change and shows the dock. They then compare the
 * live settings with the copy SettingsStore reloads. The last three tests call the static
 * placement and sizing methods directly with fixed rectangles. Temporary files share one temp
 * folder under names starting "dockjob", and Dispose, run after each test, deletes them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static QuickStartGadget.Tests.TestSupport;

namespace QuickStartGadget.Tests
{
    public class DockJobTests : IDisposable
    {
        /// <summary>
        /// Created once when the type initialises; CreateDirectory returns the existing folder if
        /// it is already there. DockWindowPartsTests writes into the same folder under other names,
        /// which Dispose leaves alone.
        /// </summary>
        static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "flickdock-tests")).FullName;

        public void Dispose()
        {
            // Only top-level entries matching "dockjob*" are removed, each as a file or else as a
            // directory.
            if (Directory.Exists(Folder))
                foreach (string path in Directory.GetFileSystemEntries(Folder, "dockjob*")) if (File.Exists(path)) File.Delete(path); else Directory.Delete(path);
        }

        /// <summary>
        /// Language is fixed to "en" so menu lookups by text such as "Add separator" and "Collapse"
        /// find their items. Reset runs before the settings are built, and the change callback runs
        /// last so it can override any default.
        /// </summary>
        static LauncherForm Dock(Action<GadgetSettings> change = null)
        {
            Reset();
            GadgetSettings settings = GadgetSettings.CreateDefault();
            settings.Language = "en";
            change?.Invoke(settings);
            return ShowDock(settings);
        }

        /// <summary>
        /// Returns the settings object the dock mutates in memory, as opposed to Saved, which
        /// reloads what was written to the store.
        /// </summary>
        static GadgetSettings Live(LauncherForm dock) { return Field<GadgetSettings>(dock, "settings"); }

        /// <summary>
        /// Matches the saved dock by the live ProfileId; Single throws if the store holds none or
        /// several with that id.
        /// </summary>
        static GadgetSettings Saved(LauncherForm dock) { return SettingsStore.LoadAll().Docks.Single(item => item.ProfileId == Live(dock).ProfileId); }

        /// <summary>
        /// Always writes the same path, so each call overwrites one 16x16 solid blue PNG.
        /// </summary>
        static string BlueImage()
        {
            string path = Path.Combine(Folder, "dockjob.png");
            using (Bitmap bitmap = new Bitmap(16, 16)) { using (Graphics paint = Graphics.FromImage(bitmap)) paint.Clear(Color.Blue); bitmap.Save(path, ImageFormat.Png); }
            return path;
        }

        /// <summary>
        /// Pixel (36,36) lies outside the 16x16 source, so the check passes only when the tile
        /// holds a larger rendering of the dropped image.
        /// </summary>
        static bool ShowsBlue(GadgetTile tile) { return ((Bitmap)Field<Image>(tile, "icon")).GetPixel(36, 36).ToArgb() == Color.Blue.ToArgb(); }

        /// <summary>
        /// Passes MouseEventArgs rather than plain EventArgs so the tile can tell which button was
        /// used; the first test relies on this to show that a right click starts nothing.
        /// </summary>
        static void Click(LauncherForm dock, int index, MouseButtons button = MouseButtons.Left) { Call(Tile(dock, index), "OnClick", new MouseEventArgs(button, 1, 5, 5, 0)); }

        /// <summary>
        /// The drop point is (0,0), so the target is chosen by the control the handler is called
        /// on, not by coordinates.
        /// </summary>
        static void Drop(Control target, string format, object data) { Call(target, "OnDragDrop", new DragEventArgs(new DataObject(format, data), 0, 0, 0, DragDropEffects.All, 0)); }

        /// <summary>
        /// Single fails the test if the menu text is missing or appears twice.
        /// </summary>
        static void Menu(ContextMenuStrip menu, string text) { menu.Items.OfType<ToolStripItem>().Single(item => item.Text == text).PerformClick(); }

        /// <summary>
        /// Searches every nested control of the form, not only its direct children.
        /// </summary>
        static void Press(Form form, string text) { AllControls(form).OfType<Button>().Single(button => button.Text == text).PerformClick(); }

        static void Open(LauncherForm dock) { Call(Find<Control>(dock, "ConfigureButton"), "OnClick", EventArgs.Empty); }

        /// <summary>
        /// The "Color" handler is registered before the click because the dialog is modal and the
        /// click does not return until it closes. The handler sets the colour through the dialog's
        /// "owner" field and answers OK.
        /// </summary>
        static void PickColour(EditorForm editor, Color colour)
        {
            WhenShown(form => form.Text == "Color", form => { Field<ColorDialog>(form, "owner").Color = colour; form.DialogResult = DialogResult.OK; });
            Field<Button>(editor, "runningIndicatorColor").PerformClick();
        }

        [Fact]
        public void ClickedTileStartsItsProgramBringsARunningOneForwardAndWarnsWhenTheTargetIsMissing()
        {
            // The marker file shows that a launch happened; each step checks whether it appeared.
            string marker = Path.Combine(Folder, "dockjob-started");
            // Mono names a process after its binary, not a script, so the running program is a bash
            // copy: started bare, it runs BASH_ENV, which leaves the marker.
            string app = Path.Combine(Folder, "dockjob-app.exe");
            // The bash copy carries an .exe name so it can serve as tile 1's target and as the
            // running process that matches it.
            File.Copy("/bin/bash", app, true);
            LauncherForm dock = Dock(settings =>
            {
                settings.Tiles[0].Target = Script("dockjob-start.exe", "touch '" + marker + "'");
                settings.Tiles[1].Target = app;
                settings.Tiles[2].Target = Path.Combine(Folder, "dockjob-missing.exe");
            });
            // A right click followed by a 500 ms pump must leave no marker, so only the left
            // button launches.
            Click(dock, 0, MouseButtons.Right);
            Pump(500);
            Assert.False(File.Exists(marker));
            Click(dock, 0);
            Assert.True(WaitFor(() => File.Exists(marker)));

            File.Delete(marker);
            // Started before BASH_ENV is set, so this instance never touches the marker, and
            // "sleep 30" keeps it alive during the clicks.
            Process running = Process.Start(new ProcessStartInfo(app, "-c \"sleep 30; :\"") { UseShellExecute = false });
            // Only a bash launched from now on runs this script. The marker therefore appears only
            // if the dock starts a new instance instead of bringing the running one forward.
            Environment.SetEnvironmentVariable("BASH_ENV", Script("dockjob-mark.sh", "touch '" + marker + "'; exit"));
            try
            {
                Click(dock, 1);
                // A full second gives a wrongly started instance time to leave the marker.
                Pump(1000);
                Assert.False(File.Exists(marker));
                running.Kill(); running.WaitForExit();
                Click(dock, 1);
                Assert.True(WaitFor(() => File.Exists(marker)));
            }
            finally { Environment.SetEnvironmentVariable("BASH_ENV", null); if (!running.HasExited) running.Kill(); running.Dispose(); }

            string text = null;
            // Answers the next message box with OK and hands its text to the callback; the "not
            // found" text is checked after the click.
            AnswerMessageBox(DialogResult.OK, shown => text = shown);
            Click(dock, 2);
            Assert.Contains("The target was not found:", text);
            dock.Close();
        }

        [Fact]
        public void RunningDotShowsWhileTheTargetProgramRunsAndGoesWithinAPoll()
        {
            string app = Path.Combine(Folder, "dockjob-run.exe");
            File.Copy("/bin/sleep", app, true);
            LauncherForm dock = Dock(settings => settings.Tiles[0].Target = app);
            // The dot is read from the tile's private "applicationRunning" flag.
            Func<bool> dot = () => Field<bool>(Tile(dock, 0), "applicationRunning");
            Assert.False(dot());
            using (Process running = Process.Start(new ProcessStartInfo(app, "30") { UseShellExecute = false }))
            {
                // Two seconds to notice the process and 1.5 seconds to drop it bound how often the
                // tile polls for running processes.
                Assert.True(WaitFor(dot, 2000));
                running.Kill(); running.WaitForExit();
            }
            Assert.True(WaitFor(() => !dot(), 1500));
            dock.Close();
        }

        [Fact]
        public void DroppedFileOrFolderBecomesTheTargetAnImageOnlyTheIconAndDroppedTilesReorderUnlessLocked()
        {
            LauncherForm dock = Dock();
            // Tile 2's default target is kept so the test can later show that dropping an image
            // leaves it unchanged.
            string pictures = Tile(dock, 2).Target, folder = Directory.CreateDirectory(Path.Combine(Folder, "dockjob")).FullName, tool = Script("dockjob-tool.exe", "");
            Drop(Tile(dock, 0), DataFormats.FileDrop, new[] { folder });
            Drop(Tile(dock, 1), DataFormats.FileDrop, new[] { tool });
            Drop(Tile(dock, 2), DataFormats.FileDrop, new[] { BlueImage() });
            GadgetSettings saved = Saved(dock);
            // Dropped files and folders take their label from the name without extension, as in
            // "dockjob-tool". The image on tile 2 keeps the label "BILDER" and its target and only
            // changes the icon.
            Assert.Equal(new[] { "dockjob/" + folder, "dockjob-tool/" + tool, "BILDER/" + pictures }, saved.Tiles.Take(3).Select(tile => tile.Label + "/" + tile.Target));
            Assert.All(saved.Tiles.Take(2), tile => Assert.NotEmpty(tile.IconSource));
            Assert.True(ShowsBlue(Tile(dock, 2)));

            // The "FlickDock.TileIndex" payload is the source index. Dropping tile 0 on tile 1
            // moves it there: [dockjob, dockjob-tool, BILDER] becomes [dockjob-tool, dockjob,
            // BILDER].
            Drop(Tile(dock, 1), "FlickDock.TileIndex", 0);
            Assert.Equal(new[] { "dockjob-tool", "dockjob", "BILDER" }, Saved(dock).Tiles.Take(3).Select(tile => tile.Label));
            // Moving index 0 onto tile 7, the last of the default tiles, sends dockjob-tool to the
            // end and leaves dockjob at position 0.
            Drop(Tile(dock, 7), "FlickDock.TileIndex", 0);
            Assert.Equal("dockjob-tool", Saved(dock).Tiles.Last().Label);
            // With the dock locked, a drop of index 0 onto tile 2 must not move anything, so tile
            // 0 still reads "dockjob".
            Live(dock).DockLocked = true;
            Drop(Tile(dock, 2), "FlickDock.TileIndex", 0);
            Assert.Equal("dockjob", Tile(dock, 0).TileLabel);
            dock.Close();
        }

        [Fact]
        public void MenusAddInsertAndRemoveItemsLockCollapseAndExitAndSaveEachChange()
        {
            LauncherForm dock = Dock(settings => { settings.Tiles.RemoveRange(2, 6); settings.Columns = 2; });
            // Prints each saved item's Kind, or its label where Kind is null, in order.
            Func<string> kinds = () => string.Join(",", Saved(dock).Tiles.Select(tile => tile.Kind ?? tile.Label));
            Menu(dock.ContextMenuStrip, "Add separator");
            Menu(dock.ContextMenuStrip, "Add spacer");
            Menu(Tile(dock, 1).ContextMenuStrip, "Insert separator before");
            Menu(Tile(dock, 0).ContextMenuStrip, "Insert spacer before");
            // The dock menu appends, giving [DOKUMENTE, DOWNLOADS, Separator, Spacer]. The tile
            // menus insert before their tile, giving Separator at 1 and then Spacer at 0.
            Assert.Equal("Spacer,DOKUMENTE,Separator,DOWNLOADS,Separator,Spacer", kinds());
            // Six removals on six items leave one Spacer, so the dock ends with one item rather
            // than none.
            for (int round = 0; round < 6; round++) Menu(Tile(dock, 0).ContextMenuStrip, "Remove item");
            Assert.Equal("Spacer", kinds());

            // Locking from the dock menu and unlocking from a tile menu each reach the saved
            // settings at once.
            Menu(dock.ContextMenuStrip, "Lock dock");
            Assert.True(Saved(dock).DockLocked);
            Menu(Tile(dock, 0).ContextMenuStrip, "Unlock dock");
            Assert.False(Saved(dock).DockLocked);

            int width = dock.Width;
            Menu(dock.ContextMenuStrip, "Collapse");
            // Collapse must be saved and must narrow the window. Expand must restore the exact
            // earlier width, and a double click on the rail collapses it again.
            Assert.True(Saved(dock).Collapsed && dock.Width < width);
            Menu(dock.ContextMenuStrip, "Expand");
            Assert.Equal(width, dock.Width);
            Call(Find<Panel>(dock, "ControlRail"), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, 60, 0));
            Assert.True(Saved(dock).Collapsed);

            // Left is set directly on the window; Exit must dispose the form and still save that
            // position.
            dock.Left = 321;
            Menu(dock.ContextMenuStrip, "Exit");
            Assert.True(dock.IsDisposed);
            Assert.Equal(321, Saved(dock).Left);
        }

        [Fact]
        public void DraggedRailDocksAtTheNearEdgeHidesThereComesBackAtTheEdgeAndHoveredTilesGrow()
        {
            // The dock starts free at (300,300), and a 170 percent magnification is expected to
            // appear as VisualScale 1.7 on the hovered tile only.
            LauncherForm dock = Dock(settings => { settings.DockEdge = "None"; settings.Left = settings.Top = 300; settings.MagnificationPercent = 170; });
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Call(Tile(dock, 1), "OnMouseEnter", EventArgs.Empty);
            Assert.True(WaitFor(() => Tile(dock, 1).VisualScale == 1.7, 2000));
            Assert.Equal(1.0, Tile(dock, 0).VisualScale);

            Panel rail = Find<Panel>(dock, "ControlRail");
            // The press sits 10 pixels right of and 40 below the window origin. Moving the cursor
            // to (area.Left+30, 500) must therefore place the window at (area.Left+20, 460).
            MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, 10, 40, 0);
            Cursor.Position = new Point(dock.Left + 10, dock.Top + 40);
            Call(rail, "OnMouseDown", press);
            Cursor.Position = new Point(area.Left + 30, 500);
            Call(rail, "OnMouseMove", press);
            Assert.Equal(new Point(area.Left + 20, 460), dock.Location);
            // Releasing near the left edge docks the window there flush with the work area and
            // turns it vertical, so it becomes taller than wide.
            Call(rail, "OnMouseUp", press);
            Assert.Equal("Left", Saved(dock).DockEdge);
            Assert.Equal(area.Left, dock.Left);
            Assert.True(dock.Height > dock.Width);

            // With the cursor far from the edge the docked window slides away; bringing it back to
            // the edge reveals it again.
            Cursor.Position = new Point(area.Left + 800, area.Top + 400);
            // openbox keeps some pixels of a window on screen: hidden means mostly past the edge.
            Assert.True(WaitFor(() => dock.Right < area.Left + dock.Width / 2, 5000));
            Cursor.Position = new Point(area.Left, area.Top + 400);
            Assert.True(WaitFor(() => dock.Left == area.Left, 2000));
            // A slow slide ends on its target rather than a few pixels short.
            Live(dock).AnimationDurationMs = 300;
            Live(dock).DockAutoHide = false;
            // Auto-hide is off so the dock stays out after RevealDock, which must end exactly at
            // the left of the given rectangle, 200 pixels in.
            Call(dock, "RevealDock", new Rectangle(area.Left + 200, area.Top, 600, area.Height));
            Assert.True(WaitFor(() => dock.Left == area.Left + 200, 3000));
            dock.Close();
        }

        [Fact]
        public void GearEditorChangesNothingWithoutSaveAndOnSaveAppliesEveryChangeThatARestartKeeps()
        {
            string tool = Script("dockjob-tool.exe", ""), image = BlueImage();
            LauncherForm dock = Dock(settings =>
            {
                settings.Language = "de"; settings.DockEdge = "None"; settings.Left = settings.Top = 100;
                // German, free at (100,100), four tiles in four columns, with a default subgrid on
                // tile 3 to receive a dropped card.
                settings.Tiles.RemoveRange(4, 4); settings.Columns = 4; settings.Tiles[3].Subgrid = SubgridModel.CreateDefault(false);
            });
            // The editor is closed without saving, so the red colour and the "NO" title must not
            // reach the live or saved settings.
            WhenShown<EditorForm>(editor => { PickColour(editor, Color.Red); Field<TextBox>(editor, "title").Text = "NO"; editor.Close(); });
            Open(dock);
            Assert.Equal("FLICKDOCK #2A94FF", Saved(dock).Title + " " + Live(dock).RunningIndicatorColor);

            WhenShown<EditorForm>(editor =>
            {
                // Each "name=value" pair sets the NumericUpDown held in the editor field of that
                // name.
                foreach (string pair in new[] { "columns=5", "gap=10", "tileSize=80", "magnification=180", "animationDuration=300" })
                    Field<NumericUpDown>(editor, pair.Split('=')[0]).Value = int.Parse(pair.Split('=')[1]);
                Field<TextBox>(editor, "title").Text = "WORK";
                Field<ComboBox>(editor, "language").SelectedIndex = 1;
                Field<ComboBox>(editor, "dockOrientation").SelectedIndex = 2;
                Field<ComboBox>(editor, "dockAlignment").SelectedIndex = 2;
                // Each checkbox is inverted. The expected false, false, true, true after saving
                // shows what each started as.
                foreach (string name in new[] { "dockAutoHide", "showHoverLabels", "dockLocked", "showDockAccentLine" }) Field<CheckBox>(editor, name).Checked ^= true;
                PickColour(editor, Color.FromArgb(255, 128, 0));
                FlowLayoutPanel cards = Field<FlowLayoutPanel>(editor, "cards");
                TileEditor[] card = cards.Controls.OfType<TileEditor>().ToArray();
                Field<TextBox>(card[0], "target").Text = tool;
                // Card 1's image only changes its icon, card 2 becomes a separator and card 4 a
                // spacer. Card 0 dropped on card 3's subgrid button puts its target into that
                // subgrid.
                Drop(Field<PictureBox>(card[1], "preview"), DataFormats.FileDrop, new[] { image });
                Menu(Field<ContextMenuStrip>(card[2], "targetMenu"), "Trennlinie");
                Menu(Field<ContextMenuStrip>(card[4], "targetMenu"), "Abstandshalter");
                Drop(Field<Button>(card[3], "subgridButton"), "FlickDock.TileEditor", card[0]);
                // Moving card 4 before card 0 shifts the others by one, so card 0 ends up as tile
                // 1, card 1 as tile 2 and card 3 as tile 4.
                EditorForm.ReorderCards(cards, card[4], card[0]);
                Press(editor, "SPEICHERN");
            });
            Open(dock);

            foreach (bool restart in new[] { false, true })
            {
                // The second pass disposes the dock and builds a new one from the stored copy, so
                // each assertion also checks what was written.
                if (restart) { string id = Live(dock).ProfileId; dock.Dispose(); dock = ShowDock(SettingsStore.LoadAll().Docks.Single(item => item.ProfileId == id)); }
                GadgetSettings saved = Live(dock);
                Assert.Equal(new object[] { 10, 80, 180, 300, "WORK", "en", "Vertical", "End", false, false, true, true, "#FF8000" },
                    new object[] { saved.Gap, saved.TileSize, saved.MagnificationPercent, saved.AnimationDurationMs, saved.Title, saved.Language, saved.DockOrientation, saved.DockAlignment,
                        saved.DockAutoHide, saved.ShowHoverLabels, saved.DockLocked, saved.ShowDockAccentLine, saved.RunningIndicatorColor });
                Assert.Equal("Spacer/ABSTAND Shortcut/DOKUMENTE Shortcut/DOWNLOADS Separator/TRENNER Shortcut/DESKTOP", string.Join(" ", saved.Tiles.Select(tile => tile.Kind + "/" + tile.Label)));
                Assert.Equal(tool, saved.Tiles[1].Target);
                Assert.Equal(tool, saved.Tiles[4].Subgrid.Tiles.Single(tile => !string.IsNullOrEmpty(tile.Target)).Target);
                GadgetTile tile2 = Tile(dock, 2);
                Assert.True(ShowsBlue(tile2));
                Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), tile2.RunningIndicatorColor.ToArgb());
                // The expected width 144 is the 80-pixel tile at 180 percent. The 10 between tile
                // 1's bottom and tile 2's top is the new gap in the vertical layout.
                Assert.Equal(new[] { 144, 10 }, new[] { tile2.Width, tile2.Top - Tile(dock, 1).Bottom });
                Assert.True(dock.Height > dock.Width);
                Assert.Single(dock.Controls.Find("DockAccentLine", false));
                // The English "Collapse" item shows the changed language reached the dock menu.
                Assert.Equal("Collapse", dock.ContextMenuStrip.Items[0].Text);
            }
            dock.Close();
        }

        [Fact]
        public void GearOfAManagedDockGoesThroughTheDockManagerAndItsSaveRebuildsTheDock()
        {
            Reset();
            DockManagerContext context = new DockManagerContext();
            // The manager context opens exactly one dock of its own, which Single picks up.
            LauncherForm dock = Application.OpenForms.OfType<LauncherForm>().Single();
            // The editor handler is registered inside the manager handler, before "DOCK
            // KONFIGURIEREN" opens the editor modally. "ÜBERNEHMEN" then applies the manager's
            // changes.
            WhenShown<DockManagerForm>(manager =>
            {
                WhenShown<EditorForm>(editor => { Field<TextBox>(editor, "title").Text = "MANAGED"; Press(editor, "SPEICHERN"); });
                Press(manager, "DOCK KONFIGURIEREN");
                Press(manager, "ÜBERNEHMEN");
            });
            Open(dock);
            // Saving through the manager replaces the dock: the old window is disposed and the
            // single open dock and the single stored dock both carry the new title.
            Assert.True(WaitFor(() => dock.IsDisposed));
            Assert.Equal("MANAGED", Live(Application.OpenForms.OfType<LauncherForm>().Single()).Title);
            Assert.Equal("MANAGED", SettingsStore.LoadAll().Docks.Single().Title);
            context.ExitThread();
        }

        [Fact]
        public void SavedAndDockedPositionsStayOnTheMonitorTheyOverlapMostAndOnTheirEdge()
        {
            Rectangle primary = new Rectangle(0, 0, 1920, 1040), area = new Rectangle(100, 50, 1000, 700);
            Rectangle[] all = { primary, new Rectangle(1920, 0, 1280, 984) };
            // A 300x100 window against a 1920x1040 primary and a 1280x984 monitor to its right.
            Func<int, int, Point> resolve = (x, y) => LauncherForm.ResolveInitialLocation(new Point(x, y), new Size(300, 100), primary, all);
            Point fallback = new Point(1920 - 300 - 24, 48);
            // At (1800,50) the window overlaps the right monitor by 180 pixels and the primary by
            // 120, so it moves to x 1920. At (3100,950) it is clamped to (3200-300, 984-100) =
            // (2900,884). At (-1,200) it is clamped to x 0. (-1,-1) and a point on no monitor both
            // get the fallback near the primary's top right, 24 pixels in from its right edge.
            Assert.Equal(new[] { new Point(2000, 50), new Point(1920, 50), new Point(2900, 884), new Point(0, 200), fallback, fallback },
                new[] { resolve(2000, 50), resolve(1800, 50), resolve(3100, 950), resolve(-1, 200), resolve(-1, -1), resolve(5000, 5000) });
            // With no monitor list, even a point inside the primary gets the fallback.
            Assert.Equal(fallback, LauncherForm.ResolveInitialLocation(new Point(100, 100), new Size(300, 100), primary, null));

            Func<string, int, int, Point> docked = (edge, x, y) => LauncherForm.DockedLocation(edge, new Point(x, y), new Size(200, 80), area);
            // In the area from (100,50) to (1100,750), a 200x80 window docks at x 100 on the left,
            // 1100-200 = 900 on the right, y 50 at the top and 750-80 = 670 at the bottom. The
            // other coordinate is kept but clamped, so y 2000 becomes 670. "None" leaves the point
            // as it is.
            Assert.Equal(new[] { new Point(100, 300), new Point(900, 300), new Point(500, 50), new Point(500, 670), new Point(100, 670), new Point(500, 300) },
                new[] { docked("Left", 500, 300), docked("Right", 500, 300), docked("Top", 500, 300), docked("Bottom", 500, 300), docked("Left", 500, 2000), docked("None", 500, 300) });
        }

        [Fact]
        public void EdgeTriggerIsAThreePixelBandAtTheEdgeAlongTheDockOnly()
        {
            Rectangle area = new Rectangle(0, 0, 1600, 900), side = new Rectangle(0, 300, 100, 400), across = new Rectangle(600, 0, 400, 100);
            Func<int, int, string, bool> at = (x, y, edge) => LauncherForm.CursorAtDockEdge(new Point(x, y), area, edge, edge == "Left" || edge == "Right" ? side : across);
            // On the left edge x 0 to 2 triggers only for y from 300 up to but not including 700,
            // the side dock's span. The other edges work the same way, for example x 1597 to 1599
            // on the right.
            Assert.All(new[] { at(2, 300, "Left"), at(1597, 699, "Right"), at(600, 2, "Top"), at(999, 897, "Bottom") }, Assert.True);
            Assert.All(new[] { at(3, 400, "Left"), at(0, 299, "Left"), at(0, 700, "Left"), at(1596, 400, "Right"), at(700, 3, "Top"), at(1000, 0, "Top"),
                at(700, 896, "Bottom"), at(599, 899, "Bottom"), at(0, 0, "None") }, Assert.False);
        }

        [Fact]
        public void GridCapacityCountsTilesThatFitBesideTheRailWithoutATrailingGapFrom1To64()
        {
            // Every width below is 28 pixels more than its columns need. For example 324 = 28 +
            // 3×96 + 2×4 fits 3 columns while 323 fits 2, and 296 = 3×96 + 2×4 fits 3 rows.
            // Results never drop below 1 or exceed 64, as the 50-pixel and 20000-pixel cases show.
            Func<int, int, int, int, Size> capacity = (width, height, tile, gap) => LauncherForm.GridCapacity(new Rectangle(0, 0, width, height), tile, gap);
            Assert.Equal(new[] { new Size(9, 10), new Size(3, 3), new Size(2, 2), new Size(1, 1), new Size(64, 64) },
                new[] { capacity(1000, 1000, 96, 4), capacity(324, 296, 96, 4), capacity(323, 295, 96, 4), capacity(50, 50, 96, 4), capacity(20000, 20000, 72, 0) });
        }
    }
}

/*
 * Tests the parts around the dock window: the gear and close glyph buttons, the hover label form,
 * the accent line control and the skin backdrop form. UI tests show a dock through TestSupport and
 * call protected handlers by name. Placement helpers such as ChooseLocation and BoundsForDock are
 * checked directly with fixed rectangles and worked pixel values. Configure is shared by the two
 * editor-driven tests: it registers an editor handler that edits and presses "SPEICHERN", then
 * clicks the gear.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QuickStartGadget.Tests
{
    public class DockWindowPartsTests
    {
        /// <summary>
        /// Label forms may stay open while hidden, so only a visible one counts as shown; null
        /// means no label is showing.
        /// </summary>
        private static DockHoverLabelForm ShownLabel()
        {
            return Application.OpenForms.OfType<DockHoverLabelForm>().FirstOrDefault(form => form.Visible);
        }

        [Fact]
        public void GearOpensTheDockManagerAndCrossClosesTheDock()
        {
            TestSupport.Reset();
            DockManagerContext context = new DockManagerContext();
            LauncherForm dock = Application.OpenForms.OfType<LauncherForm>().Single();
            bool managerShown = false;
            // The manager is cancelled so its modal call returns and the test can go on to the
            // close button.
            TestSupport.WhenShown<DockManagerForm>(form => { managerShown = true; form.DialogResult = DialogResult.Cancel; });
            TestSupport.Call(TestSupport.Find<DockGlyphButton>(dock, "ConfigureButton"), "OnClick", EventArgs.Empty);
            Assert.True(managerShown);

            TestSupport.Call(TestSupport.Find<DockGlyphButton>(dock, "CloseButton"), "OnClick", EventArgs.Empty);
            Assert.True(dock.IsDisposed);
            context.ExitThread();
        }

        [Fact]
        public void HoveredTileShowsItsLabelAboveABottomDockOnlyWhenTurnedOn()
        {
            TestSupport.Reset();
            GadgetSettings settings = GadgetSettings.CreateDefault();
            LauncherForm dock = TestSupport.ShowDock(settings);
            GadgetTile tile = TestSupport.Tile(dock, 2);
            TestSupport.Call(tile, "OnMouseEnter", EventArgs.Empty);
            Assert.True(TestSupport.WaitFor(() => ShownLabel() != null));
            DockHoverLabelForm label = ShownLabel();
            Rectangle tileBounds = tile.RectangleToScreen(tile.ClientRectangle);
            Assert.Equal("BILDER", label.Text);
            // With default settings the label must sit entirely above the dock, with its centre
            // within the hovered tile's screen bounds.
            Assert.True(label.Bottom <= dock.Top, label.Bounds + " / " + dock.Bounds);
            Assert.InRange(label.Left + label.Width / 2, tileBounds.Left, tileBounds.Right);
            TestSupport.Call(tile, "OnMouseLeave", EventArgs.Empty);
            Assert.Null(ShownLabel());
            dock.Close();

            // The same settings object is reused with labels turned off, and 200 ms of pumping
            // gives a label time to appear if it wrongly would.
            settings.ShowHoverLabels = false;
            dock = TestSupport.ShowDock(settings);
            TestSupport.Call(TestSupport.Tile(dock, 2), "OnMouseEnter", EventArgs.Empty);
            TestSupport.Pump(200);
            Assert.Null(ShownLabel());
            dock.Close();
        }

        [Fact]
        public void HoverLabelSitsOutsideTheDockOnTheSideTheEdgeAndSettingGive()
        {
            Rectangle area = new Rectangle(0, 0, 1000, 800);
            Size size = new Size(60, 20);
            Rectangle horizontal = new Rectangle(300, 500, 400, 100), tileH = new Rectangle(400, 500, 80, 80);
            Rectangle vertical = new Rectangle(100, 200, 100, 400), tileV = new Rectangle(100, 300, 80, 80);
            Func<Rectangle, Rectangle, string, string, Point> at = (tile, dock, edge, side) => DockHoverLabelForm.ChooseLocation(size, tile, dock, edge, side, area);

            // Labels are centred on the tile with a 6-pixel gap: 440-30 = 410 across, and 500-20-6
            // = 474 above the dock. A top dock puts the label below instead, at 600+6 = 606.
            Assert.Equal(new Point(410, 474), at(tileH, horizontal, "Bottom", "Auto"));
            Assert.Equal(new Point(410, 474), at(tileH, horizontal, "None", "Auto"));
            Assert.Equal(new Point(410, 606), at(tileH, horizontal, "Top", "Auto"));
            // A vertical dock centres on the tile's middle, 340-10 = 330. The label goes left of
            // the dock at 100-60-6 = 34, or right of it at 200+6 = 206.
            Assert.Equal(new Point(34, 330), at(tileV, vertical, "Right", "Auto"));
            Assert.Equal(new Point(206, 330), at(tileV, vertical, "Left", "Auto"));
            Assert.Equal(new Point(34, 330), at(tileV, vertical, "Left", "Left"));
            Assert.Equal(new Point(206, 330), at(tileV, vertical, "Right", "Right"));
            // A free vertical dock near the left takes the right, one near the right the left.
            Assert.Equal(new Point(206, 330), at(tileV, vertical, "None", "Auto"));
            Assert.Equal(new Point(734, 330), at(new Rectangle(800, 300, 80, 80), new Rectangle(800, 200, 100, 400), "None", "Auto"));
            // A named side with no room between the dock and the screen edge: the other side, never over the dock.
            Assert.Equal(new Point(106, 330), at(new Rectangle(0, 300, 80, 80), new Rectangle(0, 200, 100, 400), "Left", "Left"));
            Assert.Equal(new Point(834, 330), at(new Rectangle(920, 300, 80, 80), new Rectangle(900, 200, 100, 400), "Right", "Right"));
        }

        [Fact]
        public void AccentLineRunsAlongTheDockEdgeInTheIndicatorColour()
        {
            TestSupport.Reset();
            GadgetSettings settings = GadgetSettings.CreateDefault();
            settings.ShowDockAccentLine = true; settings.RunningIndicatorColor = "#FF8000";
            LauncherForm dock = TestSupport.ShowDock(settings);
            Control line = TestSupport.Find<Control>(dock, "DockAccentLine");
            Assert.True(line.Visible);
            // The line is 3 pixels high across the full client width at the bottom.
            // GetChildAtPoint at 2 pixels above the bottom must return it, so it lies over any
            // tile there.
            Assert.Equal(new Rectangle(0, dock.ClientSize.Height - 3, dock.ClientSize.Width, 3), line.Bounds);
            Assert.Same(line, dock.GetChildAtPoint(new Point(dock.ClientSize.Width / 2, dock.ClientSize.Height - 2)));
            Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), line.BackColor.ToArgb());
            dock.Close();
        }

        [Fact]
        public void AccentLineBoundsFaceTheScreenEdgeAndAFreeDockGetsTheBottom()
        {
            // A 200x100 dock gets its strip on the side facing its edge: Right starts at 200-3 =
            // 197, and "None" uses the bottom, at 100-3 = 97.
            Assert.Equal(new Rectangle(0, 0, 200, 3), DockAccentLineControl.BoundsForDock(new Size(200, 100), "Top"));
            Assert.Equal(new Rectangle(0, 0, 3, 100), DockAccentLineControl.BoundsForDock(new Size(200, 100), "Left"));
            Assert.Equal(new Rectangle(197, 0, 3, 100), DockAccentLineControl.BoundsForDock(new Size(200, 100), "Right"));
            Assert.Equal(new Rectangle(0, 97, 200, 3), DockAccentLineControl.BoundsForDock(new Size(200, 100), "None"));
        }

        private static void Configure(LauncherForm dock, Action<EditorForm> edit)
        {
            TestSupport.WhenShown<EditorForm>(editor =>
            {
                edit(editor);
                // The save button is found by its text and clicked through OnClick while the modal
                // editor is open.
                TestSupport.Call(TestSupport.AllControls(editor).OfType<Button>().First(button => button.Text == "SPEICHERN"), "OnClick", EventArgs.Empty);
            });
            TestSupport.Call(TestSupport.Find<DockGlyphButton>(dock, "ConfigureButton"), "OnClick", EventArgs.Empty);
            // The 200 ms pump lets the dock apply the saved settings before the caller inspects
            // it.
            TestSupport.Pump(200);
        }

        [Fact]
        public void ImportedSkinShowsBehindTheDockUntilDefaultRemovesIt()
        {
            TestSupport.Reset();
            string image = Path.Combine(Path.GetTempPath(), "flickdock-tests-skin.png");
            using (Bitmap skin = new Bitmap(90, 60)) { using (Graphics graphics = Graphics.FromImage(skin)) graphics.Clear(Color.FromArgb(200, 40, 90)); skin.Save(image); }
            LauncherForm dock = TestSupport.ShowDock(GadgetSettings.CreateDefault());
            Configure(dock, editor => TestSupport.Call(editor, "ImportSkin", image));
            // The image is deleted before the backdrop is drawn, so the colour check passes only
            // if the skin was read in during the save.
            File.Delete(image);

            DockBackdropForm backdrop = TestSupport.Field<DockBackdropForm>(dock, "backdrop");
            Assert.True(backdrop.Visible);
            // The backdrop must cover exactly the dock's bounds and show the skin's colour at its
            // centre.
            Assert.Equal(dock.Bounds, backdrop.Bounds);
            using (Bitmap shot = new Bitmap(backdrop.Width, backdrop.Height))
            {
                backdrop.DrawToBitmap(shot, new Rectangle(Point.Empty, backdrop.Size));
                Assert.Equal(Color.FromArgb(200, 40, 90).ToArgb(), shot.GetPixel(backdrop.Width / 2, backdrop.Height / 2).ToArgb());
            }

            Configure(dock, editor => TestSupport.Call(TestSupport.AllControls(editor).OfType<Button>().First(button => button.Text == "STANDARD"), "OnClick", EventArgs.Empty));
            // "STANDARD" must dispose the backdrop and clear the dock's "backdrop" field.
            Assert.True(backdrop.IsDisposed);
            Assert.Null(TestSupport.Field<DockBackdropForm>(dock, "backdrop"));
            dock.Close();
        }

        [Fact]
        public void BackdropClickLaunchesTheTileOrOpensTheConfigurationAndDropSetsTheTarget()
        {
            TestSupport.Reset();
            string marker = Path.Combine(Path.GetTempPath(), "flickdock-tests", "backdrop-click.txt");
            string script = TestSupport.Script("backdrop-click.exe", "touch \"" + marker + "\"");
            string dropped = TestSupport.Script("backdrop-drop.exe", "true");
            if (File.Exists(marker)) File.Delete(marker);
            GadgetSettings settings = GadgetSettings.CreateDefault();
            // BackgroundOnlyTransparency is what gives the dock a backdrop form to receive the
            // clicks and drops below.
            settings.BackgroundOnlyTransparency = true; settings.Tiles[0].Target = script;
            LauncherForm dock = TestSupport.ShowDock(settings);
            DockBackdropForm backdrop = TestSupport.Field<DockBackdropForm>(dock, "backdrop");
            // Converts a point 30 pixels inside a tile to dock client coordinates, the space the
            // backdrop's mouse clicks use.
            Func<int, Point> inTile = index => dock.PointToClient(TestSupport.Tile(dock, index).PointToScreen(new Point(30, 30)));

            Point tile0 = inTile(0);
            TestSupport.Call(backdrop, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, tile0.X, tile0.Y, 0));
            Assert.True(TestSupport.WaitFor(() => File.Exists(marker)));

            bool editorShown = false;
            TestSupport.WhenShown<EditorForm>(editor => { editorShown = true; editor.DialogResult = DialogResult.Cancel; });
            // (10,10) lies outside every tile, so the click opens the editor instead of launching;
            // Cancel closes it again.
            TestSupport.Call(backdrop, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            Assert.True(editorShown);

            // Drag events carry screen coordinates, so tile 1's point is converted back to the
            // screen.
            Point tile1 = dock.PointToScreen(inTile(1));
            DataObject data = new DataObject(DataFormats.FileDrop, new[] { dropped });
            TestSupport.Call(backdrop, "OnDragDrop", new DragEventArgs(data, 0, tile1.X, tile1.Y, DragDropEffects.All, DragDropEffects.None));
            // The check reads the settings object passed to ShowDock, so it passes only while the
            // dock edits that same instance.
            Assert.Equal(dropped, settings.Tiles[1].Target);
            dock.Close();
            File.Delete(marker); File.Delete(script); File.Delete(dropped);
        }
    }
}

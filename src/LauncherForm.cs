/*
 * Runs a borderless dock window of launcher tiles. Build turns the settings' tile list into a
 * control rail and a scrollable grid of tiles, and wires each tile's drag, hover, click and
 * context-menu handlers. Five WinForms timers drive the live state: recycle-bin polling, edge
 * auto-hide (UpdateDockState picks a target location), a 16 ms animation step that eases the
 * window toward that target and scales the hovered tile, virtual-desktop following, and
 * running-app indicators. Edits to the tiles, lock state or configuration are saved with
 * PersistSettings and then redrawn by recreating the controls with Build and BuildContextMenu,
 * rather than by patching them. When background-only transparency or a dock skin is active, a
 * separate backdrop window is kept directly beneath the form, and it routes its mouse and drag
 * input back through the HandleBackdrop methods.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace QuickStartGadget;

/// <summary>
/// The form owns every helper window it opens (subgrid popup, backdrop, hover label) and closes
/// them through the Close* methods, which clear the field before closing.
/// </summary>
internal sealed class LauncherForm : Form
{
    /// <summary>
    /// When the surface is transparent, this color is used as both BackColor and TransparencyKey,
    /// so every pixel painted in exactly this color becomes see-through. It is internal so other
    /// classes in the assembly can paint the same key.
    /// </summary>
    internal static readonly Color TransparencyMask = Color.FromArgb(1, 2, 3);
    /// <summary>
    /// The rail width is also the side length of the square gear and close buttons, and the
    /// backdrop hit tests use it to split the rail into gear, drag and close zones.
    /// </summary>
    private const int ControlRailWidth = 28;
    /// <summary>
    /// DockTrigger is how many pixels from the screen edge the cursor may be and still reveal a
    /// hidden dock, and DockRevealStrip is how many pixels of a hidden dock stay on screen.
    /// RunningIndicatorLane is extra space added to each tile for the running marker. The flag
    /// values are the Win32 SWP_NOACTIVATE and SWP_SHOWWINDOW bits.
    /// </summary>
    private const int DockTrigger = 2; private const int DockRevealStrip = 3; private const int RunningIndicatorLane = 12; private const uint SetWindowPosNoActivate = 0x0010; private const uint SetWindowPosShowWindow = 0x0040; [DllImport("user32.dll")] private static extern bool SetWindowPos(IntPtr window, IntPtr insertAfter, int x, int y, int width, int height, uint flags);
    /// <summary>
    /// This field is not readonly because Configure replaces the whole object with the editor's
    /// result.
    /// </summary>
    private GadgetSettings settings;
    /// <summary>
    /// When a manager is present, saving and configuring go through it instead of SettingsStore and
    /// the local editor dialog.
    /// </summary>
    private readonly DockManagerContext? manager;
    /// <summary>
    /// dragOffset is the cursor's offset from the window's top-left corner when a drag begins.
    /// expandedWidth and expandedHeight hold the size the last Build computed, so the full size can
    /// come back after the dock is collapsed. While activeSubgrid is non-null, the drop and icon
    /// methods address its tiles instead of the main list.
    /// </summary>
    private Point dragOffset; private int expandedHeight; private int expandedWidth; private SubgridModel? activeSubgrid;
    /// <summary>
    /// recycleBinFull caches the last known recycle-bin state, so the timer rebuilds only when that
    /// state flips.
    /// </summary>
    private readonly System.Windows.Forms.Timer recycleBinTimer; private bool recycleBinFull;
    /// <summary>
    /// This flag is set while the code moves the window itself, so OnLocationChanged and
    /// OnSizeChanged do not clamp that move again or re-enter KeepWindowVisible.
    /// </summary>
    private bool correctingWindowBounds;
    private SubgridPopupForm? subgridPopup;
    private DockBackdropForm? backdrop;
    private DockHoverLabelForm? hoverLabelForm;
    /// <summary>
    /// animatedLocation is the point AnimateDock eases toward, and it is null when no move is
    /// pending. dockHoldUntil is a UTC time before which auto-hide will not hide the dock.
    /// dockAutoHidden is true while the dock sits parked past the screen edge. backdropMoving is
    /// true while a drag that began on the backdrop's rail is in progress.
    /// </summary>
    private readonly System.Windows.Forms.Timer dockTimer; private readonly System.Windows.Forms.Timer virtualDesktopTimer; private readonly System.Windows.Forms.Timer animationTimer; private readonly System.Windows.Forms.Timer runningApplicationTimer; private Point? animatedLocation; private DateTime dockHoldUntil; private bool dockAutoHidden; private bool backdropMoving;
    /// <summary>
    /// A value of -1 means no tile is hovered. AnimateDock then falls back to hit-testing the
    /// cursor itself.
    /// </summary>
    private int hoveredTileIndex = -1;
    /// <summary>
    /// This stays Rectangle.Empty until a snap or a restore sets it. Until then, every caller falls
    /// back to the working area of the screen that contains Bounds.
    /// </summary>
    private Rectangle dockWorkArea;

    /// <summary>
    /// Runs standalone, with settings loaded from SettingsStore and no manager, so saving and
    /// configuring are handled locally.
    /// </summary>
    public LauncherForm()
        : this(SettingsStore.Load(), null)
    {
    }

    /// <summary>
    /// The order matters. settings and recycleBinFull must be set before Build, because Build sizes
    /// the form and creates the tiles from them. Location is resolved after Build so that the
    /// computed Size is already known.
    /// </summary>
    internal LauncherForm(GadgetSettings profile, DockManagerContext? context)
    {
        manager = context;
        Text = "FlickDock";
        FormBorderStyle = FormBorderStyle.None;
        ShowInTaskbar = false;
        BackColor = Color.FromArgb(14, 16, 15);
        ForeColor = Color.WhiteSmoke;
        Font = new Font("Segoe UI", 8);
        StartPosition = FormStartPosition.Manual;
        // A null profile falls back to default settings.
        settings = profile ?? GadgetSettings.CreateDefault();
        recycleBinFull = ShellTools.RecycleBinHasItems();
        Build();
        // The saved position is checked against every screen, so a position left on a monitor that
        // is no longer attached falls back to the primary screen.
        Location = ResolveInitialLocation(new Point(settings.Left, settings.Top), Size, Screen.PrimaryScreen!.WorkingArea,
            Screen.AllScreens.Select(screen => screen.WorkingArea).ToArray());
        // Polls the recycle bin every 2 seconds.
        recycleBinTimer = new System.Windows.Forms.Timer { Interval = 2000 };
        recycleBinTimer.Tick += (_, _) =>
        {
            // Skips the shell query entirely when no tile on display is a recycle-bin tile.
            if (!VisibleHasRecycleBin())
            {
                return;
            }

            var full = ShellTools.RecycleBinHasItems();
            // Rebuilds only when the state actually changes, because Build recreates every child
            // control.
            if (full == recycleBinFull)
            {
                return;
            }

            recycleBinFull = full;
            Build();
        };
        recycleBinTimer.Start();
        dockTimer = new System.Windows.Forms.Timer { Interval = 100 };
        dockTimer.Tick += (_, _) => UpdateDockState();
        dockTimer.Start();
        // For 2 seconds after construction, auto-hide cannot hide the dock, so it is not tucked
        // away the moment it appears.
        dockHoldUntil = DateTime.UtcNow.AddSeconds(2);
        virtualDesktopTimer = new System.Windows.Forms.Timer { Interval = 400 };
        virtualDesktopTimer.Tick += (_, _) =>
        {
            // The setting is checked on each tick, so turning it on or off takes effect without
            // restarting the timer.
            if (!settings.ShowOnAllDesktops)
            {
                return;
            }

            VirtualDesktopFollower.MoveToCurrentDesktop(Handle);
            // The backdrop is moved along with the form so that both stay on the same virtual
            // desktop.
            if (backdrop is not null && !backdrop.IsDisposed)
            {
                VirtualDesktopFollower.MoveToCurrentDesktop(backdrop.Handle);
            }
        };
        virtualDesktopTimer.Start();
        // 16 ms gives about 60 animation steps per second.
        animationTimer = new System.Windows.Forms.Timer { Interval = 16 };
        animationTimer.Tick += (_, _) => AnimateDock();
        animationTimer.Start();
        runningApplicationTimer = new System.Windows.Forms.Timer { Interval = 1000 };
        runningApplicationTimer.Tick += (_, _) => UpdateRunningIndicators();
        runningApplicationTimer.Start();
        // This first call sets the indicators right away instead of waiting for the first
        // one-second tick.
        UpdateRunningIndicators();
        BuildContextMenu();
        // The timers are stopped first, so no tick runs against windows that are being torn down.
        // The position is captured before saving, and the separately owned backdrop and
        // hover-label windows are closed last.
        FormClosing += (_, _) =>
        {
            recycleBinTimer.Stop();
            dockTimer.Stop();
            virtualDesktopTimer.Stop();
            animationTimer.Stop();
            runningApplicationTimer.Stop();
            runningApplicationTimer.Dispose();
            CaptureProfilePosition();
            PersistSettings();
            CloseBackdrop();
            CloseHoverLabel();
        };
    }

    /// <summary>
    /// The position is restored now and again after the message queue has run, through BeginInvoke,
    /// once the first layout has settled. Setting TopMost to true and then back to false lifts the
    /// dock above other windows once without keeping it topmost. The hold window is reset so
    /// auto-hide waits 2 more seconds.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);

        RestoreVisiblePosition();
        WindowState = FormWindowState.Normal;
        TopMost = true;
        BringToFront();
        Activate();
        BeginInvoke(new Action(() =>
        {
            RestoreVisiblePosition();
            TopMost = false;
            BringToFront();
            dockHoldUntil = DateTime.UtcNow.AddSeconds(2);
            SyncBackdrop();
        }));
        SyncBackdrop();
    }

    /// <summary>
    /// Activation can change the z-order, so the backdrop is resynced after activation has
    /// finished.
    /// </summary>
    protected override void OnActivated(EventArgs e)
    {
        base.OnActivated(e);
        if (UseBackdrop())
        {
            BeginInvoke(new Action(SyncBackdrop));
        }
    }

    /// <summary>
    /// Moves made by the user or the system are clamped onto a screen. This is skipped while the
    /// dock is auto-hidden, because that position lies partly off screen on purpose, and skipped
    /// while the code is placing the window itself.
    /// </summary>
    protected override void OnLocationChanged(EventArgs e)
    {
        base.OnLocationChanged(e);
        if (Visible && !correctingWindowBounds && !dockAutoHidden)
        {
            KeepWindowVisible();
        }
        // An open subgrid popup follows the dock when it moves.
        if (subgridPopup is not null && !subgridPopup.IsDisposed)
        {
            subgridPopup.RepositionFromOwner();
        }
        // The hover label is hidden because its position was computed from the tile's old screen
        // rectangle.
        HideHoverLabel();
        SyncBackdrop();
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        // The same clamping as in OnLocationChanged, because a change in size can push the window
        // past the edge of its screen.
        if (Visible && !correctingWindowBounds && !dockAutoHidden)
        {
            KeepWindowVisible();
        }
        SyncBackdrop();
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        SyncBackdrop();
    }

    /// <summary>
    /// Tears down and recreates every child control from settings. The steps are: pick the
    /// transparency mode, pad or trim the tile list to Columns, compute the tile extents and clip
    /// the window to the screen, build the rail and the grid, wire each tile, then re-apply
    /// collapse, docking, the backdrop and the running indicators.
    /// </summary>
    private void Build()
    {
        CloseSubgridPopup();
        hoveredTileIndex = -1;
        var hasDockSkin = !string.IsNullOrEmpty(DockSkinManager.ResolveBackground(settings.DockSkinPath, settings.DockEdge));
        // With a skin or background-only transparency, the window stays fully opaque and uses the
        // key color for its see-through parts. Otherwise the whole window is drawn at 80% opacity.
        var transparentSurface = settings.BackgroundOnlyTransparency || hasDockSkin;
        Opacity = transparentSurface ? 1 : 0.8;
        TransparencyKey = transparentSurface ? TransparencyMask : Color.Empty;
        BackColor = transparentSurface ? TransparencyMask : Color.FromArgb(14, 16, 15);
        SuspendLayout();
        // Controls.Clear does not dispose the controls it removes, so each old control is disposed
        // first.
        foreach (Control control in Controls.Cast<Control>().ToArray()) control.Dispose();
        Controls.Clear();
        // visibleTiles refers to settings.Tiles itself, so the padding and trimming below change
        // the stored list. Example: with Columns 5 and 3 tiles, empty shortcuts labelled "DOCK 4"
        // and "DOCK 5" are added.
        var visibleTiles = settings.Tiles;
        var visibleColumns = Math.Max(1, settings.Columns);
        while (visibleTiles.Count < visibleColumns)
        {
            visibleTiles.Add(new TileModel { Kind = "Shortcut", Label = "DOCK " + (visibleTiles.Count + 1), Target = "", IconSource = "" });
        }
        while (visibleTiles.Count > visibleColumns) visibleTiles.RemoveAt(visibleTiles.Count - 1);
        // The base tile size is clamped to the range 72 to 128.
        var logicalTileSize = Math.Max(72, Math.Min(128, settings.TileSize));
        // Magnification is clamped to 100 to 200 percent. Example: TileSize 96 at 150% gives
        // Math.Round(144.0) = 144.
        var dynamicTileSize = (int)Math.Round(logicalTileSize * Math.Max(100, Math.Min(200, settings.MagnificationPercent)) / 100.0);
        var horizontalDock = IsHorizontalDock();
        // A lane for the running marker is added to each tile's length only on vertical docks.
        // Horizontal docks add it to the height instead, as the dockedHeight line below shows.
        var extents = visibleTiles.Select(tile => DockItemExtent(tile, dynamicTileSize, !horizontalDock)).ToArray();
        // Example: a horizontal dock with three shortcuts at 144, one separator and a gap of 4
        // gives 3*144 + 18 + 3*4 = 462.
        var mainExtent = extents.Sum() + Math.Max(0, visibleColumns - 1) * settings.Gap;
        var dockedWidth = horizontalDock ? mainExtent : dynamicTileSize;
        var dockedHeight = horizontalDock ? dynamicTileSize + RunningIndicatorLane : mainExtent;
        var dockWindowArea = dockWorkArea.IsEmpty ? Screen.FromRectangle(Bounds).WorkingArea : dockWorkArea;
        // The maximum width leaves room for the rail plus a 16 px margin, and neither limit drops
        // below the base tile size. The window takes the clipped size, while the grid keeps the
        // full size for scrolling.
        var maximumDockedWidth = Math.Max(logicalTileSize, dockWindowArea.Width - ControlRailWidth - 16);
        var maximumDockedHeight = Math.Max(logicalTileSize, dockWindowArea.Height - 16);
        var clippedDockedWidth = Math.Min(dockedWidth, maximumDockedWidth);
        var clippedDockedHeight = Math.Min(dockedHeight, maximumDockedHeight);
        var configuredWidth = ControlRailWidth + clippedDockedWidth;
        expandedWidth = configuredWidth;
        expandedHeight = clippedDockedHeight;
        // ClientSize is set before the region is rebuilt, because the rounded region is computed
        // from ClientSize.
        ClientSize = new Size(configuredWidth, expandedHeight);
        ApplyRoundedWindowRegion();

        // The rail is the drag handle for the whole window, which is why its cursor is SizeAll.
        var rail = new Panel
        {
            Name = "ControlRail",
            Location = Point.Empty,
            Size = new Size(ControlRailWidth, expandedHeight),
            BackColor = transparentSurface ? TransparencyMask : Color.FromArgb(20, 22, 21),
            Cursor = Cursors.SizeAll
        };
        var configureButton = new DockGlyphButton(DockGlyph.Gear, transparentSurface)
        {
            Name = "ConfigureButton", Location = Point.Empty,
            Size = new Size(ControlRailWidth, ControlRailWidth),
            Cursor = Cursors.Default
        };
        configureButton.Click += (_, _) => Configure();
        // Math.Max keeps the close button from sitting over the gear button. When the dock is
        // shorter than two buttons, the close button is placed at y = 28.
        var closeButton = new DockGlyphButton(DockGlyph.Close, transparentSurface)
        {
            Name = "CloseButton", Location = new Point(0, Math.Max(ControlRailWidth, expandedHeight - ControlRailWidth)),
            Size = new Size(ControlRailWidth, ControlRailWidth),
            Cursor = Cursors.Default,
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left
        };
        closeButton.Click += (_, _) => Close();
        // Dragging the rail moves the window and snaps it to an edge when released.
        // Double-clicking the rail toggles the collapsed state.
        rail.MouseDown += BeginMove; rail.MouseMove += MoveWindow; rail.MouseUp += EndMove; rail.MouseDoubleClick += ToggleCollapsed;
        rail.Controls.Add(configureButton); rail.Controls.Add(closeButton); Controls.Add(rail);

        var grid = new Panel
        {
            Name = "GridPanel", Location = new Point(ControlRailWidth, 0),
            Size = new Size(clippedDockedWidth, clippedDockedHeight),
            BackColor = transparentSurface ? TransparencyMask : Color.FromArgb(14, 16, 15),
            AutoScroll = true
        };
        // The scroll extent is the full, unclipped size, so tiles cut off by the screen-size clip
        // can still be scrolled into view.
        grid.AutoScrollMinSize = new Size(dockedWidth, dockedHeight);
        Controls.Add(grid);
        var itemOffset = 0;
        for (var index = 0; index < visibleColumns; index++)
        {
            // A C# for-loop variable is shared across iterations, so this copy is what gives each
            // handler its own index.
            var tileIndex = index;
            var model = visibleTiles[index];
            var stride = extents[index];
            // itemOffset runs along the dock's main axis, which is x on a horizontal dock and y on
            // a vertical one.
            var x = horizontalDock ? itemOffset : 0;
            var y = horizontalDock ? 0 : itemOffset;
            var tileSize = horizontalDock
                ? new Size(stride, dynamicTileSize)
                : new Size(dynamicTileSize, stride);
            var tile = new GadgetTile(model, index, logicalTileSize, recycleBinFull, transparentSurface,
                tileSize, horizontalDock, false)
            { Location = new Point(x, y), Name = "DockTile" + index.ToString("00"), RunningIndicatorColor = IndicatorColorSettings.Parse(settings.RunningIndicatorColor) };
            // The next tile starts after this tile's own extent plus the gap, so separators and
            // spacers take up less room than normal tiles.
            itemOffset += stride + settings.Gap;
            // The press point and the armed flag are separate for each tile, because the lambdas
            // below capture them.
            var pressPoint = Point.Empty; var dragArmed = false;
            tile.AllowDrop = true;
            tile.DragEnter += (_, e) =>
            {
                // A tile being moved within the dock is recognised by either of two data formats.
                // The move is accepted only while the dock is unlocked.
                if ((e.Data!.GetDataPresent("FlickDock.TileIndex") || e.Data.GetDataPresent("QuickStartDock.TileIndex")) && !settings.DockLocked)
                {
                    e.Effect = DragDropEffects.Move;
                    tile.SetDropHighlight(true); return;
                }

                var path = FirstDroppedPath(e.Data);
                // Separators and spacers refuse file drops. An icon file shows the Copy effect,
                // because it only changes the picture, and any other path shows Link, because it
                // becomes the tile's target.
                e.Effect = (model.Kind == "Separator" || model.Kind == "Spacer") || path is null
                    ? DragDropEffects.None
                    : (IsIconFile(path) ? DragDropEffects.Copy : DragDropEffects.Link);
                tile.SetDropHighlight(path is not null);
            };
            tile.DragLeave += (_, _) => tile.SetDropHighlight(false);
            tile.DragDrop += (_, e) =>
            {
                tile.SetDropHighlight(false);
                if ((e.Data!.GetDataPresent("FlickDock.TileIndex") || e.Data.GetDataPresent("QuickStartDock.TileIndex")) && !settings.DockLocked)
                {
                    // The value is read from whichever format is present. A value that is not an
                    // int is ignored.
                    var value = e.Data.GetDataPresent("FlickDock.TileIndex") ? e.Data.GetData("FlickDock.TileIndex") : e.Data.GetData("QuickStartDock.TileIndex");
                    if (value is int sourceIndex) ReorderDockTile(sourceIndex, tileIndex);
                    return;
                }

                var path = FirstDroppedPath(e.Data);
                if (path is not null)
                {
                    // A .png or .ico file replaces the tile's icon. Any other file or folder
                    // becomes the tile's target.
                    if (IsIconFile(path)) AssignDroppedIcon(tileIndex, path);
                    else AssignDroppedTarget(tileIndex, path);
                }
            };
            // A drag is armed only by a left press on a real item while the dock is unlocked.
            tile.MouseDown += (_, e) => { if (e.Button == MouseButtons.Left && !settings.DockLocked && model.Kind != "Separator" && model.Kind != "Spacer") { pressPoint = e.Location; dragArmed = true; } };
            tile.MouseMove += (_, e) =>
            {
                // The drag starts once the cursor has moved half the system drag size on either
                // axis. Example: with a 4x4 drag size, 2 px is enough. dragArmed is cleared first,
                // so each press starts at most one drag.
                if (dragArmed && e.Button == MouseButtons.Left && (Math.Abs(e.X - pressPoint.X) >= SystemInformation.DragSize.Width / 2 || Math.Abs(e.Y - pressPoint.Y) >= SystemInformation.DragSize.Height / 2))
                {
                    dragArmed = false; var data = new DataObject(); data.SetData("FlickDock.TileIndex", tileIndex); tile.DoDragDrop(data, DragDropEffects.Move);
                }
            };
            tile.MouseUp += (_, _) => dragArmed = false;
            // The hover label is placed from the tile's rectangle in screen coordinates.
            tile.MouseEnter += (_, _) =>
            {
                hoveredTileIndex = tileIndex;
                ShowHoverLabel(model.Label, tile.RectangleToScreen(tile.ClientRectangle));
            };
            tile.MouseLeave += (_, _) =>
            {
                // The index is cleared only if no other tile has taken it since, so moving
                // straight onto the next tile keeps that tile's hover.
                if (hoveredTileIndex == tileIndex) hoveredTileIndex = -1;
                HideHoverLabel();
            };
            tile.Click += (_, e) =>
            {
                // The entry is read by index when the click happens, not taken from the model
                // captured at build time.
                var launchTile = visibleTiles[tileIndex];
                // Right clicks do nothing here, so the tile's context menu can handle them.
                if (launchTile.Kind == "Separator" || launchTile.Kind == "Spacer" || e is MouseEventArgs { Button: MouseButtons.Right }) return;
                // The checks run in a fixed order: open a subgrid, empty the recycle bin, show a
                // note, and otherwise launch the target.
                if (activeSubgrid is null && launchTile.Subgrid is not null) OpenSubgrid(launchTile.Subgrid, tile);
                else if (launchTile.RecycleBin is not null) EmptyRecycleBin();
                else if (launchTile.Note is not null)
                {
                    // Settings are saved only when the note viewer returned an edited note.
                    if (ShowNote(launchTile, tile, this)) PersistSettings();
                }
                else ShellTools.Launch(launchTile, settings, this);
            };
            tile.ContextMenuStrip = BuildTileContextMenu(tileIndex);
            grid.Controls.Add(tile);
        }

        // The accent line is added last and brought to the front, so it is drawn over both the
        // rail and the grid.
        if (settings.ShowDockAccentLine)
        {
            var accentBounds = DockAccentLineControl.BoundsForDock(ClientSize, settings.DockEdge);
            var accent = new DockAccentLineControl(IndicatorColorSettings.Parse(settings.RunningIndicatorColor), settings.DockEdge)
            { Name = "DockAccentLine", Bounds = accentBounds };
            Controls.Add(accent);
            accent.BringToFront();
        }
        ResumeLayout(false);
        // This runs after layout so that, when the dock is collapsed, the rail-only width replaces
        // the full ClientSize set above.
        ApplyCollapsedState();
        // The size may have changed, so a docked window is placed again to keep its edge and
        // alignment. A free window is only clamped onto its screen.
        if (Visible && !dockAutoHidden)
        {
            if (!string.IsNullOrEmpty(settings.DockEdge) && settings.DockEdge != "None")
            {
                var area = dockWorkArea.IsEmpty ? Screen.FromRectangle(Bounds).WorkingArea : dockWorkArea;
                Location = DockedLocationForSettings(settings.DockEdge, Location, Size, area);
            }
            else KeepWindowVisible();
        }
        Invalidate();
        SyncBackdrop();
        UpdateRunningIndicators();
    }

    /// <summary>
    /// An edge dock decides the orientation first. Only undocked windows use DockOrientation, and
    /// any unknown value means horizontal.
    /// </summary>
    private bool IsHorizontalDock()
    {
        if (settings.DockEdge == "Left" || settings.DockEdge == "Right") return false;
        if (settings.DockEdge == "Top" || settings.DockEdge == "Bottom") return true;
        if (settings.DockOrientation == "Horizontal") return true;
        if (settings.DockOrientation == "Vertical") return false;
        return true;
    }

    /// <summary>
    /// A separator is 18 px long and a spacer 32 px. Every other item, including a null one, gets
    /// the full tile size plus the indicator lane when one is requested.
    /// </summary>
    private static int DockItemExtent(TileModel? tile, int maximumTileSize, bool reserveIndicatorLane)
    {
        if (tile?.Kind == "Separator") return 18;
        if (tile?.Kind == "Spacer") return 32;
        return maximumTileSize + (reserveIndicatorLane ? RunningIndicatorLane : 0);
    }

    private void UpdateRunningIndicators()
    {
        // The timer can tick while the form is being disposed, and the loop below would then touch
        // disposed controls.
        if (IsDisposed || Disposing)
        {
            return;
        }

        // The list of running apps is fetched once and reused for every tile in this pass.
        var runningKeys = ShellTools.RunningApplicationKeys();
        foreach (var tile in Controls.Find("GridPanel", true).SelectMany(control => control.Controls.OfType<GadgetTile>()))
        {
            tile.SetApplicationRunning(ShellTools.IsApplicationRunning(tile.Target, runningKeys));
        }
    }

    private void ReorderDockTile(int sourceIndex, int destinationIndex)
    {
        // The move is refused when the dock is locked, when either index is out of range, or when
        // the tile is dropped on itself.
        if (settings.DockLocked || sourceIndex < 0 || destinationIndex < 0 || sourceIndex >= settings.Tiles.Count || destinationIndex >= settings.Tiles.Count || sourceIndex == destinationIndex) return;
        var moved = settings.Tiles[sourceIndex];
        settings.Tiles.RemoveAt(sourceIndex);
        // The moved tile takes the destination's place. Example: moving 1 onto 4 of [a,b,c,d,e]
        // removes b, then inserts at 4, giving [a,c,d,e,b].
        settings.Tiles.Insert(destinationIndex, moved);
        // The menus are rebuilt as well, because several of their labels depend on the settings.
        PersistSettings();
        Build();
        BuildContextMenu();
    }

    /// <summary>
    /// Each call to Localization.Pick takes the German text first and the English text second. The
    /// lock label is fixed when the menu is built, which is why toggling the lock rebuilds the
    /// menus.
    /// </summary>
    private ContextMenuStrip BuildTileContextMenu(int index)
    {
        return new ContextMenuStrip
        {
            Items =
            {
                { Localization.Pick(settings, "Konfigurieren ...", "Configure ..."), null, (_,_) => Configure() },
                { Localization.Pick(settings, "Trennlinie davor einfügen", "Insert separator before"), null, (_,_) => InsertDockElement(index, "Separator") },
                { Localization.Pick(settings, "Abstand davor einfügen", "Insert spacer before"), null, (_,_) => InsertDockElement(index, "Spacer") },
                new ToolStripSeparator(),
                { Localization.Pick(settings, "Element entfernen", "Remove item"), null, (_,_) => RemoveDockElement(index) },
                { settings.DockLocked ? Localization.Pick(settings, "Dock entsperren", "Unlock dock") : Localization.Pick(settings, "Dock sperren", "Lock dock"), null, (_,_) => ToggleDockLock() }
            }
        };
    }

    /// <summary>
    /// The index is clamped to 0..Count, so Count appends at the end. Columns is set to the new
    /// count, because Build would otherwise trim the list back and drop the new element.
    /// </summary>
    private void InsertDockElement(int index, string kind)
    {
        index = Math.Max(0, Math.Min(index, settings.Tiles.Count));
        // The labels are fixed placeholder strings. Separators and spacers do not show them as
        // launch labels, because clicking these items does nothing.
        settings.Tiles.Insert(index, new TileModel { Kind = kind, Label = kind == "Separator" ? "TRENNER" : "ABSTAND", Target = "", IconSource = "" });
        settings.Columns = settings.Tiles.Count;
        PersistSettings(); Build(); BuildContextMenu();
    }

    /// <summary>
    /// The last remaining element is never removed, so the dock always keeps at least one tile.
    /// Columns is synced so that Build does not pad the list back.
    /// </summary>
    private void RemoveDockElement(int index)
    {
        if (settings.Tiles.Count <= 1 || index < 0 || index >= settings.Tiles.Count) return;
        settings.Tiles.RemoveAt(index);
        settings.Columns = settings.Tiles.Count;
        PersistSettings(); Build(); BuildContextMenu();
    }

    private void ToggleDockLock()
    {
        settings.DockLocked = !settings.DockLocked;
        PersistSettings(); Build(); BuildContextMenu();
    }

    /// <summary>
    /// Only the first dropped path is used, and it must exist on disk as a file or a folder.
    /// Anything else gives null.
    /// </summary>
    private static string? FirstDroppedPath(IDataObject? data)
    {
        if (data is null || !data.GetDataPresent(DataFormats.FileDrop))
        {
            return null;
        }

        if (data.GetData(DataFormats.FileDrop) is not string[] paths || paths.Length == 0)
        {
            return null;
        }

        var path = paths[0];
        return File.Exists(path) || Directory.Exists(path) ? path : null;
    }

    /// <summary>
    /// A folder named like "x.png" does not count, because File.Exists is false for folders. The
    /// extension check ignores case.
    /// </summary>
    private static bool IsIconFile(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }

        var extension = Path.GetExtension(path);
        return string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase)
            || string.Equals(extension, ".ico", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Stores a copy of the icon under a name built from the tile's position, updates the tile in
    /// the main list or in the open subgrid, then saves and rebuilds. It returns false when the
    /// file is not an icon or the index is out of range.
    /// </summary>
    private bool AssignDroppedIcon(int index, string path)
    {
        if (!IsIconFile(path))
        {
            return false;
        }

        if (activeSubgrid is null)
        {
            if (index < 0 || index >= settings.Tiles.Count)
            {
                return false;
            }

            var tile = settings.Tiles[index];
            // A recycle-bin tile has one icon for the full state and one for the empty state, and
            // the drop replaces only the one for the current state. Example: index 2 while full is
            // stored as "recycle-tile03-full".
            if (tile.RecycleBin is not null)
            {
                var iconSource = ShellTools.StoreUniqueIcon(path, "", "recycle-tile" + (index + 1).ToString("00") + (recycleBinFull ? "-full" : "-empty"));
                if (recycleBinFull)
                {
                    tile.RecycleBin.FullIconSource = iconSource;
                }
                else
                {
                    tile.RecycleBin.EmptyIconSource = iconSource;
                }
            }
            else
            {
                tile.IconSource = ShellTools.StoreUniqueIcon(path, tile.Target, "tile" + (index + 1).ToString("00"));
            }
        }
        else
        {
            if (index < 0 || index >= activeSubgrid.Tiles.Count)
            {
                return false;
            }

            var tile = activeSubgrid.Tiles[index];
            // The subgrid number is the parent tile's position in the main list. If no parent is
            // found, FindIndex gives -1 and Math.Max(1, 0) turns that into 01. Example: tile 0 of
            // a subgrid whose parent is at index 4 is stored as "subgrid05-tile01".
            var subgridNumber = settings.Tiles.FindIndex(item => ReferenceEquals(item.Subgrid, activeSubgrid));
            var baseName = "subgrid" + Math.Max(1, subgridNumber + 1).ToString("00") + "-tile" + (index + 1).ToString("00");
            if (tile.RecycleBin is not null)
            {
                var iconSource = ShellTools.StoreUniqueIcon(path, "", baseName + (recycleBinFull ? "-recycle-full" : "-recycle-empty"));
                if (recycleBinFull)
                {
                    tile.RecycleBin.FullIconSource = iconSource;
                }
                else
                {
                    tile.RecycleBin.EmptyIconSource = iconSource;
                }
            }
            else
            {
                tile.IconSource = ShellTools.StoreUniqueIcon(path, tile.Target, baseName);
            }
        }

        // Settings are saved and then the controls rebuilt, so the new icon appears at once.
        PersistSettings();
        Build();
        BuildContextMenu();
        return true;
    }

    /// <summary>
    /// Turns a dropped file or folder into the tile's launch target, and asks the user about
    /// shortcuts and about replacing a subgrid. It returns false when the user cancels or when the
    /// path or index is invalid.
    /// </summary>
    private bool AssignDroppedTarget(int index, string path)
    {
        if (string.IsNullOrWhiteSpace(path) || (!File.Exists(path) && !Directory.Exists(path)))
        {
            return false;
        }

        // For a .lnk file the user may keep the shortcut or its resolved target. A null result
        // means the user cancelled.
        path = ChooseShortcutStorage(path);
        if (path is null)
        {
            return false;
        }

        // The label is the folder name or the file name without its extension. The full path is
        // used when that name is blank.
        var label = Directory.Exists(path) ? new DirectoryInfo(path).Name : Path.GetFileNameWithoutExtension(path);
        if (string.IsNullOrWhiteSpace(label))
        {
            label = path;
        }

        if (activeSubgrid is null)
        {
            if (index < 0 || index >= settings.Tiles.Count)
            {
                return false;
            }

            var tile = settings.Tiles[index];
            if (tile.Subgrid is not null)
            {
                // Replacing a subgrid discards it, so the user must confirm first. Any answer
                // other than Yes leaves the tile unchanged.
                var replace = MessageBox.Show(this, Localization.Pick(settings, "Diese Kachel enthält ein Untergrid. Soll es durch das abgelegte Ziel ersetzt werden?", "This tile contains a subgrid. Replace it with the dropped target?"),
                    "FlickDock", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (replace != DialogResult.Yes)
                {
                    return false;
                }

                tile.Subgrid = null;
            }

            // The tile becomes a plain shortcut. Macro, recycle-bin and note data are cleared so
            // that the click handler's order of checks reaches the launch.
            tile.Kind = "Shortcut";
            tile.Target = path;
            tile.Label = label;
            // The icon is taken from the target itself, because no icon file was given.
            tile.IconSource = ShellTools.StoreUniqueIcon("", path, "tile" + (index + 1).ToString("00"));
            tile.Macro = null;
            tile.RecycleBin = null;
            tile.Note = null;
        }
        else
        {
            if (index < 0 || index >= activeSubgrid.Tiles.Count)
            {
                return false;
            }

            // A subgrid tile keeps its Kind. Only its target, label, icon and special data are
            // replaced.
            var tile = activeSubgrid.Tiles[index];
            tile.Target = path;
            tile.Label = label;
            var subgridNumber = settings.Tiles.FindIndex(item => ReferenceEquals(item.Subgrid, activeSubgrid));
            var baseName = "subgrid" + Math.Max(1, subgridNumber + 1).ToString("00") + "-tile" + (index + 1).ToString("00");
            tile.IconSource = ShellTools.StoreUniqueIcon("", path, baseName);
            tile.Macro = null;
            tile.RecycleBin = null;
            tile.Note = null;
        }

        PersistSettings();
        Build();
        BuildContextMenu();
        return true;
    }

    /// <summary>
    /// Paths that are not .lnk files pass through unchanged. A shortcut that cannot be resolved, or
    /// that resolves to itself, is also kept as it is, with no question asked.
    /// </summary>
    private string? ChooseShortcutStorage(string path)
    {
        if (!string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase))
        {
            return path;
        }

        var resolved = ShellTools.ResolveShortcut(path);
        if (string.IsNullOrWhiteSpace(resolved) || string.Equals(resolved, path, StringComparison.OrdinalIgnoreCase))
        {
            return path;
        }

        var choice = MessageBox.Show(this,
            Localization.Pick(settings, "Was soll in der Kachel gespeichert werden?\r\n\r\nJA = die Verknüpfung selbst\r\nNEIN = das aufgelöste Ziel\r\nABBRECHEN = nichts ändern\r\n\r\nHinweis: Beim aufgelösten Ziel werden Verknüpfungsparameter nicht übernommen.\r\n\r\nZiel: " + resolved,
                "What should be stored in the tile?\r\n\r\nYES = the shortcut itself\r\nNO = the resolved target\r\nCANCEL = do not change anything\r\n\r\nNote: Shortcut arguments are not retained for the resolved target.\r\n\r\nTarget: " + resolved),
            Localization.Pick(settings, "Verknüpfung ablegen", "Drop shortcut"), MessageBoxButtons.YesNoCancel,
            MessageBoxIcon.Question);
        return ShortcutChoiceResult(path, resolved, choice);
    }

    /// <summary>
    /// Cancel gives null, Yes gives the shortcut, and any other answer, such as No, gives the
    /// resolved target.
    /// </summary>
    private static string? ShortcutChoiceResult(string shortcut, string resolved, DialogResult choice)
    {
        return choice == DialogResult.Cancel ? null : choice == DialogResult.Yes ? shortcut : resolved;
    }

    /// <summary>
    /// When a subgrid is active, only its tiles are checked. Otherwise the main list is checked.
    /// </summary>
    private bool VisibleHasRecycleBin()
    {
        return activeSubgrid?.Tiles.Any(tile => tile.RecycleBin is not null)
            ?? settings.Tiles.Any(tile => tile.RecycleBin is not null);
    }

    private void EmptyRecycleBin()
    {
        // The state is queried again first, so a stale cached value cannot lead to asking the user
        // to empty a bin that is already empty.
        recycleBinFull = ShellTools.RecycleBinHasItems();
        if (!recycleBinFull)
        {
            MessageBox.Show(this, Localization.Pick(settings, "Der Papierkorb ist bereits leer.", "The recycle bin is already empty."), "FlickDock",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var result = MessageBox.Show(this, Localization.Pick(settings, "Papierkorb endgültig leeren?", "Permanently empty the recycle bin?"), "FlickDock",
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (result != DialogResult.Yes)
        {
            return;
        }

        if (!ShellTools.EmptyRecycleBin(this))
        {
            MessageBox.Show(this, Localization.Pick(settings, "Der Papierkorb konnte nicht geleert werden.", "The recycle bin could not be emptied."), "FlickDock",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // After a successful empty, the dock is rebuilt so recycle-bin tiles switch to their empty
        // icon.
        recycleBinFull = false;
        Build();
    }

    /// <summary>
    /// With a manager present, configuration is handed to it. Otherwise a clone is edited, so
    /// cancelling the dialog leaves the current settings untouched. On OK the result replaces
    /// settings, keeps the window's current position, and the dock is rebuilt from it.
    /// </summary>
    private void Configure()
    {
        CloseSubgridPopup();
        if (manager is not null)
        {
            manager.Configure(this);
            return;
        }
        using var editor = new EditorForm(settings.Clone());
        if (editor.ShowDialog(this) != DialogResult.OK) return;
        settings = editor.Result!; activeSubgrid = null; settings.Left = Left; settings.Top = Top; PersistSettings(); Build(); BuildContextMenu();
    }

    /// <summary>
    /// While the dock is auto-hidden, the revealed docked position is saved instead of the
    /// off-screen one, so the next start does not begin half hidden.
    /// </summary>
    internal void CaptureProfilePosition()
    {
        var persistedLocation = dockAutoHidden
            ? DockedLocationForSettings(settings.DockEdge, Location, Size,
                dockWorkArea.IsEmpty ? Screen.FromRectangle(Bounds).WorkingArea : dockWorkArea)
            : Location;
        settings.Left = persistedLocation.X;
        settings.Top = persistedLocation.Y;
    }

    private void PersistSettings()
    {
        if (manager is not null)
        {
            manager.SaveDock(settings);
        }
        else
        {
            SettingsStore.Save(settings);
        }
    }

    /// <summary>
    /// The new menu is given to both the form and the backdrop before the old one is disposed, so
    /// neither window is left pointing at a disposed menu. A Back item is added only while a
    /// subgrid is active.
    /// </summary>
    private void BuildContextMenu()
    {
        var oldMenu = ContextMenuStrip;
        var menu = new ContextMenuStrip();
        if (activeSubgrid is not null)
        {
            var back = new ToolStripMenuItem(Localization.Pick(settings, "Zurück zum Hauptgrid", "Back to main grid"));
            back.Click += (_, _) => BackToMain();
            menu.Items.Add(back);
        }

        var collapse = new ToolStripMenuItem(settings.Collapsed ? Localization.Pick(settings, "Ausklappen", "Expand") : Localization.Pick(settings, "Einklappen", "Collapse"));
        collapse.Click += (_, _) => ToggleCollapsed(this, null); menu.Items.Add(collapse);
        var lockItem = new ToolStripMenuItem(settings.DockLocked ? Localization.Pick(settings, "Dock entsperren", "Unlock dock") : Localization.Pick(settings, "Dock sperren", "Lock dock"));
        lockItem.Click += (_, _) => ToggleDockLock();
        menu.Items.Add(lockItem);
        var separatorItem = new ToolStripMenuItem(Localization.Pick(settings, "Trennlinie hinzufügen", "Add separator"));
        // The separator and spacer items append at the end, because the index passed is Count.
        separatorItem.Click += (_, _) => InsertDockElement(settings.Tiles.Count, "Separator");
        menu.Items.Add(separatorItem);
        var spacerItem = new ToolStripMenuItem(Localization.Pick(settings, "Abstandshalter hinzufügen", "Add spacer"));
        spacerItem.Click += (_, _) => InsertDockElement(settings.Tiles.Count, "Spacer");
        menu.Items.Add(spacerItem);
        var configure = new ToolStripMenuItem(Localization.Pick(settings, "Konfigurieren ...", "Configure ..."));
        configure.Click += (_, _) => Configure();
        menu.Items.Add(configure);
        var exit = new ToolStripMenuItem(Localization.Pick(settings, "Beenden", "Exit"));
        exit.Click += (_, _) => Close();
        menu.Items.Add(exit);
        ContextMenuStrip = menu;
        if (backdrop is not null && !backdrop.IsDisposed)
        {
            backdrop.ContextMenuStrip = menu;
        }
        oldMenu?.Dispose();
    }

    /// <summary>
    /// Looks for an anchor tile in the grid and passes it, or null when the grid has no tiles, to
    /// the two-argument overload.
    /// </summary>
    private void OpenSubgrid(SubgridModel subgrid)
    {
        var anchor = Controls.Find("GridPanel", true)
            .SelectMany(control => control.Controls.OfType<GadgetTile>())
            .FirstOrDefault(tile => settings.Tiles.Any(item => ReferenceEquals(item.Subgrid, subgrid)));
        OpenSubgrid(subgrid, anchor);
    }

    /// <summary>
    /// Opening the subgrid that is already shown closes it instead, so clicking its tile acts as a
    /// toggle. With no anchor, the popup is placed from a tile-sized square at the window's
    /// top-left corner.
    /// </summary>
    private void OpenSubgrid(SubgridModel subgrid, Control? anchor)
    {
        if (subgrid is null)
        {
            return;
        }

        if (subgridPopup is not null && !subgridPopup.IsDisposed && ReferenceEquals(subgridPopup.Subgrid, subgrid))
        {
            CloseSubgridPopup();
            return;
        }

        CloseSubgridPopup();
        var anchorBounds = anchor is null
            ? new Rectangle(Location, new Size(settings.TileSize, settings.TileSize))
            : anchor.RectangleToScreen(anchor.ClientRectangle);
        var openedPopup = new SubgridPopupForm(this, settings, subgrid, anchorBounds);
        subgridPopup = openedPopup;
        // The field is cleared only if it still refers to this popup, so an old popup that closes
        // late cannot clear the reference to a newer one.
        openedPopup.FormClosed += (_, _) =>
        {
            if (ReferenceEquals(subgridPopup, openedPopup))
            {
                subgridPopup = null;
            }
        };
        openedPopup.Show(this);
    }

    private void BackToMain()
    {
        CloseSubgridPopup();
    }

    private void CloseSubgridPopup()
    {
        // The field is cleared before Close, so anything running while the popup closes already
        // sees no popup.
        var popup = subgridPopup;
        subgridPopup = null;
        if (popup is not null && !popup.IsDisposed)
        {
            popup.Close();
        }
    }

    /// <summary>
    /// Used by the subgrid popup for its own icon drops. Unlike AssignDroppedIcon, it asks the
    /// shell for the recycle-bin state directly instead of using the cached flag, and it saves
    /// without rebuilding the dock.
    /// </summary>
    internal bool AssignSubgridIcon(SubgridModel subgrid, int index, string path)
    {
        if (!IsIconFile(path) || subgrid is null || index < 0 || index >= subgrid.Tiles.Count)
        {
            return false;
        }

        var tile = subgrid.Tiles[index];
        var subgridNumber = settings.Tiles.FindIndex(item => ReferenceEquals(item.Subgrid, subgrid));
        var baseName = "subgrid" + Math.Max(1, subgridNumber + 1).ToString("00") + "-tile" + (index + 1).ToString("00");
        if (tile.RecycleBin is not null)
        {
            var full = ShellTools.RecycleBinHasItems();
            var iconSource = ShellTools.StoreUniqueIcon(path, "", baseName + (full ? "-recycle-full" : "-recycle-empty"));
            if (full)
            {
                tile.RecycleBin.FullIconSource = iconSource;
            }
            else
            {
                tile.RecycleBin.EmptyIconSource = iconSource;
            }
        }
        else
        {
            tile.IconSource = ShellTools.StoreUniqueIcon(path, tile.Target, baseName);
        }

        PersistSettings();
        return true;
    }

    /// <summary>
    /// The same target assignment as the subgrid branch of AssignDroppedTarget, but for a subgrid
    /// passed in by the popup. It saves without rebuilding the dock.
    /// </summary>
    internal bool AssignSubgridTarget(SubgridModel subgrid, int index, string path)
    {
        if (subgrid is null || index < 0 || index >= subgrid.Tiles.Count || string.IsNullOrWhiteSpace(path)
            || (!File.Exists(path) && !Directory.Exists(path)))
        {
            return false;
        }

        path = ChooseShortcutStorage(path);
        if (path is null)
        {
            return false;
        }

        var tile = subgrid.Tiles[index];
        tile.Target = path;
        tile.Label = Directory.Exists(path)
            ? new DirectoryInfo(path).Name
            : Path.GetFileNameWithoutExtension(path);
        if (string.IsNullOrWhiteSpace(tile.Label))
        {
            tile.Label = path;
        }

        var parentIndex = settings.Tiles.FindIndex(item => ReferenceEquals(item.Subgrid, subgrid));
        var baseName = "subgrid" + Math.Max(1, parentIndex + 1).ToString("00") + "-tile" + (index + 1).ToString("00");
        tile.IconSource = ShellTools.StoreUniqueIcon("", path, baseName);
        tile.Macro = null;
        tile.RecycleBin = null;
        tile.Note = null;
        PersistSettings();
        return true;
    }

    /// <summary>
    /// The subgrid tile is converted into a TileModel so it can go through the same recycle-bin,
    /// note and launch paths as main tiles. An edited note is written back to the subgrid tile
    /// before saving.
    /// </summary>
    internal void LaunchSubgridTile(SubgridTileModel tile, Control? anchor, IWin32Window owner)
    {
        if (tile is null)
        {
            return;
        }

        var effectiveTile = tile.ToTileModel();
        if (effectiveTile.RecycleBin is not null)
        {
            EmptyRecycleBin();
        }
        else if (effectiveTile.Note is not null)
        {
            if (ShowNote(effectiveTile, anchor, owner))
            {
                tile.Note = effectiveTile.Note?.Clone();
                PersistSettings();
            }
        }
        else
        {
            ShellTools.Launch(effectiveTile, settings, owner);
        }
    }

    /// <summary>
    /// Shows the note viewer as a modal dialog and stores a clone of its result in the tile. It
    /// returns true only when the user pressed OK and a result exists.
    /// </summary>
    private bool ShowNote(TileModel tile, Control? anchor, IWin32Window owner)
    {
        var anchorBounds = anchor is null
            ? new Rectangle(Location, new Size(settings.TileSize, settings.TileSize))
            : anchor.RectangleToScreen(anchor.ClientRectangle);
        using var viewer = new NoteViewerForm(tile, settings, anchorBounds);
        if (viewer.ShowDialog(owner) != DialogResult.OK || viewer.Result is null)
        {
            return false;
        }

        tile.Note = viewer.Result.Clone();
        return true;
    }

    internal void ConfigureFromSubgrid()
    {
        Configure();
    }

    /// <summary>
    /// The signature matches MouseEventHandler so this can serve as the rail's double-click
    /// handler. Menu and backdrop callers pass null.
    /// </summary>
    private void ToggleCollapsed(object? sender, MouseEventArgs? e)
    {
        settings.Collapsed = !settings.Collapsed; ApplyCollapsedState(); PersistSettings(); BuildContextMenu();
    }

    private void ApplyCollapsedState()
    {
        foreach (Control control in Controls)
        {
            // When collapsed, only the control rail stays visible. The grid and the accent line
            // are hidden.
            control.Visible = control.Name == "ControlRail" || !settings.Collapsed;
        }

        // Collapsing narrows the window to the rail width but keeps the height. Expanding restores
        // the width saved by the last Build.
        ClientSize = new Size(settings.Collapsed ? ControlRailWidth : expandedWidth, expandedHeight);
        ApplyRoundedWindowRegion();
        if (Visible && !dockAutoHidden)
        {
            KeepWindowVisible();
        }
        SyncBackdrop();
    }

    /// <summary>
    /// The region is recreated at the new size, with a 7 px corner radius when collapsed and 14 px
    /// when expanded. The old region is disposed only after it has been replaced.
    /// </summary>
    private void ApplyRoundedWindowRegion()
    {
        var oldRegion = Region;
        using var path = RoundedPath(new Rectangle(Point.Empty, ClientSize), settings.Collapsed ? 7 : 14);
        Region = new Region(path);
        oldRegion?.Dispose();
    }

    /// <summary>
    /// Adds four quarter arcs clockwise, starting at the top-left corner, and closes the figure.
    /// Example: radius 14 gives 28x28 corner boxes. The diameter is never below 2.
    /// </summary>
    internal static GraphicsPath RoundedPath(Rectangle bounds, int radius)
    {
        var path = new GraphicsPath();
        var diameter = Math.Max(2, radius * 2);
        var arc = new Rectangle(bounds.Left, bounds.Top, diameter, diameter);
        path.AddArc(arc, 180, 90);
        arc.X = bounds.Right - diameter; path.AddArc(arc, 270, 90);
        arc.Y = bounds.Bottom - diameter; path.AddArc(arc, 0, 90);
        arc.X = bounds.Left; path.AddArc(arc, 90, 90);
        path.CloseFigure();
        return path;
    }

    private void BeginMove(object? sender, MouseEventArgs? e)
    {
        if (e!.Button == MouseButtons.Left)
        {
            // The offset is stored in screen coordinates, so MoveWindow can compute the new
            // top-left corner from the cursor alone.
            dragOffset = new Point(Cursor.Position.X - Left, Cursor.Position.Y - Top);
        }
    }

    /// <summary>
    /// Any drag undocks the window, both in settings and in the auto-hide state. The window is then
    /// clamped to a screen it fits on, so it cannot be dragged off screen.
    /// </summary>
    private void MoveWindow(object? sender, MouseEventArgs? e)
    {
        if (e!.Button != MouseButtons.Left)
        {
            return;
        }

        dockAutoHidden = false;
        settings.DockEdge = "None";
        var desired = new Point(Cursor.Position.X - dragOffset.X, Cursor.Position.Y - dragOffset.Y);
        var screen = PickScreenForWindow(Cursor.Position, Size);
        Location = ClampLocationToWorkingArea(desired, Size, screen.WorkingArea);
    }

    private void EndMove(object? sender, MouseEventArgs? e)
    {
        if (e!.Button != MouseButtons.Left)
        {
            return;
        }

        // Snapping is tested against the screen under the cursor. The dock is then rebuilt,
        // because the chosen edge can change its orientation, and the final position is saved.
        var proposedScreen = Screen.FromPoint(Cursor.Position);
        SnapToNearestEdge(proposedScreen.WorkingArea, 42);
        Build();
        // The hold time stops auto-hide from tucking away a dock that was just dropped on an edge.
        settings.Left = Left; settings.Top = Top; PersistSettings(); dockHoldUntil = DateTime.UtcNow.AddSeconds(2);
    }

    /// <summary>
    /// Distances are taken in the order left, right, top, bottom, and on a tie the first in that
    /// order wins. Example: gaps of 10, 1500, 30 and 900 with a threshold of 42 choose Left. If
    /// every gap is over the threshold, the dock becomes undocked.
    /// </summary>
    private void SnapToNearestEdge(Rectangle area, int threshold)
    {
        var distances = new[] { Math.Abs(Left - area.Left), Math.Abs(Right - area.Right), Math.Abs(Top - area.Top), Math.Abs(Bottom - area.Bottom) };
        var distance = distances.Min();
        if (distance > threshold)
        {
            settings.DockEdge = "None";
            return;
        }

        var index = Array.IndexOf(distances, distance);
        settings.DockEdge = index == 0 ? "Left" : index == 1 ? "Right" : index == 2 ? "Top" : "Bottom";
        // The snapped screen's area is remembered, so later docking math uses the same screen.
        dockWorkArea = area;
        Location = DockedLocationForSettings(settings.DockEdge, Location, Size, area);
    }

    /// <summary>
    /// Runs every 16 ms. It scales the hovered tile toward the magnified size, steps each tile's
    /// animation, and moves the window one eased step toward animatedLocation.
    /// </summary>
    private void AnimateDock()
    {
        var tiles = Controls.Find("GridPanel", true)
            .SelectMany(control => control.Controls.OfType<GadgetTile>())
            .OrderBy(tile => tile.TileIndex)
            .ToList();
        // The hover index set by tile events is used first. Otherwise the cursor is hit-tested,
        // which covers hovering through the backdrop.
        var targetIndex = hoveredTileIndex >= 0 && hoveredTileIndex < tiles.Count ? hoveredTileIndex : -1;
        for (var index = 0; targetIndex < 0 && index < tiles.Count; index++)
        {
            if (tiles[index].RectangleToScreen(tiles[index].ClientRectangle).Contains(Cursor.Position)) targetIndex = index;
        }

        // Magnification of 100 to 200 percent maps to a scale of 1.0 to 2.0.
        var maximum = Math.Max(1.0, Math.Min(2.0, settings.MagnificationPercent / 100.0));
        for (var index = 0; index < tiles.Count; index++)
        {
            tiles[index].SetHoverState(index == targetIndex);
            tiles[index].SetTargetScale(TargetScaleForTile(index, targetIndex, maximum));
            // The step fraction is 48 divided by the duration, clamped to 0.08..0.45. Example: 200
            // ms gives 0.24. Durations under 60 ms are treated as 60, which gives 0.8 and is
            // clamped to 0.45.
            tiles[index].StepAnimation(Math.Max(0.08, Math.Min(0.45, 48.0 / Math.Max(60, settings.AnimationDurationMs))));
        }

        // When no move is pending, only the tiles are animated.
        if (animatedLocation is not { } target)
        {
            return;
        }

        var travel = Math.Max(0.08, Math.Min(0.50, 48.0 / Math.Max(60, settings.AnimationDurationMs)));
        // Each step is rounded up to a whole pixel, so small fractions cannot leave it short
        // forever. The move snaps to the target once within 1 px.
        var x = Location.X + Math.Sign(target.X - Location.X) * (int)Math.Ceiling(Math.Abs(target.X - Location.X) * travel);
        var y = Location.Y + Math.Sign(target.Y - Location.Y) * (int)Math.Ceiling(Math.Abs(target.Y - Location.Y) * travel);
        // Example: with a travel of 0.24, a 100 px gap closes by 24 px, while a 3 px gap moves by
        // ceil(0.72) = 1 px.
        if (Math.Abs(target.X - x) <= 1 && Math.Abs(target.Y - y) <= 1)
        {
            x = target.X; y = target.Y; animatedLocation = null;
        }
        // The guard stops OnLocationChanged from clamping a hide animation back onto the screen.
        correctingWindowBounds = true;
        try { Location = new Point(x, y); }
        finally { correctingWindowBounds = false; }
        SyncBackdrop();
    }

    /// <summary>
    /// Only the hovered tile is magnified, and all others return to a scale of 1.0. A hoveredIndex
    /// of -1 matches no tile.
    /// </summary>
    internal static double TargetScaleForTile(int tileIndex, int hoveredIndex, double maximum)
        => tileIndex == hoveredIndex
            ? Math.Max(1.0, Math.Min(2.0, maximum))
            : 1.0;

    private void UpdateDockState()
    {
        // Runs every 100 ms, and only for a docked window that is visible and in the normal window
        // state.
        if (string.IsNullOrEmpty(settings.DockEdge) || settings.DockEdge == "None" || !Visible || WindowState != FormWindowState.Normal) return;
        var area = dockWorkArea.IsEmpty ? Screen.FromRectangle(Bounds).WorkingArea : dockWorkArea;
        // When auto-hide has been turned off, a hidden dock is brought back.
        if (!settings.DockAutoHide) { if (dockAutoHidden) RevealDock(area); return; }
        // While the dock is hidden, the whole screen area serves as the band along the edge, so
        // the cursor anywhere along that edge reveals it. While shown, only the part of the edge
        // the dock covers counts.
        var nearEdge = CursorAtDockEdge(Cursor.Position, area, settings.DockEdge, dockAutoHidden ? area : Bounds);
        if (nearEdge) { RevealDock(area); return; }
        // A hidden dock does not need hiding again, and nothing is hidden before dockHoldUntil.
        if (dockAutoHidden || DateTime.UtcNow < dockHoldUntil) return;
        // The dock stays out while the cursor is over it or over its subgrid popup, or while it
        // has focus.
        if (Bounds.Contains(Cursor.Position) || ContainsFocus
            || (subgridPopup is not null && !subgridPopup.IsDisposed && subgridPopup.Bounds.Contains(Cursor.Position)))
        {
            return;
        }

        HideDock(area);
    }
    private Rectangle HiddenSpan(Rectangle area)
    {
        var revealed = DockedLocationForSettings(settings.DockEdge, Location, Size, area);
        return new Rectangle(revealed, Size);
    }

    /// <summary>
    /// Starts an animation to the docked position, raises the dock above other windows, and holds
    /// it out for 900 ms so it does not hide again at once.
    /// </summary>
    private void RevealDock(Rectangle area)
    {
        var revealed = DockedLocationForSettings(settings.DockEdge, Location, Size, area);
        animatedLocation = revealed;
        dockAutoHidden = false;
        TopMost = true;
        BringToFront();
        dockHoldUntil = DateTime.UtcNow.AddMilliseconds(900);
        SyncBackdrop();
    }

    /// <summary>
    /// The target is the docked position moved past the edge, leaving DockRevealStrip pixels
    /// visible. Example: on a Left edge at x 0, a 200 px wide dock moves to x -197. An open subgrid
    /// popup is closed first.
    /// </summary>
    private void HideDock(Rectangle area)
    {
        CloseSubgridPopup();
        var revealed = DockedLocationForSettings(settings.DockEdge, Location, Size, area);
        var hidden = revealed;
        if (settings.DockEdge == "Left") hidden.X = area.Left - Width + DockRevealStrip;
        else if (settings.DockEdge == "Right") hidden.X = area.Right - DockRevealStrip;
        else if (settings.DockEdge == "Top") hidden.Y = area.Top - Height + DockRevealStrip;
        else if (settings.DockEdge == "Bottom") hidden.Y = area.Bottom - DockRevealStrip;
        dockAutoHidden = true;
        // TopMost is dropped, so the parked strip does not stay above other windows.
        TopMost = false;
        animatedLocation = hidden;
        SyncBackdrop();
    }
    /// <summary>
    /// The Right and Bottom tests use Right - 1 and Bottom - 1 because Rectangle.Right and Bottom
    /// are exclusive. Example: an area whose right edge is 1920 triggers when x &gt;= 1917. The
    /// cursor must also lie within dockBounds along the edge. Any unknown edge gives false.
    /// </summary>
    internal static bool CursorAtDockEdge(Point cursor, Rectangle area, string edge, Rectangle dockBounds)
    {
        if (edge == "Left") return cursor.X <= area.Left + DockTrigger && cursor.Y >= dockBounds.Top && cursor.Y < dockBounds.Bottom;
        if (edge == "Right") return cursor.X >= area.Right - 1 - DockTrigger && cursor.Y >= dockBounds.Top && cursor.Y < dockBounds.Bottom;
        if (edge == "Top") return cursor.Y <= area.Top + DockTrigger && cursor.X >= dockBounds.Left && cursor.X < dockBounds.Right;
        return edge == "Bottom" && cursor.Y >= area.Bottom - 1 - DockTrigger && cursor.X >= dockBounds.Left && cursor.X < dockBounds.Right;
    }
    /// <summary>
    /// Clamps the desired point onto the area, then pins one coordinate to the chosen edge. "None"
    /// and unknown edges give the clamped point unchanged.
    /// </summary>
    internal static Point DockedLocation(string edge, Point desired, Size size, Rectangle area)
    {
        var location = ClampLocationToWorkingArea(desired, size, area);
        if (edge == "Left") location.X = area.Left;
        else if (edge == "Right") location.X = area.Right - size.Width;
        else if (edge == "Top") location.Y = area.Top;
        else if (edge == "Bottom") location.Y = area.Bottom - size.Height;
        return location;
    }

    /// <summary>
    /// Places the dock along its edge by DockAlignment, where a null or unknown value means
    /// centred. Example: a Bottom dock 462 px wide on an area 1920 px wide gives x = (1920 - 462) /
    /// 2 = 729. The final clamp keeps a dock larger than the area pinned to its corner.
    /// </summary>
    private Point DockedLocationForSettings(string edge, Point desired, Size size, Rectangle area)
    {
        var location = DockedLocation(edge, desired, size, area);
        var alignment = settings.DockAlignment ?? "Center";
        if (edge == "Top" || edge == "Bottom")
        {
            if (alignment == "Start") location.X = area.Left;
            else if (alignment == "End") location.X = area.Right - size.Width;
            else location.X = area.Left + (area.Width - size.Width) / 2;
        }
        else if (edge == "Left" || edge == "Right")
        {
            if (alignment == "Start") location.Y = area.Top;
            else if (alignment == "End") location.Y = area.Bottom - size.Height;
            else location.Y = area.Top + (area.Height - size.Height) / 2;
        }
        return ClampLocationToWorkingArea(location, size, area);
    }

    /// <summary>
    /// Counts how many tiles fit, treating the gap as the space between tiles. Example: a 1920x1040
    /// area with tile 96 and gap 4 has a stride of 100, so columns = (1920 - 28 + 4) / 100 = 18 and
    /// rows = 1044 / 100 = 10. Each count is kept between 1 and 64.
    /// </summary>
    internal static Size GridCapacity(Rectangle area, int tileSize, int gap)
    {
        var strideForBounds = Math.Max(1, tileSize + gap);
        var columns = Math.Max(1, (area.Width - ControlRailWidth + gap) / strideForBounds);
        var rows = Math.Max(1, (area.Height + gap) / strideForBounds);
        return new Size(Math.Min(64, columns), Math.Min(64, rows));
    }

    private void KeepWindowVisible()
    {
        var currentBounds = new Rectangle(Location, Size);
        // The screen that overlaps the window most is chosen. If the window overlaps no screen,
        // the primary screen is used.
        var screen = Screen.AllScreens
            .OrderByDescending(item => IntersectionArea(currentBounds, item.WorkingArea))
            .FirstOrDefault(item => IntersectionArea(currentBounds, item.WorkingArea) > 0)
            ?? Screen.PrimaryScreen!;
        var location = ClampLocationToWorkingArea(Location, Size, screen.WorkingArea);
        // No move is made when the window is already inside that screen, which avoids an extra
        // LocationChanged event.
        if (location == Location)
        {
            return;
        }

        correctingWindowBounds = true;
        try
        {
            Location = location;
        }
        finally
        {
            correctingWindowBounds = false;
        }
    }

    /// <summary>
    /// Puts the window back at its saved position on a screen that still exists, docks it again to
    /// its saved edge on that screen, and writes the corrected position back to settings.
    /// </summary>
    private void RestoreVisiblePosition()
    {
        var location = ResolveInitialLocation(new Point(settings.Left, settings.Top), Size, Screen.PrimaryScreen!.WorkingArea,
            Screen.AllScreens.Select(screen => screen.WorkingArea).ToArray());
        correctingWindowBounds = true;
        try
        {
            Location = location;
        }
        finally
        {
            correctingWindowBounds = false;
        }

        if (!string.IsNullOrEmpty(settings.DockEdge) && settings.DockEdge != "None")
        {
            // The docked screen is taken from the restored position, and later docking math uses
            // it.
            dockWorkArea = Screen.FromRectangle(new Rectangle(Location, Size)).WorkingArea;
            Location = DockedLocationForSettings(settings.DockEdge, Location, Size, dockWorkArea);
        }
        settings.Left = Left;
        settings.Top = Top;
        PersistSettings();
    }

    /// <summary>
    /// The screen under the anchor is preferred, then the primary screen, then any screen large
    /// enough. If none fits, the screen under the anchor is used and the clamp pins the window to
    /// its corner.
    /// </summary>
    private static Screen PickScreenForWindow(Point anchor, Size size)
    {
        var monitor = Screen.FromPoint(anchor);
        if (FitsInside(size, monitor.WorkingArea))
        {
            return monitor;
        }

        if (FitsInside(size, Screen.PrimaryScreen!.WorkingArea))
        {
            return Screen.PrimaryScreen;
        }

        return Screen.AllScreens.FirstOrDefault(screen => FitsInside(size, screen.WorkingArea)) ?? monitor;
    }

    private static bool FitsInside(Size size, Rectangle area)
    {
        return size.Width <= area.Width && size.Height <= area.Height;
    }

    /// <summary>
    /// Keeps the backdrop window matched to the form's size, position, scroll offset and topmost
    /// state. The backdrop is hidden while the form is hidden or not in the normal state, and
    /// closed when no backdrop is needed.
    /// </summary>
    private void SyncBackdrop()
    {
        if (!UseBackdrop())
        {
            CloseBackdrop();
            return;
        }

        if (!Visible || WindowState != FormWindowState.Normal)
        {
            if (backdrop is not null && !backdrop.IsDisposed)
            {
                backdrop.Hide();
            }

            return;
        }

        if (backdrop is null || backdrop.IsDisposed)
        {
            backdrop = new DockBackdropForm(this);
            backdrop.ContextMenuStrip = ContextMenuStrip;
        }

        // While a subgrid is active, its rows and columns are drawn instead of the main grid's.
        var renderedColumns = activeSubgrid is null ? settings.Columns : activeSubgrid.Columns;
        var renderedRows = activeSubgrid is null ? settings.Rows : activeSubgrid.Rows;
        var logicalTileSize = Math.Max(72, Math.Min(128, settings.TileSize));
        var gridPanel = Controls.Find("GridPanel", true).FirstOrDefault() as Panel;
        // Passing the grid's scroll offset lets the backdrop's painting line up with scrolled
        // tiles.
        var gridScrollPosition = gridPanel?.AutoScrollPosition ?? Point.Empty;
        backdrop.UpdateLayout(Size, ControlRailWidth, logicalTileSize, settings.Gap, renderedColumns, renderedRows,
            settings.Collapsed, gridScrollPosition, settings.DockSkinPath, settings.DockEdge);
        backdrop.Bounds = Bounds;
        backdrop.TopMost = TopMost;
        if (!backdrop.Visible)
        {
            backdrop.Show();
        }

        // Passing this form's handle as the insert-after window puts the backdrop directly below
        // the form in the z-order, without activating it.
        SetWindowPos(backdrop.Handle, Handle, Left, Top, Width, Height,
            SetWindowPosNoActivate | SetWindowPosShowWindow);
    }

    private void CloseBackdrop()
    {
        var form = backdrop;
        backdrop = null;
        if (form is not null && !form.IsDisposed)
        {
            form.Close();
        }
    }

    /// <summary>
    /// Uses the same test as Build's transparent-surface choice, so a backdrop exists exactly when
    /// the form itself is drawn see-through.
    /// </summary>
    private bool UseBackdrop()
    {
        return settings.BackgroundOnlyTransparency
            || !string.IsNullOrEmpty(DockSkinManager.ResolveBackground(settings.DockSkinPath, settings.DockEdge));
    }

    private void ShowHoverLabel(string? text, Rectangle tileBounds)
    {
        // Nothing is shown when hover labels are turned off or the label is blank.
        if (!settings.ShowHoverLabels || string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        if (hoverLabelForm is null || hoverLabelForm.IsDisposed)
        {
            hoverLabelForm = new DockHoverLabelForm();
        }

        // The label is placed from the tile's rectangle, the dock's bounds and the edge, so it can
        // appear beside the dock.
        hoverLabelForm.ShowLabel(text!, tileBounds, Bounds, settings.DockEdge, settings.SideHoverPosition);
    }

    private void HideHoverLabel()
    {
        if (hoverLabelForm is not null && !hoverLabelForm.IsDisposed)
        {
            hoverLabelForm.Hide();
        }
    }

    private void CloseHoverLabel()
    {
        var form = hoverLabelForm;
        hoverLabelForm = null;
        if (form is not null && !form.IsDisposed)
        {
            form.Close();
        }
    }

    /// <summary>
    /// The backdrop reports the tile index under the cursor. A negative index, or one with no
    /// matching tile, hides the label.
    /// </summary>
    internal void HandleBackdropHover(int tileIndex)
    {
        if (tileIndex < 0)
        {
            HideHoverLabel();
            return;
        }

        var gridPanel = Controls.Find("GridPanel", true).FirstOrDefault() as Panel;
        var tile = gridPanel?.Controls.OfType<GadgetTile>().FirstOrDefault(item => item.TileIndex == tileIndex);
        if (tile is null)
        {
            HideHoverLabel();
            return;
        }

        ShowHoverLabel(tile.TileLabel, tile.RectangleToScreen(tile.ClientRectangle));
    }

    private GadgetTile? TileAtBackdropPoint(Point point)
    {
        var gridPanel = Controls.Find("GridPanel", true).FirstOrDefault() as Panel;
        if (gridPanel is null || !gridPanel.Visible)
        {
            return null;
        }

        // The point is in form client coordinates and is shifted into grid-panel coordinates
        // before the hit test. Hidden tiles are skipped.
        var clientPoint = new Point(point.X - gridPanel.Left, point.Y - gridPanel.Top);
        return gridPanel.GetChildAtPoint(clientPoint, GetChildAtPointSkip.Invisible) as GadgetTile;
    }

    internal int BackdropTileIndex(Point point)
    {
        return TileAtBackdropPoint(point)?.TileIndex ?? -1;
    }

    internal void HandleBackdropMouseDown(MouseEventArgs e)
    {
        // A drag begins only with a left press inside the rail's middle band, between the gear
        // square at the top and the close square at the bottom.
        if (e.Button != MouseButtons.Left || e.X >= ControlRailWidth || e.Y < ControlRailWidth || e.Y >= Height - ControlRailWidth)
        {
            return;
        }

        backdropMoving = true;
        // The drag reuses the rail's BeginMove, MoveWindow and EndMove, so moving through the
        // backdrop behaves the same as dragging the rail.
        BeginMove(this, e);
    }

    internal void HandleBackdropMouseMove(MouseEventArgs e)
    {
        if (backdropMoving && e.Button == MouseButtons.Left)
        {
            MoveWindow(this, e);
        }
    }

    internal void HandleBackdropMouseUp(MouseEventArgs e)
    {
        if (!backdropMoving)
        {
            return;
        }

        backdropMoving = false;
        EndMove(this, e);
    }

    /// <summary>
    /// Inside the rail, the top square configures the dock and the bottom square closes it. A click
    /// in the middle band does nothing. Outside the rail, the click goes to the tile under the
    /// point.
    /// </summary>
    internal void HandleBackdropClick(Point point)
    {
        if (point.X < ControlRailWidth)
        {
            if (point.Y < ControlRailWidth)
            {
                Configure();
            }
            else if (point.Y >= Height - ControlRailWidth)
            {
                Close();
            }

            return;
        }

        TileAtBackdropPoint(point)?.PerformTileClick();
    }

    internal void HandleBackdropDoubleClick(Point point)
    {
        // Only a double-click in the rail's middle band toggles collapse, matching the rail's own
        // double-click handler.
        if (point.X < ControlRailWidth && point.Y >= ControlRailWidth && point.Y < Height - ControlRailWidth)
        {
            ToggleCollapsed(this, null);
        }
    }

    /// <summary>
    /// Called both while dragging over the backdrop and on the drop itself, and only a drop changes
    /// anything. Only file drops onto a tile are handled. Moving tiles within the dock is not
    /// offered here.
    /// </summary>
    internal void HandleBackdropDrag(Point point, DragEventArgs e, bool drop)
    {
        var tile = TileAtBackdropPoint(point);
        var path = tile is null ? null : FirstDroppedPath(e.Data);
        if (path is null)
        {
            e.Effect = DragDropEffects.None;
            return;
        }

        e.Effect = IsIconFile(path) ? DragDropEffects.Copy : DragDropEffects.Link;
        if (!drop)
        {
            return;
        }

        if (IsIconFile(path))
        {
            AssignDroppedIcon(tile!.TileIndex, path);
        }
        else
        {
            AssignDroppedTarget(tile!.TileIndex, path);
        }
    }

    /// <summary>
    /// Keeps the window inside the area. If the window is larger than the area on an axis, it is
    /// pinned to the left or top edge. Example: in an area from 0 to 1920, a 300 px window asked
    /// for x 1800 gets x 1620.
    /// </summary>
    internal static Point ClampLocationToWorkingArea(Point desired, Size size, Rectangle area)
    {
        var maxX = area.Right - size.Width;
        var maxY = area.Bottom - size.Height;
        var x = size.Width <= area.Width ? Math.Max(area.Left, Math.Min(desired.X, maxX)) : area.Left;
        var y = size.Height <= area.Height ? Math.Max(area.Top, Math.Min(desired.Y, maxY)) : area.Top;
        return new Point(x, y);
    }

    /// <summary>
    /// A saved point of (-1, -1) means there is no saved position. Otherwise the screen with the
    /// largest overlap is chosen. With no overlap, the window is placed 24 px in from the primary
    /// screen's right edge and 48 px below its top.
    /// </summary>
    internal static Point ResolveInitialLocation(Point saved, Size size, Rectangle primaryArea, Rectangle[]? allAreas)
    {
        var bounds = new Rectangle(saved, size);
        var bestArea = Rectangle.Empty;
        var bestScore = 0;
        if ((saved.X != -1 || saved.Y != -1) && allAreas is not null)
        {
            foreach (var area in allAreas)
            {
                var score = IntersectionArea(bounds, area);
                if (score > bestScore)
                {
                    bestScore = score;
                    bestArea = area;
                }
            }
        }

        if (bestScore > 0)
        {
            return ClampLocationToWorkingArea(saved, size, bestArea);
        }

        var fallback = new Point(primaryArea.Right - size.Width - 24, primaryArea.Top + 48);
        return ClampLocationToWorkingArea(fallback, size, primaryArea);
    }

    private static int IntersectionArea(Rectangle first, Rectangle second)
    {
        var overlap = Rectangle.Intersect(first, second);
        // Rectangles that do not overlap give 0, so callers can treat any positive value as a real
        // overlap.
        return overlap.Width <= 0 || overlap.Height <= 0 ? 0 : overlap.Width * overlap.Height;
    }
}

/*
 * A modal dialog that edits a dock's settings object and its list of tiles. The header holds
 * sections of controls whose starting values come from `working`, and below it a wrapping panel
 * holds one `TileEditor` card for each dock item. Changing the item count adds or removes cards
 * through `EnsureCards`. Changing tile size or gap recomputes the largest allowed item count from
 * the screen's working area. Skin imports and indicator colour picks go into `working` at once,
 * but every other control value is copied back only in `SaveAndClose`, which then sets `Result`
 * and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace QuickStartGadget
{
    sealed class EditorForm : Form
    {
        /// <summary>
        /// The settings object given to the constructor. Every control starts from it, and
        /// `SaveAndClose` writes back into it. `T` also reads its language, so it has to be
        /// assigned before any text is built.
        /// </summary>
        private readonly GadgetSettings working;
        /// <summary>
        /// `rows` stays hidden and is fixed at 1, so the card count (`columns` × `rows`) is set by
        /// `columns` alone.
        /// </summary>
        private readonly NumericUpDown columns, rows, gap, tileSize;
        private readonly TextBox title;
        private readonly ComboBox language;
        private readonly CheckBox dockAutoHide;
        private readonly CheckBox startWithWindows;
        private readonly CheckBox showOnAllDesktops;
        private readonly CheckBox closeSubgridOnTileClick;
        private readonly CheckBox backgroundOnlyTransparency;
        private readonly ComboBox dockOrientation;
        private readonly ComboBox dockAlignment;
        private readonly NumericUpDown magnification;
        private readonly NumericUpDown animationDuration;
        private readonly CheckBox dockLocked;
        private readonly CheckBox showHoverLabels;
        private readonly ComboBox sideHoverPosition;
        private readonly TextBox dockSkinPath;
        private readonly Button runningIndicatorColor;
        private readonly CheckBox showDockAccentLine;
        private readonly FlowLayoutPanel cards;
        /// <summary>
        /// Re-entry guard for `EnsureCards`. Adding or removing cards must not start a second
        /// rebuild partway through.
        /// </summary>
        private bool changing;
        /// <summary>
        /// Stays null unless `SaveAndClose` finishes without an exception.
        /// </summary>
        public GadgetSettings Result { get; private set; }
        public EditorForm(GadgetSettings settings)
        {
            // `working` is assigned first because every `T` call on this line and later reads it.
            working = settings; Text = T("FlickDock konfigurieren", "Configure FlickDock"); StartPosition = FormStartPosition.CenterParent; MinimumSize = new Size(1120, 720); Size = new Size(1160, 820); BackColor = Color.FromArgb(14, 16, 15); ForeColor = Color.WhiteSmoke; Font = new Font("Segoe UI", 9);
            Panel header = new Panel { Dock = DockStyle.Top, Height = 480, BackColor = Color.FromArgb(20, 23, 21) };
            header.Controls.Add(Caption(T("FLICKDOCK-KONFIGURATION", "FLICKDOCK CONFIGURATION"), 22, 14, 13, Color.FromArgb(215, 238, 88)));
            var version = typeof(EditorForm).Assembly.GetName().Version;
            Label versionLabel = Caption("VERSION " + version.ToString(2), 1040, 18, 8, Color.FromArgb(160, 165, 160));
            versionLabel.Name = "VersionLabel"; versionLabel.AutoSize = false; versionLabel.Size = new Size(120, 20); versionLabel.TextAlign = ContentAlignment.MiddleRight; versionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right; header.Controls.Add(versionLabel);
            header.Controls.Add(Caption(T("Starter, Notizen, Makros, Untergrids, Trenner und Abstandshalter in einer Dock-Leiste anordnen.", "Arrange launchers, notes, macros, subgrids, separators and spacers in one dock strip."), 23, 45, 8.5f, Color.FromArgb(160, 165, 160)));
            // Fixed starting positions. `layoutHeader` later moves the right-hand appearance and
            // system sections and stretches the skin section to the window width.
            Panel dockSection = Section(T("DOCK-LEISTE", "DOCK STRIP"), 22, 72, 535, 96); Panel appearanceSection = Section(T("DARSTELLUNG", "APPEARANCE"), 570, 72, 552, 96); Panel behaviourSection = Section(T("VERHALTEN", "BEHAVIOUR"), 22, 180, 535, 116); Panel systemSection = Section(T("SYSTEM UND FENSTER", "SYSTEM AND WINDOWS"), 570, 180, 552, 116); Panel skinSection = Section(T("SKIN UND HOVER", "SKIN AND HOVER"), 22, 308, 1100, 92);
            header.Controls.Add(dockSection);
            header.Controls.Add(appearanceSection);
            header.Controls.Add(behaviourSection);
            header.Controls.Add(systemSection);
            header.Controls.Add(skinSection);

            // `Number` clamps the stored value into the range, so a saved column count of 80 shows
            // as 64. Tile size steps by 8 from 72, giving 72, 80 … 128.
            columns = Number(1, 64, working.Columns, 16, 48); rows = Number(1, 1, 1, 0, 0); rows.Visible = false; gap = Number(0, 24, working.Gap, 132, 48); tileSize = Number(72, 128, working.TileSize, 16, 48); tileSize.Increment = 8;
            // Only "en" selects English. Any other stored value shows Deutsch and is saved back as
            // "de".
            title = TextField(364, 48, 88, working.Title); language = new ComboBox { Location = new Point(405, 68), Size = new Size(125, 25), DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(14, 16, 15), ForeColor = Color.Gainsboro }; language.Items.Add("Deutsch"); language.Items.Add("English"); language.SelectedIndex = working.Language == "en" ? 1 : 0;
            // Unknown orientation strings fall back to Automatic, which `SaveAndClose` writes as
            // "Auto".
            dockOrientation = Choice(new[] { T("Automatisch", "Automatic"), T("Horizontal", "Horizontal"), T("Vertikal", "Vertical") }, 248, 48, 140); dockOrientation.SelectedIndex = working.DockOrientation == "Horizontal" ? 1 : working.DockOrientation == "Vertical" ? 2 : 0;
            // Anything other than "Start" or "End" shows as Centered and is saved as "Center".
            dockAlignment = Choice(new[] { T("Anfang", "Start"), T("Zentriert", "Centered"), T("Ende", "End") }, 404, 48, 112); dockAlignment.SelectedIndex = working.DockAlignment == "Start" ? 0 : working.DockAlignment == "End" ? 2 : 1;
            magnification = Number(100, 200, working.MagnificationPercent, 132, 48); magnification.Increment = 5; animationDuration = Number(60, 500, working.AnimationDurationMs, 248, 48); animationDuration.Increment = 20;
            // The button's text is the normalized hex string. `UpdateIndicatorColorButton` then
            // paints the button in that colour with readable text.
            runningIndicatorColor = Button(IndicatorColorSettings.Normalize(working.RunningIndicatorColor, IndicatorColorSettings.DefaultHex), 462, 44, 74, 25); runningIndicatorColor.Name = "RunningIndicatorColorButton"; UpdateIndicatorColorButton(); runningIndicatorColor.Click += ChooseRunningIndicatorColor;
            showDockAccentLine = new CheckBox { Name = "ShowDockAccentLineCheckBox", Text = T("LINIE", "LINE"), Checked = working.ShowDockAccentLine, Location = new Point(462, 70), Size = new Size(74, 20), Font = new Font("Segoe UI", 7), ForeColor = Color.Gainsboro, BackColor = Color.Transparent };
            dockAutoHide = new CheckBox { Name = "DockAutoHideCheckBox", Text = T("Dock automatisch ausblenden", "Automatically hide dock"), Checked = working.DockAutoHide, Location = new Point(16, 36), Size = new Size(245, 24), ForeColor = Color.Gainsboro, BackColor = Color.Transparent };
            // Seeded from the actual startup state rather than from `working`. It is applied
            // through `StartupManager.SetEnabled` only on save.
            startWithWindows = new CheckBox { Name = "StartWithWindowsCheckBox", Text = T("Mit Windows starten", "Start with Windows"), Checked = StartupManager.IsEnabled(), Location = new Point(16, 36), Size = new Size(245, 24), ForeColor = Color.Gainsboro, BackColor = Color.Transparent };
            showOnAllDesktops = new CheckBox { Name = "ShowOnAllDesktopsCheckBox", Text = T("Auf allen virtuellen Desktops anzeigen", "Show on all virtual desktops"), Checked = working.ShowOnAllDesktops, Location = new Point(16, 70), Size = new Size(265, 24), ForeColor = Color.Gainsboro, BackColor = Color.Transparent };
            closeSubgridOnTileClick = new CheckBox { Name = "CloseSubgridOnTileClickCheckBox", Text = T("Untergrid nach Klick schließen", "Close subgrid after click"), Checked = working.CloseSubgridOnTileClick, Location = new Point(290, 36), Size = new Size(245, 24), ForeColor = Color.Gainsboro, BackColor = Color.Transparent };
            backgroundOnlyTransparency = new CheckBox { Name = "BackgroundOnlyTransparencyCheckBox", Text = T("Nur Hintergrund transparent", "Transparent background only"), Checked = working.BackgroundOnlyTransparency, Location = new Point(270, 36), Size = new Size(250, 24), ForeColor = Color.Gainsboro, BackColor = Color.Transparent };
            dockLocked = new CheckBox { Name = "DockLockedCheckBox", Text = T("Dock-Anordnung sperren", "Lock dock layout"), Checked = working.DockLocked, Location = new Point(270, 70), Size = new Size(250, 24), ForeColor = Color.Gainsboro, BackColor = Color.Transparent };
            showHoverLabels = new CheckBox { Name = "ShowHoverLabelsCheckBox", Text = T("Hover-Beschriftung anzeigen", "Show hover label"), Checked = working.ShowHoverLabels, Location = new Point(16, 70), Size = new Size(245, 24), ForeColor = Color.Gainsboro, BackColor = Color.Transparent };
            // Unknown values fall back to Automatic, which is saved as "Auto".
            sideHoverPosition = Choice(new[] { T("Automatisch", "Automatic"), T("Links", "Left"), T("Rechts", "Right") }, 16, 48, 165); sideHoverPosition.Name = "SideHoverPositionComboBox"; sideHoverPosition.SelectedIndex = working.SideHoverPosition == "Left" ? 1 : working.SideHoverPosition == "Right" ? 2 : 0;
            // Read-only, so the skin path changes only through the three buttons beside it. It
            // shows just the last path segment.
            dockSkinPath = TextField(210, 48, 535, SkinDisplayName(working.DockSkinPath)); dockSkinPath.Name = "DockSkinPathTextBox"; dockSkinPath.ReadOnly = true; Button file = Button(T("DATEI / ZIP", "FILE / ZIP"), 760, 46, 105, 29), folder = Button(T("ORDNER", "FOLDER"), 875, 46, 95, 29), restore = Button(T("STANDARD", "DEFAULT"), 980, 46, 100, 29);
            // Default clears the skin path in `working` immediately instead of waiting for SAVE.
            file.Click += ImportSkinFile; folder.Click += ImportSkinFolder; restore.Click += delegate { working.DockSkinPath = ""; dockSkinPath.Text = T("Standardhintergrund", "Default background"); };

            dockSection.Controls.Add(Caption(T("ELEMENTE", "ITEMS"), 16, 28, 7, Color.Gray)); dockSection.Controls.Add(Caption(T("ABSTAND", "GAP"), 132, 28, 7, Color.Gray)); dockSection.Controls.Add(Caption(T("AUSRICHTUNG", "ORIENTATION"), 248, 28, 7, Color.Gray)); dockSection.Controls.Add(Caption(T("POSITION", "ALIGNMENT"), 404, 28, 7, Color.Gray));
            dockSection.Controls.Add(columns); dockSection.Controls.Add(gap); dockSection.Controls.Add(dockOrientation); dockSection.Controls.Add(dockAlignment);
            appearanceSection.Controls.Add(Caption(T("ICON-GRÖSSE", "ICON SIZE"), 16, 28, 7, Color.Gray)); appearanceSection.Controls.Add(Caption(T("VERGRÖSSERUNG %", "MAGNIFICATION %"), 132, 28, 7, Color.Gray)); appearanceSection.Controls.Add(Caption(T("ANIMATION MS", "ANIMATION MS"), 248, 28, 7, Color.Gray)); appearanceSection.Controls.Add(Caption(T("DOCK-TITEL", "DOCK TITLE"), 364, 28, 7, Color.Gray));
            appearanceSection.Controls.Add(Caption(T("INDIKATOR", "INDICATOR"), 462, 28, 7, Color.Gray));
            appearanceSection.Controls.Add(tileSize); appearanceSection.Controls.Add(magnification); appearanceSection.Controls.Add(animationDuration); appearanceSection.Controls.Add(title);
            appearanceSection.Controls.Add(runningIndicatorColor); appearanceSection.Controls.Add(showDockAccentLine);
            behaviourSection.Controls.Add(dockAutoHide); behaviourSection.Controls.Add(showHoverLabels); behaviourSection.Controls.Add(backgroundOnlyTransparency); behaviourSection.Controls.Add(dockLocked);
            systemSection.Controls.Add(startWithWindows); systemSection.Controls.Add(showOnAllDesktops); systemSection.Controls.Add(closeSubgridOnTileClick); systemSection.Controls.Add(Caption("SPRACHE / LANGUAGE", 290, 74, 7, Color.Gray)); systemSection.Controls.Add(language);
            skinSection.Controls.Add(Caption(T("SEITLICHE HOVER-LAGE", "SIDE HOVER POSITION"), 16, 28, 7, Color.Gray)); skinSection.Controls.Add(Caption(T("DOCK-HINTERGRUND", "DOCK BACKGROUND"), 210, 28, 7, Color.Gray)); skinSection.Controls.Add(sideHoverPosition);
            skinSection.Controls.Add(dockSkinPath); skinSection.Controls.Add(file); skinSection.Controls.Add(folder); skinSection.Controls.Add(restore);

            Label dockHint = Caption(T("Änderungen werden erst mit SPEICHERN übernommen.", "Changes are applied only after SAVE."), 22, 439, 8, Color.FromArgb(135, 142, 135)); header.Controls.Add(dockHint);
            // Right-anchored so it follows the right edge. `layoutHeader` also enforces a minimum
            // left position.
            Button save = Button(T("SPEICHERN", "SAVE"), 950, 428, 175, 34); save.Anchor = AnchorStyles.Top | AnchorStyles.Right; save.BackColor = Color.FromArgb(215, 238, 88); save.ForeColor = Color.FromArgb(12, 14, 13); save.Click += SaveAndClose; header.Controls.Add(save);
            // Keeps the right-hand sections 22 px from the edge but at least 13 px from the dock
            // section. For a client width of 1160: appearance Left = max(22+535+13=570,
            // 1160−552−22=586) = 586, skin width = max(900, 1116) = 1116, save Left = max(780,
            // 963) = 963.
            EventHandler layoutHeader = delegate { appearanceSection.Left = Math.Max(dockSection.Right + 13, header.ClientSize.Width - appearanceSection.Width - 22); systemSection.Left = appearanceSection.Left; skinSection.Width = Math.Max(900, header.ClientSize.Width - 44); save.Left = Math.Max(780, header.ClientSize.Width - save.Width - 22); versionLabel.Left = Math.Max(700, header.ClientSize.Width - versionLabel.Width - 22); };
            header.Resize += layoutHeader;
            // Run once so the first layout matches the current size before any resize happens.
            layoutHeader(header, EventArgs.Empty);

            // Adding `header` after `cards` makes it dock first. The Fill panel then takes only
            // the space below the header instead of the whole client area.
            cards = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, WrapContents = true, Padding = new Padding(14), BackColor = Color.FromArgb(14, 16, 15) }; Controls.Add(cards); Controls.Add(header);
            // Tile size and gap change only the limit. The card count reacts when
            // `UpdateGridLimits` clamps `columns` and its `ValueChanged` fires.
            columns.ValueChanged += delegate { EnsureCards(); }; rows.ValueChanged += delegate { EnsureCards(); }; tileSize.ValueChanged += delegate { UpdateGridLimits(); }; gap.ValueChanged += delegate { UpdateGridLimits(); };
            // The limits are recomputed on Shown, once the form sits on its screen. The explicit
            // `EnsureCards` builds the first cards when clamping left `columns` unchanged and so
            // raised no event.
            Shown += delegate { UpdateGridLimits(); }; UpdateGridLimits(); EnsureCards();
        }
        /// <summary>
        /// Sets the largest item count to the larger capacity dimension, never below the minimum of
        /// 1, and pulls the current value down to fit. For example, 30 columns with a capacity of
        /// 20×12 become 20, which trims the cards to 20.
        /// </summary>
        private void UpdateGridLimits()
        {
            Size capacity = LauncherForm.GridCapacity(Screen.FromControl(this).WorkingArea, (int)tileSize.Value, (int)gap.Value);
            decimal previousColumns = columns.Value;
            columns.Maximum = Math.Max(columns.Minimum, Math.Max(capacity.Width, capacity.Height));
            rows.Maximum = 1;
            columns.Value = Math.Min(previousColumns, columns.Maximum);
            rows.Value = Math.Min(1, rows.Maximum);
        }
        /// <summary>
        /// Brings the card count to `columns` × `rows` by appending cards or disposing trailing
        /// ones, then renumbers them.
        /// </summary>
        private void EnsureCards()
        {
            // The guard stops nested `ValueChanged` handlers from rebuilding while this one runs.
            if (changing) return; changing = true; int count = (int)(columns.Value * rows.Value);
            // A new card at slot i reuses `working.Tiles[i]` when it exists, otherwise a blank
            // "KACHEL n" tile. Shrinking from 5 to 3 and growing back rebuilds slots 4 and 5 from
            // `working.Tiles`, losing their unsaved edits.
            while (cards.Controls.Count < count) { int i = cards.Controls.Count; TileModel model = i < working.Tiles.Count ? working.Tiles[i] : new TileModel { Label = "KACHEL " + (i + 1), Target = "", IconSource = "" }; cards.Controls.Add(CreateCard(model, i)); }
            // Removing a control does not dispose it, so each dropped card is disposed here.
            while (cards.Controls.Count > count) { Control cardToRemove = cards.Controls[cards.Controls.Count - 1]; cards.Controls.Remove(cardToRemove); cardToRemove.Dispose(); }
            // Numbers follow the panel order and start at 1.
            int n = 1; foreach (TileEditor card in cards.Controls.OfType<TileEditor>()) card.SetNumber(n++); changing = false;
        }
        private TileEditor CreateCard(TileModel model, int index)
        {
            // The English flag comes from the stored language, not the current combo selection.
            TileEditor card = new TileEditor(model, index, working.Language == "en", true);
            card.ReorderRequested += ReorderCard;
            card.CopyToSubgridRequested += CopyCardToSubgrid;
            return card;
        }
        private void ReorderCard(TileEditor source, TileEditor destination) { ReorderCards(cards, source, destination); }
        /// <summary>
        /// Copies a snapshot of the dragged card into the destination's subgrid. A false result,
        /// meaning not copyable or subgrid full, only shows a notice.
        /// </summary>
        private void CopyCardToSubgrid(TileEditor source, TileEditor destination)
        {
            TileModel model = source.SnapshotModel();
            if (!destination.CopyShortcutIntoSubgrid(model))
                MessageBox.Show(this, T("Diese Kachel kann nicht in das Untergrid kopiert werden oder das Untergrid ist voll.", "This tile cannot be copied into the subgrid, or the subgrid is full."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Moves `source` into `destination`'s position and shifts the cards between them. With
        /// A,B,C,D, dropping A on C (index 2) gives B,C,A,D, which is then renumbered 1–4.
        /// </summary>
        internal static void ReorderCards(FlowLayoutPanel panel, TileEditor source, TileEditor destination)
        {
            if (panel == null || source == null || destination == null || ReferenceEquals(source, destination)) return;
            // Both cards must belong to this panel, because `GetChildIndex` throws for a control
            // that is not its child.
            if (!ReferenceEquals(source.Parent, panel) || !ReferenceEquals(destination.Parent, panel)) return;
            int destinationIndex = panel.Controls.GetChildIndex(destination); panel.Controls.SetChildIndex(source, destinationIndex);
            int number = 1; foreach (TileEditor card in panel.Controls.OfType<TileEditor>()) card.SetNumber(number++);
            // Repaints the panel so the new order and numbers show.
            panel.Invalidate();
        }
        /// <summary>
        /// Copies every control value into `working`, applies startup registration, and rebuilds
        /// the tile list in panel order. On an exception the dialog stays open and the fields
        /// already written stay in `working`.
        /// </summary>
        private void SaveAndClose(object sender, EventArgs e)
        {
            // The list is taken before the try so the finally block can call `CompleteSave` on the
            // same editors whatever happens.
            List<TileEditor> editors = cards.Controls.OfType<TileEditor>().ToList();
            try
            {
                // These mappings reverse the ones in the constructor. `Rows` is always stored as
                // 1.
                working.Columns = (int)columns.Value; working.Rows = 1; working.Gap = (int)gap.Value; working.TileSize = (int)tileSize.Value; working.Title = title.Text.Trim(); working.Language = language.SelectedIndex == 1 ? "en" : "de"; working.DockAutoHide = dockAutoHide.Checked; working.ShowOnAllDesktops = showOnAllDesktops.Checked; working.CloseSubgridOnTileClick = closeSubgridOnTileClick.Checked; working.BackgroundOnlyTransparency = backgroundOnlyTransparency.Checked; working.DockOrientation = dockOrientation.SelectedIndex == 1 ? "Horizontal" : dockOrientation.SelectedIndex == 2 ? "Vertical" : "Auto"; working.DockAlignment = dockAlignment.SelectedIndex == 0 ? "Start" : dockAlignment.SelectedIndex == 2 ? "End" : "Center"; working.MagnificationPercent = (int)magnification.Value; working.AnimationDurationMs = (int)animationDuration.Value; working.DockLocked = dockLocked.Checked; working.ShowHoverLabels = showHoverLabels.Checked; working.SideHoverPosition = sideHoverPosition.SelectedIndex == 1 ? "Left" : sideHoverPosition.SelectedIndex == 2 ? "Right" : "Auto";
                // The colour was already written by the picker and is only normalized here.
                working.RunningIndicatorColor = IndicatorColorSettings.Normalize(working.RunningIndicatorColor, IndicatorColorSettings.DefaultHex);
                working.ShowDockAccentLine = showDockAccentLine.Checked;
                // This can throw, which skips the tile rebuild and keeps the dialog open.
                StartupManager.SetEnabled(startWithWindows.Checked);
                // `PrepareForSave` runs on every editor before any `GetModel`. The index comes
                // from panel order, so drag reordering becomes the saved tile order.
                working.Tiles = new List<TileModel>(); foreach (TileEditor editor in editors) editor.PrepareForSave(); int index = 0; foreach (TileEditor editor in editors)
                    working.Tiles.Add(editor.GetModel(index++));
                // `Result` and OK are set only after every step above succeeded.
                Result = working; DialogResult = DialogResult.OK; Close();
            }
            catch (Exception exception)
            {
                // Shows the exception text under a localized heading, and the editor stays open
                // for a retry.
                MessageBox.Show(this, T("Die Konfiguration konnte nicht gespeichert werden:", "The configuration could not be saved:") + "\r\n\r\n" + exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                foreach (TileEditor editor in editors) editor.CompleteSave();
            }
        }
        private void ImportSkinFile(object sender, EventArgs e)
        {
            // "All files" lets any file through, and `DockSkinManager.Import` decides whether it
            // is usable.
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = T("Dock-Skins und Bilder|*.zip;*.png;*.bmp;*.jpg;*.jpeg;*.gif;*.tif;*.tiff|Alle Dateien|*.*", "Dock skins and images|*.zip;*.png;*.bmp;*.jpg;*.jpeg;*.gif;*.tif;*.tiff|All files|*.*") })
            { if (dialog.ShowDialog(this) != DialogResult.OK) return; ImportSkin(dialog.FileName); }
        }
        private void ChooseRunningIndicatorColor(object sender, EventArgs e)
        {
            // Opens on the current indicator colour.
            using (ColorDialog dialog = new ColorDialog { Color = IndicatorColorSettings.Parse(working.RunningIndicatorColor), FullOpen = true, AnyColor = true })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // Stores "#RRGGBB" without alpha, so R=255, G=128, B=0 becomes "#FF8000".
                working.RunningIndicatorColor = string.Format("#{0:X2}{1:X2}{2:X2}", dialog.Color.R, dialog.Color.G, dialog.Color.B);
                UpdateIndicatorColorButton();
            }
        }
        private void UpdateIndicatorColorButton()
        {
            string hex = IndicatorColorSettings.Normalize(working.RunningIndicatorColor, IndicatorColorSettings.DefaultHex); Color color = IndicatorColorSettings.Parse(hex);
            // `GetBrightness` is (max+min)/2 of the channels. For #FF8000 that is (1+0)/2 = 0.5,
            // below 0.52, so the text is white.
            runningIndicatorColor.Text = hex; runningIndicatorColor.BackColor = color; runningIndicatorColor.ForeColor = color.GetBrightness() < 0.52f ? Color.White : Color.Black;
        }
        private void ImportSkinFolder(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { ShowNewFolderButton = false })
            { if (dialog.ShowDialog(this) != DialogResult.OK) return; ImportSkin(dialog.SelectedPath); }
        }
        private void ImportSkin(string source)
        {
            // `working` changes only after `Import` returns, so a failed import leaves the
            // previous skin in place.
            try { working.DockSkinPath = DockSkinManager.Import(source); dockSkinPath.Text = SkinDisplayName(working.DockSkinPath); }
            catch (Exception exception) { MessageBox.Show(this, T("Der Dock-Skin konnte nicht importiert werden:", "The dock skin could not be imported:") + "\r\n\r\n" + exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }
        private string SkinDisplayName(string path)
        {
            // `DirectoryInfo.Name` gives the last path segment for a folder or a file, so
            // `skins\Glass` shows as "Glass".
            if (!string.IsNullOrWhiteSpace(path))
                return new DirectoryInfo(path).Name;
            return T("Standardhintergrund", "Default background");
        }
        private Label Caption(string text, int x, int y, float size, Color color) { return new Label { Text = text, Location = new Point(x, y), AutoSize = true, ForeColor = color, Font = new Font("Segoe UI", size, FontStyle.Bold) }; }
        private Panel Section(string text, int x, int y, int width, int height) { Panel panel = new Panel { Location = new Point(x, y), Size = new Size(width, height), BackColor = Color.FromArgb(17, 20, 18), BorderStyle = BorderStyle.FixedSingle }; panel.Controls.Add(Caption(text, 14, 8, 8, Color.FromArgb(215, 238, 88))); return panel; }
        /// <summary>
        /// `Minimum` and `Maximum` are set before `Value` in the initializer, and `Value` is
        /// clamped into that range, so an out-of-range stored value cannot throw.
        /// </summary>
        private NumericUpDown Number(int min, int max, int value, int x, int y) { return new NumericUpDown { Minimum = min, Maximum = max, Value = Math.Max(min, Math.Min(max, value)), Location = new Point(x, y), Size = new Size(92, 25), BackColor = Color.FromArgb(14, 16, 15), ForeColor = Color.WhiteSmoke, TextAlign = HorizontalAlignment.Center }; }
        private TextBox TextField(int x, int y, int width, string value) { return new TextBox { Location = new Point(x, y), Size = new Size(width, 25), Text = value ?? "", BackColor = Color.FromArgb(14, 16, 15), ForeColor = Color.Gainsboro, BorderStyle = BorderStyle.FixedSingle }; }
        private ComboBox Choice(string[] values, int x, int y, int width) { ComboBox box = new ComboBox { Location = new Point(x, y), Size = new Size(width, 25), DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(14, 16, 15), ForeColor = Color.Gainsboro }; box.Items.AddRange(values); return box; }
        private Button Button(string text, int x, int y, int width, int height) { return new Button { Text = text, Location = new Point(x, y), Size = new Size(width, height), FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8, FontStyle.Bold) }; }
        /// <summary>
        /// The choice follows the stored language, so a new combo selection changes the dialog text
        /// only after saving and reopening.
        /// </summary>
        private string T(string german, string english) { return Localization.Pick(working, german, english); }
    }
}

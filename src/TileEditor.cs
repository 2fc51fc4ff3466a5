/*
 * Edits one dock tile in a bordered panel: a label, a target path, an icon and at most one kind of
 * nested content (subgrid, keyboard macro, recycle bin or note), or turns the tile into a
 * separator or spacer. Menu, dialog and drop handlers change the private fields, then call
 * UpdateSubgridState and RefreshPreview to keep the target box and the 72-pixel preview in step.
 * Saving needs a fixed order: PrepareForSave renders 128-pixel bitmaps, GetModel or
 * GetSubgridModel stores them, and CompleteSave disposes them. Dragging the tile header carries
 * this editor object, and the drop handlers hand it to the owner through ReorderRequested or
 * CopyToSubgridRequested.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace QuickStartGadget
{
    /// <summary>
    /// One editor per tile position; the owner reads it back through SnapshotModel or the save
    /// sequence and renumbers it with SetNumber.
    /// </summary>
    internal sealed class TileEditor : Panel
    {
        /// <summary>
        /// Custom drag data format name; its presence is how every drag handler tells a tile drag
        /// from a file drop.
        /// </summary>
        private const string InternalTileFormat = "FlickDock.TileEditor";
        private readonly Label number;
        private readonly PictureBox preview;
        private readonly TextBox label;
        private readonly TextBox target;
        private readonly ContextMenuStrip targetMenu;
        private readonly ToolTip tips = new ToolTip();
        /// <summary>
        /// Chooses English or German captions for every label, button, menu item and placeholder.
        /// </summary>
        private readonly bool english;
        private readonly bool allowSubgrid;
        /// <summary>
        /// Zero-based position, kept in step with the displayed one-based number by SetNumber and
        /// passed to icon rendering and the subgrid editor.
        /// </summary>
        private int ownerIndex;
        private readonly Button subgridButton;
        /// <summary>
        /// Path of the chosen icon file; an empty value lets icon rendering fall back to the
        /// target.
        /// </summary>
        private string iconSource;
        private SubgridModel subgrid;
        private KeyboardMacroModel macro;
        private RecycleBinModel recycleBin;
        private NoteModel note;
        /// <summary>
        /// One of "Shortcut", "Separator" or "Spacer"; nested content lives only on "Shortcut"
        /// tiles.
        /// </summary>
        private string kind;
        /// <summary>
        /// Bitmaps rendered by PrepareForSave and owned here until CompleteSave disposes them.
        /// </summary>
        private Bitmap preparedIcon;
        private Bitmap preparedRecycleEmpty;
        private Bitmap preparedRecycleFull;
        /// <summary>
        /// Raised as (dragged editor, editor dropped on) when one tile is dropped on another's
        /// header or body.
        /// </summary>
        public event Action<TileEditor, TileEditor> ReorderRequested;
        /// <summary>
        /// Raised as (dragged editor, editor with subgrid) when a tile is dropped on the subgrid
        /// button.
        /// </summary>
        public event Action<TileEditor, TileEditor> CopyToSubgridRequested;

        /// <summary>
        /// Takes its own Clone of each nested model, so later edits here change those clones and
        /// not the fields of the passed-in model.
        /// </summary>
        public TileEditor(TileModel model, int index, bool useEnglish, bool canCreateSubgrid)
        {
            english = useEnglish; allowSubgrid = canCreateSubgrid; ownerIndex = index;
            subgrid = model.Subgrid == null ? null : model.Subgrid.Clone();
            macro = model.Macro == null ? null : model.Macro.Clone();
            recycleBin = model.RecycleBin == null ? null : model.RecycleBin.Clone();
            note = model.Note == null ? null : model.Note.Clone();
            // Any kind other than Separator or Spacer, null included, is treated as a plain
            // shortcut.
            kind = model.Kind == "Separator" || model.Kind == "Spacer" ? model.Kind : "Shortcut";
            // The extra 32 pixels of height hold the subgrid button row, which exists only when
            // subgrids are allowed.
            Width = 220; Height = allowSubgrid ? 210 : 178; Margin = new Padding(6);
            BackColor = Color.FromArgb(30, 33, 31); BorderStyle = BorderStyle.FixedSingle; AllowDrop = true;
            iconSource = model.IconSource ?? "";

            number = new Label { Location = new Point(8, 6), Size = new Size(190, 18), ForeColor = Color.FromArgb(215, 238, 88), Font = new Font("Segoe UI", 8, FontStyle.Bold), Cursor = Cursors.SizeAll };
            preview = new PictureBox { Location = new Point(8, 29), Size = new Size(72, 72), BackColor = Color.FromArgb(18, 20, 19), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle, AllowDrop = true };
            label = Field(88, 29, 122, 23, false); label.Text = model.Label ?? "";
            target = Field(88, 59, 122, 42, true); target.Text = model.Target ?? "";
            Button choose = SmallButton(english ? "TARGET" : "ZIEL", 8, 111);
            Button icon = SmallButton("ICON", 116, 111);
            // The button stays null when subgrids are not allowed, so every later use checks it
            // first.
            subgridButton = allowSubgrid ? SmallButton("", 8, 143) : null;
            if (subgridButton != null) subgridButton.Width = 202;
            Label drag = new Label { Text = english ? "Drag tile header | drop target / icon" : "Kachelkopf ziehen | Ziel / Icon ablegen", Location = new Point(8, allowSubgrid ? 179 : 147), Size = new Size(202, 18), TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.FromArgb(145, 150, 145), Font = new Font("Segoe UI", 7.5f) };
            Controls.AddRange(new Control[] { number, preview, label, target, choose, icon });
            if (subgridButton != null) Controls.Add(subgridButton);
            Controls.Add(drag);

            targetMenu = new ContextMenuStrip();
            targetMenu.Items.Add("Ordner / Folder ...", null, ChooseFolder);
            targetMenu.Items.Add("Programm / Application ...", null, ChooseFile);
            targetMenu.Items.Add(english ? "Keyboard macro ..." : "Tastaturmakro ...", null, EditMacro);
            targetMenu.Items.Add(english ? "Recycle bin ..." : "Papierkorb ...", null, EditRecycleBin);
            targetMenu.Items.Add(english ? "Note ..." : "Notiz ...", null, EditNote);
            targetMenu.Items.Add(new ToolStripSeparator());
            targetMenu.Items.Add(english ? "Separator" : "Trennlinie", null, delegate { SetDockElement("Separator"); });
            targetMenu.Items.Add(english ? "Spacer" : "Abstandshalter", null, delegate { SetDockElement("Spacer"); });
            choose.Click += delegate { targetMenu.Show(choose, new Point(0, choose.Height)); };
            icon.Click += ChooseIcon;
            // The header doubles as drag handle and drop zone; drops on the header or panel body
            // set the target, while drops on the preview set the icon.
            number.MouseDown += StartInternalDrag;
            number.AllowDrop = true; number.DragEnter += EnterDrag; number.DragDrop += DropTarget;
            DragEnter += EnterDrag; DragDrop += DropTarget; preview.DragEnter += EnterDrag; preview.DragDrop += DropIcon;
            if (subgridButton != null)
            {
                subgridButton.Click += EditSubgrid;
                subgridButton.AllowDrop = true; subgridButton.DragEnter += EnterSubgridDrag; subgridButton.DragDrop += DropIntoSubgrid;
                tips.SetToolTip(subgridButton, english ? "Drop another tile here to copy it into this subgrid." : "Eine andere Kachel hier ablegen, um sie in dieses Untergrid zu kopieren.");
            }
            // RefreshPreview runs before UpdateSubgridState, so the preview is rendered from the
            // real target text before a placeholder such as "[SUBGRID]" can replace it.
            RefreshPreview(index); UpdateSubgridState(); SetNumber(index + 1);
        }
        /// <summary>
        /// Takes a one-based number: 3 shows "TILE 03  ↕" and sets ownerIndex to 2.
        /// </summary>
        public void SetNumber(int value)
        {
            ownerIndex = value - 1;
            number.Text = (english ? "TILE " : "KACHEL ") + value.ToString("00") + "  ↕";
        }
        /// <summary>
        /// Builds a model from the current edits without storing icon files; iconSource is kept as
        /// the raw path. Target is emptied whenever nested content exists, so a placeholder like
        /// "[NOTE]" never reaches the model.
        /// </summary>
        internal TileModel SnapshotModel()
        {
            return new TileModel
            {
                Kind = kind,
                Label = label.Text.Trim(),
                Target = subgrid == null && macro == null && recycleBin == null && note == null ? target.Text.Trim() : "",
                IconSource = iconSource ?? "",
                Subgrid = subgrid == null ? null : subgrid.Clone(),
                Macro = macro == null ? null : macro.Clone(),
                RecycleBin = recycleBin == null ? null : recycleBin.Clone(),
                Note = note == null ? null : note.Clone()
            };
        }
        /// <summary>
        /// Puts a copy of another tile into the first empty slot of this tile's subgrid, growing it
        /// by one row when all slots are full. Example: 3 columns by 2 rows with six filled slots
        /// gives slot index 6, Rows becomes 3, and the list is padded to nine tiles before slot 6
        /// is filled.
        /// </summary>
        internal bool CopyShortcutIntoSubgrid(TileModel source)
        {
            // Refuses when this tile has no subgrid, the source is missing, itself holds a
            // subgrid, or is a separator or spacer.
            if (subgrid == null || source == null || source.Subgrid != null || source.Kind == "Separator" || source.Kind == "Spacer") return false;
            // A source with no target and no nested content has nothing worth copying.
            if (string.IsNullOrWhiteSpace(source.Target) && source.Macro == null && source.RecycleBin == null && source.Note == null) return false;
            if (subgrid.Tiles == null) subgrid.Tiles = new List<SubgridTileModel>();
            // Math.Max keeps at least one slot when Columns or Rows is zero.
            int expected = Math.Max(1, subgrid.Columns * subgrid.Rows);
            // Pads with placeholder tiles named "TILE n"; these count as empty because
            // IsEmptySubgridTile ignores the label.
            while (subgrid.Tiles.Count < expected)
                subgrid.Tiles.Add(new SubgridTileModel { Label = english ? "TILE " + (subgrid.Tiles.Count + 1) : "KACHEL " + (subgrid.Tiles.Count + 1), Target = "", IconSource = "" });
            int targetIndex = subgrid.Tiles.FindIndex(IsEmptySubgridTile);
            if (targetIndex < 0)
            {
                // At 16 rows the copy is refused; any padding added above stays in the list.
                if (subgrid.Rows >= 16) return false;
                targetIndex = expected; subgrid.Rows++; expected = subgrid.Columns * subgrid.Rows;
                while (subgrid.Tiles.Count < expected)
                    subgrid.Tiles.Add(new SubgridTileModel { Label = english ? "TILE " + (subgrid.Tiles.Count + 1) : "KACHEL " + (subgrid.Tiles.Count + 1), Target = "", IconSource = "" });
            }
            subgrid.Tiles[targetIndex] = SubgridTileModel.FromTileModel(source);
            UpdateSubgridState();
            return true;
        }
        /// <summary>
        /// A slot is empty when it is null or has no target, icon, macro, recycle bin or note; its
        /// label does not matter.
        /// </summary>
        private static bool IsEmptySubgridTile(SubgridTileModel tile)
        {
            return tile == null || (string.IsNullOrWhiteSpace(tile.Target) && string.IsNullOrWhiteSpace(tile.IconSource) && tile.Macro == null && tile.RecycleBin == null && tile.Note == null);
        }
        /// <summary>
        /// Starts with CompleteSave so bitmaps left from an earlier pass are disposed before new
        /// ones are rendered.
        /// </summary>
        internal void PrepareForSave()
        {
            CompleteSave();
            // Renders only for shortcut tiles that are plain shortcuts (subgrid tiles included) or
            // that carry nested content with an explicit icon; separators and spacers get no
            // bitmap.
            bool hasCustomIconSource = kind == "Shortcut" && ((macro == null && recycleBin == null && note == null) || !string.IsNullOrWhiteSpace(iconSource));
            if (hasCustomIconSource)
                preparedIcon = ShellTools.RenderIcon(iconSource, subgrid == null && macro == null && recycleBin == null && note == null ? target.Text.Trim() : "", ownerIndex, 128);
            if (recycleBin != null)
            {
                if (!string.IsNullOrWhiteSpace(recycleBin.EmptyIconSource))
                    preparedRecycleEmpty = ShellTools.RenderIcon(recycleBin.EmptyIconSource, "", 0, 128);
                if (!string.IsNullOrWhiteSpace(recycleBin.FullIconSource))
                    preparedRecycleFull = ShellTools.RenderIcon(recycleBin.FullIconSource, "", 1, 128);
            }
        }
        /// <summary>
        /// Each bitmap field is set to null after disposal, so repeated calls dispose nothing
        /// twice; Dispose calls it as well.
        /// </summary>
        internal void CompleteSave()
        {
            if (preparedIcon != null) { preparedIcon.Dispose(); preparedIcon = null; }
            if (preparedRecycleEmpty != null) { preparedRecycleEmpty.Dispose(); preparedRecycleEmpty = null; }
            if (preparedRecycleFull != null) { preparedRecycleFull.Dispose(); preparedRecycleFull = null; }
        }
        /// <summary>
        /// The icon is chosen in order: nested content without its own icon stores nothing, a
        /// prepared bitmap is stored, otherwise the icon is stored straight from its source.
        /// Storage names come from the index argument, so index 2 gives "tile03" and
        /// "recycle-tile03".
        /// </summary>
        public TileModel GetModel(int index)
        {
            string icon = (macro != null || recycleBin != null || note != null) && string.IsNullOrWhiteSpace(iconSource) ? "" : preparedIcon != null ? ShellTools.StoreRenderedIcon(preparedIcon, "tile" + (index + 1).ToString("00")) : ShellTools.StoreIcon(iconSource, subgrid == null && macro == null && recycleBin == null && note == null ? target.Text.Trim() : "", index);
            RecycleBinModel storedRecycleBin = StoreRecycleBin("recycle-tile" + (index + 1).ToString("00"));
            return new TileModel
            {
                Kind = kind,
                Label = label.Text.Trim(),
                Target = subgrid == null && macro == null && recycleBin == null && note == null ? target.Text.Trim() : "",
                IconSource = icon,
                Subgrid = subgrid == null ? null : subgrid.Clone(),
                Macro = macro == null ? null : macro.Clone(),
                RecycleBin = storedRecycleBin,
                Note = note == null ? null : note.Clone()
            };
        }
        /// <summary>
        /// Same icon choice as GetModel, but names are prefixed: prefix "grid" and index 0 give
        /// "grid-tile01" and "grid-recycle-tile01". The result carries no subgrid.
        /// </summary>
        public SubgridTileModel GetSubgridModel(int index, string storagePrefix)
        {
            string stem = storagePrefix + "-tile" + (index + 1).ToString("00"); string icon = (macro != null || recycleBin != null || note != null) && string.IsNullOrWhiteSpace(iconSource) ? "" : preparedIcon != null ? ShellTools.StoreRenderedIcon(preparedIcon, stem) : ShellTools.StoreIcon(iconSource, macro == null && recycleBin == null && note == null ? target.Text.Trim() : "", stem);
            RecycleBinModel storedRecycleBin = StoreRecycleBin(storagePrefix + "-recycle-tile" + (index + 1).ToString("00"));
            return new SubgridTileModel { Label = label.Text.Trim(), Target = macro == null && recycleBin == null && note == null ? target.Text.Trim() : "", IconSource = icon, Macro = macro == null ? null : macro.Clone(), RecycleBin = storedRecycleBin, Note = note == null ? null : note.Clone() };
        }
        private TextBox Field(int x, int y, int width, int height, bool multiline) { return new TextBox { Location = new Point(x, y), Size = new Size(width, height), Multiline = multiline, BackColor = Color.FromArgb(18, 20, 19), ForeColor = Color.Gainsboro, BorderStyle = BorderStyle.FixedSingle }; }
        private Button SmallButton(string text, int x, int y) { return new Button { Text = text, Location = new Point(x, y), Size = new Size(94, 27), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(42, 45, 42), ForeColor = Color.Gainsboro, Font = new Font("Segoe UI", 7.5f, FontStyle.Bold) }; }
        /// <summary>
        /// The drag payload is this editor instance itself, so receivers can raise events naming
        /// both tiles.
        /// </summary>
        private void StartInternalDrag(object sender, MouseEventArgs e) { if (e.Button == MouseButtons.Left) { DataObject data = new DataObject(); data.SetData(InternalTileFormat, this); DoDragDrop(data, DragDropEffects.Move | DragDropEffects.Copy); } }
        /// <summary>
        /// Tile drags show Move, file drops show Copy, and anything else is refused.
        /// </summary>
        private void EnterDrag(object sender, DragEventArgs e) { if (e.Data.GetDataPresent(InternalTileFormat)) e.Effect = DragDropEffects.Move; else e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None; }
        /// <summary>
        /// Tile drags are accepted here only while this tile has a subgrid to receive them.
        /// </summary>
        private void EnterSubgridDrag(object sender, DragEventArgs e) { e.Effect = subgrid != null && e.Data.GetDataPresent(InternalTileFormat) ? DragDropEffects.Copy : DragDropEffects.None; }
        private void DropTarget(object sender, DragEventArgs e)
        {
            // A tile drop is passed to the owner and ends here; it never changes this tile's
            // target.
            TileEditor source = e.Data.GetData(InternalTileFormat) as TileEditor; if (source != null) { if (ReorderRequested != null) ReorderRequested(source, this); return; }
            // Only the first dropped file is used; the rest are ignored.
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[]; if (files != null && files.Length > 0) SetTarget(files[0]);
        }
        private void DropIntoSubgrid(object sender, DragEventArgs e)
        {
            TileEditor source = e.Data.GetData(InternalTileFormat) as TileEditor;
            // Dropping a tile onto its own subgrid button does nothing.
            if (source != null && !ReferenceEquals(source, this) && CopyToSubgridRequested != null) CopyToSubgridRequested(source, this);
        }
        /// <summary>
        /// Tile drags are ignored. On a recycle-bin tile the dropped file replaces the icon for the
        /// bin's current state: the full icon while the bin has items, otherwise the empty one.
        /// </summary>
        private void DropIcon(object sender, DragEventArgs e) { if (e.Data.GetDataPresent(InternalTileFormat)) return; string[] files = e.Data.GetData(DataFormats.FileDrop) as string[]; if (files != null && files.Length > 0) { if (recycleBin != null) { if (ShellTools.RecycleBinHasItems()) recycleBin.FullIconSource = files[0]; else recycleBin.EmptyIconSource = files[0]; } else iconSource = files[0]; RefreshPreview(0); } }
        private void ChooseFolder(object sender, EventArgs e) { using (FolderBrowserDialog dialog = new FolderBrowserDialog()) if (dialog.ShowDialog(this) == DialogResult.OK) SetTarget(dialog.SelectedPath); }
        private void ChooseFile(object sender, EventArgs e) { using (OpenFileDialog dialog = new OpenFileDialog()) { dialog.Filter = "Programme / Applications|*.exe;*.com;*.bat;*.cmd;*.lnk|Alle Dateien / All files|*.*"; if (dialog.ShowDialog(this) == DialogResult.OK) SetTarget(dialog.FileName); } }
        private void ChooseIcon(object sender, EventArgs e) { using (OpenFileDialog dialog = new OpenFileDialog()) { dialog.Filter = "Bilder und Icons / Images and icons|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.ico;*.exe;*.lnk|Alle Dateien / All files|*.*"; if (dialog.ShowDialog(this) == DialogResult.OK) { iconSource = dialog.FileName; RefreshPreview(0); } } }
        /// <summary>
        /// Makes the tile a plain shortcut, dropping any nested content, and suggests an upper-case
        /// label from the path.
        /// </summary>
        private void SetTarget(string path)
        {
            kind = "Shortcut";
            subgrid = null; macro = null; recycleBin = null; note = null; target.Text = path; string resolved = ShellTools.ResolveShortcut(path);
            // Folders use their directory name and everything else uses the file name without
            // extension, both taken after shortcut resolution.
            string suggested = Directory.Exists(resolved) ? new DirectoryInfo(resolved).Name : Path.GetFileNameWithoutExtension(path);
            // Drive roots have no usable name: "D:\" gives "D:\", which equals its root, so the
            // label becomes "D" after trimming the backslash and removing the colon.
            if (string.IsNullOrWhiteSpace(suggested) || suggested == Path.GetPathRoot(resolved)) suggested = resolved.TrimEnd('\\').Replace(":", "");
            if (!string.IsNullOrWhiteSpace(suggested)) label.Text = suggested.ToUpperInvariant();
            // An explicitly chosen icon is kept, unless it is empty or begins with "Data", in
            // which case the new path serves as the icon source.
            if (string.IsNullOrWhiteSpace(iconSource) || iconSource.StartsWith("Data", StringComparison.OrdinalIgnoreCase)) iconSource = path;
            RefreshPreview(0); UpdateSubgridState();
        }
        /// <summary>
        /// Turns the tile into a separator or spacer, clearing target, icon and all nested content.
        /// </summary>
        private void SetDockElement(string elementKind)
        {
            kind = elementKind; subgrid = null; macro = null; recycleBin = null; note = null; iconSource = ""; target.Text = "";
            label.Text = elementKind == "Separator" ? (english ? "SEPARATOR" : "TRENNER") : (english ? "SPACER" : "ABSTAND");
            UpdateSubgridState(); RefreshPreview(ownerIndex);
        }
        /// <summary>
        /// Opens the subgrid dialog on a copy of the subgrid or on a fresh default one; cancelling
        /// changes nothing.
        /// </summary>
        private void EditSubgrid(object sender, EventArgs e)
        {
            SubgridModel seed = subgrid == null ? SubgridModel.CreateDefault(english) : subgrid.Clone();
            using (SubgridEditorForm form = new SubgridEditorForm(seed, ownerIndex, english))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                kind = "Shortcut";
                // Remove drops the subgrid; a kept subgrid replaces the target and clears the
                // other nested kinds.
                subgrid = form.RemoveRequested ? null : form.Result;
                if (subgrid != null) { target.Text = ""; macro = null; recycleBin = null; note = null; }
                UpdateSubgridState(); RefreshPreview(ownerIndex);
            }
        }
        /// <summary>
        /// Syncs the subgrid button caption and colour, and the target box, with the tile's
        /// content.
        /// </summary>
        private void UpdateSubgridState()
        {
            if (allowSubgrid && subgridButton != null)
            {
                subgridButton.Text = subgrid == null ? (english ? "CREATE SUBGRID ..." : "UNTERGRID ANLEGEN ...") : (english ? "EDIT SUBGRID ✓" : "UNTERGRID BEARBEITEN ✓");
                subgridButton.ForeColor = subgrid == null ? Color.Gainsboro : Color.FromArgb(215, 238, 88);
            }
            // The target box is editable only for a plain shortcut with no nested content.
            target.Enabled = kind == "Shortcut" && subgrid == null && macro == null && recycleBin == null && note == null;
            // The first match wins: separator, spacer, subgrid, macro, recycle bin, note. A plain
            // shortcut still showing a placeholder in either language has it cleared.
            if (kind == "Separator") target.Text = english ? "[SEPARATOR]" : "[TRENNLINIE]";
            else if (kind == "Spacer") target.Text = english ? "[SPACER]" : "[ABSTANDSHALTER]";
            else if (subgrid != null) target.Text = english ? "[SUBGRID]" : "[UNTERGRID]";
            else if (macro != null) target.Text = english ? "[KEYBOARD MACRO]" : "[TASTATURMAKRO]";
            else if (recycleBin != null) target.Text = english ? "[RECYCLE BIN]" : "[PAPIERKORB]";
            else if (note != null) target.Text = english ? "[NOTE]" : "[NOTIZ]";
            else if (target.Text == "[SUBGRID]" || target.Text == "[UNTERGRID]" || target.Text == "[KEYBOARD MACRO]" || target.Text == "[TASTATURMAKRO]" || target.Text == "[RECYCLE BIN]" || target.Text == "[PAPIERKORB]" || target.Text == "[NOTE]" || target.Text == "[NOTIZ]" || target.Text == "[SEPARATOR]" || target.Text == "[TRENNLINIE]" || target.Text == "[SPACER]" || target.Text == "[ABSTANDSHALTER]") target.Text = "";
            // Separators and spacers cannot hold a subgrid.
            if (subgridButton != null) subgridButton.Enabled = kind == "Shortcut";
        }
        /// <summary>
        /// Picks one preview: a drawn vertical line for separator or spacer, the recycle-bin icon
        /// for its current state, note or macro default icons when no icon is set, else an icon
        /// rendered from iconSource and the target. The old image is disposed only after the new
        /// one is set.
        /// </summary>
        private void RefreshPreview(int index) { Image previous = preview.Image; if (kind == "Separator" || kind == "Spacer") { Bitmap blank = new Bitmap(72, 72); using (Graphics g = Graphics.FromImage(blank)) { g.Clear(Color.FromArgb(18, 20, 19)); using (Pen pen = new Pen(kind == "Separator" ? Color.FromArgb(215, 238, 88) : Color.FromArgb(80, 84, 80), kind == "Separator" ? 3 : 1)) g.DrawLine(pen, 36, 12, 36, 60); } preview.Image = blank; } else if (recycleBin != null) { bool hasItems = ShellTools.RecycleBinHasItems(); preview.Image = ShellTools.RenderRecycleBinIcon(hasItems ? recycleBin.FullIconSource : recycleBin.EmptyIconSource, hasItems, 72); } else if (note != null && string.IsNullOrWhiteSpace(iconSource)) preview.Image = ShellTools.RenderNoteIcon(72); else preview.Image = macro != null && string.IsNullOrWhiteSpace(iconSource) ? ShellTools.RenderMacroIcon(72) : ShellTools.Render72(iconSource, target.Text, index); if (previous != null) previous.Dispose(); }

        /// <summary>
        /// A confirmed macro replaces all other nested content and the target.
        /// </summary>
        private void EditMacro(object sender, EventArgs e)
        {
            using (MacroEditorForm form = new MacroEditorForm(macro, english))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                kind = "Shortcut"; macro = form.Result; subgrid = null; recycleBin = null; note = null; target.Text = "";
                if (macro != null && iconSource.StartsWith("Data", StringComparison.OrdinalIgnoreCase)) iconSource = "";
                // A default label, blank or still starting with "TILE " or "KACHEL ", is replaced
                // by the macro caption; custom labels stay.
                if (string.IsNullOrWhiteSpace(label.Text) || label.Text.StartsWith("KACHEL ") || label.Text.StartsWith("TILE ")) label.Text = english ? "MACRO" : "MAKRO";
                UpdateSubgridState(); RefreshPreview(ownerIndex);
            }
        }

        /// <summary>
        /// Other content and the icon are cleared only when the dialog returns a recycle bin; a
        /// null result keeps them.
        /// </summary>
        private void EditRecycleBin(object sender, EventArgs e)
        {
            using (RecycleBinEditorForm form = new RecycleBinEditorForm(recycleBin, english))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                kind = "Shortcut"; recycleBin = form.Result;
                if (recycleBin != null) { macro = null; subgrid = null; note = null; iconSource = ""; target.Text = ""; if (string.IsNullOrWhiteSpace(label.Text) || label.Text.StartsWith("KACHEL ") || label.Text.StartsWith("TILE ")) label.Text = english ? "RECYCLE BIN" : "PAPIERKORB"; }
                UpdateSubgridState(); RefreshPreview(ownerIndex);
            }
        }

        /// <summary>
        /// A confirmed note clears other nested content; Remove drops only the note.
        /// </summary>
        private void EditNote(object sender, EventArgs e)
        {
            using (NoteEditorForm form = new NoteEditorForm(note, english))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                kind = "Shortcut"; note = form.RemoveRequested ? null : form.Result;
                if (note != null)
                {
                    macro = null; recycleBin = null; subgrid = null; target.Text = "";
                    // An icon source beginning with "Data" is cleared, so the note's default icon
                    // shows.
                    if (iconSource.StartsWith("Data", StringComparison.OrdinalIgnoreCase)) iconSource = "";
                    if (string.IsNullOrWhiteSpace(label.Text) || label.Text.StartsWith("KACHEL ") || label.Text.StartsWith("TILE ")) label.Text = english ? "NOTE" : "NOTIZ";
                }
                UpdateSubgridState(); RefreshPreview(ownerIndex);
            }
        }

        /// <summary>
        /// Returns a stored copy of the recycle bin with both state icons saved under the stem plus
        /// "-empty" or "-full", using prepared bitmaps when present; a blank icon stays blank.
        /// </summary>
        private RecycleBinModel StoreRecycleBin(string stem)
        {
            if (recycleBin == null) return null;
            RecycleBinModel stored = recycleBin.Clone();
            stored.EmptyIconSource = string.IsNullOrWhiteSpace(recycleBin.EmptyIconSource) ? "" : preparedRecycleEmpty != null ? ShellTools.StoreRenderedIcon(preparedRecycleEmpty, stem + "-empty") : ShellTools.StoreIcon(recycleBin.EmptyIconSource, "", stem + "-empty");
            stored.FullIconSource = string.IsNullOrWhiteSpace(recycleBin.FullIconSource) ? "" : preparedRecycleFull != null ? ShellTools.StoreRenderedIcon(preparedRecycleFull, stem + "-full") : ShellTools.StoreIcon(recycleBin.FullIconSource, "", stem + "-full");
            return stored;
        }
        /// <summary>
        /// Also disposes the preview image and any prepared save bitmaps, which this panel owns.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) { if (preview.Image != null) preview.Image.Dispose(); targetMenu.Dispose(); tips.Dispose(); CompleteSave(); } base.Dispose(disposing); }
    }
}

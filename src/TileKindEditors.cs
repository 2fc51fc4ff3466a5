using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace QuickStartGadget
{
    /// <summary>
    /// Edits a subgrid handed in by TileEditor (a clone or a new default). Result is set only by
    /// SAVE; REMOVE SUBGRID closes with OK and RemoveRequested instead.
    /// </summary>
    internal sealed class SubgridEditorForm : Form
    {
        private readonly List<SubgridTileModel> tiles;
        private readonly int ownerIndex;
        private readonly bool english;
        private readonly TextBox title;
        private readonly NumericUpDown columns, rows;
        private readonly FlowLayoutPanel cards;
        public SubgridModel Result { get; private set; }
        public bool RemoveRequested { get; private set; }

        public SubgridEditorForm(SubgridModel subgrid, int ownerIndex, bool english)
        {
            // A subgrid without a tile list opens with every card at its default.
            this.ownerIndex = ownerIndex; this.english = english; tiles = subgrid.Tiles ?? new List<SubgridTileModel>();
            Text = english ? "Edit subgrid" : "Untergrid bearbeiten"; StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(760, 560); MinimumSize = new Size(560, 420); MinimizeBox = false; ShowInTaskbar = false;
            BackColor = Color.FromArgb(14, 16, 15); ForeColor = Color.WhiteSmoke; Font = new Font("Segoe UI", 9f);
            Panel header = new Panel { Dock = DockStyle.Top, Height = 104, BackColor = Color.FromArgb(20, 23, 21) };
            header.Controls.Add(Caption(english ? "EDIT SUBGRID" : "UNTERGRID BEARBEITEN", 22, 14, 13f, Color.FromArgb(215, 238, 88)));
            header.Controls.Add(Caption(english ? "TITLE" : "TITEL", 22, 50, 7f, Color.Gray)); header.Controls.Add(Caption(english ? "COLUMNS" : "SPALTEN", 250, 50, 7f, Color.Gray)); header.Controls.Add(Caption(english ? "ROWS" : "ZEILEN", 356, 50, 7f, Color.Gray));
            title = new TextBox { Name = "SubgridTitleBox", Text = subgrid.Title ?? "", Location = new Point(22, 68), Size = new Size(210, 25), BackColor = Color.FromArgb(14, 16, 15), ForeColor = Color.Gainsboro, BorderStyle = BorderStyle.FixedSingle };
            // Same 1..16 limits as SubgridPopupForm clamps to.
            columns = Number("SubgridColumns", subgrid.Columns, 250); rows = Number("SubgridRows", subgrid.Rows, 356);
            header.Controls.Add(title); header.Controls.Add(columns); header.Controls.Add(rows);

            // The footer starts at the form's width so its right-anchored buttons keep their offset.
            Panel footer = new Panel { Dock = DockStyle.Bottom, Size = new Size(ClientSize.Width, 54), BackColor = Color.FromArgb(20, 23, 21) };
            Button remove = Button(english ? "REMOVE SUBGRID" : "UNTERGRID ENTFERNEN", 22, 180, Color.FromArgb(42, 45, 42), Color.Gainsboro); remove.Name = "SubgridRemoveButton";
            Button cancel = Button(english ? "CANCEL" : "ABBRECHEN", 470, 115, Color.FromArgb(42, 45, 42), Color.Gainsboro); cancel.Name = "SubgridCancelButton";
            Button save = Button(english ? "SAVE" : "SPEICHERN", 595, 143, Color.FromArgb(215, 238, 88), Color.FromArgb(12, 14, 13)); save.Name = "SubgridSaveButton";
            cancel.Anchor = save.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // REMOVE and SAVE both close with OK, so a caller must test RemoveRequested before
            // reading Result, which stays null on this path.
            remove.Click += delegate { RemoveRequested = true; DialogResult = DialogResult.OK; Close(); };
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            save.Click += SaveAndClose;
            footer.Controls.Add(remove); footer.Controls.Add(cancel); footer.Controls.Add(save);

            // Fill is added first so the docked header and footer claim their strips before it.
            cards = new FlowLayoutPanel { Name = "SubgridCards", Dock = DockStyle.Fill, AutoScroll = true, WrapContents = true, Padding = new Padding(14), BackColor = Color.FromArgb(14, 16, 15) };
            Controls.Add(cards); Controls.Add(footer); Controls.Add(header);
            // Enter in the title box or a spinner saves, and Escape cancels.
            AcceptButton = save; CancelButton = cancel;
            // The handlers are attached only now. Number set each Value before cards existed, so a
            // ValueChanged handler wired any earlier would run EnsureCards against a null panel.
            columns.ValueChanged += delegate { EnsureCards(); }; rows.ValueChanged += delegate { EnsureCards(); };
            EnsureCards();
        }

        private void EnsureCards()
        {
            // Both spinners stay within 1..16, so there are 1 to 256 cards. For example, 4 columns
            // by 3 rows ask for 12.
            int count = (int)(columns.Value * rows.Value);
            // As in EditorForm, a card added at position i starts from the tile the subgrid had
            // there when the dialog opened, or empty past its end; trimming removes from the end.
            while (cards.Controls.Count < count)
            {
                int i = cards.Controls.Count;
                // A null entry is treated like a position past the end. The default label is
                // one-based, so position 0 reads "TILE 1".
                TileModel model = i < tiles.Count && tiles[i] != null ? tiles[i].ToTileModel() : new TileModel { Label = (english ? "TILE " : "KACHEL ") + (i + 1), Target = "", IconSource = "" };
                TileEditor card = new TileEditor(model, i, english, false);
                card.ReorderRequested += (source, destination) => EditorForm.ReorderCards(cards, source, destination);
                cards.Controls.Add(card);
            }
            // A trimmed card is disposed along with any unsaved edits. Growing the grid again
            // rebuilds that position from the opening tiles, not from the discarded card.
            while (cards.Controls.Count > count) { Control card = cards.Controls[cards.Controls.Count - 1]; cards.Controls.Remove(card); card.Dispose(); }
            // Every card is renumbered on each pass, so numbers stay 1..count in panel order after
            // growing or trimming.
            int n = 1; foreach (TileEditor card in cards.Controls.OfType<TileEditor>()) card.SetNumber(n++);
        }

        private void SaveAndClose(object sender, EventArgs e)
        {
            // The editors are listed before the try so that the finally block reaches the same
            // cards whether saving succeeds or fails.
            List<TileEditor> editors = cards.Controls.OfType<TileEditor>().ToList();
            try
            {
                // All icons are rendered before any model is read; panel order is the stored order.
                foreach (TileEditor editor in editors) editor.PrepareForSave();
                SubgridModel result = new SubgridModel { Title = title.Text.Trim(), Columns = (int)columns.Value, Rows = (int)rows.Value, Tiles = new List<SubgridTileModel>() };
                // The list index becomes the tile's position, and the prefix carries the owner's
                // one-based number, so ownerIndex 0 gives "sg1".
                for (int i = 0; i < editors.Count; i++) result.Tiles.Add(editors[i].GetSubgridModel(i, "sg" + (ownerIndex + 1)));
                Result = result; DialogResult = DialogResult.OK; Close();
            }
            catch (Exception exception)
            {
                // On failure the dialog stays open with Result unset, so the user can correct the
                // input and save again, or cancel.
                MessageBox.Show(this, (english ? "The subgrid could not be saved:" : "Das Untergrid konnte nicht gespeichert werden:") + "\r\n\r\n" + exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { foreach (TileEditor editor in editors) editor.CompleteSave(); }
        }

        /// <summary>
        /// NumericUpDown throws when Value lies outside Minimum..Maximum, so the stored size is
        /// clamped first and the initializer sets both limits before Value. A stored 0 opens as 1,
        /// and 20 opens as 16.
        /// </summary>
        private NumericUpDown Number(string name, int value, int x) { return new NumericUpDown { Name = name, Minimum = 1, Maximum = 16, Value = Math.Max(1, Math.Min(16, value)), Location = new Point(x, 68), Size = new Size(90, 25), BackColor = Color.FromArgb(14, 16, 15), ForeColor = Color.WhiteSmoke, TextAlign = HorizontalAlignment.Center }; }
        private static Label Caption(string text, int x, int y, float size, Color color) { return new Label { Text = text, Location = new Point(x, y), AutoSize = true, ForeColor = color, Font = new Font("Segoe UI", size, FontStyle.Bold) }; }
        private static Button Button(string text, int x, int width, Color back, Color fore) { return new Button { Text = text, Location = new Point(x, 12), Size = new Size(width, 30), FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8f, FontStyle.Bold), BackColor = back, ForeColor = fore }; }
    }

    /// <summary>
    /// Edits the text of a note tile; a null note starts empty. SAVE sets Result, REMOVE NOTE sets
    /// RemoveRequested; both close with OK.
    /// </summary>
    internal sealed class NoteEditorForm : Form
    {
        private readonly TextBox content;
        public NoteModel Result { get; private set; }
        public bool RemoveRequested { get; private set; }

        public NoteEditorForm(NoteModel note, bool english)
        {
            Text = english ? "Note" : "Notiz"; StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 350); MinimumSize = new Size(460, 270); MinimizeBox = false; ShowInTaskbar = false;
            BackColor = Color.FromArgb(14, 16, 15); ForeColor = Color.WhiteSmoke; Font = new Font("Segoe UI", 9f);
            Label title = new Label { Text = english ? "NOTE" : "NOTIZ", Location = new Point(22, 18), Size = new Size(476, 28), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, ForeColor = Color.FromArgb(215, 238, 88), Font = new Font("Segoe UI", 13f, FontStyle.Bold) };
            // AcceptsReturn keeps Enter inside the note instead of pressing SAVE through
            // AcceptButton. AcceptsTab keeps Tab from moving focus out of the box.
            content = new TextBox { Name = "NoteText", Location = new Point(22, 58), Size = new Size(476, 236), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Multiline = true, AcceptsReturn = true, AcceptsTab = true, ScrollBars = ScrollBars.Vertical, Text = note == null ? "" : note.Text ?? "",
                BackColor = Color.FromArgb(20, 23, 21), ForeColor = Color.WhiteSmoke, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 10.5f) };
            Button remove = Button(english ? "REMOVE NOTE" : "NOTIZ ENTFERNEN", 22, 140, Color.FromArgb(42, 45, 42), Color.Gainsboro); remove.Name = "NoteRemoveButton";
            Button cancel = Button(english ? "CANCEL" : "ABBRECHEN", 242, 115, Color.FromArgb(42, 45, 42), Color.Gainsboro); cancel.Name = "NoteCancelButton";
            Button save = Button(english ? "SAVE" : "SPEICHERN", 367, 131, Color.FromArgb(215, 238, 88), Color.FromArgb(12, 14, 13)); save.Name = "NoteSaveButton";
            remove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left; cancel.Anchor = save.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            remove.Click += delegate { RemoveRequested = true; DialogResult = DialogResult.OK; Close(); };
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            // The text is stored untrimmed, and an emptied note still saves as a note; only REMOVE
            // NOTE takes it away.
            save.Click += delegate { Result = new NoteModel { Text = content.Text }; DialogResult = DialogResult.OK; Close(); };
            Controls.Add(title); Controls.Add(content); Controls.Add(remove); Controls.Add(cancel); Controls.Add(save);
            AcceptButton = save; CancelButton = cancel;
            // Focus is set on Shown because a control cannot take focus before its form is
            // visible. The caret goes to the end so that typing continues the note.
            Shown += delegate { content.Focus(); content.SelectionStart = content.TextLength; };
        }

        /// <summary>
        /// A y of 307 plus a height of 30 leaves 13 pixels below the buttons in the 350-high client
        /// area. The bottom anchors keep that margin when the form is resized.
        /// </summary>
        private static Button Button(string text, int x, int width, Color back, Color fore) { return new Button { Text = text, Location = new Point(x, 307), Size = new Size(width, 30), FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8f, FontStyle.Bold), BackColor = back, ForeColor = fore }; }
    }

    /// <summary>
    /// Edits start delay and script of a keyboard macro; a null macro starts from the default.
    /// Events are carried over unchanged.
    /// </summary>
    internal sealed class MacroEditorForm : Form
    {
        private readonly KeyboardMacroModel working;
        private readonly NumericUpDown delay;
        private readonly TextBox script;
        public KeyboardMacroModel Result { get; private set; }

        public MacroEditorForm(KeyboardMacroModel macro, bool english)
        {
            working = macro == null ? KeyboardMacroModel.CreateDefault() : macro.Clone();
            Text = english ? "Keyboard macro" : "Tastaturmakro"; StartPosition = FormStartPosition.CenterParent;
            // The dialog cannot be resized, so its controls carry no anchors.
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false; ClientSize = new Size(520, 340);
            BackColor = Color.FromArgb(14, 16, 15); ForeColor = Color.WhiteSmoke; Font = new Font("Segoe UI", 9f);
            Label title = Caption(english ? "KEYBOARD MACRO" : "TASTATURMAKRO", 22, 18, 13f, Color.FromArgb(215, 238, 88));
            Label delayCaption = Caption(english ? "START DELAY (MS)" : "STARTVERZÖGERUNG (MS)", 22, 56, 7f, Color.Gray);
            // The stored delay is clamped to 0..60000 before it reaches Value, which the control
            // would otherwise reject: -5 opens as 0 and 90000 as 60000. Increment only governs the
            // arrow steps, so a typed 250 is kept.
            delay = new NumericUpDown { Name = "MacroDelay", Minimum = 0, Maximum = 60000, Increment = 100, Value = Math.Max(0, Math.Min(60000, working.StartDelayMs)), Location = new Point(22, 74), Size = new Size(110, 25), BackColor = Color.FromArgb(20, 23, 21), ForeColor = Color.WhiteSmoke, TextAlign = HorizontalAlignment.Center };
            Label scriptCaption = Caption(english ? "SCRIPT" : "SKRIPT", 22, 110, 7f, Color.Gray);
            // Enter is left to the SAVE button; line breaks are typed as {ENTER}.
            script = new TextBox { Name = "MacroScript", Text = working.Script ?? "", Location = new Point(22, 128), Size = new Size(476, 132), Multiline = true, ScrollBars = ScrollBars.Vertical, BackColor = Color.FromArgb(20, 23, 21), ForeColor = Color.WhiteSmoke, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 10f) };
            Label hint = new Label { Name = "MacroSyntaxHint", Text = english ? "Windows Forms SendKeys syntax, e.g. Hello{ENTER} or ^s for Ctrl+S." : "SendKeys-Syntax von Windows Forms, z. B. Hallo{ENTER} oder ^s für Strg+S.", Location = new Point(22, 266), Size = new Size(476, 20), ForeColor = Color.FromArgb(160, 165, 160), Font = new Font("Segoe UI", 8f) };
            Button cancel = Button(english ? "CANCEL" : "ABBRECHEN", 242, 297, 115, Color.FromArgb(42, 45, 42), Color.Gainsboro); cancel.Name = "MacroCancelButton";
            Button save = Button(english ? "SAVE" : "SPEICHERN", 367, 297, 131, Color.FromArgb(215, 238, 88), Color.FromArgb(12, 14, 13)); save.Name = "MacroSaveButton";
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            // working is written only here, so CANCEL leaves it as it was opened and Result stays
            // null. The decimal cast cannot overflow within 0..60000.
            save.Click += delegate { working.StartDelayMs = (int)delay.Value; working.Script = script.Text; Result = working; DialogResult = DialogResult.OK; Close(); };
            Controls.Add(title); Controls.Add(delayCaption); Controls.Add(delay); Controls.Add(scriptCaption); Controls.Add(script); Controls.Add(hint); Controls.Add(cancel); Controls.Add(save);
            AcceptButton = save; CancelButton = cancel;
        }

        private static Label Caption(string text, int x, int y, float size, Color color) { return new Label { Text = text, Location = new Point(x, y), AutoSize = true, ForeColor = color, Font = new Font("Segoe UI", size, FontStyle.Bold) }; }
        private static Button Button(string text, int x, int y, int width, Color back, Color fore) { return new Button { Text = text, Location = new Point(x, y), Size = new Size(width, 30), FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8f, FontStyle.Bold), BackColor = back, ForeColor = fore }; }
    }

    /// <summary>
    /// Chooses the empty and full icons of a recycle-bin tile; an empty source stands for the
    /// built-in artwork. A null model starts from the default.
    /// </summary>
    internal sealed class RecycleBinEditorForm : Form
    {
        private readonly RecycleBinModel working;
        private readonly PictureBox emptyPreview, fullPreview;
        public RecycleBinModel Result { get; private set; }

        public RecycleBinEditorForm(RecycleBinModel recycleBin, bool english)
        {
            working = recycleBin == null ? RecycleBinModel.CreateDefault() : recycleBin.Clone();
            Text = english ? "Recycle bin" : "Papierkorb"; StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false; ClientSize = new Size(420, 228);
            BackColor = Color.FromArgb(14, 16, 15); ForeColor = Color.WhiteSmoke; Font = new Font("Segoe UI", 9f);
            Controls.Add(Caption(english ? "RECYCLE BIN" : "PAPIERKORB", 22, 18, 13f, Color.FromArgb(215, 238, 88)));
            emptyPreview = Slot(english, false, english ? "EMPTY" : "LEER", 22, "RecycleEmpty");
            fullPreview = Slot(english, true, english ? "FULL" : "VOLL", 216, "RecycleFull");
            Button cancel = Button(english ? "CANCEL" : "ABBRECHEN", 142, 182, 115, Color.FromArgb(42, 45, 42), Color.Gainsboro); cancel.Name = "RecycleCancelButton";
            Button save = Button(english ? "SAVE" : "SPEICHERN", 267, 182, 131, Color.FromArgb(215, 238, 88), Color.FromArgb(12, 14, 13)); save.Name = "RecycleSaveButton";
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            save.Click += delegate { Result = working; DialogResult = DialogResult.OK; Close(); };
            Controls.Add(cancel); Controls.Add(save); AcceptButton = save; CancelButton = cancel;
            // Both previews must exist before these calls, because SetSource draws into them. A
            // null source is stored back as "", so Result never carries a null icon source.
            SetSource(false, working.EmptyIconSource ?? ""); SetSource(true, working.FullIconSource ?? "");
        }

        /// <summary>
        /// One column: caption, preview, ICON chooser and DEFAULT reset for the empty or full state.
        /// </summary>
        private PictureBox Slot(bool english, bool full, string caption, int x, string name)
        {
            PictureBox preview = new PictureBox { Name = name + "Preview", Location = new Point(x, 82), Size = new Size(74, 74), BackColor = Color.FromArgb(20, 23, 21), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
            Button choose = Button("ICON ...", x + 84, 82, 98, Color.FromArgb(42, 45, 42), Color.Gainsboro); choose.Name = name + "ChooseButton";
            Button reset = Button(english ? "DEFAULT" : "STANDARD", x + 84, 126, 98, Color.FromArgb(42, 45, 42), Color.Gainsboro); reset.Name = name + "DefaultButton";
            choose.Click += delegate { ChooseIcon(full); };
            // The empty string is the value that stands for the built-in artwork.
            reset.Click += delegate { SetSource(full, ""); };
            Controls.Add(Caption(caption, x, 62, 7f, Color.Gray)); Controls.Add(preview); Controls.Add(choose); Controls.Add(reset);
            return preview;
        }

        private void ChooseIcon(bool full)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // Each filter entry is a description and its patterns separated by '|', with ';'
                // between patterns. The second entry admits any file.
                dialog.Filter = "Bilder und Icons / Images and icons|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.ico;*.exe;*.lnk|Alle Dateien / All files|*.*";
                // Cancelling the file dialog leaves the current source and preview untouched.
                if (dialog.ShowDialog(this) == DialogResult.OK) SetSource(full, dialog.FileName);
            }
        }

        /// <summary>
        /// The old preview image is disposed after the new one is assigned, as in TileEditor.
        /// </summary>
        private void SetSource(bool full, string source)
        {
            if (full) working.FullIconSource = source; else working.EmptyIconSource = source;
            PictureBox preview = full ? fullPreview : emptyPreview;
            // The new image is assigned before the old one is disposed, so the box never holds a
            // disposed image. Zoom scales the 72-pixel rendering into the 74-pixel box.
            Image previous = preview.Image; preview.Image = ShellTools.RenderRecycleBinIcon(source, full, 72); if (previous != null) previous.Dispose();
        }

        private static Label Caption(string text, int x, int y, float size, Color color) { return new Label { Text = text, Location = new Point(x, y), AutoSize = true, ForeColor = color, Font = new Font("Segoe UI", size, FontStyle.Bold) }; }
        private static Button Button(string text, int x, int y, int width, Color back, Color fore) { return new Button { Text = text, Location = new Point(x, y), Size = new Size(width, 30), FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8f, FontStyle.Bold), BackColor = back, ForeColor = fore }; }
        /// <summary>
        /// The preview images are created by SetSource and never handed elsewhere, so the form
        /// releases the two still shown.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) { if (emptyPreview.Image != null) emptyPreview.Image.Dispose(); if (fullPreview.Image != null) fullPreview.Image.Dispose(); } base.Dispose(disposing); }
    }
}

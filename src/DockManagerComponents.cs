/*
 * Runs the launcher's docks as one WinForms application context: the context loads a collection of
 * dock profiles, opens one LauncherForm per enabled profile, and ends the message loop when the
 * last of them closes. DockManagerForm edits a clone of that collection in a modal dialog; on OK
 * the context saves the new collection and rebuilds every window from it. A shared rebuilding flag
 * stops saves and exit checks while windows are being closed on purpose. NamePrompt is a small
 * modal text dialog used for renaming, and the file also declares a glyph enum and a COM interface
 * for the shell's virtual desktop manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace QuickStartGadget
{
    /// <summary>
    /// Owns the live profile collection and the open dock windows, and decides when the application
    /// thread ends.
    /// </summary>
    internal sealed class DockManagerContext : ApplicationContext
    {
        /// <summary>
        /// Open dock windows; each removes itself in DockClosed when it closes.
        /// </summary>
        private readonly List<LauncherForm> forms = new List<LauncherForm>();
        private DockProfileCollection collection;
        /// <summary>
        /// True while windows are closed deliberately, either by Rebuild or by ExitThreadCore;
        /// SaveDock and DockClosed check it.
        /// </summary>
        private bool rebuilding;
        internal bool IsRebuilding { get { return rebuilding; } }

        public DockManagerContext()
        {
            collection = SettingsStore.LoadAll();
            // At least one dock is forced on before startup, so CreateEnabledDocks has a window to
            // open and the thread does not exit at once; the change is saved straight back.
            if (!collection.Docks.Any(item => item.Enabled)) collection.Docks[0].Enabled = true;
            SettingsStore.SaveAll(collection);
            CreateEnabledDocks();
        }

        private void CreateEnabledDocks()
        {
            // ToArray takes a snapshot of the enabled profiles before any windows are created.
            foreach (var settings in collection.Docks.Where(item => item.Enabled).ToArray())
            {
                var form = new LauncherForm(settings, this);
                forms.Add(form);
                // The handler captures this iteration's form, so DockClosed removes the right
                // window from the list.
                form.FormClosed += delegate { DockClosed(form); };
                form.Show();
            }
            // With no enabled profile no window exists to end the loop later, so the thread is
            // ended here.
            if (forms.Count == 0) ExitThread();
        }

        internal void SaveDock(GadgetSettings settings)
        {
            // Saves are ignored during a rebuild or shutdown, so windows closing on purpose cannot
            // write stale settings over the collection.
            if (rebuilding) return;
            // Profiles are matched by ProfileId ignoring case; an unknown id replaces nothing, but
            // the collection is still saved.
            var index = collection.Docks.FindIndex(item => string.Equals(item.ProfileId, settings.ProfileId, StringComparison.OrdinalIgnoreCase));
            if (index >= 0) collection.Docks[index] = settings;
            SettingsStore.SaveAll(collection);
        }

        internal void Configure(LauncherForm owner)
        {
            // Every open dock captures its profile position before the collection is cloned, so
            // whatever that call records is part of the copy the dialog edits.
            foreach (var form in forms.ToArray()) form.CaptureProfilePosition();
            // The dialog works on a clone, so Cancel leaves the live collection untouched.
            using (var manager = new DockManagerForm(collection.Clone()))
            {
                if (manager.ShowDialog(owner) != DialogResult.OK) return;
                collection = manager.Result;
                SettingsStore.SaveAll(collection);
            }
            // Rebuild closes the owner window itself, so it is queued with BeginInvoke to run
            // after this call and the owner's own handler have returned; without a usable owner it
            // runs at once.
            if (owner != null && !owner.IsDisposed) owner.BeginInvoke((Action)Rebuild);
            else Rebuild();
        }

        private void Rebuild()
        {
            // Set before closing so DockClosed does not end the thread when the list briefly
            // empties; finally clears it again before the new windows open.
            rebuilding = true;
            try
            {
                foreach (var form in forms.ToArray()) if (!form.IsDisposed) form.Close();
                forms.Clear();
            }
            finally { rebuilding = false; }
            CreateEnabledDocks();
        }

        private void DockClosed(LauncherForm form)
        {
            forms.Remove(form);
            if (rebuilding) return;
            if (forms.Count == 0) ExitThread();
        }

        protected override void ExitThreadCore()
        {
            // Left set for good, so saves and exit checks raised by the closing windows are
            // skipped during shutdown.
            rebuilding = true;
            foreach (var form in forms.ToArray()) if (!form.IsDisposed) form.Close();
            forms.Clear();
            base.ExitThreadCore();
        }
    }

    /// <summary>
    /// Modal editor for a working copy of the dock profiles; Result is set only when the user
    /// applies a collection with at least one enabled dock.
    /// </summary>
    internal sealed class DockManagerForm : Form
    {
        private readonly DockProfileCollection working;
        private readonly ListBox profiles;
        private readonly CheckBox enabled;
        private readonly Label details;
        /// <summary>
        /// Guards the Enabled checkbox handler while ShowSelection and RefreshProfiles set controls
        /// from code.
        /// </summary>
        private bool changing;
        public DockProfileCollection Result { get; private set; }

        public DockManagerForm(DockProfileCollection collection)
        {
            working = collection;
            // During construction the list is null or has no selection, so Pick takes the first
            // dock's language for every caption, or German when there are no docks.
            Text = Pick("FlickDock-Docks verwalten", "Manage FlickDock docks");
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(760, 500); MinimumSize = new Size(720, 460);
            BackColor = Color.FromArgb(14, 16, 15); ForeColor = Color.WhiteSmoke; Font = new Font("Segoe UI", 9f);
            var title = Label(Pick("DOCK-VERWALTUNG", "DOCK MANAGEMENT"), 24, 20, 660, 30, 16f, Color.FromArgb(215, 238, 88));
            var subtitle = Label(Pick("Mehrere unabhängige Docks anlegen, duplizieren und konfigurieren.", "Create, duplicate and configure multiple independent docks."), 24, 54, 680, 24, 9f, Color.FromArgb(160, 165, 160));
            profiles = new ListBox { Name = "DockProfileList", Location = new Point(24, 92), Size = new Size(300, 300), BackColor = Color.FromArgb(20, 23, 21), ForeColor = Color.WhiteSmoke, BorderStyle = BorderStyle.FixedSingle, DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = 42 };
            profiles.DrawItem += DrawProfile; profiles.SelectedIndexChanged += delegate { ShowSelection(); };
            var add = ActionButton(Pick("NEUES DOCK", "NEW DOCK"), 346, 92, 170);
            var duplicate = ActionButton(Pick("DUPLIZIEREN", "DUPLICATE"), 530, 92, 170);
            var rename = ActionButton(Pick("UMBENENNEN", "RENAME"), 346, 136, 170);
            var remove = ActionButton(Pick("LÖSCHEN", "DELETE"), 530, 136, 170);
            var configure = ActionButton(Pick("DOCK KONFIGURIEREN", "CONFIGURE DOCK"), 346, 180, 354);
            enabled = new CheckBox { Name = "DockProfileEnabledCheckBox", Text = Pick("Dock beim Start anzeigen", "Show dock on startup"), Location = new Point(346, 236), Size = new Size(300, 26), ForeColor = Color.Gainsboro, BackColor = Color.Transparent };
            // The checkbox writes straight into the selected profile of the working copy.
            enabled.CheckedChanged += delegate { if (!changing && Selected != null) { Selected.Enabled = enabled.Checked; RefreshProfiles(); } };
            details = Label("", 346, 278, 354, 90, 9f, Color.FromArgb(175, 180, 175));
            add.Click += delegate { AddDock(); }; duplicate.Click += delegate { DuplicateDock(); }; rename.Click += delegate { RenameDock(); }; remove.Click += delegate { RemoveDock(); }; configure.Click += delegate { EditDock(); }; profiles.DoubleClick += delegate { EditDock(); };
            var cancel = ActionButton(Pick("ABBRECHEN", "CANCEL"), 500, 414, 110); cancel.DialogResult = DialogResult.Cancel;
            var ok = ActionButton(Pick("ÜBERNEHMEN", "APPLY"), 620, 414, 110); ok.BackColor = Color.FromArgb(215, 238, 88); ok.ForeColor = Color.FromArgb(12, 14, 13);
            ok.Click += delegate {
                // Same rule the context enforces at startup: the dialog will not close with OK
                // unless some dock is enabled.
                if (!working.Docks.Any(item => item.Enabled)) { MessageBox.Show(this, Pick("Mindestens ein Dock muss aktiviert bleiben.", "At least one dock must remain enabled."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                Result = working; DialogResult = DialogResult.OK; Close();
            };
            Controls.Add(title); Controls.Add(subtitle); Controls.Add(profiles); Controls.Add(add); Controls.Add(duplicate); Controls.Add(rename); Controls.Add(remove);
            Controls.Add(configure); Controls.Add(enabled); Controls.Add(details); Controls.Add(cancel); Controls.Add(ok); AcceptButton = ok; CancelButton = cancel;
            RefreshProfiles(); profiles.SelectedIndex = 0;
        }

        /// <summary>
        /// List positions map one to one onto working.Docks, because RefreshProfiles adds the items
        /// in the same order.
        /// </summary>
        private GadgetSettings Selected { get { return profiles == null || profiles.SelectedIndex < 0 || profiles.SelectedIndex >= working.Docks.Count ? null : working.Docks[profiles.SelectedIndex]; } }
        /// <summary>
        /// Only a language of exactly "en" yields English; for example a selected dock with "de",
        /// or any other value, gets the German text.
        /// </summary>
        private string Pick(string german, string english) { var settings = Selected; string language = settings == null && working.Docks.Count > 0 ? working.Docks[0].Language : settings == null ? "de" : settings.Language; return language == "en" ? english : german; }

        private void RefreshProfiles()
        {
            // The old selection is restored and clamped to the new item count; for example with
            // index 2 and two items left, Min(2, 1) gives 1.
            int index = profiles.SelectedIndex; changing = true; profiles.BeginUpdate(); profiles.Items.Clear();
            foreach (var item in working.Docks) profiles.Items.Add(item); profiles.EndUpdate();
            profiles.SelectedIndex = Math.Max(0, Math.Min(index, profiles.Items.Count - 1)); changing = false; ShowSelection();
        }

        private void ShowSelection()
        {
            changing = true; var item = Selected; enabled.Enabled = item != null; enabled.Checked = item != null && item.Enabled;
            // Summary of the selected dock's edge, tile count and title, in that dock's language.
            details.Text = item == null ? "" : Pick("Kante: ", "Edge: ") + DockEdgeName(item.DockEdge) + "\r\n" + Pick("Elemente: ", "Items: ") + item.Tiles.Count + "\r\n" + Pick("Dock-Titel: ", "Dock title: ") + item.Title;
            changing = false; profiles.Invalidate();
        }

        /// <summary>
        /// Any edge other than the four named ones, including "None", is shown as free.
        /// </summary>
        private string DockEdgeName(string edge)
        {
            if (edge == "Top") return Pick("Oben", "Top");
            if (edge == "Bottom") return Pick("Unten", "Bottom");
            if (edge == "Left") return Pick("Links", "Left");
            if (edge == "Right") return Pick("Rechts", "Right");
            return Pick("Frei", "Free");
        }

        private void AddDock()
        {
            var settings = GadgetSettings.CreateDefault();
            // Numbered from the current count, so with two docks the new one is "Dock 3"; names
            // are not checked for uniqueness.
            settings.ProfileName = Pick("Dock ", "Dock ") + (working.Docks.Count + 1);
            settings.Title = settings.ProfileName.ToUpperInvariant(); settings.DockEdge = "None";
            // A new dock is placed 36 pixels right and down from the selected one, or gets -1 for
            // both coordinates when nothing is selected.
            settings.Left = Selected == null ? -1 : Selected.Left + 36;
            settings.Top = Selected == null ? -1 : Selected.Top + 36;
            working.Docks.Add(settings); RefreshProfiles(); profiles.SelectedIndex = working.Docks.Count - 1;
        }

        private void DuplicateDock()
        {
            if (Selected == null) return;
            var settings = Selected.Clone();
            // A fresh ProfileId keeps the copy apart from its source in the ProfileId lookups of
            // SaveDock and EditDock; the "N" format is 32 hex digits without hyphens.
            settings.ProfileId = "dock-" + Guid.NewGuid().ToString("N"); settings.ProfileName = settings.ProfileName + Pick(" – Kopie", " - Copy");
            // A duplicate always floats free of any edge, is offset 36 pixels, and is enabled.
            settings.DockEdge = "None"; settings.Left += 36; settings.Top += 36; settings.Enabled = true;
            working.Docks.Add(settings); RefreshProfiles(); profiles.SelectedIndex = working.Docks.Count - 1;
        }

        private void RenameDock()
        {
            if (Selected == null) return;
            string name = NamePrompt.Show(this, Pick("Dock umbenennen", "Rename dock"), Pick("Name des Docks", "Dock name"), Selected.ProfileName, Pick("ABBRECHEN", "CANCEL"));
            // Cancel returns null, and a blank entry is treated the same way, so the name stays
            // unchanged.
            if (string.IsNullOrWhiteSpace(name)) return;
            Selected.ProfileName = name.Trim(); RefreshProfiles();
        }

        private void RemoveDock()
        {
            // The last remaining dock can never be deleted.
            if (Selected == null || working.Docks.Count <= 1) return;
            if (MessageBox.Show(this, Pick("Dieses Dock wirklich löschen?", "Delete this dock?"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            int index = profiles.SelectedIndex; working.Docks.RemoveAt(index); RefreshProfiles();
        }

        private void EditDock()
        {
            var selected = Selected;
            if (selected == null) return;
            // The editor gets a clone; after OK the profile is replaced by looking up the
            // ProfileId captured before the dialog, and Cancel discards the clone.
            using (var editor = new EditorForm(selected.Clone()))
            {
                if (editor.ShowDialog(this) != DialogResult.OK) return;
                int index = working.Docks.FindIndex(item => string.Equals(item.ProfileId, selected.ProfileId, StringComparison.OrdinalIgnoreCase));
                if (index >= 0) working.Docks[index] = editor.Result;
            }
            RefreshProfiles();
        }

        private void DrawProfile(object sender, DrawItemEventArgs e)
        {
            // The background is painted before the index check, so an out-of-range row is still
            // cleared.
            e.DrawBackground(); if (e.Index < 0 || e.Index >= working.Docks.Count) return;
            // Enabled docks show a dot in their running indicator colour; disabled ones show a
            // fixed grey dot.
            var item = working.Docks[e.Index]; Color color = item.Enabled ? IndicatorColorSettings.Parse(item.RunningIndicatorColor) : Color.FromArgb(90, 95, 90);
            using (var brush = new SolidBrush(color)) e.Graphics.FillEllipse(brush, e.Bounds.Left + 12, e.Bounds.Top + 15, 10, 10);
            using (var text = new SolidBrush(e.ForeColor)) e.Graphics.DrawString(item.ProfileName, Font, text, e.Bounds.Left + 34, e.Bounds.Top + 6);
            // Second line in a smaller font: localized edge name and tile count.
            using (var detail = new Font(Font.FontFamily, 7.5f)) using (var brush = new SolidBrush(Color.FromArgb(150, 155, 150))) e.Graphics.DrawString(DockEdgeName(item.DockEdge) + " · " + item.Tiles.Count, detail, brush, e.Bounds.Left + 34, e.Bounds.Top + 24);
            e.DrawFocusRectangle();
        }

        private Button ActionButton(string text, int x, int y, int width)
        { return new Button { Text = text, Location = new Point(x, y), Size = new Size(width, 32), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(28, 32, 29), ForeColor = Color.WhiteSmoke, Font = new Font("Segoe UI", 8f, FontStyle.Bold) }; }
        private Label Label(string text, int x, int y, int width, int height, float size, Color color)
        { return new Label { Text = text, Location = new Point(x, y), Size = new Size(width, height), Font = new Font("Segoe UI", size, FontStyle.Bold), ForeColor = color, BackColor = Color.Transparent }; }
    }

    /// <summary>
    /// Modal single-line text prompt; its OK button carries a fixed caption, while Cancel uses the
    /// text the caller passes in.
    /// </summary>
    internal sealed class NamePrompt : Form
    {
        private readonly TextBox value;
        private NamePrompt(string title, string label, string current, string cancelText)
        {
            Text = title; StartPosition = FormStartPosition.CenterParent; Size = new Size(430, 180); FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false;
            BackColor = Color.FromArgb(20, 23, 21); ForeColor = Color.WhiteSmoke; Font = new Font("Segoe UI", 9f);
            Controls.Add(new Label { Text = label, Location = new Point(20, 20), Size = new Size(370, 24), ForeColor = Color.Gainsboro });
            value = new TextBox { Text = current, Location = new Point(20, 50), Size = new Size(370, 26), BackColor = Color.FromArgb(14, 16, 15), ForeColor = Color.WhiteSmoke }; Controls.Add(value);
            var cancel = new Button { Text = cancelText, DialogResult = DialogResult.Cancel, Location = new Point(180, 96), Size = new Size(100, 30) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(290, 96), Size = new Size(100, 30), BackColor = Color.FromArgb(215, 238, 88) };
            Controls.Add(cancel); Controls.Add(ok); AcceptButton = ok; CancelButton = cancel;
        }
        internal static string Show(IWin32Window owner, string title, string label, string current, string cancelText)
        { using (var prompt = new NamePrompt(title, label, current, cancelText)) return prompt.ShowDialog(owner) == DialogResult.OK ? prompt.value.Text : null; }
    }

    internal enum DockGlyph { Gear, Close }

    /// <summary>
    /// COM interface of the shell's virtual desktop manager; PreserveSig makes each method return
    /// its HRESULT as an int instead of throwing, so callers must check it.
    /// </summary>
    [ComImport, Guid("A5CD92FF-29BE-454C-8D04-D82879FB3F1B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IVirtualDesktopManager
    {
        [PreserveSig] int IsWindowOnCurrentVirtualDesktop(IntPtr topLevelWindow, out int onCurrentDesktop);
        [PreserveSig] int GetWindowDesktopId(IntPtr topLevelWindow, out Guid desktopId);
        [PreserveSig] int MoveWindowToDesktop(IntPtr topLevelWindow, ref Guid desktopId);
    }
}

/*
 * Shows a resizable dialog for editing a tile's note text. On Save it stores the edited text as a
 * new NoteModel in Result and closes with DialogResult.OK. Paste and Copy go through the static
 * InsertText and TextForCopy helpers, which act on the current selection, and clipboard failures
 * only beep. ChooseLocation places the window above the anchor rectangle, falls back to below it,
 * and clamps the result into the working area of the screen that contains the anchor.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace QuickStartGadget
{
    // Note viewer/editor: accent title, Paste on the left,
    // Save primary on the lower right.
    internal sealed class NoteViewerForm:Form
    {
        /// <summary>
        /// The button handlers and the Shown handler all share this box, and Save takes its whole
        /// Text as the result.
        /// </summary>
        readonly TextBox content;
        /// <summary>
        /// Stays null unless Save is clicked, so callers should check DialogResult before reading
        /// it.
        /// </summary>
        public NoteModel Result{get;private set;}

        public NoteViewerForm(TileModel tile,GadgetSettings settings,Rectangle anchorBounds)
        {
            // Any Language value other than "en", including null, gives the German labels.
            bool english=string.Equals(settings.Language,"en",StringComparison.OrdinalIgnoreCase);
            Text=string.IsNullOrWhiteSpace(tile.Label)?(english?"Note":"Notiz"):tile.Label;
            StartPosition=FormStartPosition.Manual;
            ClientSize=new Size(520,350);
            MinimumSize=new Size(400,270);
            BackColor=Color.FromArgb(14,16,15);
            ForeColor=Color.WhiteSmoke;
            Font=new Font("Segoe UI",9f);

            // Unlike the window caption, this heading falls back only for a null label, so a
            // whitespace-only label gives a blank heading.
            var title=new Label{Text=(tile.Label??(english?"NOTE":"NOTIZ")).ToUpperInvariant(),Location=new Point(22,18),Size=new Size(476,28),Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right,ForeColor=Color.FromArgb(215,238,88),Font=new Font("Segoe UI",13f,FontStyle.Bold)};
            // A null note and a note with null text both open the editor empty.
            content=new TextBox{Name="NoteContent",Location=new Point(22,58),Size=new Size(476,236),
                Anchor=AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right,
                Multiline=true,AcceptsReturn=true,AcceptsTab=true,ReadOnly=false,ScrollBars=ScrollBars.Vertical,
                Text=tile.Note==null?"":(tile.Note.Text??""),BackColor=Color.FromArgb(20,23,21),
                ForeColor=Color.WhiteSmoke,BorderStyle=BorderStyle.FixedSingle,Font=new Font("Segoe UI",10.5f)};
            var paste=Button(english?"PASTE":"EINFÜGEN",22,307,100,Color.FromArgb(42,45,42),Color.Gainsboro);
            var copy=Button(english?"COPY":"KOPIEREN",132,307,100,Color.FromArgb(42,45,42),Color.Gainsboro);
            var cancel=Button(english?"CANCEL":"ABBRECHEN",242,307,115,Color.FromArgb(42,45,42),Color.Gainsboro);
            var save=Button(english?"SAVE":"SPEICHERN",367,307,131,Color.FromArgb(215,238,88),Color.FromArgb(12,14,13));
            // Pin the buttons to the bottom edge so they stay visible when the
            // note window is enlarged.
            paste.Name="NotePasteButton";copy.Name="NoteCopyButton";cancel.Name="NoteCancelButton";save.Name="NoteSaveButton";
            paste.Anchor=copy.Anchor=AnchorStyles.Bottom|AnchorStyles.Left;
            cancel.Anchor=save.Anchor=AnchorStyles.Bottom|AnchorStyles.Right;
            // Unicode text is tried first and any other text format second. An ExternalException,
            // raised when the clipboard cannot be accessed, plays a beep instead of surfacing an
            // error.
            paste.Click+=(s,e)=>{try{if(Clipboard.ContainsText(TextDataFormat.UnicodeText)){InsertText(content,Clipboard.GetText(TextDataFormat.UnicodeText));}else if(Clipboard.ContainsText()){InsertText(content,Clipboard.GetText());}}catch(ExternalException){System.Media.SystemSounds.Beep.Play();}};
            // Copying is skipped when the selection and the content are both empty, because
            // Clipboard.SetText rejects empty strings.
            copy.Click+=(s,e)=>{var text=TextForCopy(content);if(string.IsNullOrEmpty(text)){return;}try{Clipboard.SetText(text,TextDataFormat.UnicodeText);}catch(ExternalException){System.Media.SystemSounds.Beep.Play();}};
            cancel.Click+=(s,e)=>{DialogResult=DialogResult.Cancel;Close();};
            save.Click+=(s,e)=>{Result=new NoteModel{Text=content.Text};DialogResult=DialogResult.OK;Close();};
            Controls.Add(title);Controls.Add(content);Controls.Add(paste);Controls.Add(copy);Controls.Add(cancel);Controls.Add(save);
            // Because the text box accepts Return, Enter inside it inserts a line break rather
            // than saving, while Escape still triggers Cancel.
            AcceptButton=save;CancelButton=cancel;
            // Size already includes the window frame added around ClientSize, so placement
            // accounts for the border.
            Location=ChooseLocation(anchorBounds,Size,Screen.FromRectangle(anchorBounds).WorkingArea,8);
            // Puts the caret after the existing text so typing appends instead of replacing a
            // default selection.
            Shown+=(s,e)=>{content.Focus();content.SelectionStart=content.TextLength;};
        }

        internal static void InsertText(TextBox target,string text)
        {
            // An empty paste returns early, so it cannot wipe out the current selection.
            if(target==null||string.IsNullOrEmpty(text)){return;}
            // Replaces exactly the selected text and advances the caret after it.
            target.SelectedText=text;
        }

        internal static string TextForCopy(TextBox target)
        {
            if(target==null){return "";}
            // A non-empty selection wins; otherwise the whole text is copied.
            return target.SelectionLength>0?target.SelectedText:target.Text;
        }

        internal static Point ChooseLocation(Rectangle anchor,Size window,Rectangle workArea,int gap)
        {
            // Centres the window over the anchor and tries above it. For an anchor at (100,500)
            // sized 200x40, a 520x350 window and a gap of 8, this gives x=100+(200-520)/2=-60 and
            // y=500-350-8=142.
            int x=anchor.Left+(anchor.Width-window.Width)/2;
            int y=anchor.Top-window.Height-Math.Max(0,gap);
            // If the window would cross the top of the work area it flips below the anchor, and a
            // negative gap counts as zero.
            if(y<workArea.Top){y=anchor.Bottom+Math.Max(0,gap);}
            // Clamps into the work area, so x=-60 becomes 0 when the area starts at 0.
            x=Math.Max(workArea.Left,Math.Min(x,workArea.Right-window.Width));
            // When the window fits neither above nor below, this clamp can leave it overlapping
            // the anchor.
            y=Math.Max(workArea.Top,Math.Min(y,workArea.Bottom-window.Height));
            return new Point(x,y);
        }

        /// <summary>
        /// Builds a flat button 30 pixels high; callers set its name and anchor afterwards.
        /// </summary>
        static Button Button(string text,int x,int y,int width,Color back,Color fore)
        {return new Button{Text=text,Location=new Point(x,y),Size=new Size(width,30),FlatStyle=FlatStyle.Flat,
            Font=new Font("Segoe UI",8f,FontStyle.Bold),BackColor=back,ForeColor=fore};}
    }
}

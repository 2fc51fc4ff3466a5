using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuickStartGadget
{
    /// <summary>
    /// Small topmost countdown shown without taking the focus. When the start delay is over it
    /// closes itself and sends the script with SendKeys to the window that has the focus;
    /// CANCEL or Esc closes it without sending anything.
    /// </summary>
    internal sealed class MacroPlaybackForm : Form
    {
        private readonly KeyboardMacroModel macro;
        private readonly bool english;
        private readonly Label countdown;
        private readonly Timer timer;
        private DateTime due;

        public MacroPlaybackForm(KeyboardMacroModel macro, bool english)
        {
            this.macro = macro; this.english = english;
            Text = english ? "Keyboard macro" : "Tastaturmakro";
            FormBorderStyle = FormBorderStyle.None; ShowInTaskbar = false; StartPosition = FormStartPosition.Manual;
            TopMost = true;
            ClientSize = new Size(260, 96); BackColor = Color.FromArgb(20, 23, 21); ForeColor = Color.WhiteSmoke; Font = new Font("Segoe UI", 9f);
            Label title = new Label { Text = english ? "KEYBOARD MACRO" : "TASTATURMAKRO", Location = new Point(14, 10), Size = new Size(232, 20), ForeColor = Color.FromArgb(215, 238, 88), Font = new Font("Segoe UI", 9f, FontStyle.Bold) };
            countdown = new Label { Name = "MacroPlaybackCountdown", Location = new Point(14, 34), Size = new Size(232, 20), ForeColor = Color.Gainsboro };
            Button cancel = new Button { Name = "MacroPlaybackCancelButton", Text = english ? "CANCEL" : "ABBRECHEN", Location = new Point(146, 58), Size = new Size(100, 28), FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 8f, FontStyle.Bold), BackColor = Color.FromArgb(42, 45, 42), ForeColor = Color.Gainsboro };
            cancel.Click += delegate { timer.Stop(); Close(); };
            Controls.Add(title); Controls.Add(countdown); Controls.Add(cancel);
            // Esc presses CANCEL once the window has been clicked.
            CancelButton = cancel;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width - 16, area.Bottom - Height - 16);
            // The countdown starts when the window shows; the first tick comes after 100 ms, so a
            // delay of 0 plays right away.
            ShowRemaining(macro.StartDelayMs);
            timer = new Timer { Interval = 100 };
            timer.Tick += delegate { double left = (due - DateTime.UtcNow).TotalMilliseconds; if (left <= 0) Play(); else ShowRemaining(left); };
            Shown += delegate { due = DateTime.UtcNow.AddMilliseconds(Math.Max(0, macro.StartDelayMs)); timer.Start(); };
            FormClosed += delegate { timer.Stop(); timer.Dispose(); };
        }

        /// <summary>
        /// Not activated when shown, so the focus stays where the keys are meant to go.
        /// </summary>
        protected override bool ShowWithoutActivation { get { return true; } }

        private void ShowRemaining(double milliseconds)
        {
            // Rounded up, so 2.1 s left shows "3 s".
            int seconds = (int)Math.Ceiling(Math.Max(0, milliseconds) / 1000);
            countdown.Text = (english ? "Starts in " : "Start in ") + seconds + " s";
        }

        private void Play()
        {
            // Closed before sending: under Mono the keyboard focus returns to the form that had it
            // only once this window is gone (hiding is not enough). Mono ignores Close while
            // another form is modal, so Dispose makes sure the window goes.
            timer.Stop(); Close(); Dispose();
            SendKeys.SendWait(macro.Script);
        }
    }
}

/*
 * Draws one launcher tile as a WinForms control: an icon chosen once at construction, an optional
 * label, a hover highlight, a running-application dot and a subgrid chevron. Callers animate zoom
 * by setting a target scale and then repeatedly calling StepAnimation, which eases the visual
 * scale toward it and repaints. The icon's opaque-pixel box is measured once, so OnPaint can place
 * the running dot just under the icon's visible content rather than under its transparent padding.
 * The shorter constructor makes a square cell that always shows its label beneath the icon.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace QuickStartGadget {
	internal sealed class GadgetTile : Control {
		internal const int RunningIndicatorDiameter = 10;
		readonly TileModel model;
		readonly Image icon;
		readonly Rectangle iconVisibleBounds;
		readonly ToolTip toolTip = new ToolTip();
		readonly bool transparentBackground;
		readonly int baseTileSize;
		readonly bool horizontalDock;
		readonly bool showHoverLabel; bool alwaysShowLabel;
		/// <summary>
		/// visualScale is what OnPaint draws at, and it moves toward targetScale only through
		/// StepAnimation.
		/// </summary>
		double visualScale = 1.0, targetScale = 1.0; bool hover; bool applicationRunning;
		internal Color RunningIndicatorColor { get; set; }
		/// <summary>
		/// Chains with hoverLabel true, so a tile in this mode can draw both the fixed label and
		/// the hover label.
		/// </summary>
		public GadgetTile(TileModel tile, int index, int tileSize, bool recycleBinFull, bool transparentBackground)
			: this(tile, index, tileSize, recycleBinFull, transparentBackground, new Size(tileSize, tileSize), true, true) {
			alwaysShowLabel = true;
		}
		public GadgetTile(TileModel tile, int index, int tileSize, bool recycleBinFull, bool transparentBackground, Size cellSize, bool horizontal, bool hoverLabel) {
			model = tile; TileIndex = index; this.transparentBackground = transparentBackground; baseTileSize = tileSize;
			horizontalDock = horizontal; showHoverLabel = hoverLabel;
			RunningIndicatorColor = IndicatorColorSettings.Parse(IndicatorColorSettings.DefaultHex);
			Size = cellSize; Cursor = Cursors.Default;
			// Checks run in this order: separators and spacers get no icon, a recycle bin always
			// gets its own icon, notes and macros get a built-in icon only when IconSource is
			// blank, and everything else uses the shell icon.
			icon = tile.Kind == "Separator" || tile.Kind == "Spacer" ? null :
				tile.RecycleBin != null ? ShellTools.RenderRecycleBinIcon(recycleBinFull ? tile.RecycleBin.FullIconSource : tile.RecycleBin.EmptyIconSource, recycleBinFull, tileSize) :
				tile.Note != null && string.IsNullOrWhiteSpace(tile.IconSource) ? ShellTools.RenderNoteIcon(tileSize) :
				tile.Macro != null && string.IsNullOrWhiteSpace(tile.IconSource) ? ShellTools.RenderMacroIcon(tileSize) :
				ShellTools.RenderIcon(tile.IconSource, tile.Target, index, tileSize);
			// Measured once, because the icon is readonly and never changes after construction.
			iconVisibleBounds = VisiblePixelBounds(icon);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			// The tooltip shows the subgrid title, the label for macros, recycle bins and notes,
			// and the target path otherwise.
			toolTip.SetToolTip(this, tile.Subgrid != null ? tile.Subgrid.Title : tile.Macro != null || tile.RecycleBin != null || tile.Note != null ? tile.Label : tile.Target);
			MouseEnter += delegate { hover = true; Invalidate(); };
			MouseLeave += delegate { hover = false; Invalidate(); };
		}
		public int TileIndex { get; private set; }
		public string TileLabel { get { return model.Label ?? ""; } }
		public string Target { get { return model.Target ?? ""; } }
		internal double VisualScale { get { return visualScale; } }
		public void SetDropHighlight(bool value) { hover = value; Invalidate(); }
		/// <summary>
		/// Clamped to the range 1 to 2, so 2.5 becomes 2 and 0.5 becomes 1; separators and spacers
		/// never zoom.
		/// </summary>
		public void SetTargetScale(double value) { targetScale = model.Kind == "Separator" || model.Kind == "Spacer" ? 1 : Math.Max(1, Math.Min(2, value)); }
		public void SetHoverState(bool value) { if (hover == value) return; hover = value; Invalidate(); }
		public void SetApplicationRunning(bool value) { if (applicationRunning == value) return; applicationRunning = value; Invalidate(); }
		/// <summary>
		/// The dot is centred horizontally with one pixel below it; a 48×48 tile gives (19, 37, 10,
		/// 10).
		/// </summary>
		internal static Rectangle RunningIndicatorBounds(Size tileSize) { return new Rectangle((tileSize.Width - RunningIndicatorDiameter) / 2, Math.Max(0, tileSize.Height - RunningIndicatorDiameter - 1), RunningIndicatorDiameter, RunningIndicatorDiameter); }
		/// <summary>
		/// Y moves up to iconBottom when that is higher, so the dot sits against the icon; with
		/// iconBottom 30 on a 48×48 tile, Y becomes 30. Y never goes below 0.
		/// </summary>
		internal static Rectangle RunningIndicatorBounds(Size tileSize, int iconBottom) { var fallback = RunningIndicatorBounds(tileSize); int cappedY = Math.Max(0, Math.Min(fallback.Y, iconBottom)); return new Rectangle(fallback.X, cappedY, fallback.Width, fallback.Height); }
		/// <summary>
		/// Returns the smallest box holding pixels with alpha above 12, the whole image if every
		/// pixel is that faint, and Empty for a null image.
		/// </summary>
		static Rectangle VisiblePixelBounds(Image image) {
			if (image == null) return Rectangle.Empty;
			using (var bmp = new Bitmap(image)) {
				int minX = bmp.Width, minY = bmp.Height, maxX = -1, maxY = -1;
				for (int y = 0; y < bmp.Height; y++) for (int x = 0; x < bmp.Width; x++) {
					if (bmp.GetPixel(x, y).A <= 12) continue;
					minX = Math.Min(minX, x); minY = Math.Min(minY, y); maxX = Math.Max(maxX, x); maxY = Math.Max(maxY, y);
				}
				return maxX < minX || maxY < minY ? new Rectangle(0, 0, image.Width, image.Height) : Rectangle.FromLTRB(minX, minY, maxX + 1, maxY + 1);
			}
		}
		/// <summary>
		/// Exponential easing: with factor .25, visual 1 and target 2, the next value is 1.25.
		/// Steps under .001 are dropped, which avoids repainting, and values within .01 of the
		/// target snap onto it.
		/// </summary>
		public void StepAnimation(double factor) {
			double next = visualScale + (targetScale - visualScale) * factor;
			if (Math.Abs(next - visualScale) < .001) return;
			visualScale = Math.Abs(next - targetScale) < .01 ? targetScale : next; Invalidate();
		}
		public void PerformTileClick() { OnClick(EventArgs.Empty); }
		protected override void OnPaint(PaintEventArgs e) {
			// A transparent tile is filled with the form's mask colour, so only the drawn content
			// shows.
			e.Graphics.Clear(transparentBackground ? LauncherForm.TransparencyMask : (hover ? Color.FromArgb(34, 37, 34) : Color.FromArgb(20, 22, 21)));
			if (transparentBackground && hover) using (Pen hoverBorder = new Pen(Color.FromArgb(215, 238, 88), 1)) e.Graphics.DrawRectangle(hoverBorder, 0, 0, Width - 1, Height - 1);
			if (model.Kind == "Separator") { using (Pen separator = new Pen(Color.FromArgb(215, 238, 88), 2)) if (horizontalDock) e.Graphics.DrawLine(separator, Width / 2, Height / 4, Width / 2, Height * 3 / 4); else e.Graphics.DrawLine(separator, Width / 4, Height / 2, Width * 3 / 4, Height / 2); return; }
			if (model.Kind == "Spacer") return;
			// The fixed-label mode reserves about 19% of the height, at least 14 px, for text. The
			// hover mode reserves 12 px instead.
			int reservedText = alwaysShowLabel ? Math.Max(14, (int)Math.Round(Height * .19)) : 0;
			int reservedTop = alwaysShowLabel ? 0 : 12;
			int available = Math.Max(32, Height - reservedText - reservedTop);
			// In hover mode, a height of 64 gives available = 52. A base size of 40 at scale 1.5
			// wants 60, which is capped to 52, so y = 0. At scale 1 the size is 40 and y = 12, so
			// the icon grows upward from a fixed bottom.
			int visualSize = Math.Max(32, Math.Min(Math.Min(Width - 4, available), (int)Math.Round(baseTileSize * visualScale))); int x = (Width - visualSize) / 2;
			int y = alwaysShowLabel ? 0 : Math.Max(0, available - visualSize);
			e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			e.Graphics.DrawImage(icon, new Rectangle(x, y, visualSize, visualSize));
			if (applicationRunning && !alwaysShowLabel) {
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
				// Maps the visible bottom from icon pixels to drawn pixels. With an icon 32 high,
				// visible bottom 28, a drawn size of 40 and y 12, the result is 12 + 35 = 47.
				int visibleBottom = y + (int)Math.Ceiling(iconVisibleBounds.Bottom * visualSize / (double)Math.Max(1, icon.Height));
				var indicator = RunningIndicatorBounds(Size, visibleBottom);
				using (Brush runningBrush = new SolidBrush(RunningIndicatorColor)) e.Graphics.FillEllipse(runningBrush, indicator);
				using (Pen outline = new Pen(Color.FromArgb(190, Color.White), 1)) e.Graphics.DrawEllipse(outline, indicator);
			}
			// The font scales with the tile width, with a floor of 7 pt.
			if (alwaysShowLabel) using (Font f = new Font("Segoe UI", Math.Max(7f, Width / 10.3f), FontStyle.Bold)) using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
			using (Brush text = new SolidBrush(Color.FromArgb(242, 242, 238))) e.Graphics.DrawString(model.Label ?? "", f, text, new RectangleF(4, Height - reservedText - 2, Width - 8, reservedText), sf);
			if (showHoverLabel && hover && !string.IsNullOrWhiteSpace(model.Label)) {
				// A horizontal dock shows the label as a strip at the top; otherwise it is centred
				// vertically.
				int labelHeight = 20; var rect = horizontalDock ? new Rectangle(2, 2, Width - 4, labelHeight) : new Rectangle(2, Math.Max(2, (Height - labelHeight) / 2), Width - 4, labelHeight);
				using (Brush bg = new SolidBrush(Color.FromArgb(220, 14, 16, 15))) e.Graphics.FillRectangle(bg, rect);
				using (Font labelFont = new Font("Segoe UI", 8, FontStyle.Bold)) using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter }) using (Brush text = new SolidBrush(Color.FromArgb(242, 242, 238))) e.Graphics.DrawString(model.Label, labelFont, text, rect, sf);
			}
			if (model.Subgrid != null) using (Font f = new Font("Segoe UI", 11, FontStyle.Bold)) using (Brush b = new SolidBrush(Color.FromArgb(215, 238, 88))) e.Graphics.DrawString("›", f, b, new PointF(Width - 14, 3));
		}
		/// <summary>
		/// Disposes the tooltip and icon, which this control created and owns.
		/// </summary>
		protected override void Dispose(bool disposing) { if (disposing) toolTip.Dispose(); if (disposing && icon != null) icon.Dispose(); base.Dispose(disposing); }
	}
}

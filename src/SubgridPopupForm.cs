/*
 * Shows a borderless popup grid of subgrid tiles next to a launcher tile and keeps it there as the
 * launcher moves. Build recreates every child control from Subgrid and settings, padding the tile
 * list to fill the grid. It runs again after a drop changes a tile, and when a two-second timer
 * sees the recycle bin switch between empty and full. RepositionFromOwner shifts the original
 * anchor by how far the launcher has moved and passes it to ChoosePopupLocation. That method
 * prefers a spot outside a docked launcher edge, then spots beside or around the anchor. Tile
 * clicks and drops are handed to the launcher.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace QuickStartGadget
{
    internal sealed class SubgridPopupForm:Form
    {
        readonly LauncherForm launcher;
        readonly GadgetSettings settings;
        /// <summary>
        /// Launcher bounds and anchor are captured once at creation, and later positions are
        /// derived from the launcher's offset since then.
        /// </summary>
        readonly Rectangle initialOwnerBounds;
        readonly Rectangle initialAnchorBounds;
        readonly Timer recycleTimer;
        /// <summary>
        /// Holds the last recycle-bin state seen. Build passes it to every tile, and the timer
        /// compares against it so a rebuild happens only on a change.
        /// </summary>
        bool recycleBinFull;
        public SubgridModel Subgrid{get;private set;}
        public SubgridPopupForm(LauncherForm launcher,GadgetSettings settings,SubgridModel subgrid,Rectangle anchorBounds)
        {
            this.launcher=launcher;this.settings=settings;Subgrid=subgrid;
            initialOwnerBounds=launcher.Bounds;initialAnchorBounds=anchorBounds;
            Text=string.IsNullOrWhiteSpace(subgrid.Title)?"Subgrid":subgrid.Title;
            FormBorderStyle=FormBorderStyle.None;ShowInTaskbar=false;
            // With BackgroundOnlyTransparency the popup is fully opaque; otherwise the whole
            // window is 80% opaque.
            StartPosition=FormStartPosition.Manual;Opacity=settings.BackgroundOnlyTransparency?1:.80;
            BackColor=Color.FromArgb(14,16,15);ForeColor=Color.WhiteSmoke;
            Font=new Font("Segoe UI",8f);
            // Read before Build, which needs it for every tile.
            recycleBinFull=ShellTools.RecycleBinHasItems();
            Build();
            // Runs after Build because placement uses the Size that Build sets.
            RepositionFromOwner();
            recycleTimer=new Timer{Interval=2000};
            recycleTimer.Tick+=(s,e)=>{
                // Skips the shell query when no tile shows the recycle bin.
                if(!Subgrid.Tiles.Any(tile=>tile.RecycleBin!=null)){return;}
                bool full=ShellTools.RecycleBinHasItems();
                if(full==recycleBinFull){return;}
                recycleBinFull=full;Build();RepositionFromOwner();
            };
            recycleTimer.Start();
            // Stops and disposes the timer with the form, so no tick can rebuild a closed popup.
            FormClosed+=(s,e)=>{recycleTimer.Stop();recycleTimer.Dispose();};
        }
        void Build()
        {
            SuspendLayout();
            // Children are disposed rather than just removed, because every rebuild creates new
            // controls and fonts. ToArray takes a copy because disposing a child removes it from
            // the collection being enumerated.
            foreach(Control child in Controls.Cast<Control>().ToArray()){child.Dispose();}
            Controls.Clear();
            // Columns and rows are clamped to 1..16 and tile size to 72..128, so out-of-range
            // settings still give a usable grid.
            int columns=Math.Max(1,Math.Min(16,Subgrid.Columns));
            int rows=Math.Max(1,Math.Min(16,Subgrid.Rows));
            int tileSize=Math.Max(72,Math.Min(128,settings.TileSize));
            // For example, 4 columns of 96 px with a gap of 6 give 4*96+3*6=402 px.
            int contentWidth=columns*tileSize+(columns-1)*settings.Gap;
            int contentHeight=rows*tileSize+(rows-1)*settings.Gap;
            Rectangle workingArea=Screen.FromRectangle(initialAnchorBounds).WorkingArea;
            // Width is at least 160 and at most the work area minus 24; wider content scrolls
            // inside the panel.
            int popupWidth=Math.Max(160,Math.Min(contentWidth,workingArea.Width-24));
            // Height leaves 64 px of the work area free but never drops below one tile. The screen
            // used is the one under the initial anchor.
            int scrollHeight=Math.Min(contentHeight,Math.Max(tileSize,workingArea.Height-64));
            // The extra 30 pixels hold the 24-px title bar plus a 6-px strip above the panel at
            // y=30.
            ClientSize=new Size(popupWidth,scrollHeight+30);
            var title=new Panel{Name="SubgridTitleBar",Location=Point.Empty,Size=new Size(popupWidth,24),BackColor=Color.FromArgb(20,22,21)};
            title.Controls.Add(new Label{Text=string.IsNullOrWhiteSpace(Subgrid.Title)?Localization.Pick(settings,"UNTERGRID","SUBGRID"):Subgrid.Title,Location=new Point(8,4),Size=new Size(popupWidth-90,17),AutoEllipsis=true,ForeColor=Color.FromArgb(242,242,238),Font=new Font("Segoe UI",8f,FontStyle.Bold)});
            var configure=new Label{Text="CFG",Location=new Point(popupWidth-70,4),Size=new Size(42,16),TextAlign=ContentAlignment.MiddleRight,ForeColor=Color.FromArgb(190,193,188),Font=new Font("Segoe UI",7f,FontStyle.Bold),Cursor=Cursors.Default};
            configure.Click+=(s,e)=>launcher.ConfigureFromSubgrid();
            title.Controls.Add(configure);
            var close=new Label{Text="×",Location=new Point(popupWidth-24,2),Size=new Size(20,18),TextAlign=ContentAlignment.MiddleCenter,ForeColor=Color.FromArgb(180,184,180),Font=new Font("Segoe UI",10f,FontStyle.Bold),Cursor=Cursors.Default};
            close.Click+=(s,e)=>Close();
            title.Controls.Add(close);
            Controls.Add(title);
            var panel=new Panel{Name="SubgridPanel",Location=new Point(0,30),Size=new Size(popupWidth,scrollHeight),BackColor=BackColor,AutoScroll=true};
            // Setting the full content size here makes the panel scroll whenever the popup was
            // capped smaller than its content.
            panel.AutoScrollMinSize=new Size(contentWidth,contentHeight);
            Controls.Add(panel);
            int count=columns*rows;
            // Pads Subgrid.Tiles itself with default tiles until it fills the grid. Tiles beyond
            // the grid are kept in the list but not shown.
            while(Subgrid.Tiles.Count<count) {Subgrid.Tiles.Add(new SubgridTileModel{Label="KACHEL "+(Subgrid.Tiles.Count+1)});}
            for(int i=0;i<count;i++)
            {
                // A per-iteration copy, so each drop handler gets its own index.
                int index=i;
                SubgridTileModel model=Subgrid.Tiles[i];
                // Tiles are laid out row by row: with 4 columns, tile 5 sits in column 1 of row 1.
                var tile=new GadgetTile(model.ToTileModel(),i,tileSize,recycleBinFull,false)
                {Location=new Point((i%columns)*(tileSize+settings.Gap),(i/columns)*(tileSize+settings.Gap)),AllowDrop=true};
                // The finally block makes the optional close run even when launching throws.
                tile.Click+=(s,e)=>{try{launcher.LaunchSubgridTile(model,tile,this);}finally{CloseAfterTileClick();}};
                tile.DragEnter+=(sender,e)=>{
                    string path=DroppedPath(e.Data);
                    // Existing .png or .ico files are offered as icons with Copy; any other path
                    // is offered as a launch target with Link.
                    e.Effect=path==null?DragDropEffects.None:(IsIcon(path)?DragDropEffects.Copy:DragDropEffects.Link);
                    tile.SetDropHighlight(path!=null);
                };
                tile.DragLeave+=(s,e)=>tile.SetDropHighlight(false);
                tile.DragDrop+=(sender,e)=>{
                    tile.SetDropHighlight(false);
                    string path=DroppedPath(e.Data);
                    if(path==null){return;}
                    bool changed=IsIcon(path)?launcher.AssignSubgridIcon(Subgrid,index,path):launcher.AssignSubgridTarget(Subgrid,index,path);
                    // Rebuilds only when the launcher reports a change, then re-places the popup
                    // in case its size changed.
                    if(changed){Build();RepositionFromOwner();}
                };
                panel.Controls.Add(tile);
            }
            ResumeLayout(false);
        }
        void CloseAfterTileClick()
        {
            // Closes only when the setting asks for it and the form is not already being torn
            // down.
            if(!settings.CloseSubgridOnTileClick||IsDisposed||Disposing){return;}
            Hide();
            Close();
        }
        public void RepositionFromOwner()
        {
            if(IsDisposed||launcher.IsDisposed){return;}
            // For example, a launcher moved from x=100 to x=160 shifts the anchor 60 px to the
            // right.
            int deltaX=launcher.Left-initialOwnerBounds.Left;
            int deltaY=launcher.Top-initialOwnerBounds.Top;
            Rectangle anchorBounds=new Rectangle(initialAnchorBounds.X+deltaX,initialAnchorBounds.Y+deltaY,initialAnchorBounds.Width,initialAnchorBounds.Height);
            Rectangle area=Screen.FromRectangle(anchorBounds).WorkingArea;
            // Passes the launcher's current bounds as the occupied area, so the popup avoids
            // covering the launcher.
            Location=ChoosePopupLocation(anchorBounds,Size,area,8,launcher.Bounds,settings.DockEdge);
        }
        internal static Point ChoosePopupLocation(Rectangle anchor,Size popupSize,Rectangle area,int gap,Rectangle occupied=default(Rectangle),string dockEdge=null)
        {
            // An owner docked at a screen edge must not be covered:
            // anchor the popup outside that exact edge first.
            if(!occupied.IsEmpty)
            {
                // A null dockEdge becomes empty, matches no edge and falls through to the generic
                // candidates.
                string edge=(dockEdge??"").Trim();
                if(edge.Equals("Top",StringComparison.OrdinalIgnoreCase))
                {
                    // Docked at Top: the popup is centred under the anchor just below the whole
                    // launcher and clamped horizontally. It is used only if it also fits
                    // vertically.
                    var below=new Point(anchor.Left+(anchor.Width-popupSize.Width)/2,occupied.Bottom+gap);
                    below.X=Math.Max(area.Left,Math.Min(below.X,area.Right-popupSize.Width));
                    if(area.Contains(new Rectangle(below,popupSize))){return below;}
                }
                else if(edge.Equals("Bottom",StringComparison.OrdinalIgnoreCase))
                {
                    // Docked at Bottom: same as Top, but the popup sits just above the launcher.
                    var above=new Point(anchor.Left+(anchor.Width-popupSize.Width)/2,occupied.Top-popupSize.Height-gap);
                    above.X=Math.Max(area.Left,Math.Min(above.X,area.Right-popupSize.Width));
                    if(area.Contains(new Rectangle(above,popupSize))){return above;}
                }
                else if(edge.Equals("Left",StringComparison.OrdinalIgnoreCase))
                {
                    // Docked at Left: the popup sits to the right of the launcher, centred on the
                    // anchor vertically, and is clamped top to bottom.
                    var right=new Point(occupied.Right+gap,anchor.Top+(anchor.Height-popupSize.Height)/2);
                    right.Y=Math.Max(area.Top,Math.Min(right.Y,area.Bottom-popupSize.Height));
                    if(area.Contains(new Rectangle(right,popupSize))){return right;}
                }
                else if(edge.Equals("Right",StringComparison.OrdinalIgnoreCase))
                {
                    // Docked at Right: the popup sits to the left of the launcher, centred on the
                    // anchor vertically, and is clamped top to bottom.
                    var left=new Point(occupied.Left-popupSize.Width-gap,anchor.Top+(anchor.Height-popupSize.Height)/2);
                    left.Y=Math.Max(area.Top,Math.Min(left.Y,area.Bottom-popupSize.Height));
                    if(area.Contains(new Rectangle(left,popupSize))){return left;}
                }
            }
            // Fallback order is right of the anchor, left, below, then above. The first candidate
            // fully inside the area and clear of the launcher wins.
            Point[] candidates={new Point(anchor.Right+gap,anchor.Top),new Point(anchor.Left-popupSize.Width-gap,anchor.Top),
                new Point(anchor.Left,anchor.Bottom+gap),new Point(anchor.Left,anchor.Top-popupSize.Height-gap)};
            foreach(var candidate in candidates){
                var rectangle=new Rectangle(candidate,popupSize);
                if(area.Contains(rectangle)&&(occupied.IsEmpty||!rectangle.IntersectsWith(occupied))){return candidate;}
            }
            // If none fits, each candidate is clamped into the area. Candidates not overlapping
            // the launcher come first, then the one with the most visible area. OrderBy is stable,
            // so ties keep the order above.
            return candidates.Select(candidate=>LauncherForm.ClampLocationToWorkingArea(candidate,popupSize,area))
                .OrderBy(candidate=>!occupied.IsEmpty&&new Rectangle(candidate,popupSize).IntersectsWith(occupied)?1:0)
                .ThenByDescending(candidate=>VisibleArea(new Rectangle(candidate,popupSize),area)).First();
        }
        static int VisibleArea(Rectangle window,Rectangle area)
        {
            // A disjoint pair gives an empty intersection, so the area is 0.
            var visible=Rectangle.Intersect(window,area);
            return Math.Max(0,visible.Width)*Math.Max(0,visible.Height);
        }

        static string DroppedPath(IDataObject data)
        {
            // Only file drops count, and with several files only the first one is used.
            if(data==null||!data.GetDataPresent(DataFormats.FileDrop)){return null;}
            var paths=data.GetData(DataFormats.FileDrop) as string[];
            return paths!=null&&paths.Length>0?paths[0]:null;
        }
        /// <summary>
        /// A path counts as an icon only if it is an existing file ending in .png or .ico, in any
        /// letter case; folders and missing paths become targets.
        /// </summary>
        static bool IsIcon(string path){string extension=Path.GetExtension(path);return File.Exists(path)&&(string.Equals(extension,".png",StringComparison.OrdinalIgnoreCase)||string.Equals(extension,".ico",StringComparison.OrdinalIgnoreCase));}
    }
}

/*
 * Provides the Windows shell services behind the dock's tiles: resolving shortcut and command
 * targets, telling whether an application is already running, bringing its window forward, loading
 * or drawing tile icons, saving them as PNG files, querying and emptying the recycle bin, and
 * launching tiles. Launch is the main path: it plays a macro tile, or it first tries to activate a
 * running copy of the target, then starts a file, then opens a folder. Icons pass from LoadImage
 * or a drawn fallback through RenderIcon, which crops transparent margins and centres the image,
 * and the StoreIcon methods save the result under the settings base folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace QuickStartGadget {
internal static class ShellTools {
 /// <summary>
 /// Process names are stored with this prefix in the set from RunningApplicationKeys, and
 /// IsApplicationRunning adds the same prefix when it looks a name up.
 /// </summary>
 const string RunningNamePrefix="name:";
 /// <summary>
 /// Show command passed to ShowWindowAsync so that a minimized window is restored before it is
 /// raised.
 /// </summary>
 const int ShowRestore=9;
 [DllImport("shell32.dll",CharSet=CharSet.Auto)] static extern IntPtr SHGetFileInfo(string path,uint attributes,out SHFILEINFO info,uint size,uint flags);
 [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Auto)]
 struct SHFILEINFO { public IntPtr hIcon; public int iIcon; public uint dwAttributes; [MarshalAs(UnmanagedType.ByValTStr,SizeConst=260)] public string szDisplayName; [MarshalAs(UnmanagedType.ByValTStr,SizeConst=80)] public string szTypeName; }
 [DllImport("user32.dll")] static extern bool DestroyIcon(IntPtr handle);
 delegate bool EnumWindowsCallback(IntPtr window,IntPtr state);
 [DllImport("user32.dll")] static extern bool EnumWindows(EnumWindowsCallback callback,IntPtr state);
 [DllImport("user32.dll")] static extern bool IsWindowVisible(IntPtr window);
 [DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr window,out uint processId);
 [DllImport("user32.dll")] static extern bool ShowWindowAsync(IntPtr window,int command);
 [DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr window);
 [DllImport("user32.dll")] static extern bool BringWindowToTop(IntPtr window);
 [DllImport("shell32.dll",CharSet=CharSet.Unicode)] static extern int SHQueryRecycleBin(string rootPath,ref SHQUERYRBINFO info);
 [StructLayout(LayoutKind.Sequential,Pack=8)]
 struct SHQUERYRBINFO { public int cbSize; public long i64Size; public long i64NumItems; }
 [DllImport("shell32.dll",CharSet=CharSet.Unicode)] static extern int SHEmptyRecycleBin(IntPtr owner,string rootPath,uint flags);

 /// <summary>
 /// Returns the input unchanged for any path without a .lnk extension, for a shortcut with an empty
 /// target, and on any COM or reflection failure. The shell object is reached by late binding
 /// through its ProgID, so no interop assembly is needed. The finally block releases both COM
 /// objects on every path.
 /// </summary>
 public static string ResolveShortcut(string path) {
  if(!string.Equals(Path.GetExtension(path),".lnk",StringComparison.OrdinalIgnoreCase)) return path;
  object shell=null,shortcut=null;
  try {
   Type type=Type.GetTypeFromProgID("WScript.Shell");
   shell=Activator.CreateInstance(type);
   shortcut=type.InvokeMember("CreateShortcut",BindingFlags.InvokeMethod,null,shell,new object[]{path});
   string target=Convert.ToString(shortcut.GetType().InvokeMember("TargetPath",BindingFlags.GetProperty,null,shortcut,null));
   return string.IsNullOrWhiteSpace(target)?path:target;
  } catch { return path; }
  finally {
   if(shortcut!=null && Marshal.IsComObject(shortcut)) Marshal.FinalReleaseComObject(shortcut);
   if(shell!=null && Marshal.IsComObject(shell)) Marshal.FinalReleaseComObject(shell);
  }
 }

 /// <summary>
 /// Builds a case-insensitive set of prefixed process names such as "name:app". Each Process object
 /// is disposed as soon as its name has been read.
 /// </summary>
 internal static HashSet<string> RunningApplicationKeys() {
  HashSet<string> keys=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
  foreach(Process process in Process.GetProcesses()) {
   try {
    if(!string.IsNullOrWhiteSpace(process.ProcessName)) keys.Add(RunningNamePrefix+process.ProcessName);
   } catch(InvalidOperationException) {
    // A process that ended after GetProcesses has no name any more and is skipped.
   } finally { process.Dispose(); }
  }
  return keys;
 }

 /// <summary>
 /// Works only by name: the target is resolved to an .exe or .com path, and the file name without
 /// its extension is looked up. Two different executables that share a file name therefore count as
 /// the same running application.
 /// </summary>
 internal static bool IsApplicationRunning(string target,ISet<string> runningKeys) {
  if(runningKeys==null) return false;
  string executable=ResolveApplicationTarget(target);
  if(string.IsNullOrWhiteSpace(executable)) return false;
  string name=Path.GetFileNameWithoutExtension(executable);
  return !string.IsNullOrWhiteSpace(name) && runningKeys.Contains(RunningNamePrefix+name);
 }

 /// <summary>
 /// Expands environment variables and, if the text opens with a quote, keeps only the part inside
 /// the first quote pair. For example, "%ProgramFiles%\App\app.exe" /x becomes the expanded path
 /// ending in app.exe. Unquoted text that carries arguments keeps them, so its extension is not
 /// .exe and the method returns null. Shortcuts are followed, and the method returns null for
 /// anything that is not .exe or .com.
 /// </summary>
 internal static string ResolveApplicationTarget(string target) {
  if(string.IsNullOrWhiteSpace(target)) return null;
  string executable=Environment.ExpandEnvironmentVariables(target.Trim());
  if(executable.Length>1 && executable[0]=='"') {
   int end=executable.IndexOf('"',1);
   if(end>1) executable=executable.Substring(1,end-1);
  }
  executable=ResolveShortcut(executable);
  string extension=Path.GetExtension(executable);
  return string.Equals(extension,".exe",StringComparison.OrdinalIgnoreCase) || string.Equals(extension,".com",StringComparison.OrdinalIgnoreCase)
   ? executable : null;
 }

 /// <summary>
 /// When the resolved target is rooted and the process path is known, the full paths are compared.
 /// If that comparison throws, or the path is missing, the method falls back to comparing the
 /// target's file name with the process name.
 /// </summary>
 internal static bool ApplicationTargetMatchesProcess(string target,string processExecutable,string processName) {
  string executable=ResolveApplicationTarget(target);
  if(string.IsNullOrWhiteSpace(executable)) return false;
  try {
   if(Path.IsPathRooted(executable) && !string.IsNullOrWhiteSpace(processExecutable))
    return string.Equals(Path.GetFullPath(executable),Path.GetFullPath(processExecutable),StringComparison.OrdinalIgnoreCase);
  } catch { }
  return string.Equals(Path.GetFileNameWithoutExtension(executable),processName,StringComparison.OrdinalIgnoreCase);
 }

 /// <summary>
 /// Returns true when a matching process exists, even if none of them has a visible window to
 /// raise. Launch therefore does not start a second instance in that case. The loop returns on the
 /// first process whose window can be raised.
 /// </summary>
 internal static bool ActivateRunningApplication(string target) {
  string executable=ResolveApplicationTarget(target);
  if(string.IsNullOrWhiteSpace(executable)) return false;
  bool found=false;
  string processName=Path.GetFileNameWithoutExtension(executable);
  if(string.IsNullOrWhiteSpace(processName)) return false;
  foreach(Process process in Process.GetProcessesByName(processName)) {
   try {
    string processExecutable=null;
    try {
     // Reading MainModule can throw for processes of another bitness or with higher rights. The
     // inner catch leaves the path null, so the match falls back to the process name.
     processExecutable=process.MainModule==null?null:process.MainModule.FileName;
    } catch { }
    if(!ApplicationTargetMatchesProcess(executable,processExecutable,process.ProcessName)) continue;
    found=true;
    // Refresh clears the cached properties so that MainWindowHandle is read again from the current
    // process state.
    process.Refresh();
    IntPtr window=process.MainWindowHandle;
    if(window==IntPtr.Zero) window=FindVisibleWindow(process.Id);
    if(window==IntPtr.Zero) continue;
    // The window is restored, placed at the top and given focus, in that order, so that a
    // minimized window comes back before it takes the foreground.
    ShowWindowAsync(window,ShowRestore);
    BringWindowToTop(window);
    SetForegroundWindow(window);
    return true;
   } catch {
   } finally { process.Dispose(); }
  }
  return found;
 }

 /// <summary>
 /// Returns the first visible top-level window that belongs to the process, or IntPtr.Zero if there
 /// is none. The callback returns false to stop enumeration once a window is found. The anonymous
 /// delegate stays alive because EnumWindows runs synchronously.
 /// </summary>
 static IntPtr FindVisibleWindow(int processId) {
  IntPtr found=IntPtr.Zero;
  EnumWindows(delegate(IntPtr window,IntPtr state) {
   uint windowProcess;
   GetWindowThreadProcessId(window,out windowProcess);
   if((int)windowProcess!=processId || !IsWindowVisible(window)) return true;
   found=window;
   return false;
  },IntPtr.Zero);
  return found;
 }

 /// <summary>
 /// Relative sources are resolved under SettingsStore.BaseFolder. An .ico file is read at a
 /// requested size of 128 pixels. Executables, shortcuts and folders use the shell icon. Other
 /// files are copied into a new Bitmap so the file is not kept locked once loading ends. Any
 /// exception falls back to the shell icon of the same path.
 /// </summary>
 public static Image LoadImage(string source) {
  if(string.IsNullOrWhiteSpace(source)) return null;
  string path=Path.IsPathRooted(source)?source:Path.Combine(SettingsStore.BaseFolder,source);
  try {
   string ext=Path.GetExtension(path).ToLowerInvariant();
   if(ext==".ico") { using(Icon icon=new Icon(path,new Size(128,128))) return icon.ToBitmap(); }
   if(ext==".exe" || ext==".lnk" || Directory.Exists(path)) return ShellIcon(path);
   using(Image loaded=Image.FromFile(path)) return new Bitmap(loaded);
  } catch { return ShellIcon(path); }
 }
 /// <summary>
 /// The handle from SHGetFileInfo is owned by the caller, so the icon is cloned into a managed copy
 /// before DestroyIcon frees the handle in the finally block.
 /// </summary>
 public static Image ShellIcon(string path) {
  if(string.IsNullOrWhiteSpace(path)) return null;
  SHFILEINFO info;
  IntPtr result=SHGetFileInfo(ResolveShortcut(path),0,out info,(uint)Marshal.SizeOf(typeof(SHFILEINFO)),0x000000100);
  if(result==IntPtr.Zero || info.hIcon==IntPtr.Zero) return null;
  try { using(Icon icon=(Icon)Icon.FromHandle(info.hIcon).Clone()) return icon.ToBitmap(); }
  finally { DestroyIcon(info.hIcon); }
 }
 public static Bitmap Render72(string iconSource,string target,int index) { return RenderIcon(iconSource,target,index,72); }
 /// <summary>
 /// Drawn on a 16-unit grid scaled by size/16. The size is at least 16, and the pen is at least 2
 /// pixels wide.
 /// </summary>
 public static Bitmap RenderMacroIcon(int size) {
  size=Math.Max(16,size);
  Bitmap bitmap=new Bitmap(size,size,PixelFormat.Format32bppArgb);
  using(Graphics g=Graphics.FromImage(bitmap)) using(Pen pen=new Pen(Color.FromArgb(215,238,88),Math.Max(2f,size/28f))) using(SolidBrush brush=new SolidBrush(Color.FromArgb(215,238,88))) {
   g.Clear(Color.Transparent); g.SmoothingMode=SmoothingMode.AntiAlias;
   float s=size/16f;
   RectangleF body=new RectangleF(1*s,3.3f*s,14*s,9.4f*s);
   g.DrawRectangle(pen,body.X,body.Y,body.Width,body.Height);
   // Draws three rows of six small key rectangles spaced 2 grid units apart, starting at (2, 4.5).
   for(int row=0;row<3;row++) for(int col=0;col<6;col++) g.FillRectangle(brush,s*(2+col*2),s*(4.5f+row*2),1.2f*s,1f*s);
   g.FillRectangle(brush,s*4,s*10.5f,8*s,1*s);
  }
  return bitmap;
 }
 public static Bitmap RenderNoteIcon(int size) {
  size=Math.Max(16,size);
  Bitmap bitmap=new Bitmap(size,size,PixelFormat.Format32bppArgb);
  using(Graphics g=Graphics.FromImage(bitmap)) using(SolidBrush paper=new SolidBrush(Color.FromArgb(242,224,121))) using(SolidBrush fold=new SolidBrush(Color.FromArgb(215,238,88))) using(Pen pen=new Pen(Color.FromArgb(215,238,88),Math.Max(2f,size/28f))) using(Pen line=new Pen(Color.FromArgb(92,92,78),Math.Max(1f,size/52f))) {
   g.Clear(Color.Transparent); g.SmoothingMode=SmoothingMode.AntiAlias;
   float s=size/16f;
   // Five points trace a page whose top-right corner is cut off. The triangle filled below shades
   // that cut as the fold.
   PointF[] points={new PointF(3*s,2*s),new PointF(11*s,2*s),new PointF(13*s,4*s),new PointF(13*s,14*s),new PointF(3*s,14*s)};
   g.FillPolygon(paper,points); g.DrawPolygon(pen,points);
   g.FillPolygon(fold,new PointF[]{new PointF(11*s,2*s),new PointF(11*s,4*s),new PointF(13*s,4*s)});
   for(int i=0;i<4;i++) g.DrawLine(line,s*4.4f,s*(6+i*1.8f),s*11.5f,s*(6+i*1.8f));
  }
  return bitmap;
 }
 /// <summary>
 /// Passing a null root queries the bins of all drives. A negative HRESULT counts as empty.
 /// </summary>
 public static bool RecycleBinHasItems() { SHQUERYRBINFO info=new SHQUERYRBINFO(); info.cbSize=Marshal.SizeOf(typeof(SHQUERYRBINFO)); return SHQueryRecycleBin(null,ref info)>=0 && info.i64NumItems>0; }
 public static bool EmptyRecycleBin(IWin32Window owner) { IntPtr handle=owner==null?IntPtr.Zero:owner.Handle; return SHEmptyRecycleBin(handle,null,0x00000007)>=0; }
 public static Bitmap RenderRecycleBinIcon(string source,bool full,int size) {
  // When a custom source is given, the full or empty state only picks the fallback colour index (1
  // or 0) for RenderIcon. Otherwise a bin is drawn, in a different colour and with paper inside
  // when it is full.
  if(!string.IsNullOrWhiteSpace(source)) return RenderIcon(source,"",full?1:0,size);
  size=Math.Max(16,size);
  Bitmap bitmap=new Bitmap(size,size,PixelFormat.Format32bppArgb);
  using(Graphics g=Graphics.FromImage(bitmap)) using(Pen pen=new Pen(full?Color.FromArgb(255,145,173):Color.FromArgb(215,238,88),Math.Max(2f,size/24f))) using(SolidBrush brush=new SolidBrush(full?Color.FromArgb(95,255,145,173):Color.FromArgb(32,215,238,88))) {
   g.Clear(Color.Transparent); g.SmoothingMode=SmoothingMode.AntiAlias;
   float s=size/16f;
   RectangleF bin=new RectangleF(4*s,4.3f*s,8*s,9.2f*s);
   g.FillRectangle(brush,bin); g.DrawRectangle(pen,bin.X,bin.Y,bin.Width,bin.Height);
   g.DrawLine(pen,3*s,3.5f*s,13*s,3.5f*s); g.DrawLine(pen,6*s,2.3f*s,10*s,2.3f*s);
   g.DrawLine(pen,6.2f*s,5.8f*s,6.2f*s,12*s); g.DrawLine(pen,9.8f*s,5.8f*s,9.8f*s,12*s);
   if(full) using(SolidBrush paper=new SolidBrush(Color.FromArgb(242,242,238))) { g.FillRectangle(paper,5.1f*s,5*s,2.2f*s,3*s); g.FillRectangle(paper,8.4f*s,6*s,2.4f*s,3.2f*s); }
  }
  return bitmap;
 }
 /// <summary>
 /// The source is tried first, then the target's own icon, then a coloured DefaultIcon, so the
 /// result is never null. The visible part is scaled to fit size-2 pixels and centred. For example,
 /// with size 72 and a 200x100 crop, the scale is 70/200 = 0.35, giving 70x35 drawn at (1,18).
 /// </summary>
 public static Bitmap RenderIcon(string iconSource,string target,int index,int size) {
  Image source=LoadImage(iconSource); if(source==null) source=LoadImage(target); if(source==null) source=DefaultIcon(index,size);
  try {
   size=Math.Max(16,size); Bitmap output=new Bitmap(size,size,PixelFormat.Format32bppArgb);
   using(Graphics g=Graphics.FromImage(output)) { g.Clear(Color.Transparent); g.InterpolationMode=InterpolationMode.HighQualityBicubic; g.SmoothingMode=SmoothingMode.HighQuality; g.PixelOffsetMode=PixelOffsetMode.HighQuality;
    Rectangle crop=VisibleBounds(source); float maximum=Math.Max(1,size-2); float scale=Math.Min(maximum/crop.Width,maximum/crop.Height);
    int width=Math.Max(1,(int)Math.Round(crop.Width*scale)), height=Math.Max(1,(int)Math.Round(crop.Height*scale));
    Rectangle destination=new Rectangle((size-width)/2,(size-height)/2,width,height); g.DrawImage(source,destination,crop,GraphicsUnit.Pixel);
   } return output;
  } finally { source.Dispose(); }
 }
 /// <summary>
 /// Finds the box of pixels with alpha above 8 on a copy scaled down to at most 512x512, then maps
 /// it back to the source. For a 1024x256 source, the copy is 512x256 with xScale 2. Opaque columns
 /// 100 to 199 then map to source x 200 to 400. A fully transparent image returns its whole bounds.
 /// </summary>
 private static Rectangle VisibleBounds(Image source) {
  int analysisWidth=Math.Max(1,Math.Min(512,source.Width)), analysisHeight=Math.Max(1,Math.Min(512,source.Height));
  int left=analysisWidth,top=analysisHeight,right=-1,bottom=-1;
  using(Bitmap analysis=new Bitmap(analysisWidth,analysisHeight,PixelFormat.Format32bppArgb)) {
   using(Graphics analysisGraphics=Graphics.FromImage(analysis)) {
    analysisGraphics.Clear(Color.Transparent); analysisGraphics.InterpolationMode=InterpolationMode.HighQualityBicubic;
    analysisGraphics.DrawImage(source,new Rectangle(0,0,analysisWidth,analysisHeight));
   }
   for(int y=0;y<analysisHeight;y++) for(int x=0;x<analysisWidth;x++) if(analysis.GetPixel(x,y).A>8) {
    if(x<left) left=x; if(x>right) right=x; if(y<top) top=y; if(y>bottom) bottom=y;
   }
   if(right<left || bottom<top) return new Rectangle(0,0,source.Width,source.Height);
   float xScale=(float)source.Width/analysisWidth, yScale=(float)source.Height/analysisHeight;
   int sourceLeft=Math.Max(0,(int)Math.Floor(left*xScale)), sourceTop=Math.Max(0,(int)Math.Floor(top*yScale));
   int sourceRight=Math.Min(source.Width,(int)Math.Ceiling((right+1)*xScale)), sourceBottom=Math.Min(source.Height,(int)Math.Ceiling((bottom+1)*yScale));
   return new Rectangle(sourceLeft,sourceTop,Math.Max(1,sourceRight-sourceLeft),Math.Max(1,sourceBottom-sourceTop));
  }
 }
 /// <summary>
 /// Index 0 gives the file stem "tile01". The same index selects the DefaultIcon colour.
 /// </summary>
 public static string StoreIcon(string source,string target,int index) { return StoreIconCore(source,target,"tile"+(index+1).ToString("00"),index); }
 /// <summary>
 /// Clearing the sign bit keeps the hash-derived colour index non-negative for the modulo in
 /// DefaultIcon.
 /// </summary>
 public static string StoreIcon(string source,string target,string fileStem) { string safeStem=string.IsNullOrWhiteSpace(fileStem)?"tile":fileStem; return StoreIconCore(source,target,safeStem,safeStem.GetHashCode()&int.MaxValue); }
 /// <summary>
 /// The GUID suffix gives each call its own file, but the colour index still comes from the plain
 /// stem.
 /// </summary>
 public static string StoreUniqueIcon(string source,string target,string fileStem) { string safeStem=string.IsNullOrWhiteSpace(fileStem)?"tile":fileStem; string uniqueStem=safeStem+"-"+Guid.NewGuid().ToString("N"); return StoreIconCore(source,target,uniqueStem,safeStem.GetHashCode()&int.MaxValue); }
 /// <summary>
 /// Icons are rendered at 128 pixels into Data\Icons under the base folder. Invalid file-name
 /// characters become underscores, and an existing file of the same name is overwritten. The return
 /// value is a relative path, which LoadImage later resolves against the base folder.
 /// </summary>
 private static string StoreIconCore(string source,string target,string fileStem,int iconIndex) {
  string folder=Path.Combine(SettingsStore.BaseFolder,"Data","Icons"); Directory.CreateDirectory(folder);
  string stem=string.IsNullOrWhiteSpace(fileStem)?"tile":fileStem; foreach(char bad in Path.GetInvalidFileNameChars()) stem=stem.Replace(bad,'_');
  string path=Path.Combine(folder,stem+".png");
  using(Bitmap bitmap=RenderIcon(source,target,iconIndex,128)) bitmap.Save(path,ImageFormat.Png);
  return Path.Combine("Data","Icons",Path.GetFileName(path));
 }
 /// <summary>
 /// Saves an already drawn bitmap using the same folder and name rules as StoreIconCore. It returns
 /// an empty string when there is no bitmap, and it does not dispose the bitmap.
 /// </summary>
 public static string StoreRenderedIcon(Bitmap bitmap,string fileStem) {
  if(bitmap==null) return "";
  string folder=Path.Combine(SettingsStore.BaseFolder,"Data","Icons"); Directory.CreateDirectory(folder);
  string stem=string.IsNullOrWhiteSpace(fileStem)?"tile":fileStem; foreach(char bad in Path.GetInvalidFileNameChars()) stem=stem.Replace(bad,'_');
  string path=Path.Combine(folder,stem+".png"); bitmap.Save(path,ImageFormat.Png);
  return Path.Combine("Data","Icons",Path.GetFileName(path));
 }
 /// <summary>
 /// Tries the steps in order: a macro, a running instance, an existing file started through the
 /// shell, then a folder. A shortcut to a folder opens the resolved folder, while any other
 /// existing file starts from its raw path. A missing target shows a localized warning, and any
 /// exception is shown as a message instead of propagating.
 /// </summary>
 public static void Launch(TileModel tile,GadgetSettings settings,IWin32Window owner) {
  if(tile.Macro!=null) { KeyboardMacroRunner.Play(tile.Macro,settings); return; }
  string rawTarget=Environment.ExpandEnvironmentVariables(tile.Target??""); string target=ResolveShortcut(rawTarget);
  try {
   if(ActivateRunningApplication(rawTarget)) return;
   if(File.Exists(rawTarget) && !Directory.Exists(target)) { Start(rawTarget,""); return; }
   string folder=Directory.Exists(target)?target:rawTarget;
   if(!Directory.Exists(folder)) { MessageBox.Show(owner,Localization.Pick(settings,"Das Ziel wurde nicht gefunden:","The target was not found:")+"\r\n\r\n"+rawTarget,"FlickDock",MessageBoxButtons.OK,MessageBoxIcon.Warning); return; }
   Start(folder,"");
  } catch(Exception ex) { MessageBox.Show(owner,ex.Message,"FlickDock",MessageBoxButtons.OK,MessageBoxIcon.Warning); }
 }
 /// <summary>
 /// UseShellExecute lets folders, shortcuts and documents open with their associated handler.
 /// </summary>
 static void Start(string file,string arguments) { Process.Start(new ProcessStartInfo { FileName=file,Arguments=arguments,UseShellExecute=true }); }
 /// <summary>
 /// The colour cycles through seven entries by index, so index 7 reuses the first colour. Shapes
 /// are laid out on a 72-unit grid scaled to the size.
 /// </summary>
 static Bitmap DefaultIcon(int index,int size) {
  Color[] colors={Color.FromArgb(255,203,107),Color.FromArgb(119,215,200),Color.FromArgb(154,184,255),Color.FromArgb(255,145,173),Color.FromArgb(196,168,255),Color.FromArgb(142,216,255),Color.FromArgb(215,238,88)};
  Bitmap bitmap=new Bitmap(size,size); using(Graphics g=Graphics.FromImage(bitmap)) using(SolidBrush brush=new SolidBrush(colors[index%colors.Length])) { g.Clear(Color.Transparent); g.SmoothingMode=SmoothingMode.AntiAlias; float scale=size/72f; PointF[] points={new PointF(10*scale,24*scale),new PointF(29*scale,24*scale),new PointF(35*scale,30*scale),new PointF(62*scale,30*scale),new PointF(62*scale,58*scale),new PointF(10*scale,58*scale)}; g.FillPolygon(brush,points); }
  return bitmap;
 }
}
internal static class KeyboardMacroRunner {
 /// <summary>
 /// Nothing happens for a missing macro or an empty script. The form receives a clone, so edits to
 /// the tile's macro during playback do not affect it. The form is shown without blocking, and Play
 /// returns at once.
 /// </summary>
 public static void Play(KeyboardMacroModel macro,GadgetSettings settings) {
  if(macro==null || string.IsNullOrEmpty(macro.Script)) return;
  MacroPlaybackForm form=new MacroPlaybackForm(macro.Clone(),Localization.English(settings));
  form.Show();
 }
}
}

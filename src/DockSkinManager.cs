/*
 * Copies a skin from an image file, a folder or a ZIP archive into its own new subfolder of
 * Data\Skins under SettingsStore.BaseFolder, and returns that folder as a path relative to the
 * base folder. ResolveBackground later turns such a relative path back into a folder, checks that
 * it still lies inside the skins root, and picks one image for a dock edge through a chain of
 * name-based fallbacks. DrawNineSlice paints the chosen image so its corners keep their size while
 * the edges and center stretch. Imports copy only image and .ini files, capped in count and total
 * bytes, and each output path must stay inside the destination.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace QuickStartGadget {
static class DockSkinManager {
  /// <summary>
  /// Both caps apply per import and count only image and .ini files; 96L keeps the product a long,
  /// 100,663,296 bytes.
  /// </summary>
  const int MaximumFiles = 256;
  const long MaximumBytes = 96L * 1024 * 1024;
  static readonly string[] ImageExtensions = new string[]{".png", ".bmp", ".jpg", ".jpeg", ".gif", ".tif", ".tiff"};

  /// <summary>
  /// Returns "" for blank input, otherwise the relative skin folder. The destination folder is
  /// created before any content is copied into it.
  /// </summary>
  public static string Import(string sourcePath) {
    if(string.IsNullOrWhiteSpace(sourcePath)) return "";
    string source = Path.GetFullPath(sourcePath);
    if(!File.Exists(source) && !Directory.Exists(source)) throw new FileNotFoundException("Skin source not found.", source);
    string name = SafeName(Directory.Exists(source)?new DirectoryInfo(source).Name:Path.GetFileNameWithoutExtension(source));
    string root = Path.Combine(SettingsStore.BaseFolder, "Data", "Skins");
    Directory.CreateDirectory(root);
    string destination = UniqueDirectory(root, name);
    Directory.CreateDirectory(destination);
    if(Directory.Exists(source)) ImportDirectory(source, destination);
    else if(string.Equals(Path.GetExtension(source), ".zip", StringComparison.OrdinalIgnoreCase)) ImportZip(source, destination);
    else if(IsImage(source)) File.Copy(source, Path.Combine(destination, "nxback"+Path.GetExtension(source).ToLowerInvariant()));
    else throw new InvalidDataException("Supported skin sources are image files, theme folders and ZIP archives.");
    // Any image anywhere in the copied tree counts, including in subfolders.
    if(FindImages(destination).Count == 0) throw new InvalidDataException("The skin does not contain a supported background image.");
    return RelativeToBase(destination);
  }

  /// <summary>
  /// Only "Top", "Left" and "Right" get an edge-specific stem; any other edge, null included,
  /// starts at nxback. Returns null for a blank, outside or missing folder, or one with no images.
  /// </summary>
  public static string ResolveBackground(string skinPath, string edge) {
    string folder = ResolveSkinFolder(skinPath);
    if(folder == null) return null;
    List<string> images = FindImages(folder);
    if(images.Count == 0) return null;
    string wanted = edge == "Top"?"nxbacktop":edge == "Left"?"nxbackleft":edge == "Right"?"nxbackright":"nxback";
    string selected = FindByStem(images, wanted);
    if(selected != null) return selected;
    selected = FindByStem(images, "nxback");
    if(selected != null) return selected;
    selected = ReferencedImage(folder, images);
    if(selected != null) return selected;
    foreach(string stem in new string[]{"background", "dockbackground", "dock", "bg"}) {
      selected = FindByStem(images, stem);
      if(selected != null) return selected;
    }
    // FindImages sorts paths case-insensitively, so this fallback is the same image on every call.
    return images[0];
  }

  /// <summary>
  /// Caps are a third of the image, from 1 to 48 pixels. Example: a 120x60 image into 300x60 gives
  /// 40-pixel side caps and 20-pixel top and bottom caps; the 40x20 source center stretches to
  /// 220x20.
  /// </summary>
  public static void DrawNineSlice(Graphics graphics, Image image, Rectangle destination) {
    if(graphics == null || image == null || destination.Width <= 0 || destination.Height <= 0) return;
    int border = Math.Max(1, Math.Min(image.Width / 3, 48));
    int right = border;
    int borderY = Math.Max(1, Math.Min(image.Height / 3, 48));
    int bottom = borderY;
    // Left and top caps are limited to half the destination, and right and bottom caps to what
    // remains, so opposite caps cannot exceed the destination.
    border = Math.Min(border, Math.Max(1, destination.Width / 2));
    right = Math.Min(right, Math.Max(1, destination.Width - border));
    borderY = Math.Min(borderY, Math.Max(1, destination.Height / 2));
    bottom = Math.Min(bottom, Math.Max(1, destination.Height - borderY));
    // Middle sizes never drop below 1, so no rectangle is empty; when the caps fill the
    // destination, the middle strip overlaps a cap by a pixel.
    int sourceMiddleX = Math.Max(1, image.Width - border - right);
    int sourceMiddleY = Math.Max(1, image.Height - borderY - bottom);
    int destinationMiddleX = Math.Max(1, destination.Width - border - right);
    int destinationMiddleY = Math.Max(1, destination.Height - borderY - bottom);
    // Row-major order (top row, middle row, bottom row, each left to right); targets uses the same
    // order, so the loop pairs the entries by index.
    Rectangle[] sources = new Rectangle[]{
      new Rectangle(0, 0, border, borderY),
      new Rectangle(border, 0, sourceMiddleX, borderY),
      new Rectangle(image.Width - right, 0, right, borderY),
      new Rectangle(0, borderY, border, sourceMiddleY),
      new Rectangle(border, borderY, sourceMiddleX, sourceMiddleY),
      new Rectangle(image.Width - right, borderY, right, sourceMiddleY),
      new Rectangle(0, image.Height - bottom, border, bottom),
      new Rectangle(border, image.Height - bottom, sourceMiddleX, bottom),
      new Rectangle(image.Width - right, image.Height - bottom, right, bottom)
    };
    Rectangle[] targets = new Rectangle[]{
      new Rectangle(destination.Left, destination.Top, border, borderY),
      new Rectangle(destination.Left + border, destination.Top, destinationMiddleX, borderY),
      new Rectangle(destination.Right - right, destination.Top, right, borderY),
      new Rectangle(destination.Left, destination.Top + borderY, border, destinationMiddleY),
      new Rectangle(destination.Left + border, destination.Top + borderY, destinationMiddleX, destinationMiddleY),
      new Rectangle(destination.Right - right, destination.Top + borderY, right, destinationMiddleY),
      new Rectangle(destination.Left, destination.Bottom - bottom, border, bottom),
      new Rectangle(destination.Left + border, destination.Bottom - bottom, destinationMiddleX, bottom),
      new Rectangle(destination.Right - right, destination.Bottom - bottom, right, bottom)
    };
    // The mode is set on the caller's Graphics and is not restored.
    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
    for(int i = 0; i < sources.Length; i++) graphics.DrawImage(image, targets[i], sources[i], GraphicsUnit.Pixel);
  }

  /// <summary>
  /// Keeps the folder structure below source. The limits are checked after each file is added, so
  /// files copied before the limit is crossed remain.
  /// </summary>
  static void ImportDirectory(string source, string destination) {
    int count = 0;
    long bytes = 0;
    foreach(string path in Directory.GetFiles(source, "*", SearchOption.AllDirectories)) {
      string extension = Path.GetExtension(path);
      if(!IsImage(path) && !string.Equals(extension, ".ini", StringComparison.OrdinalIgnoreCase)) continue;
      FileInfo info = new FileInfo(path);
      count++; bytes += info.Length;
      if(count > MaximumFiles || bytes > MaximumBytes) throw new InvalidDataException("Skin exceeds the safe import limit.");
      // The prefix strip relies on source being the full path that Import built with GetFullPath.
      string relative = path.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      string output = SafeOutput(destination, relative);
      Directory.CreateDirectory(Path.GetDirectoryName(output));
      File.Copy(path, output);
    }
  }

  /// <summary>
  /// The byte cap uses each entry's declared uncompressed Length, with negatives counted as zero.
  /// Directory entries have no extension and are skipped, and File.Create overwrites an earlier
  /// entry that maps to the same path.
  /// </summary>
  static void ImportZip(string source, string destination) {
    int count = 0;
    long bytes = 0;
    using(FileStream stream = File.OpenRead(source))
    using(ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read)) {
      foreach(ZipArchiveEntry entry in archive.Entries) {
        string extension = Path.GetExtension(entry.FullName);
        if(!ImageExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase) && !string.Equals(extension, ".ini", StringComparison.OrdinalIgnoreCase)) continue;
        count++; bytes += Math.Max(0, entry.Length);
        if(count > MaximumFiles || bytes > MaximumBytes) throw new InvalidDataException("Skin exceeds the safe import limit.");
        // ZIP names use '/'; an entry such as "../x.png" resolves outside destination and
        // SafeOutput throws.
        string output = SafeOutput(destination, entry.FullName.Replace('/', Path.DirectorySeparatorChar));
        Directory.CreateDirectory(Path.GetDirectoryName(output));
        using(Stream input = entry.Open()) using(FileStream outputStream = File.Create(output)) input.CopyTo(outputStream);
      }
    }
  }

  /// <summary>
  /// Reads every .ini with the system default encoding, takes the text after the first '=' and
  /// strips quotes. Matching uses the file name only, so "Back = "img/Dock.PNG"" picks any dock.png
  /// in the tree.
  /// </summary>
  static string ReferencedImage(string folder, List<string> images) {
    foreach(string ini in Directory.GetFiles(folder, "*.ini", SearchOption.AllDirectories))
    foreach(string line in File.ReadAllLines(ini, Encoding.Default)) {
      int index = line.IndexOf('=');
      if(index < 0) continue;
      string value = line.Substring(index+1).Trim().Trim('"').Replace('/', Path.DirectorySeparatorChar);
      if(!ImageExtensions.Contains(Path.GetExtension(value), StringComparer.OrdinalIgnoreCase)) continue;
      string fileName = Path.GetFileName(value);
      string match = images.FirstOrDefault(path => string.Equals(Path.GetFileName(path), fileName, StringComparison.OrdinalIgnoreCase));
      if(match != null) return match;
    }
    return null;
  }

  /// <summary>
  /// If skinPath is absolute, Path.Combine returns it unchanged, but it must still resolve inside
  /// the skins root.
  /// </summary>
  static string ResolveSkinFolder(string skinPath) {
    if(string.IsNullOrWhiteSpace(skinPath)) return null;
    // The trailing separator keeps a sibling such as Data\SkinsOld from passing the prefix test.
    string root = Path.GetFullPath(Path.Combine(SettingsStore.BaseFolder, "Data", "Skins")).TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar;
    string folder = Path.GetFullPath(Path.Combine(SettingsStore.BaseFolder, skinPath));
    return folder.StartsWith(root, StringComparison.OrdinalIgnoreCase) && Directory.Exists(folder)?folder:null;
  }

  static List<string> FindImages(string folder) {
    return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(IsImage).OrderBy(path => path, StringComparer.OrdinalIgnoreCase).ToList();
  }

  static string FindByStem(IEnumerable<string> images, string stem) {
    return images.FirstOrDefault(path => string.Equals(Path.GetFileNameWithoutExtension(path), stem, StringComparison.OrdinalIgnoreCase));
  }

  static bool IsImage(string path) { return ImageExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase); }

  /// <summary>
  /// The trailing separator stops a sibling folder such as "Blue-2" passing as a prefix match for
  /// "Blue".
  /// </summary>
  static string SafeOutput(string destination, string relative) {
    string destinationRoot = Path.GetFullPath(destination).TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar;
    string path = Path.GetFullPath(Path.Combine(destination, relative));
    if(!path.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Unsafe path in skin.");
    return path;
  }

  /// <summary>
  /// Tries name, then name-2, name-3 and so on until one does not exist.
  /// </summary>
  static string UniqueDirectory(string root, string name) {
    string candidate = Path.Combine(root, name);
    int counter = 2;
    while(Directory.Exists(candidate)) candidate = Path.Combine(root, name+"-"+counter++);
    return candidate;
  }

  static string SafeName(string value) {
    // Replaces invalid file-name characters with '_'; null, or a name that trims to nothing,
    // becomes "Skin".
    string name = new string((value ?? "Skin").Select(character => Path.GetInvalidFileNameChars().Contains(character)?'_':character).ToArray()).Trim();
    return string.IsNullOrWhiteSpace(name)?"Skin":name;
  }

  /// <summary>
  /// Appending the separator makes the base a directory URI, so the result is relative to the base
  /// rather than its parent. Unescaping turns %20 back into spaces, e.g. Data\Skins\Blue Glass.
  /// </summary>
  static string RelativeToBase(string path) {
    Uri baseUri = new Uri(SettingsStore.BaseFolder.EndsWith(Path.DirectorySeparatorChar.ToString())?SettingsStore.BaseFolder:SettingsStore.BaseFolder+Path.DirectorySeparatorChar);
    return Uri.UnescapeDataString(baseUri.MakeRelativeUri(new Uri(path)).ToString()).Replace('/', Path.DirectorySeparatorChar);
  }
}
}

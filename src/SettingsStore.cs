using System;
using System.IO;
using System.Web.Script.Serialization;

namespace QuickStartGadget
{
    /// <summary>
    /// All dock profiles live in one JSON file, Data\profiles.json under the program folder, next
    /// to the stored icons and skins.
    /// </summary>
    internal static class SettingsStore
    {
        public static string BaseFolder { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        private static string FilePath { get { return Path.Combine(BaseFolder, "Data", "profiles.json"); } }

        /// <summary>
        /// Never returns an empty collection: without a file, or with no docks in it, one default
        /// profile is given.
        /// </summary>
        public static DockProfileCollection LoadAll()
        {
            DockProfileCollection collection = File.Exists(FilePath) ? new JavaScriptSerializer().Deserialize<DockProfileCollection>(File.ReadAllText(FilePath)) : null;
            if (collection == null || collection.Docks == null || collection.Docks.Count == 0)
            {
                collection = new DockProfileCollection();
                collection.Docks.Add(GadgetSettings.CreateDefault());
            }

            return collection;
        }

        public static void SaveAll(DockProfileCollection collection)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, new JavaScriptSerializer().Serialize(collection));
        }

        public static GadgetSettings Load()
        {
            return LoadAll().Docks[0];
        }

        /// <summary>
        /// Replaces the profile with the same ProfileId, ignoring case, or adds it as a new one.
        /// Without a file yet, the profile is the only one.
        /// </summary>
        public static void Save(GadgetSettings settings)
        {
            DockProfileCollection collection = File.Exists(FilePath) ? LoadAll() : new DockProfileCollection();
            int index = collection.Docks.FindIndex(item => string.Equals(item.ProfileId, settings.ProfileId, StringComparison.OrdinalIgnoreCase));
            if (index >= 0) collection.Docks[index] = settings;
            else collection.Docks.Add(settings);
            SaveAll(collection);
        }
    }
}

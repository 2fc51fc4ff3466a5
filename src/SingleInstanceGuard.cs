using System;
using System.IO;

namespace QuickStartGadget
{
    /// <summary>
    /// One guard per user: a lock file in the temp folder, locked with FileStream.Lock so that
    /// another process sees it (a named Mutex is not seen across processes under Mono).
    /// </summary>
    internal sealed class SingleInstanceGuard : IDisposable
    {
        private readonly string path;
        private FileStream lockFile;

        private SingleInstanceGuard(string path)
        {
            this.path = path;
        }

        public static SingleInstanceGuard CreateForCurrentUser()
        {
            return new SingleInstanceGuard(Path.Combine(Path.GetTempPath(), "FlickDock-" + Environment.UserName + ".lock"));
        }

        /// <summary>
        /// Returns false while another process holds the lock.
        /// </summary>
        public bool TryAcquire()
        {
            if (lockFile != null) return true;
            FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                file.Lock(0, 1);
                lockFile = file;
                return true;
            }
            catch (IOException)
            {
                file.Dispose();
                return false;
            }
        }

        public void Dispose()
        {
            if (lockFile == null) return;
            lockFile.Unlock(0, 1);
            lockFile.Dispose();
            lockFile = null;
        }
    }
}

namespace FreeTrial.Services
{
    /// <summary>
    /// Cache entries built with this dependency expire when any file matching the filter in the
    /// watched folder is created, changed, deleted or renamed.
    /// </summary>
    public class FolderCacheDependency : System.Web.Caching.CacheDependency
    {
        private System.IO.FileSystemWatcher _watcher;
        public FolderCacheDependency(string dirName, string filter)
        {
            // EnableRaisingEvents is set once the handlers below are attached, so no event is
            // lost.
            _watcher = new System.IO.FileSystemWatcher(dirName, filter);
            _watcher.Changed += new System.IO.FileSystemEventHandler(watcher_Changed);
            _watcher.Deleted += new System.IO.FileSystemEventHandler(watcher_Changed);
            _watcher.Created += new System.IO.FileSystemEventHandler(watcher_Changed);
            _watcher.Renamed += new System.IO.RenamedEventHandler(watcher_Renamed);
            _watcher.EnableRaisingEvents = true;
            FinishInit();
        }

        /// <summary>
        /// Stops the watcher when the cache entry expires or is replaced.
        /// </summary>
        protected override void DependencyDispose()
        {
            _watcher.Dispose();
            base.DependencyDispose();
        }

        /// <summary>
        /// Renamed gets a separate handler because its delegate type differs.
        /// </summary>
        private void watcher_Renamed(object sender, System.IO.RenamedEventArgs e)
        {

            this.NotifyDependencyChanged(this, e);
        }

        private void watcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            this.NotifyDependencyChanged(this, e);
        }
    }
}

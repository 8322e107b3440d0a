/*
 * Collects created and deleted notifications for one directory, not its subdirectories, and
 * reports each path only once it has gone quiet for at least 500 ms; renames are passed on at
 * once. The watcher handlers record the latest time and change type for each full path under a
 * lock on mPendingEvents, and start a 100 ms periodic timer if it is idle. Each tick takes out the
 * paths that are old enough and stops the timer once nothing is pending. It then raises
 * ChangeEvent for those paths after leaving the lock. Start and Stop only switch the watcher's
 * event raising on and off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace RangeProtocol
{
    public delegate void FileSystemEvent(string path,WatcherChangeTypes changeType);
    public delegate void FileRenameEvent(string oldName, string newName);

    public interface IDirectoryMonitor
    {
        event FileSystemEvent ChangeEvent;
        event FileRenameEvent RenameEvent;

        void Start();
        void Stop();
    }

    public class DirectoryMonitor : IDirectoryMonitor
    {
        private readonly FileSystemWatcher mFileSystemWatcher = new FileSystemWatcher();
        private readonly System.Threading.Timer mTimer;
        /// <summary>
        /// True while the timer is ticking. It is read and written only inside the lock on
        /// mPendingEvents, so each burst of events starts the timer once.
        /// </summary>
        private bool mTimerStarted;

        public event FileSystemEvent ChangeEvent;
        public event FileRenameEvent RenameEvent;

        /// <summary>
        /// Last event time for each full path. This instance is also the lock object guarding both
        /// dictionaries and mTimerStarted.
        /// </summary>
        private readonly Dictionary<string, DateTime> mPendingEvents = new Dictionary<string, DateTime>();
        /// <summary>
        /// Latest change type for each full path, so a Created and then a Deleted for one path
        /// before it is reported leaves only Deleted.
        /// </summary>
        private readonly Dictionary<string, WatcherChangeTypes> mPendingChangeTypes = new Dictionary<string, WatcherChangeTypes>();
        public DirectoryMonitor(string dirPath)
        {
            mFileSystemWatcher.Path = dirPath;
            mFileSystemWatcher.IncludeSubdirectories = false;
            mFileSystemWatcher.Created += OnChange;
            mFileSystemWatcher.Deleted += OnChange;
            mFileSystemWatcher.Renamed += OnRename;

            // The timer starts stopped (due time Infinite) and is started by the first event.
            mTimer = new System.Threading.Timer(OnTimeout, null, Timeout.Infinite, Timeout.Infinite);
        }

        private void mFileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            OnChange(sender,e);
        }

        public void Start()
        {
            mFileSystemWatcher.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            mFileSystemWatcher.EnableRaisingEvents = false;
        }

        private void OnChange(object sender, FileSystemEventArgs e)
        {
            lock (mPendingEvents)
            {
                // Overwriting the time restarts the quiet period, so repeated events for one path
                // within 500 ms collapse into a single report.
                mPendingEvents[e.FullPath] = DateTime.Now;
                mPendingChangeTypes[e.FullPath] = e.ChangeType;

                if (!mTimerStarted)
                {
                    // The timer ticks every 100 ms, so a path becomes ready on the first tick at
                    // least 500 ms after its last event.
                    mTimer.Change(100, 100);
                    mTimerStarted = true;
                }
            }
        }


        /// <summary>
        /// Renames skip the quiet period and pass the old and new names as the watcher gives them
        /// in Name, not full paths.
        /// </summary>
        private void OnRename(object sender, RenamedEventArgs e)
        {
            if (RenameEvent != null)
                RenameEvent(e.OldName,e.Name);
        }

        private void OnTimeout(object state)
        {
            List<string> readyPath;
            var readyTypes = new Dictionary<string, WatcherChangeTypes>();
            lock (mPendingEvents)
            {
                readyPath = FindReadyPaths(mPendingEvents);
                readyPath.ForEach(path => mPendingEvents.Remove(path));
                readyPath.ForEach(path => readyTypes[path] = mPendingChangeTypes[path]);

                if (mPendingEvents.Count == 0)
                {
                    // Stopping inside the same lock that OnChange uses means an event arriving
                    // after this point sees mTimerStarted false and restarts the timer.
                    mTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    mTimerStarted = false;
                }
            }

            // Handlers run outside the lock, so a slow handler does not hold up OnChange on the
            // watcher's thread.
            readyPath.ForEach(path => FireEvent(path, readyTypes[path]));
        }

        private List<string> FindReadyPaths(Dictionary<string, DateTime> events)
        {
            var list = new List<string>();
            var now = DateTime.Now;
            foreach (var pair in events)
            {
                // Example: an event at 10:00:00.000 is ready at or after 10:00:00.500, so it goes
                // out on the first tick from then on.
                if (now.Subtract(pair.Value).TotalMilliseconds >= 500)
                {
                    list.Add(pair.Key);
                }
            }

            return list;
        }

        private void FireEvent(string path,WatcherChangeTypes changeType)
        {
            var handler = ChangeEvent;
            if (handler != null)
            {
                handler(path,changeType);
            }
        }
    }
}

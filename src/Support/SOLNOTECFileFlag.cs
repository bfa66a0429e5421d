/*
 * Tracks whether one file exists in a directory and reports each change of that state through
 * onChanged. Start makes sure the directory exists, starts a file watcher for that file, then
 * reads the file's presence once. Created and deleted events, and a lost watcher, feed
 * updateState. updateState stores the new state and notifies only when it differs from the stored
 * one. After Dispose, the watcher is stopped and further updates are ignored.
 */
using System;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFileFlag : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<bool> onChanged;

        /// <summary>
        /// The last state reported. It starts false, so a file that is already present at Start
        /// produces one onChanged(true).
        /// </summary>
        private bool flagSet;
        private readonly string flagDirectory;
        private readonly string flagFileName;
        private readonly object stateLock = new object();
        private SOLNOTECFileWatcher watcher;
        private bool disposed;

        public SOLNOTECFileFlag(string directory, string fileName)
        {
            flagDirectory = directory;
            flagFileName = fileName;
        }

        public bool isSet
        {
            get { return flagSet; }
        }

        private void setFlag(bool state)
        {
            flagSet = state;
        }

        public void Dispose()
        {
            onConsole?.Invoke(aa.hm(-825084769) + flagDirectory + flagFileName);
            // Set before the watcher is stopped, so events arriving during disposal are dropped by
            // updateState.
            disposed = true;

            try
            {
                watcher?.Dispose();
                watcher = null;
            }
            catch (Exception ex)
            {
                onException?.Invoke(aa.hm(-825084750), ex);
            }
        }

        public void Start()
        {
            onConsole?.Invoke(aa.hm(-825084714) + flagDirectory + flagFileName);

            try
            {
                SOLNOTECFile.EnsureDirectory(flagDirectory);

                watcher = new SOLNOTECFileWatcher(flagDirectory, flagFileName, false);
                watcher.onConsole = watcherConsole;
                watcher.onException = watcherException;
                watcher.onCreated = fileCreated;
                watcher.onDeleted = fileDeleted;
                watcher.onLost = watcherLost;
                watcher.Start();

                // Presence is read after the watcher starts, so a change in between is either
                // caught by the watcher or seen here. updateState then drops the duplicate.
                updateState(SOLNOTECFile.Exists(flagDirectory, flagFileName));
            }
            catch (Exception ex)
            {
                onException?.Invoke(aa.hm(-825084693), ex);
            }
        }

        private void updateState(bool state)
        {
            onConsole?.Invoke(string.Format(aa.hm(-825084147), flagDirectory, flagFileName, state));
            if (disposed)
                return;
            lock (stateLock)
            {
                // Repeated events with the same state are dropped. An example is a create event
                // after the initial read already found the file.
                if (state == isSet)
                    return;

                setFlag(state);

                try
                {
                    // Called inside stateLock so concurrent changes reach the handler in the order
                    // they were stored.
                    onChanged?.Invoke(state);
                }
                catch (Exception ex)
                {
                    onException?.Invoke(aa.hm(-825084120), ex);
                }
            }
        }

        private void watcherConsole(string message)
        {
            onConsole?.Invoke(message);
        }

        private void watcherException(string message, Exception ex)
        {
            onException?.Invoke(message, ex);
        }

        private void fileCreated(SOLNOTECFileEvent fileEvent)
        {
            updateState(true);
        }

        private void fileDeleted(SOLNOTECFileEvent fileEvent)
        {
            updateState(false);
        }

        private void watcherLost()
        {
            // After the watcher reports it was lost, the state is resynced from the file's actual
            // presence, since create or delete events may have been missed.
            updateState(SOLNOTECFile.Exists(flagDirectory, flagFileName));
        }
    }
}

/*
 * Wraps FileSystemWatcher to pass files and directories that match a filter to onCreated and
 * onDeleted, as events with paths relative to the watched directory. Nothing is raised until
 * Start. A rename is tested by its old name, which goes to onDeleted, and by its new name, which
 * goes to onCreated. Watcher errors go to onException and then to onLost; exceptions from the
 * handlers are caught and passed to onException.
 */
using System;
using System.IO;
using System.IO.Enumeration;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Reports files matching a filter that appear in or leave a directory. A rename counts as
    /// leaving under the old name and appearing under the new one, each where it matches.
    /// </summary>
    public class SOLNOTECFileWatcher : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<SOLNOTECFileEvent> onCreated;
        public Action<SOLNOTECFileEvent> onDeleted;
        public Action onLost;

        private readonly string watchDirectory;
        private readonly string watchFilter;
        private readonly FileSystemWatcher watcher;

        public SOLNOTECFileWatcher(string directory, string filter, bool subdirectories)
        {
            watchDirectory = directory;
            watchFilter = filter;
            // FileSystemWatcher throws ArgumentException here if the directory does not exist.
            watcher = new FileSystemWatcher(directory, filter) { IncludeSubdirectories = subdirectories };
            // The handlers are read when each event fires, so they can be set after construction.
            watcher.Created += (s, e) => report(onCreated, newEvent(SOLNOTECFileChange.Created, e.FullPath, null));
            watcher.Deleted += (s, e) => report(onDeleted, newEvent(SOLNOTECFileChange.Deleted, e.FullPath, null));
            watcher.Renamed += renamed;
            watcher.Error += (s, e) =>
            {
                onException?.Invoke("SOLNOTECFileWatcher", e.GetException());
                onLost?.Invoke();
            };
        }

        public void Start()
        {
            onConsole?.Invoke("SOLNOTECFileWatcher.Start " + watchDirectory + watchFilter);
            watcher.EnableRaisingEvents = true;
        }

        public void Dispose()
        {
            watcher.Dispose();
        }

        private void renamed(object sender, RenamedEventArgs e)
        {
            SOLNOTECFileEvent ev = newEvent(SOLNOTECFileChange.Renamed, e.FullPath, e.OldFullPath);
            // Example with filter *.txt: a.tmp renamed to a.txt reports only created, and a.txt
            // renamed to b.txt reports both.
            if (FileSystemName.MatchesSimpleExpression(watchFilter, ev.oldName)) report(onDeleted, ev);
            if (FileSystemName.MatchesSimpleExpression(watchFilter, ev.name)) report(onCreated, ev);
        }

        private SOLNOTECFileEvent newEvent(SOLNOTECFileChange change, string fullPath, string oldFullPath)
        {
            // isDirectory is tested when the event is built, so it is false for a deleted entry.
            SOLNOTECFileEvent ev = new SOLNOTECFileEvent()
            {
                change = change,
                fullPath = fullPath,
                relativePath = Path.GetRelativePath(watchDirectory, fullPath),
                name = Path.GetFileName(fullPath),
                isDirectory = Directory.Exists(fullPath)
            };
            // Example: sub/a.txt gives folder sub, and a file directly in the watched directory
            // gives an empty string.
            ev.folder = Path.GetDirectoryName(ev.relativePath);
            if (oldFullPath != null)
            {
                ev.oldFullPath = oldFullPath;
                ev.oldRelativePath = Path.GetRelativePath(watchDirectory, oldFullPath);
                ev.oldName = Path.GetFileName(oldFullPath);
            }
            return ev;
        }

        private void report(Action<SOLNOTECFileEvent> handler, SOLNOTECFileEvent ev)
        {
            try
            {
                // A throwing handler does not stop the watcher, and in a rename onCreated still
                // runs after onDeleted fails.
                handler?.Invoke(ev);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECFileWatcher", ex);
            }
        }
    }
}

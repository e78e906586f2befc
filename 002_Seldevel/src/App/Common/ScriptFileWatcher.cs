/*
 * Watches a directory and its subdirectories and, on each file change event, reloads the script
 * and hands the new ScriptSource to every subscriber. Watching starts in the constructor, so
 * changes can be seen before any handler subscribes; those events are dropped.
 */
using DataCollection;
using System;
using System.IO;

#nullable disable

namespace App.Common
{
    public class ScriptFileWatcher
    {
        private string directory;
        private string name;
        private FileSystemWatcher watcher;

        private event Action<ScriptSource> changed;

        public void Subscribe(Action<ScriptSource> handler)
        {
            this.changed += handler;
        }

        public void Unsubscribe(Action<ScriptSource> handler)
        {
            this.changed -= handler;
        }

        public ScriptFileWatcher(string name, string directory)
        {
            this.directory = directory;
            this.name = name;
            watcher = new FileSystemWatcher(directory);
            watcher.Path = directory;
            watcher.EnableRaisingEvents = true;
            watcher.IncludeSubdirectories = true;
            watcher.Changed += new FileSystemEventHandler(this.OnChanged);
        }

        /// <summary>
        /// Builds a fresh ScriptSource on every call from the result of FileReader.A over the
        /// watched directory.
        /// </summary>
        public ScriptSource Load() => new ScriptSource(name, FileReader.A(directory, true), false);

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Copied to a local so that a handler removed on another thread between the null check
            // and the call cannot leave a null delegate.
            Action<ScriptSource> action = this.changed;
            if (action == null)
                return;
            action(this.Load());
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace Common.Controls
{
    /// <summary>
    /// A submenu listing the recently used files, newest first. The list is kept between runs in
    /// a text file, one path a line, in the user's application data folder.
    /// </summary>
    public class RecentFileList : MenuItem
    {
        private const int MaxFiles = 10;

        private readonly string _storePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Assembly.GetEntryAssembly() == null ? "Common" : Assembly.GetEntryAssembly().GetName().Name,
            "RecentFiles.txt");

        private List<string> _files = new List<string>();

        public RecentFileList()
        {
            Header = "Recent files";
            if (File.Exists(_storePath))
            {
                _files = File.ReadAllLines(_storePath).Where(l => l.Length > 0).ToList();
            }
            Fill();
        }

        /// <summary>
        /// Raised when one of the listed files is clicked.
        /// </summary>
        public event EventHandler<MenuClickEventArgs> MenuClick;

        /// <summary>
        /// Puts the path at the top of the list (moving it if already listed) and saves the list.
        /// </summary>
        public void InsertFile(string path)
        {
            _files.RemoveAll(f => string.Equals(f, path, StringComparison.OrdinalIgnoreCase));
            _files.Insert(0, path);
            if (_files.Count > MaxFiles) _files.RemoveRange(MaxFiles, _files.Count - MaxFiles);
            Directory.CreateDirectory(Path.GetDirectoryName(_storePath));
            File.WriteAllLines(_storePath, _files);
            Fill();
        }

        private void Fill()
        {
            Items.Clear();
            foreach (string path in _files)
            {
                // A single underscore in a header would mark an access key.
                var item = new MenuItem { Header = path.Replace("_", "__") };
                item.Click += (s, e) =>
                {
                    if (MenuClick != null) MenuClick(this, new MenuClickEventArgs(path));
                };
                Items.Add(item);
            }
            IsEnabled = _files.Count > 0;
        }
    }

    public class MenuClickEventArgs : EventArgs
    {
        public MenuClickEventArgs(string filepath)
        {
            Filepath = filepath;
        }

        public string Filepath { get; private set; }
    }
}

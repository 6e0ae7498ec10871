/*
 * Lists video files from the Content folder beside the application, for a tool pane. ApplyFilter
 * remembers the filter text and scans for .avi, .wmv, .mp4 and .mpg files. It keeps those whose
 * name matches and whose height, when the file is readable as an image, equals the configured line
 * height. It then rebuilds the observable list without hidden files. RefreshVideosCollection
 * rescans and then reapplies the last filter, so the filtered list is what remains bound.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Drawing;

namespace PixelTuner.ViewModel
{
    public  class VideosViewModel : ToolViewModel
    {
        #region Constructors

        public VideosViewModel(string name)
            : base(name)
        {
            // The constant content id identifies this tool pane, and the pane starts visible.
            ContentId = ToolContentId;
            IsVisible = true;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region Public Interface

        public const string ToolContentId = "VideosTool";

        private ObservableCollection<TimeLineItemViewModel> _videos = new ObservableCollection<TimeLineItemViewModel>();
        private ReadOnlyObservableCollection<TimeLineItemViewModel> _readonyVideosCollection;

        public ReadOnlyObservableCollection<TimeLineItemViewModel> VideosCollection
        {
            get
            {
                // Created once over the live list, so bindings follow each Clear and Add while
                // callers cannot modify it.
                if (_readonyVideosCollection == null)
                {
                    _readonyVideosCollection = new ReadOnlyObservableCollection<TimeLineItemViewModel>(_videos);
                }
                return _readonyVideosCollection;
            }
        }

        private String _lastFilter = "";
        private TimeLineItemViewModel _selectedItem = null;

        public TimeLineItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Only IsSomethingSelected is announced; no change notification is raised for
                // SelectedItem itself.
                _selectedItem = value;
                RaisePropertyChanged("IsSomethingSelected");
            }
        } 

        public bool IsSomethingSelected
        {
            get 
            { 
                return (!(_selectedItem==null));
            }
        }

        public void ApplyFilter(String text)
        {
            _lastFilter = text;

            // The folder is created when absent, so the scans below never fail for a missing
            // directory.
            string images = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content");
            if (!Directory.Exists(images))
            {
                Directory.CreateDirectory(images);
            }
            DirectoryInfo di = new DirectoryInfo(images);
            List<FileSystemInfo> files = new List<FileSystemInfo>();

            files.AddRange(di.GetFileSystemInfos("*.avi"));
            files.AddRange(di.GetFileSystemInfos("*.wmv"));
            files.AddRange(di.GetFileSystemInfos("*.mp4"));
            files.AddRange(di.GetFileSystemInfos("*.mpg"));
            List<FileSystemInfo> withProperHeight = new List<FileSystemInfo>();
            foreach (FileSystemInfo fsi in files)
            {
                // Without braces, this condition governs the whole try statement, so non-matching
                // files are skipped entirely. Matching ignores case and extension: a filter of
                // Intro matches my_intro.mp4.
                if (string.IsNullOrEmpty(text) ||
                    (System.IO.Path.GetFileNameWithoutExtension(fsi.Name.ToLower()).Contains(text.ToLower())))
                try
                {
                    using (Image img = System.Drawing.Image.FromFile(fsi.FullName))
                    {
                        // A file that loads as an image is kept only when its height equals the
                        // line height setting. Exceptions other than the one caught below
                        // propagate to the caller.
                        if (img.Height == Properties.Settings.Default.LineHeight)
                        {
                            withProperHeight.Add(fsi);
                        }
                    }
                }
                catch (OutOfMemoryException)
                {
                    // The still-image loader reports a format it cannot decode, such as a video,
                    // this way; such a file's height is unknown, so it is listed.
                    withProperHeight.Add(fsi);
                }
            }
            files = withProperHeight;

            _videos.Clear();
            // Each entry is treated as a FileInfo. The list was just cleared, so it ends up
            // holding exactly the files that passed, minus hidden ones.
            foreach (FileInfo file in files)
            {
                TimeLineItemViewModel item = new TimeLineItemViewModel(file);
                if ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    _videos.Add(item);
                }
            }

        }
        public void RefreshVideosCollection(int height=0, String itemToRemove="")
        {
            string images = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content");
            if (!Directory.Exists(images))
            {
                Directory.CreateDirectory(images);
            }
            DirectoryInfo di = new DirectoryInfo(images);
            List<FileSystemInfo> files = new List<FileSystemInfo>();

            files.AddRange(di.GetFileSystemInfos("*.avi"));
            files.AddRange(di.GetFileSystemInfos("*.wmv"));
            files.AddRange(di.GetFileSystemInfos("*.mp4"));
            files.AddRange(di.GetFileSystemInfos("*.mpg"));
            foreach (FileInfo file in files)
            {
                TimeLineItemViewModel item = new TimeLineItemViewModel(file);
                if ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    _videos.Add(item);
                }
            }

            // Items added above are discarded when ApplyFilter clears the list. The final contents
            // are therefore the rescan filtered by the last filter text, which is empty on first
            // use.
            ApplyFilter(_lastFilter);
        }
        #endregion
    }
}

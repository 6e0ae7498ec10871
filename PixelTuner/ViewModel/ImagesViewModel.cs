/*
 * Lists the image files in the Content folder beside the executable as TimeLineItemViewModel items
 * for a tool pane, shown through a read-only observable view. RefreshImagesCollection scans png,
 * jpg and bmp files, may delete one file, and always ends by calling ApplyFilter with the stored
 * filter text. ApplyFilter therefore decides the final list: a case-insensitive name match plus a
 * pixel height equal to the LineHeight setting. The constructor runs that refresh once, and
 * SelectedItem drives IsSomethingSelected.
 */
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Workspace;
using System;
using Path = System.IO.Path;

namespace PixelTuner.ViewModel
{
    public class ImagesViewModel : ToolViewModel
    {
        #region Public Fields
        public const string ToolContentId = "ImagesTool";
        #endregion

        #region Private Fields

        /// <summary>
        /// Both refresh methods clear and refill this list rather than replacing it, so the
        /// read-only wrapper keeps tracking it.
        /// </summary>
        private ObservableCollection<TimeLineItemViewModel> _images = new ObservableCollection<TimeLineItemViewModel>();
        private ReadOnlyObservableCollection<TimeLineItemViewModel> _readonyImagesCollection;
        private TimeLineItemViewModel _selectedItem;
        /// <summary>
        /// Starts empty, so the first ApplyFilter reached from the constructor's refresh keeps
        /// every name.
        /// </summary>
        private String _lastFilter = "";

        #endregion

        #region Constructor
        public ImagesViewModel(string name) : base(name)
        {
            ContentId = ToolContentId;
            IsVisible = true;
            RefreshImagesCollection(Properties.Settings.Default.LineHeight);                
        }


        #endregion
        
        #region Private Methods

        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        #endregion
        #region Public Properties
        public ReadOnlyObservableCollection<TimeLineItemViewModel> ImagesCollection
        {
            get
            {
                // The wrapper is created on first read over _images, and bindings then see every
                // later Clear and Add.
                if (_readonyImagesCollection == null)
                    _readonyImagesCollection = new ReadOnlyObservableCollection<TimeLineItemViewModel>(_images);
                return _readonyImagesCollection;
            }
        }
        public TimeLineItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                // Notifies IsSomethingSelected, which is computed from _selectedItem and has no
                // setter to raise its own change.
                RaisePropertyChanged("IsSomethingSelected");
            }
        }

        public bool IsSomethingSelected
        {
            get { return !(_selectedItem == null); }

        }

        

        #endregion


        #region Public Methods
        public void ApplyFilter(string text)
        {
            _lastFilter = text;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content");
            // Creating the folder first keeps GetFileSystemInfos from failing on a first run; an
            // empty folder then just clears the list.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            DirectoryInfo d = new DirectoryInfo(path);
            List<FileSystemInfo> result;
            result = new List<FileSystemInfo>(d.GetFileSystemInfos("*.png"));
            result.AddRange(d.GetFileSystemInfos("*.jpg"));
            result.AddRange(d.GetFileSystemInfos("*.bmp"));
            List<FileSystemInfo> newResult = new List<FileSystemInfo>();
            foreach (FileSystemInfo fsi in result)
            {
                // Null or empty text matches every file; otherwise the text must be a
                // case-insensitive substring of the name without extension, e.g. text "sk" keeps
                // "Sky.PNG" but drops "Tree.jpg".
                if (string.IsNullOrEmpty(text) || Path.GetFileNameWithoutExtension(fsi.Name.ToLower()).Contains(text.ToLower()))
                {
                    // Disposing the image right after reading its height releases the file handle
                    // that Image.FromFile holds.
                    using (var image = System.Drawing.Image.FromFile(fsi.FullName))
                    {
                        if (image.Height == Properties.Settings.Default.LineHeight)
                            newResult.Add(fsi);
                    }
                }
            }
            result = newResult;
            _images.Clear();
            foreach (FileInfo file in result)
            {
                var item = new TimeLineItemViewModel(file);
                if ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    _images.Add(item);
            }
        }

        public void RefreshImagesCollection(int height = 0,string itemToRemove = "")
        {
           
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path); 
            }
            DirectoryInfo d = new DirectoryInfo(path);
            List<FileSystemInfo> result;
            result = new List<FileSystemInfo>(d.GetFileSystemInfos("*.png"));
            result.AddRange(d.GetFileSystemInfos("*.jpg"));
            result.AddRange(d.GetFileSystemInfos("*.bmp"));
            // A height of zero or less skips the height check and keeps all files, including
            // itemToRemove.
            if (height > 0)
            {
                List<FileSystemInfo> newResult = new List<FileSystemInfo>();
                foreach (FileSystemInfo fsi in result)
                {
                    using (var image = System.Drawing.Image.FromFile(fsi.FullName))
                    {
                        if (image.Height == height && fsi.FullName != itemToRemove)
                            newResult.Add(fsi);
                    }
                }
                result = newResult;
            }
            _images.Clear();
            //如果full name存在 删除文件
            if (!string.IsNullOrEmpty(itemToRemove))
            {
                // Runs after the using blocks above have disposed every loaded image, so no handle
                // opened by the scan is still held on the file.
                File.Delete(itemToRemove);
            }
                
            foreach (FileInfo file in result)
            {
                var item = new TimeLineItemViewModel(file);
                if((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    _images.Add(item);
            }
            // Rebuilds _images from the folder with the stored filter and the LineHeight setting,
            // replacing the list built above; the deleted file is gone from disk and is not listed
            // again.
            ApplyFilter(_lastFilter);
        }
        #endregion
    }
}

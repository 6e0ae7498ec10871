/*
 * Runs a modal import wizard that takes an image through a stack of picture pages, cropping first
 * and then color adjustment, and hands back the final bitmap. The page on top of pagesNext is the
 * one shown. Next and Back move pages between pagesNext and pagesPrev, and Next feeds each page's
 * applied result into the following page. Selecting the second tab renders the current result into
 * a player preview, OK returns it, and Ctrl+V restarts the wizard with an image from the
 * clipboard.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common.Imaging;

using PixelTuner.ViewModel;

namespace PixelTuner.Import
{
    /// <summary>
    /// Interaktionslogik für ImportWindow.xaml
    /// </summary>
    public partial class ImportWindow : Window
    {
        #region PropertyChanged

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate into a local first means a subscriber removed between the null
            // check and the call cannot cause a null reference.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion


        /// <summary>
        /// Assigned only by the OK handler, so it stays null when the dialog is cancelled or closed
        /// another way.
        /// </summary>
        BitmapImage _resultImage;

        public BitmapImage ResultImage
        {
            get { return _resultImage; }
        }


        #region Constructor

        /// <summary>
        /// Pages still ahead, with the current one on top; they are pushed in reverse, so CropPage
        /// comes first and ColorAdjustPage second.
        /// </summary>
        private Stack<UserControl> pagesNext = new Stack<UserControl>();
        /// <summary>
        /// Pages already left through Next, the most recent on top, so Back restores them in
        /// reverse order.
        /// </summary>
        private Stack<UserControl> pagesPrev = new Stack<UserControl>();

        public ImportWindow(ImageSource imageToCrop)
        {
            // Set before InitializeComponent so bindings in the XAML resolve against this window's
            // properties.
            this.DataContext = this;

            pagesNext.Push(new ColorAdjustPage());

            pagesNext.Push(new CropPage(imageToCrop));

            InitializeComponent();

            // Must follow InitializeComponent, which creates pageTransitionControl from the XAML.
            pageTransitionControl.ShowPage(pagesNext.Peek());

            boxTabs.SelectionChanged += new SelectionChangedEventHandler(boxTabs_SelectionChanged);
        }

        void boxTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is the second tab; only selecting it refreshes the preview, from the current
            // page's result and without advancing the wizard.
            if(boxTabs.SelectedIndex == 1)
            {
                var currentPage = pagesNext.Peek() as IPicturePage;

                currentPage.ApplyChanges();

                if (currentPage != null && currentPage.Result != null)
                {
                    // The player model takes a file, so the result is written to a temp file as
                    // BMP, deleted once the model has read it whole.
                    string tempFile = System.IO.Path.GetTempFileName();

                    var data = ImageHelper.BitmapImageToBytes<BmpBitmapEncoder>(currentPage.Result);

                    ImageHelper.SaveImageData(data, tempFile);

                    this.ProjectPlayerModel.DisplayModel = new TimeLineItemViewModel(
                        new System.IO.FileInfo(tempFile));
                    System.IO.File.Delete(tempFile);

                    // Raised so bindings on ProjectPlayerModel re-read it after DisplayModel has
                    // been replaced.
                    RaisePropertyChanged("ProjectPlayerModel");
                }
            }
        }

        #endregion


        #region Back navigation

        RelayCommand _backCommand;

        public ICommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                {
                    // Created on first read and cached, so every binding gets the same command,
                    // with CanBack as its enablement check.
                    _backCommand = new RelayCommand((p) => this.OnBack(p),
                        (p) => this.CanBack(p));
                }
                return _backCommand;
            }
        }

        bool CanBack(object parameter)
        {
            // Only OnNext fills pagesPrev, so this becomes true after the first Next and false
            // again after a paste clears the stacks.
            return this.pagesPrev.Count > 0;
        }

        void OnBack(object parameter)
        {
            // Example: after one Next, pagesPrev holds CropPage, and popping it puts CropPage back
            // on top of ColorAdjustPage. The returned page keeps its own state and receives no new
            // source.
            pagesNext.Push(pagesPrev.Pop());

            pageTransitionControl.ShowPage(pagesNext.Peek());
        }

        #endregion


        #region Next navigation

        RelayCommand _nextCommand;

        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new RelayCommand((p) => this.OnNext(p),
                        (p) => this.CanNext(p));
                }
                return _nextCommand;
            }
        }

        bool CanNext(object parameter)
        {
            // The top page is the current one, so another page must lie beneath it. With CropPage
            // and ColorAdjustPage the count is 2 and Next is allowed; after moving on the count is
            // 1 and Next stops.
            return pagesNext.Count > 1;
        }

        void OnNext(object parameter)
        {
            IPicturePage prev = pagesNext.Peek() as IPicturePage;

            // Changes are committed before the page leaves the stack, so its Result holds the
            // user's edits.
            prev.ApplyChanges();

            pagesPrev.Push(pagesNext.Pop());

            IPicturePage next = pagesNext.Peek() as IPicturePage;

            // The next page starts from the previous page's result, so the crop output becomes the
            // color adjustment input.
            next.SetSource(prev.Result);

            pageTransitionControl.ShowPage(pagesNext.Peek());
        }

        #endregion


        ProjectPlayerViewModel _projectPlayerModel;

        public ProjectPlayerViewModel ProjectPlayerModel
        {
            get
            {
                if (_projectPlayerModel == null)
                {
                    _projectPlayerModel =
                        new ProjectPlayerViewModel((string)App.Current.TryFindResource("Menu_Window_ProjectPlayer"));
                }

                return _projectPlayerModel;
            }
        }

        
        #region ButtonClick events

        private void boxOK_Click(object sender, RoutedEventArgs e)
        {
            IPicturePage currentPage = pagesNext.Peek() as IPicturePage;

            currentPage.ApplyChanges();

            // Stored before DialogResult is set, so the caller can read ResultImage once
            // ShowDialog returns true.
            _resultImage = (BitmapImage)currentPage.Result;

            this.DialogResult = true;

            this.Close();
        }

        private void boxCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;

            this.Close();
        }

        #endregion

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so the window sees Ctrl+V before the focused child control
            // handles it.
            if (e.Key == Key.V && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                var img = ImageHelper.ImageFromClipboard();

                if (img != null)
                {
                    // Both stacks are cleared so Back cannot return to pages that still hold the
                    // old image, and the pasted image starts a fresh crop and color sequence;
                    // without a clipboard image nothing changes.
                    this.pagesNext.Clear();
                    this.pagesPrev.Clear();

                    this.pagesNext.Push(new ColorAdjustPage());

                    this.pagesNext.Push(new CropPage(img));

                    pageTransitionControl.ShowPage(pagesNext.Peek());
                }
            }
        }
    }
}

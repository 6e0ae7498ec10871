/*
 * Lets the user pick one entry from an ImagesViewModel list of thumbnails, optionally narrowed by
 * a text filter. The choice is handed back through SelectedItem, and DialogResult tells accept
 * from cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PixelTuner.ViewModel;

namespace PixelTuner
{
    /// <summary>
    /// Window for selection of content from media library.
    /// </summary>
    public partial class ReplaceItemWindow : Window
    {
        public ReplaceItemWindow()
        {
            InitializeComponent();
            DataContext = new ImagesViewModel("ReplaceItemWindow");
        }

        /// <summary>
        /// Enter accepts even with nothing selected, in which case SelectedItem is null.
        /// </summary>
        private void boxThumbnails_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.DialogResult = true;
                this.Close();
            }
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
        }

        public object SelectedItem { get; set; }
        
        /// <summary>
        /// Searches the specified filter.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void SearchHandler(object sender, RoutedEventArgs e)
        {
            // The filter text is reapplied to the view model on each search event.
            TextBox textBox = sender as TextBox;
            (DataContext as ImagesViewModel).ApplyFilter(textBox.Text);
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click accepts only when a row is selected.
            if ((boxThumbnails as ListView).SelectedItem != null)
            {
                this.DialogResult = true;
                 this.SelectedItem = (boxThumbnails as ListView).SelectedItem;
                this.Close();
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult on a window shown with ShowDialog closes it, so OK and Cancel
            // need no Close call.
            SelectedItem = (boxThumbnails as ListView).SelectedItem;
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void boxThumbnails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps SelectedItem in step with the list, so Enter returns the current row.
            SelectedItem = (boxThumbnails as ListView).SelectedItem;
        }
    }
}

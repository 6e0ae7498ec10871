using System.Windows.Controls;

namespace PixelTuner.Import
{
    /// <summary>
    /// Логика взаимодействия для PreviewPage.xaml
    /// </summary>
    public partial class PreviewPage : Page
    {
        public PreviewPage()
        {
            // Loads the markup, which declares an empty page.
            InitializeComponent();
        }
    }
}

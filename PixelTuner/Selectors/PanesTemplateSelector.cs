/*
 * Picks the data template for a docking pane from the type of the view model it shows. The type
 * checks run in order and return the first match. Any item that matches none of them goes to the
 * base DataTemplateSelector, which returns null.
 */
using System.Windows;
using System.Windows.Controls;

using PixelTuner.ViewModel;

namespace PixelTuner.Selectors {
	public class PanesTemplateSelector : DataTemplateSelector {
		
        public PanesTemplateSelector() {
		}

        public DataTemplate FileViewTemplate { get; set; }
        public DataTemplate DevicesViewTemplate { get; set; }
        public DataTemplate ProjectsViewTemplate { get; set; }
        public DataTemplate ProjectPlayerViewTemplate { get; set; }
        public DataTemplate ImagesViewTemplate { get; set; }
        public DataTemplate VideosViewTemplate { get; set; }
        public DataTemplate FileStatsViewTemplate { get; set; }

        /// <summary>
        /// If one of these view model types derived from another, the earlier check would win, so
        /// changing the order can change which template a pane gets.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            if (item is FileViewModel) {
                return FileViewTemplate;
            }
            if (item is ProjectPlayerViewModel) {
                return ProjectPlayerViewTemplate;
            }
            if (item is DevicesViewModel) {
                return DevicesViewTemplate;
            }
            if (item is ProjectsViewModel) {
                return ProjectsViewTemplate;
            }
            if (item is ImagesViewModel) {
                return ImagesViewTemplate;
            }
            if (item is VideosViewModel) {
                return VideosViewTemplate;
            }

            return base.SelectTemplate(item, container);
        }
	}
}

using System.Windows;
using System.Windows.Data;

namespace Common.ViewModel
{
    public static class UIHelper
    {
        /// <summary>
        /// Binds the target's property to the path on source, e.g. a button's IsEnabled to an
        /// engine's CanPlay.
        /// </summary>
        public static void Bind(object source, string path, DependencyObject target, DependencyProperty property)
        {
            BindingOperations.SetBinding(target, property, new Binding(path) { Source = source });
        }
    }
}

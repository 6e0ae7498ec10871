/*
 * Base for view models that report changes: subclasses call RaisePropertyChanged with a property
 * name to notify PropertyChanged listeners.
 */
using System.ComponentModel;

namespace Common.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The null check skips raising when nothing has subscribed.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

/*
 * Tool pane model that exposes FileViewModel items as a read-only observable collection, whose
 * backing list can be swapped for one supplied by the caller.
 */
using System.Collections.ObjectModel;
using Workspace;

namespace PixelTuner.ViewModel
{
    public class ProjectsViewModel : ToolViewModel
    {
        #region Public Fields

        public const string ToolContentId = "ProjectsTool";
        private ReadOnlyObservableCollection<FileViewModel> _readonlyFiles;
        #endregion

        #region Private Fields

        private ObservableCollection<FileViewModel> _files = new ObservableCollection<FileViewModel>();

        #endregion

        #region Constructors

        public ProjectsViewModel(string name):base(name)
        {
            ContentId = ToolContentId;
            IsVisible = true;
        }

        #endregion
        #region Public Properties

        public ReadOnlyObservableCollection<FileViewModel> Files
        {
            get {
                // The wrapper is made on first read and tracks whatever list _files held at that
                // moment.
                if (_readonlyFiles == null)
                {
                    _readonlyFiles = new ReadOnlyObservableCollection<FileViewModel>(_files);
                }
                return _readonlyFiles;
            }
        }

        public void InitializeFilesList(ObservableCollection<FileViewModel> files)
        {
            _files = files;
            // The wrapper is rebuilt because the old one still watches the previous list; reads of
            // Files after this call return a view of the caller's collection.
            _readonlyFiles = new ReadOnlyObservableCollection<FileViewModel>(_files);
        }

        #endregion
    }
}

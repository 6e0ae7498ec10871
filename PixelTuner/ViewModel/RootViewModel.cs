/*
 * Holds the application's open project documents and the commands that act on them. Open
 * deserializes a project file into a document with the shared XML serializer, New creates one with
 * an empty timeline, Save writes it back, and Close removes it after offering to save changes.
 * Every change of active document raises ActiveDocumentChanged. This class handles that event
 * itself, copying the document's line height into application settings and reloading the images
 * tool. The tool view models are created lazily on first access, with titles looked up from
 * application resources, and several options read and write Settings.Default directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Common.Controls;
using Common.ViewModel;
using Microsoft.Win32;
using System.Text;
using System.Reflection;
using PixelTuner.Properties;

namespace PixelTuner.ViewModel
{
	/// <summary>
	/// Root view model for the application. Exposes the tool views, the commands and models the Content
	/// displayed in the document area.
	/// </summary>
	public class RootViewModel : ViewModelBase
	{
        #region Delegates and Events

        /// <summary>
        /// The delegate that must be implemented for the ActiveDocumentChanged event;
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void DocumentChangedEventHandler(object sender, DocumentChangedEventArgs e);

        /// <summary>
        /// Called with a project path after a successful open, and when a save dialog picks a file
        /// name. Both call sites check it for null first, so leaving it unset is allowed.
        /// </summary>
        internal delegate void LastUsedFileChangedDelegate(String path);
        internal LastUsedFileChangedDelegate LastUsedFileHandler { get; set; }

        #endregion

        #region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public RootViewModel()
		{
            // Each instance gets a fresh identifier, replacing the empty default of the backing
            // field.
            Id = Guid.NewGuid();

            // Step choices keyed by milliseconds, as the labels show, each paired with the text to
            // display; exposed read-only through AnchorStepCollection.
            _anchorStepCollection = new Dictionary<int, string>
			{
				{ 20, "20 ms" },
                { 50, "50 ms" },
                { 100, "100 ms" },
				{ 250, "250 ms" },
                { 500, "500 ms" },
                { 1000,"1 s" }
            };
            
            // The class listens to its own event, so each activation, close and save that raises
            // it also refreshes the images tool.
            ActiveDocumentChanged += Workspace_ActiveDocumentChanged;
        }

        /// <summary>
        /// Reads the active document from the field, which every raiser sets before raising. With
        /// no document, the images are reloaded at the stored line height; otherwise the document's
        /// height first overwrites the setting. Subscribing the new document before unsubscribing
        /// the old one matters when Save passes the same document as both: the add and remove
        /// cancel out and its subscription count is unchanged.
        /// </summary>
        void Workspace_ActiveDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (_activeDocument == null)
            {
                ImagesModel.RefreshImagesCollection(Settings.Default.LineHeight, "");
                return;
            }

            Settings.Default.LineHeight = _activeDocument.LineHeight;
            ImagesModel.RefreshImagesCollection(Settings.Default.LineHeight, "");

            e.NewDocument.PropertyChanged+=NewDocument_PropertyChanged;
            if ( e.OldDocument != null )
            {
                e.OldDocument.PropertyChanged -= NewDocument_PropertyChanged;
            }
        }

        /// <summary>
        /// Keeps the setting and images in step when a subscribed document's line height changes;
        /// other properties, and senders of other types, are ignored.
        /// </summary>
        void NewDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LineHeight" && sender is FileViewModel)
            {
                Settings.Default.LineHeight = (sender as FileViewModel).LineHeight;
                ImagesModel.RefreshImagesCollection(Settings.Default.LineHeight, "");
            }
        }

        /// <summary>
        /// Backing field for the static This accessor. The constructor does not set it, so it stays
        /// null until assigned through the setter.
        /// </summary>
        private static RootViewModel _this = null;

        /// <summary>
        /// Static so listeners need no instance; raised with a null sender and empty arguments.
        /// </summary>
        public static event EventHandler ApplicationSettingsChanged;

        public static void NotifySettingsChanged()
        {
            RaiseApplicationSettingsChanged();
        }

        protected static void RaiseApplicationSettingsChanged()
        {
            // Without subscribers the event is null, and invoking it would throw
            // NullReferenceException.
            if (ApplicationSettingsChanged != null)
            {
                ApplicationSettingsChanged(null, new EventArgs());
            }
        }

        public static RootViewModel This
        {
            get
            {
                return _this;
            }
            set
            {
                _this = value;
            }
        }

        /// <summary>
        /// Version of the assembly containing this code, not of whatever assembly started the
        /// process.
        /// </summary>
        public string AssemblyVersion
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                return assembly.GetName().Version.ToString();
            }
        }

        private bool _updatesAvailable = false;
        public bool UpdatesAvailable
        {
            get
            {
                return _updatesAvailable;
            }
            set
            {
                // The change notification fires on every assignment, even when the value is the
                // same.
                _updatesAvailable = value;
                RaisePropertyChanged("UpdatesAvailable");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// View model mapped to GUID assigned when starting application
        /// </summary>
        private Guid _id = Guid.Empty;
        public Guid Id { get { return _id; } set { _id = value; } }

        /// <summary>
        /// View model mapped to CopiedItems property.
        /// </summary>
        private ObservableCollection<TimeLineItemViewModel> _copiedItems = new ObservableCollection<TimeLineItemViewModel>();
        public ObservableCollection<TimeLineItemViewModel> CopiedItems { get { return _copiedItems; } set { _copiedItems = value; RaisePropertyChanged("CopiedItems"); } }

        private TimeLineViewModel _copiedTimeline = null;
        public TimeLineViewModel CopiedTimeline { get { return _copiedTimeline; } set { _copiedTimeline = value; RaisePropertyChanged("CopiedTimeline"); } }

        /// <summary>
        /// View model mapped to AnchorStep property.
        /// </summary>
        public int AnchorStep 
        {
            get 
            { 
                return Settings.Default.AnchorStep;
            } 
            set 
            { 
                // There is no backing field: the value lives in Settings.Default, so it is shared
                // with all other code reading that setting. This setter does not persist settings
                // to disk.
                Settings.Default.AnchorStep = value;
                RaisePropertyChanged("AnchorStep");
            } 
        }
        private Dictionary<int, string> _anchorStepCollection;
        public Dictionary<int, string> AnchorStepCollection { get { return _anchorStepCollection; } }

        public bool CutNextItems
        {
            get
            {
                return Settings.Default.CutNextItems;
            }
            set
            {
                // Stored straight into application settings, like AnchorStep.
                Settings.Default.CutNextItems = value;
                RaisePropertyChanged("CutNextItems");
            }
        }

        /// <summary>
        /// View model mapped to ActiveDocument property.
        /// </summary>
        private FileViewModel _activeDocument = null;
        public FileViewModel ActiveDocument
        {
            get
            {
                return _activeDocument;
            }

            set
            {
                // Only a different reference counts as a change. PropertyChanged is raised before
                // ActiveDocumentChanged, and the event carries the previous document, which is
                // null on first activation.
                if (_activeDocument != value)
                {
                    FileViewModel oldDoc = _activeDocument;
                    _activeDocument = value;

                    RaisePropertyChanged("ActiveDocument");

                    // The constructor always subscribes a handler, so in practice this check
                    // passes.
                    if (ActiveDocumentChanged != null)
                    {
                        ActiveDocumentChanged(this,
                            new DocumentChangedEventArgs(oldDoc,
                            _activeDocument));
                    }
                }
            }
        }
        public event DocumentChangedEventHandler ActiveDocumentChanged;

        /// <summary>
        /// Files in the workspace.
        /// </summary>
        private ObservableCollection<FileViewModel> _files = new ObservableCollection<FileViewModel>();
        private ReadOnlyObservableCollection<FileViewModel> _readonlyFiles = null;

        public ReadOnlyObservableCollection<FileViewModel> Files
        {
            get
            {
                // The wrapper is created once over the live list, so it always reflects adds and
                // removals while callers cannot change the list. Documents enter and leave only
                // through Open, New and Close.
                if (_readonlyFiles == null)
                {
                    _readonlyFiles = new ReadOnlyObservableCollection<FileViewModel>(_files);
                }
                return _readonlyFiles;
            }
        }

        /// <summary>
        /// Views for the tools to display.
        /// </summary>
        ToolViewModel[] _tools = null;
        public IEnumerable<ToolViewModel> Tools
        {
            get
            {
                if (_tools == null)
                {
                    
                    // Built once from the four lazily created tool models, so reading Tools
                    // creates all of them; VideosModel is not in this list.
                    _tools = new ToolViewModel[] { DevicesModel, ProjectsModel, ImagesModel, ProjectPlayerModel };
                }
                return _tools;
            }
        }

        /// <summary>
        /// View model mapped to DevicesModel property.
        /// </summary>
        private DevicesViewModel _devicesModel = null;
        public DevicesViewModel DevicesModel
        {
            get
            {
                if (_devicesModel == null)
                {
                    // TryFindResource returns null when the key is missing, so the tool then gets
                    // a null title rather than an exception.
                    _devicesModel = new DevicesViewModel(
                        (string)Application.Current.TryFindResource(
                        "Menu_Window_Devices"));
                }
                return _devicesModel;
            }
        }

        private ProjectsViewModel _projectsModel = null;
        public ProjectsViewModel ProjectsModel
        {
            get
            {
                if (_projectsModel == null)
                {
                    _projectsModel = new ProjectsViewModel(
                        (string)Application.Current.TryFindResource(
                        "Menu_Window_Projects"));
                    // The projects tool receives the live document list, not the read-only
                    // wrapper, so it sees every document opened or closed here.
                    _projectsModel.InitializeFilesList(_files);
                }
                return _projectsModel;
            }
        }

        /// <summary>
        /// View model mapped to ProjectPlayerModel property.
        /// </summary>
        private ProjectPlayerViewModel _projectPlayerModel = null;
        public ProjectPlayerViewModel ProjectPlayerModel
        {
            get
            {
                if (_projectPlayerModel == null)
                {
                    _projectPlayerModel = new ProjectPlayerViewModel(
                        (string)Application.Current.TryFindResource(
                        "Menu_Window_ProjectPlayer"));
                }
                return _projectPlayerModel;
            }
        }

        /// <summary>
        /// View model mapped to ImagesModel property.
        /// </summary>
        private ImagesViewModel _imagesModel = null;
        public ImagesViewModel ImagesModel
        {
            get
            {
                if (_imagesModel == null)
                {
                    _imagesModel = new ImagesViewModel(
                        (string)Application.Current.TryFindResource(
                        "Menu_Window_Images"));
                }
                return _imagesModel;
            }
        }

        /// <summary>
        /// Deletes passed item from images directory and eveywhere where is mentioned in
        /// project files.
        /// </summary>
        /// <param name="itemToRemove">Item to remove.</param>
        public void DeleteItem(TimeLineItemViewModel itemToRemove)
        {
            // A null item does nothing.
            if (itemToRemove != null)
            {
                try
                {
                    // The item's full path is passed to the images refresh as the entry to remove.
                    // RemoveBrokenReferences then drops timeline entries, in every open document,
                    // whose file no longer exists on disk.
                    ImagesModel.RefreshImagesCollection(Properties.Settings.Default.LineHeight, itemToRemove.FullName);
                    RemoveBrokenReferences();
                }
                catch (Exception x)
                {
                    // On any failure the images list is reloaded with nothing removed, so it
                    // matches the folder again, and the error text is shown.
                    ImagesModel.RefreshImagesCollection(Properties.Settings.Default.LineHeight, "");
                    MessageBox.Show(x.Message, Application.Current.MainWindow.Title);
                }
            }
        }

        private void RemoveBrokenReferences()
        {
            // remove broken, non existing references
            foreach (FileViewModel fileModel in _files)
            {
                foreach (TimeLineViewModel tlModel in fileModel.TimeLines)
                {
                    // Items to drop are gathered first and removed after the scan, because
                    // standard collections throw InvalidOperationException when changed while
                    // being enumerated. For example, a timeline with entries a, b, c where b's
                    // file is gone ends with a, c.
                    List<TimeLineItemViewModel> itemsToDelete = new List<TimeLineItemViewModel>();
                    foreach (ITimeLineDataItem tlItem in tlModel.Items)
                    {
                        // The existence check touches the file system once per item, so the cost
                        // grows with the total number of timeline items across all open documents.
                        if (!File.Exists(((tlItem as TimeLineItemViewModel)).FullName))
                        {
                            itemsToDelete.Add(tlItem as TimeLineItemViewModel);
                        }
                    }
                    foreach (TimeLineItemViewModel item in itemsToDelete)
                    {
                        tlModel.Items.Remove(item);
                    }
                }
            }
        }

        private VideosViewModel _videosModel = null;
        public VideosViewModel VideosModel
        {
            get
            {
                if (_videosModel == null)
                {
                    _videosModel = new VideosViewModel(
                        (string)Application.Current.TryFindResource("Menu_Window_Videos"));
                }
                return _videosModel;
            }
        }

        /// <summary>
        /// View model mapped to UpdateCommand property.
        /// </summary>
        private RelayCommand _updateCommand = null;
        public ICommand UpdateCommand
        {
            get
            {
                if (_updateCommand == null)
                {
                    // Created on first access and then reused, so bindings see the same command
                    // instance; the other commands below follow this pattern.
                    _updateCommand = new RelayCommand(
                        (p) => OnUpdate(p),
                        (p) => CanUpdate(p));
                }
                return _updateCommand;
            }
        }

        /// <summary>
        /// Function checks if UpdateCommand can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanUpdate(object parameter)
        {
            // Updating is always allowed.
            return true;
        }

        /// <summary>
        /// Function called when UpdateCommand is executed.
        /// </summary>
        /// <param name="parameter"></param>
        private void OnUpdate(object parameter)
        {
            // All handling of update failures lives in CheckForUpdates.
            CheckForUpdates();
        }

        private void CheckForUpdates()
        {
            // Set by any failure of Update, so the finally block asks the updater to roll back.
            bool rollBackFlag = false;

            PixelTunerAutoupdater.IAutoUpdater autoUpdater = new PixelTunerAutoupdater.AutoUpdater(Application.Current.MainWindow);
            try
            {
                //Check upgrade
                autoUpdater.Update();
            }
            catch (System.Net.WebException)
            {
                MessageBox.Show("Can not find the specified resource");
                rollBackFlag = true;
            }
            catch (System.Xml.XmlException)
            {
                rollBackFlag = true;
                MessageBox.Show("Download the upgrade file error");
            }
            catch (System.NotSupportedException)
            {
                rollBackFlag = true;
                MessageBox.Show("Upgrade address configuration error");
            }
            catch (System.ArgumentException)
            {
                rollBackFlag = true;
                MessageBox.Show("Download the upgrade file error");
            }
            catch (Exception ex)
            {
                // Catch clauses are tried in order, so this one only sees exceptions not matched
                // above. Its fixed text is followed directly by the exception message.
                rollBackFlag = true;
                MessageBox.Show("An error occurred during the upgrade process" + ex.Message);
            }
            finally
            {
                if (rollBackFlag)
                {
                    // A failing rollback is swallowed, so the error message already shown is the
                    // only feedback and no exception leaves the command.
                    try
                    {
                        autoUpdater.RollBack();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// View model mapped to OpenCommand property.
        /// </summary>
        private RelayCommand _openCommand = null;
        public ICommand OpenCommand
        {
            get
            {
                if (_openCommand == null)
                {
                    _openCommand = new RelayCommand(
                        (p) => OnOpen(p),
                        (p) => CanOpen(p));
                }
                return _openCommand;
            }
        }

        /// <summary>
        /// Function checks if OpenCommand can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanOpen(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Function called when OpenCommand is executed.
        /// </summary>
        /// <param name="parameter"></param>
		private void OnOpen(object parameter)
		{
			// The command parameter must be a string path or null; any other type makes this cast
			// throw InvalidCastException. Broken references are then purged across all open
			// documents, even when the dialog was cancelled.
			Open((String) parameter);
            RemoveBrokenReferences();
        }

        internal void Open(String path = null)
        {
            // Open a file from disk.
            if(String.IsNullOrEmpty(path))
			{
				OpenFileDialog dlg = new OpenFileDialog();
                dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
				dlg.Filter = "PixelTuner project file|*.ptp";
				// GetValueOrDefault turns a null dialog result into false, so only a confirmed
				// choice sets the path.
				if ((dlg.ShowDialog()).GetValueOrDefault())
				{
					path = dlg.FileName;
				}
			}
			if(path != null)
			{
                try
                {
                    // Disposing the reader closes the file once deserialization finishes or fails.
                    using (System.Xml.XmlTextReader sr = new System.Xml.XmlTextReader(path))
                    {
                        // A null resolver keeps the reader from fetching external resources, such
                        // as DTDs, that the file references.
                        sr.XmlResolver = null;
                        try
                        {
                            // The shared serializer knows FileViewModel.ExtraTypes, so objects of
                            // the types listed there can appear in the file.
                            FileViewModel f = (FileViewModel)_projectSerializer.Deserialize(sr);
                            // FilePath is not read from the file; it is set to where the document
                            // was loaded from. A later Save therefore writes back to the same
                            // place, unless the extension is .tmp.
                            f.FilePath = path;
                            _files.Add(f);
                            if (!string.IsNullOrEmpty(f.AudioPath))
                            {
                                // The stored audio path is handed to the document's own open-audio
                                // command.
                                f.OpenAudio.Execute(f.AudioPath);
                            }
                            // Activating raises ActiveDocumentChanged, so the document's line
                            // height becomes the setting and the images reload. IsDirty is cleared
                            // afterwards, so the freshly loaded document starts unmodified
                            // whatever these steps set.
                            ActiveDocument = f;
                            ActiveDocument.IsDirty = false;
                            if (this.LastUsedFileHandler != null)
                                this.LastUsedFileHandler(path);
                        }
                        catch (Exception)
                        {
                            // Messages come from the first merged resource dictionary, which must
                            // hold both error keys.
                            ResourceDictionary rd = Application.Current.Resources.MergedDictionaries[0];
                            String errmsg = (String)rd["Doc_Open_DeserializeError"];
                            String title = Application.Current.MainWindow.Title;
                            MessageBox.Show(errmsg, title, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                catch
                {
                    // Reached by failures outside the inner catch, such as constructing or
                    // disposing the reader.
                    ResourceDictionary rd = Application.Current.Resources.MergedDictionaries[0];
                    String errmsg = (String)rd["Doc_Open_AccessError"];
                    String title = Application.Current.MainWindow.Title;
                    MessageBox.Show(errmsg, title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
			}
		}

        /// <summary>
        /// View model mapped to NewCommand property.
        /// </summary>
        private RelayCommand _newCommand = null;
        public ICommand NewCommand
        {
            get
            {
                if (_newCommand == null)
                {
                    _newCommand = new RelayCommand(
                        (p) => OnNew(p),
                        (p) => CanNew(p));
                }
                return _newCommand;
            }
        }

        /// <summary>
        /// Function checks if NewCommand can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanNew(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Function called when NewCommand is executed.
        /// </summary>
        /// <param name="parameter"></param>
		private void OnNew(object parameter)
		{
			// A new document starts with one empty timeline and no FilePath, so its first Save
			// opens the file dialog.
			FileViewModel f = new FileViewModel();
            f.TimeLines.Add(new TimeLineViewModel());
			_files.Add(f);
			// The just-added document is last in the list, so this activates it and raises
			// ActiveDocumentChanged.
			ActiveDocument = _files.Last();
		}

        /// <summary>
        /// View model mapped to SaveCommand property.
        /// </summary>
        private RelayCommand _saveCommand = null;
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand(
                        (p) => OnSave(p),
                        (p) => CanSave(p));
                }
                return _saveCommand;
            }
        }

        /// <summary>
        /// Function checks if SaveCommand can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanSave(object parameter)
        {
            // Save, Save As and Close need an active document; they act on it, not on the command
            // parameter.
            return (ActiveDocument != null);
        }

        /// <summary>
        /// Function called when SaveCommand is executed.
        /// </summary>
        /// <param name="parameter"></param>
		private void OnSave(object parameter)
		{
			Save(ActiveDocument);
		}
        /// <summary>
        /// One serializer is built per instance and shared by Open and Save. It includes the extra
        /// types so those objects round-trip.
        /// </summary>
        private XmlSerializer _projectSerializer = new XmlSerializer(typeof(FileViewModel), FileViewModel.ExtraTypes.ToArray<Type>());

		internal void Save(FileViewModel fileToSave, bool saveAsFlag = false)
		{
			// The dialog is shown when the document has never been saved, for Save As, or when its
			// path ends in .tmp. For example, draft.tmp prompts for a new name, while show.ptp is
			// overwritten directly.
			if (fileToSave.FilePath == null || saveAsFlag || Path.GetExtension(fileToSave.FilePath) == ".tmp")
			{
				SaveFileDialog dlg = new SaveFileDialog();
                dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
				dlg.Filter = "PixelTuner project file|*.ptp";
				if ((dlg.ShowDialog()).GetValueOrDefault())
				{
					fileToSave.FilePath = dlg.FileName;
                    // The handler hears about the chosen name before the write, so it is told even
                    // if the write below fails.
                    if (this.LastUsedFileHandler != null)
                        this.LastUsedFileHandler(dlg.FileName);
                }
				else
				{
					// Cancelling the dialog returns with the document, its path and its flags
					// unchanged.
					return;
				}
			}
			if(fileToSave.FilePath != null)
			{
			    try
			    {
			        // The project is serialized into memory and the file written only when that is
			        // complete, so a failure leaves an existing file as it was.
			        var buffer = new MemoryStream();
			        using (System.Xml.XmlTextWriter sr = new System.Xml.XmlTextWriter(buffer, Encoding.UTF8))
			        {
			            sr.Formatting = System.Xml.Formatting.Indented;
			            _projectSerializer.Serialize(sr, fileToSave);
			        }
			        // ToArray still works after disposing the writer has closed the memory stream.
			        // Only at this point is the target file created or overwritten.
			        File.WriteAllBytes(fileToSave.FilePath, buffer.ToArray());
			    }
			    catch (Exception)
			    {
			        // On failure the flags stay set, which lets Close detect a save that did not
			        // complete.
			        MessageBox.Show((string)Application.Current.TryFindResource("Doc_Save_Error"), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Error);
			        return;
			    }
			    if (ActiveDocumentChanged != null)
			    {
			        // Raised with the active document as both old and new, even when the saved
			        // document is a different one, so the line-height setting and images refresh
			        // after each save.
			        ActiveDocumentChanged(this, new DocumentChangedEventArgs(_activeDocument, _activeDocument));
			    }
			    foreach(TimeLineViewModel tm in fileToSave.TimeLines)
				{
					// Change flags are cleared only after the file is written. If that fails,
					// the document stays marked as unsaved.
					tm.IsChanged = false;
				}
				// Close checks this flag after calling Save to tell whether saving went through.
				fileToSave.IsDirty = false;
                fileToSave.FileName = "";
			}
		}

        /// <summary>
        /// View model mapped to SaveAsCommand property.
        /// </summary>
        private RelayCommand _saveAsCommand = null;
        public ICommand SaveAsCommand
        {
            get
            {
                if (_saveAsCommand == null)
                {
                    _saveAsCommand = new RelayCommand(
                        (p) => OnSaveAs(p),
                        (p) => CanSaveAs(p));
                }
                return _saveAsCommand;
            }
        }

        /// <summary>
        /// Function checks if SaveAsCommand can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanSaveAs(object parameter)
        {
            return (ActiveDocument != null);
        }

        /// <summary>
        /// Function called when SaveAsCommand is executed.
        /// </summary>
        /// <param name="parameter"></param>
        private void OnSaveAs(object parameter)
        {
			Save(ActiveDocument, true);
        }

        public Visibility ExportCommandVisibility
        {
            get
            {
                // Always collapsed, so anything bound to it stays hidden.
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// View model mapped to CloseCommand property.
        /// </summary>
        private RelayCommand _closeCommand = null;
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(
                        (p) => OnClose(p),
                        (p) => CanClose(p));
                }
                return _closeCommand;
            }
        }

        /// <summary>
        /// Function checks if CloseCommand can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
		private bool CanClose(object parameter)
		{
            return (ActiveDocument != null);
		}

        /// <summary>
        /// Function called when CloseCommand is executed.
        /// </summary>
        /// <param name="parameter"></param>
		private void OnClose(object parameter)
		{
			Close(ActiveDocument);
		}

		/// <summary>
		/// Removes specified fileToClode from collection of files
		/// </summary>
		/// <param name="fileToClose">FileViewModel item to close</param>
		/// <returns>True if operation succeeded.</returns>
        internal bool Close(FileViewModel fileToClose)
        {
            // A dirty document prompts Yes, No or Cancel. Cancel, or a Yes whose save does not
            // complete, keeps the file open and returns false so the caller can abort, for
            // example when closing the application.
            if (fileToClose.IsDirty)
            {
                // The prompt text is the resource string formatted with the document's FileName as
                // its first argument.
                MessageBoxResult res = MessageBox.Show(String.Format((string)Application.Current.TryFindResource("Global_SaveChanges"), fileToClose.FileName),
                                                             Application.Current.MainWindow.Title,
                                                             MessageBoxButton.YesNoCancel);
                if (res == MessageBoxResult.Cancel)
                {
                    return false;
                }
                if (res == MessageBoxResult.Yes)
                {
                    Save(fileToClose);
                    // A cancelled or failed save leaves the document dirty; it then stays open.
                    if (fileToClose.IsDirty)
                    {
                        return false;
                    }
                }
            }
			
			// Captured before removal so the event reports the document that was active, which
			// need not be the one being closed.
			FileViewModel oldDoc = _activeDocument;
			_files.Remove(fileToClose);
			// A closed document stops handling device events, and the static events no longer hold it.
			Communication.Service.DeviceHelper.DeviceFound -= fileToClose.DeviceHelper_DeviceFound;
			Communication.Service.DeviceHelper.DeviceLost -= fileToClose.DeviceHelper_DeviceLost;
			// The last remaining document becomes active, not a neighbour: closing B among A, B, C
			// activates C, and closing the only file leaves none. The field is set directly and
			// both events are raised by hand, so they fire even when the active document stays the
			// same, as when closing a non-active file leaves the last one active.
			_activeDocument = _files.Count>0?_files.Last():null;

            RaisePropertyChanged("ActiveDocument");

            if (ActiveDocumentChanged != null)
            {
                ActiveDocumentChanged(this, new DocumentChangedEventArgs(oldDoc, _activeDocument));
            }
            return true;
        }

        /// <summary>
        /// View model mapped to AdjustDefaultsCommand property.
        /// </summary>
        private RelayCommand _adjustDefaultsCommand = null;
        public ICommand AdjustDefaultsCommand
        {
            get
            {
                if (_adjustDefaultsCommand == null)
                {
                    _adjustDefaultsCommand = new RelayCommand(
                        (p) => OnAdjustDefaults(p),
                        (p) => CanAdjustDefaults(p));
                }
                return _adjustDefaultsCommand;
            }
        }

        /// <summary>
        /// Function checks if AdjustDefaultsCommand can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool CanAdjustDefaults(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Function called when AdjustDefaultsCommand is executed.
        /// </summary>
        /// <param name="parameter"></param>
        private void OnAdjustDefaults(object parameter)
        {
            DefaultsWindow def = new DefaultsWindow();

            def.Owner = Application.Current.MainWindow;
            def.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the defaults window closes; the refresh below runs whatever
            // the dialog result.
            def.ShowDialog();
            ImagesModel.RefreshImagesCollection(Properties.Settings.Default.LineHeight, "");
            foreach (FileViewModel fileModel in Files)
            {
                foreach (TimeLineViewModel tlModel in fileModel.TimeLines)
                {
                    // Every timeline in every open document takes the current default duration,
                    // overwriting any interval it had.
                    tlModel.DefaultTimeInterval = Properties.Settings.Default.DefaultDuration;
                }
            }
        }
        #endregion // Properties

        /// <summary>
        /// Event args for the ActiveDocumentChanged event;
        /// </summary>
        public class DocumentChangedEventArgs : EventArgs
        {
            /// <summary>
            /// The old document that was active.
            /// </summary>
            private FileViewModel _oldDoc;
            public FileViewModel OldDocument
            {
                get
                {
                    return _oldDoc;
                }
            }

            /// <summary>
            /// The newly active document.
            /// </summary>
            private FileViewModel _newDoc;
            public FileViewModel NewDocument
            {
                get
                {
                    return _newDoc;
                }
            }

            /// <summary>
            /// Values are fixed at construction. OldDocument is null on first activation and
            /// NewDocument is null after the last file closes; Save passes the same document for
            /// both.
            /// </summary>
            public DocumentChangedEventArgs(FileViewModel oldDoc, FileViewModel newDoc)
            {
                _oldDoc = oldDoc;
                _newDoc = newDoc;
            }
        }
    }
}

/*
 * Hosts the main window and drives the shared RootViewModel through the window's lifetime.
 * Construction keeps one localized resource dictionary, sets the data context and links the
 * recent-file list to the view model. Loading restores the docking layout from a config file and
 * starts a background update check, whose result is set on the UI thread. Unloading saves the
 * layout again. Closing stops device seeking, saves settings and closes each open file, and
 * resumes seeking if any file refuses. Space toggles audio playback of the active document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using PixelTunerAutoupdater;

using Workspace.Layout.Serialization;
using System.IO;
using WPFSoundVisualizationLib;
using System.Threading;
using PixelTuner.ViewModel;

using Communication.Service;

namespace PixelTuner {
    public partial class MainWindow : Window {

        #region FIELDS

        private string AppID = "PixelTuner";

        private string _layoutString = Properties.Settings.Default.LayoutString;

        private BackgroundWorker _updatesCheckWorker = new System.ComponentModel.BackgroundWorker();

        #endregion FIELDS

        #region CONSTRUCTOR

        /// <summary> Default constructor </summary>
        public MainWindow() {

            // Seeking starts once the window is loaded; Window_Closing stops it and restarts it
            // only when the close is cancelled.
            this.Loaded += (s, e) => {
                DeviceHelper.StartSeeking();
            };

            Properties.Settings.Default.Reload();
            string locale = Thread.CurrentThread.CurrentUICulture.Name;
            ResourceDictionary rd = null;
            // rd ends as the first merged dictionary whose source path contains the culture name,
            // such as "de-DE", or as the last dictionary when none contain it.
            foreach (ResourceDictionary dict in Application.Current.Resources.MergedDictionaries) {
                rd = dict;
                if (rd.Source.OriginalString.Contains( locale )) {
                    break;
                }
            }
            // Every other merged dictionary is dropped, and this happens before
            // InitializeComponent so the window's resources resolve against the chosen one.
            Application.Current.Resources.MergedDictionaries.Clear();
            Application.Current.Resources.MergedDictionaries.Add( rd );

            InitializeComponent();

            // Create view model
            RootViewModel root = (RootViewModel)Application.Current.TryFindResource("RootContext");
            // The static RootViewModel.This is what every other handler in this window reads, so
            // it must be set before any of them run.
            RootViewModel.This = root;
            this.DataContext = root;

            RecentFileList.MenuClick += (s, e) => {
				RootViewModel.This.Open(e.Filepath);
			};

            // Paths the view model reports as used are pushed into the recent-file menu, which in
            // turn reopens them through MenuClick.
            RootViewModel.This.LastUsedFileHandler = (p) => {
                RecentFileList.InsertFile(p);
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs ev) {
            XmlLayoutSerializer s = new XmlLayoutSerializer(dockManager);
            s.LayoutSerializationCallback += (sender1, args) => {
                args.Content = args.Content;
            };
            
            // Let the DockingManager read the state for this layout into the XmlLayoutSerializer object
            if (File.Exists(@".\" + AppID + "Dock.config"))
            {
                // With AppID "PixelTuner" the path is ".\PixelTunerDock.config", resolved against
                // the current working directory rather than the executable's folder.
                s.Deserialize(@".\" + AppID + "Dock.config");
            }
            // The update check runs on a worker thread after the layout is restored, so a slow
            // check does not hold up the window.
            _updatesCheckWorker.DoWork += _updatesCheckWorker_DoWork;
            _updatesCheckWorker.RunWorkerAsync();
        }

		private void MainWnd_Unloaded(object sender, RoutedEventArgs e) {
            XmlLayoutSerializer s = new XmlLayoutSerializer(dockManager);
            // Serialize the dock manager data for the next time we need it
            s.Serialize(@".\" + AppID + "Dock.config");
 		}
        
        private static void UiInvoke(Action a)
        {
            // Dispatcher.Invoke runs the action synchronously on the UI thread, so the worker
            // waits until the view model property has been set.
            System.Windows.Application.Current.Dispatcher.Invoke(a);
        }

        private void _updatesCheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Any exception from the update check is swallowed, which leaves UpdatesAvailable at
            // whatever value it already had.
            try
            {
                AutoUpdater autoUpdate = new AutoUpdater(this);
                if (autoUpdate.UpdateNeeded())
                {
                    UiInvoke(() => { RootViewModel.This.UpdatesAvailable = true; });
                }
                else
                {
                    UiInvoke(() => { RootViewModel.This.UpdatesAvailable = false; });
                }
            }
            catch
            {
            }
        }

        private void ExitApplication(object sender, System.Windows.RoutedEventArgs e) {
			this.Close();
		}

		private void Window_Closing(object sender, CancelEventArgs e) {

			// Stop any device seeking 
			DeviceHelper.StopSeeking();

			// Save settings
			Properties.Settings.Default.Save();

			// Close all open files
			List<FileViewModel> openFiles = new List<FileViewModel>(RootViewModel.This.Files);
			// The loop runs over a copy, so it is unaffected if Close changes
			// RootViewModel.This.Files while files are being closed.
			foreach (var item in openFiles) {
				// Every file is tried even after one refuses, and a single refusal cancels the
				// window close; settings are saved regardless, and seeking starts again below.
				if (!RootViewModel.This.Close(item)) {
					e.Cancel = true;
				}
			}
			if (e.Cancel) {
				DeviceHelper.StartSeeking();
			}
        }

        private void MainWnd_Activated(object sender, EventArgs e)
        {
            this.Focus();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            // The base handler runs first, and the event is never marked handled, so Space still
            // reaches the focused control after toggling playback.
            base.OnPreviewKeyDown(e);

            if (e.Key == Key.Space) {
                FileViewModel activeFile = RootViewModel.This.ActiveDocument;
                if (activeFile != null) {
                    // Playing audio is stopped and stopped audio is started, each only when the
                    // command's CanExecute allows it.
                    if (activeFile.SoundPlayer.IsPlaying) {
                        if (activeFile.StopAudio.CanExecute(null)) activeFile.StopAudio.Execute(null);
                    } else {
                        if (activeFile.PlayAudio.CanExecute(null)) activeFile.PlayAudio.Execute(null);
                    }
                }
            } else {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                    switch (e.Key) {
                        case Key.Z:
                            break; 
                        case Key.Y:
                            break;
                    }
                }
            }
        }

        private void boxSwitchInsertMode_Click(object sender, RoutedEventArgs e) {
            // Each click inverts the flag, so two clicks restore the original mode.
            RootViewModel.This.CutNextItems = !RootViewModel.This.CutNextItems;
        }
		#endregion

	}
}

/*
 * Event handlers for the thumbnail list of BMP images. Dropped files are imported on a
 * BackgroundWorker: each one goes through the import window on the UI thread and is saved as a BMP
 * in the Content folder. Keyboard, double-click, selection and button handlers all act through the
 * shared RootViewModel.This. They delete items, paste clipboard images, copy an item into the
 * active timeline, feed the player, and create, edit or crop images. Most handlers that write
 * files then refresh the images collection so the list shows the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Common.Controls;
using Common.Imaging;
using PixelTuner.ViewModel;
using System.Drawing;

namespace PixelTuner.Controls.ThumbListView
{
	public partial class ThumbnailListView
	{
		#region EventHandler

		#region MainView

		/// <summary>
		/// Only the FileDrop format is handled. RunWorkerAsync takes one argument, so the ListView
		/// and the paths are packed into an object array and unpacked in DropFiles.
		/// </summary>
		private void boxThumbnails_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				string[] droppedFilePaths = e.Data.GetData(DataFormats.FileDrop, true) as string[];
				BackgroundWorker worker = new BackgroundWorker();
				worker.DoWork += DropFiles;
				worker.RunWorkerAsync(new object[] { sender, droppedFilePaths });
			}
		}

		/// <summary>
		/// Runs on the worker thread, so every use of UI objects goes through Dispatcher.Invoke.
		/// Invoke blocks until the UI thread finishes, so each file's dialog and save complete
		/// before the next file starts.
		/// </summary>
		private void DropFiles(object sender, DoWorkEventArgs ea)
		{
			object[] args = (object[])ea.Argument;
			ListView imagesView = (ListView)args[0];
			string[] droppedFilePaths = (string[])args[1];

			ImagesViewModel imagesModel = null;
			// The DataContext is read on the UI thread and stored in the captured local.
			imagesView.Dispatcher.Invoke(new Action(() => imagesModel = imagesView.DataContext as ImagesViewModel));
			string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content");
			StringBuilder errorHandling = new StringBuilder();

			foreach (string fileName in droppedFilePaths)
			{
				try
				{
					// The name is computed before the dialog, and a cancelled dialog writes
					// nothing. The previous file is already saved by this point, so two dropped
					// files with the same base name still get different targets.
					string targetFileName = GenerateFileName(dir, fileName);
					Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						Import.ImportWindow win = new Import.ImportWindow(new System.Windows.Media.Imaging.BitmapImage(new Uri(fileName)));
						Bitmap image;
						if (win.ShowDialog() == true)
						{
							image = Common.Imaging.ImageHelper.BitmapImageToBitmap<System.Windows.Media.Imaging.BmpBitmapEncoder>(win.ResultImage);
							Common.Imaging.ImageHelper.SaveBmp(targetFileName, image);
						}
					}));
				}
				catch
				{
					// Any failure for one file only adds a line here. The loop goes on with the
					// remaining files, and all errors are shown together afterwards.
					errorHandling.AppendLine(string.Format("Error copying image. File: {0}", fileName));
				}
			}

			if (errorHandling.Length > 0)
			{
				MessageBox.Show(errorHandling.ToString());
			}
			imagesView.Dispatcher.Invoke(new Action(() => imagesModel.RefreshImagesCollection(Properties.Settings.Default.LineHeight)));
			imagesView.Dispatcher.Invoke(new Action(() => imagesView.Focus()));
		}

		/// <summary>
		/// Builds a free .bmp path from the dropped file's bare name, adding _1, _2 and so on until
		/// no file exists. For example, "photo.png" with photo.bmp and photo_1.bmp already present
		/// gives photo_2.bmp, because the suffix is always applied to the first name and never
		/// stacked.
		/// </summary>
		private static string GenerateFileName(string baseDirectory, string dropFileName)
		{
			string fileNameWithExt = Path.GetFileNameWithoutExtension(dropFileName);

			fileNameWithExt += ".bmp";

			string testFileName = Path.Combine(baseDirectory, fileNameWithExt);
			string firstFileName = testFileName;

			int counter = 0;

			while (File.Exists(testFileName))
			{
				counter++;
				testFileName = Path.Combine(baseDirectory, Path.GetFileNameWithoutExtension(firstFileName) + "_" + counter.ToString() + Path.GetExtension(firstFileName));
			}

			return testFileName;
		}


		/// <summary>
		/// Handles the KeyDown event of the boxThumbnails control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
		private void boxThumbnails_KeyDown(object sender, KeyEventArgs e)
		{
			// The confirmation text comes from the "Global_ReallyRemove" resource, with the item's
			// full path as {0}. Nothing happens if no TimeLineItemViewModel is selected.
			if (e.Key == Key.Delete)
			{
				ListView lstBox = sender as ListView;
				if ((null != lstBox))
				{
					TimeLineItemViewModel selItem = lstBox.SelectedItem as TimeLineItemViewModel;
					if (null == selItem)
						return;
					string template = (string)Application.Current.TryFindResource("Global_ReallyRemove");
					string title = Application.Current.MainWindow.Title;
					string message = string.Format(template, selItem.FullName);
					var result = MessageBox.Show(message, title,
						MessageBoxButton.YesNo, MessageBoxImage.Question);

					if ((null != selItem) && result == MessageBoxResult.Yes)
					{
						RootViewModel.This.DeleteItem(selItem);
					}
				}
			}
			else if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				// If the clipboard holds no image this returns null and the paste does nothing.
				ImageSource img = ImageHelper.ImageFromClipboard();
				if (null != img)
				{
					Import.ImportWindow win = new Import.ImportWindow(img);
					if (win.ShowDialog() == true)
					{
						var image = ImageHelper.BitmapImageToBitmap<System.Windows.Media.Imaging.BmpBitmapEncoder>(win.ResultImage);

						// Unlike a drop, the user picks the target file; the dialog starts in
						// Content under the startup path.
						System.Windows.Forms.SaveFileDialog dlgSaveAs = new System.Windows.Forms.SaveFileDialog();
						dlgSaveAs.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\Content";
						dlgSaveAs.Filter = "Bmp files|*.bmp";

						if (dlgSaveAs.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						{
							ImageHelper.SaveBmp(dlgSaveAs.FileName, image);
						}
					}
				}
			}

		}

		private void SearchHandler(object sender, RoutedEventArgs e)
		{
			SearchTextBox sbr = (sender as SearchTextBox);
			RootViewModel.This.ImagesModel.ApplyFilter(sbr.Text);
		}

		/// <summary>
		/// Walks up the visual tree from the clicked element until it reaches the sender. The first
		/// ListViewItem found decides the action, and a click on empty space ends the loop without
		/// doing anything.
		/// </summary>
		private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			DependencyObject originalSource = (DependencyObject)e.OriginalSource;
			while ((null != originalSource) && ReferenceEquals(originalSource, sender) == false)
			{
				if (originalSource is ListViewItem)
				{
					ListViewItem lvi = (ListViewItem)originalSource;
					FileViewModel activeDoc = RootViewModel.This.ActiveDocument;
					if ((null == activeDoc) || (activeDoc.SelectedTimeline == null))
						break;

					TimeLineItemViewModel itemTemplate = lvi.DataContext as TimeLineItemViewModel;
					if (null == itemTemplate)
						break;

					// A clone is inserted, so the library item stays unchanged.
					TimeLineItemViewModel copyItem = (TimeLineItemViewModel)itemTemplate.Clone();

					// The copy goes at the end unless a timeline item is selected, in which case
					// it takes the index of the first selected item. For example, with three items
					// and the second selected, it goes to position 1; with none selected, to
					// position 3.
					int insertPosition = activeDoc.SelectedTimeline.Items.Count;
					foreach (TimeLineItemViewModel item in activeDoc.SelectedTimeline.Items)
					{
						if (item.IsSelected)
						{
							insertPosition = activeDoc.SelectedTimeline.Items.IndexOf(item);
							break;
						}
					}

					// InsertItems takes a collection, so the single copy is wrapped in one.
					ObservableCollection<TimeLineItemViewModel> items = new ObservableCollection<TimeLineItemViewModel>(new List<TimeLineItemViewModel> { copyItem });
					// The end time is the start time plus DefaultDuration seconds. StartTime must
					// hold a value here, since .Value on an empty nullable throws.
					copyItem.EndTime = copyItem.StartTime.Value.AddSeconds(Properties.Settings.Default.DefaultDuration);

					activeDoc.SelectedTimeline.InsertItems(items, insertPosition);
					// Returns after the first ListViewItem, so one click inserts at most one copy.
					return;
				}
				else
				{
					originalSource = VisualTreeHelper.GetParent(originalSource);
				}
			}
		}

		private void ListView_SelectionChanged(object sender, EventArgs e)
		{
			TimeLineItemViewModel selItem = (sender as ListView).SelectedItem as TimeLineItemViewModel;
			if (selItem != null)
			{
				// The player gets a new model built from the selected file's path, not the list's
				// own instance.
				RootViewModel.This.ProjectPlayerModel.DisplayModel = new TimeLineItemViewModel(new FileInfo(selItem.FullName));
			}
		}

		#endregion

		#region SettingView

		private void Create_Button_Click(object sender, RoutedEventArgs e)
		{
			Drawing.ConfigurationItem cfg = new Drawing.ConfigurationItem(Properties.Settings.Default.LineHeight, 84, 8);
			PictureEditor win = new PictureEditor(cfg);
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			win.Owner = Application.Current.MainWindow;
			win.ShowDialog();
			// The scaled image is read once the editor closes, however it was closed.
			System.Drawing.Image b = win.Config.GetScaledImage();

			System.Windows.Forms.SaveFileDialog dlgSaveAs = new System.Windows.Forms.SaveFileDialog();
			dlgSaveAs.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\Content";
			dlgSaveAs.Filter = "Bmp files|*.bmp";

			if (dlgSaveAs.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				b.Save(dlgSaveAs.FileName);
			}
			// The list is refreshed even when saving was cancelled.
			RootViewModel.This.ImagesModel.RefreshImagesCollection(Properties.Settings.Default.LineHeight);
		}

		private void Delete_Button_Click(object sender, RoutedEventArgs e)
		{
			TimeLineItemViewModel selItem = RootViewModel.This.ImagesModel.SelectedItem;
			if (null != selItem)
			{
				string template = (string)Application.Current.TryFindResource("Global_ReallyRemove");
				string title = Application.Current.MainWindow.Title;
				string message = string.Format(template, selItem.FullName);
				var result = MessageBox.Show(message, title,
					MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (result == MessageBoxResult.Yes)
				{
					RootViewModel.This.DeleteItem(selItem);
				}
			}

		}

		private void Resfresh_Button_Click(object sender, RoutedEventArgs e)
		{
			// Uses the overload without the line height argument.
			RootViewModel.This.ImagesModel.RefreshImagesCollection();
		}

		private void Change_Button_Click(object sender, RoutedEventArgs e)
		{
			TimeLineItemViewModel selItem = RootViewModel.This.ImagesModel.SelectedItem;
			if (null != selItem)
			{
				// Image.FromFile throws for a missing or unreadable file; it does not return null.
				System.Drawing.Image img = System.Drawing.Image.FromFile(selItem.FullName);
				if (null != img)
				{
					Drawing.ConfigurationItem cfg = new Drawing.ConfigurationItem(Properties.Settings.Default.LineHeight, 84, 8);
					cfg.SetScaledImage(img, true);
					PictureEditor win = new PictureEditor(cfg);
					win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					win.Owner = Application.Current.MainWindow;
					win.ShowDialog();
					System.Drawing.Image b = win.Config.GetScaledImage();

					System.Windows.Forms.SaveFileDialog dlgSaveAs = new System.Windows.Forms.SaveFileDialog();
					// The dialog is pre-filled with the item's name, so saving over the original
					// is the default choice.
					dlgSaveAs.FileName = selItem.Name;
					dlgSaveAs.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\Content";
					dlgSaveAs.Filter = "Bmp files|*.bmp";

					if (dlgSaveAs.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						b.Save(dlgSaveAs.FileName);
					}
					RootViewModel.This.ImagesModel.RefreshImagesCollection();
				}
			}
		}

		private void Crop_Button_Click(object sender, RoutedEventArgs e)
		{
			TimeLineItemViewModel selItem = RootViewModel.This.ImagesModel.SelectedItem;
			if (null != selItem)
			{
				System.Drawing.Image img = System.Drawing.Image.FromFile(selItem.FullName);
				if (null != img)
				{
					// Image.FromFile keeps the file locked until the image is disposed. Disposing
					// it at once lets the cropped result be saved over the same file; the crop
					// window works from the item's ImageSource instead.
					img.Dispose();
					Import.ImportWindow win = new Import.ImportWindow(selItem.ImageSource);
					win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					win.Owner = Application.Current.MainWindow;
					win.ShowDialog();
					System.Windows.Forms.SaveFileDialog dlgSaveAs = new System.Windows.Forms.SaveFileDialog();
					dlgSaveAs.FileName = selItem.Name;
					dlgSaveAs.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\Content";
					dlgSaveAs.Filter = "Bmp files|*.bmp";

					if (dlgSaveAs.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						// The crop result is converted only once the user confirms a save target.
						Bitmap image = ImageHelper.BitmapImageToBitmap<System.Windows.Media.Imaging.BmpBitmapEncoder>(win.ResultImage);
						ImageHelper.SaveBmp(dlgSaveAs.FileName, image);
					}
					RootViewModel.This.ImagesModel.RefreshImagesCollection();
				}
			}
		}

		#endregion

		#endregion
	}
}

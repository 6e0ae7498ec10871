/*
 * Wraps one PixelDevice for binding, exposing its info through properties that read 0, false or a
 * default when the device or its info is missing. Device status changes and finished sessions come
 * back as events; the first raises the status notifications and the second advances a progress
 * bar. The commands upload firmware or a project image on a BackgroundWorker, switch the device to
 * boot mode, or postpone an update. UpdateNeeded compares the device firmware with a version byte
 * that the static constructor reads from the bundled firmware images. Each upload calls
 * InitializeProgressBar before its worker starts, so the progress range matches the number of
 * requests the write will produce.
 */
using Communication.Service;
using Common.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Resources;
using System.IO;
using Common.Collections;

namespace PixelTuner.ViewModel
{
	public class PixelDeviceViewModel : Common.ViewModel.ViewModelBase
	{
		#region Fields and attributes

		/// <summary>
		/// Bounds and current value of the upload progress bar; Progress wraps modulo the width of
		/// this range.
		/// </summary>
		private int _progressMin;
		private int _progress;
		private int _progressMax = 100;
		private object _sync = new object();
		/// <summary>
		/// Amount added to Progress for each finished device session; InitializeProgressBar resets
		/// it to 1.
		/// </summary>
		private int _step = 1;

		private RelayCommand _uploadFirmwareCommand;
		private RelayCommand _uploadCommand;
		private RelayCommand _autoUpdateCommand;
		private RelayCommand _updatePostponeCommand;

		public Communication.Service.PixelDevice Device { get; private set; }

		public bool BootMode { get { return Device == null ? false : Device.BootMode; } }
		/// <summary>
		/// Reads false while the device has no Info yet, even if the device itself reports busy.
		/// </summary>
		public bool Busy { get { return Device == null || Device.Info == null ? false : Device.Busy; } }

		public int DeviceVersion
		{
			get
			{
				// Stays 100 only when there is no device or info; otherwise TryParse overwrites
				// it, with 0 on failure, so an unparsable name gives 0. For "Pixel Poi 3" the
				// character at index 10 is '3', giving 3.
				int result = 100;
				if (Device != null && Device.Info != null)
					if (Int32.TryParse(this.Name.Substring(10, 1), out result))
						return result;
				return result;
			}
		}

		/// <summary>
		/// Static, so every view model shares these values; the static constructor sets them and
		/// the postpone command can overwrite them for the rest of the process.
		/// </summary>
		private static int FirmwareFileVersionV2 { get; set; }
		private static int FirmwareFileVersionV3 { get; set; }

		/// <summary>
		/// Integer division truncates to whole kilobytes: an evaluated size of 3000 bytes gives 2,
		/// and anything under 1024 gives 0.
		/// </summary>
		public int ActiveProjectSize { get { return RootViewModel.This.ActiveDocument == null
		                                           ? 0
		                                           : RootViewModel.This.ActiveDocument.EvaluateBinarySize(LedsTotal) / 1024; } }

		#endregion

		#region Properities

		#region Visible

		/// <summary>
		/// Full name of device.
		/// e.g. Pixel Poi 3.0.1.3
		/// </summary>
		public string FullName
		{
			// With platform 3, boot 0 and firmware 1 this gives "Pixel Poi 3.0.1"; with no device
			// or info it gives "Pixel Poi 0.0.0".
			get { return string.Format("Pixel Poi {0}.{1}.{2}", this.PlatformVersion, this.BootVersion, this.FirmwareVersion); }
			// The value is ignored; the setter only raises a notification, and the getter always
			// reads from the device.
			private set { this.RaisePropertyChanged("FullName"); }
		}

		/// <summary>
		/// Name of device.
		/// e.g. Pixel Poi 3
		/// </summary>
		public string Name
		{
			get 
			{ 
				if(Device != null)
					return PixelDeviceSpecs.TryGetName(Device.Name);
				// Without a device the name spec lookup still runs, with an empty device name.
				return PixelDeviceSpecs.TryGetName("");
			}
			private set { this.RaisePropertyChanged("Name"); }
		}

		/// <summary>
		/// Max memory on device
		/// </summary>
		public long MaxMemory
		{
			get { return Device != null && Device.Info != null ? Device.Info.MaxMemory : 0; }
			private set { this.RaisePropertyChanged("MaxMemory"); }
		}
		
		/// <summary>
		/// Current energy level of device
		/// </summary>
		public float EnergyLevel
		{
			get { return Device != null && Device.Info != null ? Device.Info.EnergyLevel : 0; }
			private set { this.RaisePropertyChanged("EnergyLevel"); }
		}

		/// <summary>
		/// Total amount of leds
		/// </summary>
		public byte LedsTotal
		{
			get { return Device != null && Device.Info != null ? Device.Info.LedsTotal : (byte)0; }
			private set { this.RaisePropertyChanged("LedsTotal"); }
		}

		/// <summary>
		/// Firmware version of device
		/// </summary>
		public int FirmwareVersion
		{
			get { return Device != null && Device.Info != null ? Device.Info.FirmwareVersion : 0; }
			// Also raises FullName because FullName is built from this value.
			private set
			{
				this.RaisePropertyChanged("FirmwareVersion");
				this.RaisePropertyChanged("FullName");
			}
		}

		/// <summary>
		/// Boorloader version of device
		/// </summary>
		public int BootVersion
		{
			get { return Device != null && Device.Info != null ? Device.Info.BootVersion : 0; }
			private set
			{
				this.RaisePropertyChanged("BootVersion");
				this.RaisePropertyChanged("FullName");
			}
		}

		/// <summary>
		/// Platoform version of device
		/// </summary>
		public int PlatformVersion
		{
			get { return Device != null && Device.Info != null ? Device.Info.PlatformVersion : 0; }
			private set
			{
				this.RaisePropertyChanged("PlatformVersion");
				this.RaisePropertyChanged("FullName");
			}
		}

		/// <summary>
		/// Shows if update is needed
		/// </summary>
		public bool UpdateNeeded
		{
			get
			{
				// Only device versions 2 and 3 are compared; any other version, or boot mode,
				// means no update. Firmware 5 against a file version of 7 gives true.
				if (DeviceVersion == 2)
					return FirmwareVersion < FirmwareFileVersionV2 && !BootMode;
				if (DeviceVersion == 3)
					return FirmwareVersion < FirmwareFileVersionV3 && !BootMode;
				return false;
			}
		}

		/// <summary>
		/// Status code of interaction between computer and device
		/// </summary>
		public int StatusRaw
		{
			get
			{
				// A missing device is reported as PortInvalid, so bindings still get a status
				// code.
				ConnectionStatus newStatus = Device == null ? ConnectionStatus.PortInvalid : Device.Status;
				return (int)newStatus;
			}
		}

		/// <summary>
		/// Message about state of interaction between computer and device
		/// </summary>
		public string Status
		{
			get
			{
				ConnectionStatus newStatus = Device == null ? ConnectionStatus.PortInvalid : Device.Status;
				// The enum description is used as a resource key; when no resource matches, the
				// lookup gives null and so does this property.
				return (string)Application.Current.TryFindResource(EnumHelper.GetDescription(newStatus));
			}
		}

		/// <summary>
		/// Maximum limit of load progress bar
		/// </summary>
		public int ProgressMax
		{
			get { return _progressMax; }
			set
			{
				// The field is assigned before the notifications, so a listener reads the new
				// maximum.
				_progressMax = value;
				this.RaisePropertyChanged("ProgressMax");
				this.RaisePropertyChanged("Progress");
			}
		}

		/// <summary>
		/// Minimum limit of load progress bar
		/// </summary>
		public int ProgressMin
		{
			get { return _progressMin; }
			set
			{
				_progressMin = value;
				this.RaisePropertyChanged("ProgressMin");
				this.RaisePropertyChanged("Progress");
			}
		}

		/// <summary>
		/// Current load progress
		/// </summary>
		public int Progress
		{
			get { return _progress; }
			set
			{
				// The stored value is taken modulo the range width, without adding ProgressMin.
				// With min 0 and max 13, setting 13 stores 0 and setting 14 stores 1. Equal bounds
				// make the width 0, and the modulo throws DivideByZeroException.
				_progress = value % (_progressMax - _progressMin);
				this.RaisePropertyChanged("Progress");
			}
		}

		/// <summary>
		/// Size of progress bar load step after processing packet
		/// </summary>
		public int Step
		{
			get { return _step; }
			set
			{
				_step = value;
				this.RaisePropertyChanged("Step");
				this.RaisePropertyChanged("Progress");
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Runs once before the type is first used. The byte at offset 52 of each bundled image is
		/// taken as that image's firmware version, and the stream is disposed once it has been
		/// read.
		/// </summary>
		static PixelDeviceViewModel()
		{
			StreamResourceInfo res = Application.GetResourceStream(new Uri("pack://application:,,,/Files/Flash.bin"));
			System.Collections.Generic.IList<byte> buffer = StreamHelper.ReadFully(res.Stream);
			res.Stream.Dispose();
			PixelDeviceViewModel.FirmwareFileVersionV2 = buffer[52];

			res = Application.GetResourceStream(new Uri("pack://application:,,,/Files/Flash_v3.bin"));
			buffer = StreamHelper.ReadFully(res.Stream);
			res.Stream.Dispose();
			PixelDeviceViewModel.FirmwareFileVersionV3 = buffer[52];
		}

		#region Ctor

		public PixelDeviceViewModel(PixelDevice device)
		{
			// The device must not be null, because its events are subscribed here at once.
			this.Device = device;

			this.Device.StatusChanged += device_StatusChanged;
			this.Device.SessionFinished += device_SessionFinished;
			RootViewModel.ApplicationSettingsChanged += ProjectUpdateHandler;

			// Besides refreshing the size, this moves the FileChanged subscription from the old
			// document to the new one. Edits to the active document then refresh
			// ActiveProjectSize.
			RootViewModel.This.ActiveDocumentChanged += (x, e) =>
			    {
			        ProjectUpdateHandler(x, e);

			        if (e.OldDocument != null)
			        {
			            e.OldDocument.FileChanged -= ProjectUpdateHandler;
			        }

			        if (e.NewDocument != null)
			        {
			            e.NewDocument.FileChanged += ProjectUpdateHandler;
			        }
			    };

		}

		#endregion

		#region Events

		private void device_SessionFinished(DeviceSessionEventArgs e)
		{
			// Each finished session moves the bar forward by Step, and the Progress setter wraps
			// the result into the range.
			Progress += Step;
		}

		private void device_StatusChanged(EventArgs e)
		{
			this.RaisePropertyChanged("StatusRaw");
			this.RaisePropertyChanged("Status");
		}

		private void ProjectUpdateHandler(object sender, EventArgs e)
		{
			this.RaisePropertyChanged("ActiveProjectSize");
		}

		#endregion

		#region Commands

		#region UploadFirmware

		public ICommand UploadFirmwareCommand
		{
			get
			{
				// The command is created on first access and then reused, so bindings share one
				// instance.
				if (_uploadFirmwareCommand == null)
					_uploadFirmwareCommand = new RelayCommand(
						p => this.OnUploadFirmware(p),
						p => this.CanUploadFirmware(p)
						);
				return _uploadFirmwareCommand;
			}
		}

		private bool CanUploadFirmware(object parameter)
		{
			// Needs boot mode and a flash.bin file on disk next to the application. This file is
			// separate from the bundled images read by the static constructor.
			return Device != null && Device.BootMode && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flash.bin"));
		}

		private void OnUploadFirmware(object parameter)
		{

			try
			{
				// A byte array passed as the parameter takes precedence; otherwise the flash.bin
				// file on disk is used.
				byte[] binaryData = parameter as byte[];

				if (binaryData == null)
				{
					binaryData = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flash.bin"));
				}

				if (binaryData == null)
					return;

				BackgroundWorker sWorker = new BackgroundWorker();

				// The range is set before the worker starts, so sessions that finish during the
				// write advance a bar that has already been sized.
				InitializeProgressBar(binaryData);

				sWorker.DoWork += (x, e) =>
				                  	{
				                  		// The worker writes a new list copied from the array
				                  		// rather than the array itself.
				                  		Device.WriteFirmware(new List<byte>(binaryData));
				                  	};
				sWorker.RunWorkerCompleted += (x, e) =>
				                  	{
				                  		// A failed write is shown once the worker ends; the worker can be
				                  		// started off the UI thread, so the message goes through the dispatcher.
				                  		if (e.Error != null)
				                  			Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show(e.Error.Message, Application.Current.MainWindow.Title)));
				                  	};

				sWorker.RunWorkerAsync();

			}
			catch (System.Exception ex)
			{
				// Only catches failures before the worker starts; exceptions thrown inside DoWork
				// are shown by the RunWorkerCompleted handler.
				MessageBox.Show(ex.Message, Application.Current.MainWindow.Title);
			}

		}

		#endregion

		#region Upload

		public ICommand UploadCommand
		{
			get
			{
				if (_uploadCommand == null)
					_uploadCommand = new RelayCommand(
						p => this.OnUploadCommand(p),
						p => this.CanUploadCommand(p)
						);
				return _uploadCommand;
			}
		}

		private bool CanUploadCommand(object parameter)
		{
			return Device != null && !BootMode;
		}

		private void OnUploadCommand(object parameter)
		{
			// Progress is reset even when the parameter is not a file and the method returns at
			// once.
			Progress = 0;

			FileViewModel file = parameter as FileViewModel;

			if (file == null)
				return;

			// The image is built for the connected device's LED count, so the same project can
			// give different sizes on different devices.
			List<byte> data = file.GetBinaryPresentation(LedsTotal);

			InitializeProgressBar(data);
			this.RaisePropertyChanged("ProgressMax");

			// The size passed here is in whole kilobytes, by integer division, matching
			// ActiveProjectSize.
			if (ValidateProject(file, data.Count / 1024))
			{
				BackgroundWorker worker = new BackgroundWorker();

				worker.DoWork += (x, e) =>
				                 	{
				                 		Device.WriteFile(data);
				                 	};
				worker.RunWorkerCompleted += (x, e) =>
				                 	{
				                 		// Unlike the firmware upload, the error is shown directly
				                 		// here, without going through the dispatcher.
				                 		if (e.Error != null)
				                 			MessageBox.Show(e.Error.Message, Application.Current.MainWindow.Title);
				                 	};

				worker.RunWorkerAsync();
			}

		}

		private bool ValidateProject(FileViewModel file, int projectSize)
		{
			// The comparison uses >=, so a project exactly equal to MaxMemory is also refused.
			if (projectSize >= MaxMemory)
			{
				MessageBox.Show((string)Application.Current.TryFindResource("Global_NotEnoughtSpace"), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return false;
			}

			// A mismatch in height only asks for confirmation. For a line height of 40 on 36 LEDs
			// the message gets 40, 36 and 4, and answering No cancels the upload.
			if (file.LineHeight > LedsTotal)
				if (MessageBox.Show(string.Format((string)Application.Current.TryFindResource("Global_TimelineHigherThanDevice"), file.LineHeight, LedsTotal, file.LineHeight - LedsTotal), Application.Current.MainWindow.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
					return false;

			if (file.LineHeight < LedsTotal)
				if (MessageBox.Show(string.Format((string)Application.Current.TryFindResource("Global_TimelineLowerThanDevice"), file.LineHeight, LedsTotal, LedsTotal - file.LineHeight), Application.Current.MainWindow.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
					return false;

			return true;
		}

		#endregion

		#region AutoUpdate

		public ICommand AutoUpdateCommand
		{
			get
			{
				if (_autoUpdateCommand == null)
					_autoUpdateCommand = new RelayCommand(
						p => this.OnAutoUpdateCommand(p),
						p => this.CanAutoUpdateCommand(p)
						);
				return _autoUpdateCommand;
			}
		}

		private bool CanAutoUpdateCommand(object parameter)
		{
			return Device != null;
		}

		private void OnAutoUpdateCommand(object parameter)
		{
			// Only asks the device to enter boot mode; BootMode and the commands that depend on it
			// change once the device reports it.
			Device.SwitchToBoot();
		}

		#endregion

		#region UpdatePostponse

		public ICommand UpdatePostponeCommand
		{
			get
			{
				if (_updatePostponeCommand == null)
					_updatePostponeCommand = new RelayCommand(
						p => this.OnUpdatePostponeCommand(p),
						p => this.CanUpdatePostponeCommand(p)
						);
				return _updatePostponeCommand;
			}
		}

		private bool CanUpdatePostponeCommand(object parameter)
		{
			return Device != null;
		}

		private void OnUpdatePostponeCommand(object parameter)
		{
			// Setting the shared file version to the device's current firmware makes UpdateNeeded
			// false for every view model of that device version until the application restarts.
			// Only this instance raises the notification.
			if (DeviceVersion == 2)
				FirmwareFileVersionV2 = FirmwareVersion;
			else if (DeviceVersion == 3)
				FirmwareFileVersionV3 = FirmwareVersion;
			this.RaisePropertyChanged("UpdateNeeded");
		}

		#endregion

		#endregion

		#region Methods

		#region Overriden

		public override string ToString()
		{
			return this.Name;
		}

		public override bool Equals(object obj)
		{
			// Two view models are equal when both wrap devices that are equal; otherwise the base
			// implementation decides.
			if (obj is PixelDeviceViewModel)
				if ((obj as PixelDeviceViewModel).Device != null && Device != null)
					return Device.Equals((obj as PixelDeviceViewModel).Device);

			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Uses the device hash so that view models considered equal by Equals also hash alike.
			return Device != null ? Device.GetHashCode() : base.GetHashCode();
		}

		#endregion

		private void InitializeProgressBar(IList<byte> binaryData)
		{
			ProgressMin = 0;
			// The extra 1 keeps the final value from wrapping. If the estimate is 12 requests, the
			// maximum is 13, so after 12 sessions Progress is 12 rather than 0.
			ProgressMax = PixelDevice.EstimateRequestsCount(binaryData.Count) + 1;
			Step = 1;
		}

		#endregion

	}
}

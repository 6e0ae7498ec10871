/*
 * Keeps an observable list of view models for connected pixel devices. The list is seeded from the
 * devices DeviceHelper already knows, then kept current through its DeviceFound and DeviceLost
 * events. When a found device is in boot mode and reports version 2 or 3, the user is asked
 * whether to continue, and on Yes the bundled firmware image for that version is uploaded through
 * the device view model.
 */
using System;
using System.Collections.Generic;
using Communication.Service;
using Common.Collections;
using System.Windows;
using System.Windows.Resources;

namespace PixelTuner.ViewModel
{
    public class DevicesViewModel : ToolViewModel
    {
        #region Fields

        public const string ToolContentId = "DevicesTool";
        #endregion

        #region Ctor

        public DevicesViewModel(string name)
            :base(name)
        {
            IsVisible = true;
            ContentId = ToolContentId;
            // Devices must be created before existing devices are replayed through the found
            // handler, which adds to it. Replaying before subscribing keeps a device from being
            // handled by both paths at once.
            Devices = new SafeObservable<PixelDeviceViewModel>();
            
            //Add Existing devices
            DeviceHelper.Devices.ForEach((d)=>DeviceHelper_DeviceFound(new DeviceEventArgs(d)));
            //Subscribe to events
            DeviceHelper.DeviceFound += new DeviceHelper.DeviceChangedDelegate(DeviceHelper_DeviceFound);
            DeviceHelper.DeviceLost += new DeviceHelper.DeviceChangedDelegate(DeviceHelper_DeviceLost);
        }

        #endregion

        #region Properties

        public SafeObservable<PixelDeviceViewModel> Devices
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        private void DeviceHelper_DeviceFound(DeviceEventArgs e)
        {
            var pixel = e.Device as PixelDevice;
            var d = new PixelDeviceViewModel(pixel);
            // Only a PixelDevice is added to the list.
            if (pixel != null)
            {
                this.Devices.Add(d);                
            }            
            // Short-circuit order means the prompt appears only for a PixelDevice in boot mode
            // whose version (2 or 3) has a bundled firmware; answering No skips the upload.
            if (pixel != null && pixel.BootMode && (d.DeviceVersion == 2 || d.DeviceVersion == 3) && ContinueUpdate())
            {
                var res = new StreamResourceInfo();
                if (d.DeviceVersion == 2)
                {
                    res = Application.GetResourceStream(new Uri("pack://application:,,,/Files/Flash.bin"));
                }
                else if (d.DeviceVersion == 3)
                {
                    res = Application.GetResourceStream(new Uri("pack://application:,,,/Files/Flash_v3.bin"));
                }
                // The whole resource stream is read into memory and passed as the command
                // parameter.
                d.UploadFirmwareCommand.Execute(res.Stream.ReadFully());
            }
        }

        private static bool ContinueUpdate()
        {
            // Shows a blocking dialog and returns true only when Yes is clicked.
            return (MessageBox.Show("Continue update?", "PixelTuner", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
        }

        private void DeviceHelper_DeviceLost(DeviceEventArgs e)
        {
            var list = new List<PixelDeviceViewModel>();
            // Matches by device reference, and the break means only the first matching entry is
            // removed.
            for (int i = 0; i < this.Devices.Count; i++)
            {
                if (this.Devices[i].Device == e.Device)
                {
                    list.Add(this.Devices[i]);
                    break;
                }
            }
            // Removal happens after the scan, so the collection is not changed while it is being
            // indexed.
            list.ForEach((item) => this.Devices.Remove(item));
        }

        

        #endregion
    }
}

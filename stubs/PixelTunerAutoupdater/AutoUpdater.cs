// Stand-in for the PixelTunerAutoupdater library, whose update server can't be had. The update
// description is read from the address in the appSettings key "UpdateUrl" (a file path, or an
// http address on this machine), by default Updates\update.xml beside the program. It names the
// version and the files, which lie beside the description:
//   <Update Version="1.2.0.0"><File Name="PixelTuner.exe" /></Update>
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace PixelTunerAutoupdater
{
    public interface IAutoUpdater
    {
        /// <summary>
        /// Installs the update when it is newer than the running program.
        /// </summary>
        void Update();

        /// <summary>
        /// Puts back the files the last Update replaced.
        /// </summary>
        void RollBack();
    }

    /// <summary>
    /// Replaces the program's files with those of a newer version, keeping the old ones in Backup
    /// beside the program.
    /// </summary>
    public class AutoUpdater : IAutoUpdater
    {
        private readonly Window _owner;
        private readonly string _programDirectory = AppDomain.CurrentDomain.BaseDirectory;
        private readonly List<string> _replaced = new List<string>();

        public AutoUpdater(Window owner)
        {
            _owner = owner;
        }

        private string BackupDirectory
        {
            get { return Path.Combine(_programDirectory, "Backup"); }
        }

        private Uri DescriptionUri
        {
            get
            {
                string address = ConfigurationManager.AppSettings["UpdateUrl"];
                if (string.IsNullOrEmpty(address))
                {
                    address = Path.Combine(_programDirectory, "Updates", "update.xml");
                }
                return new Uri(address);
            }
        }

        /// <summary>
        /// Whether the description names a newer version than the running program's.
        /// </summary>
        public bool UpdateNeeded()
        {
            return IsNewer(ReadDescription());
        }

        public void Update()
        {
            XElement description = ReadDescription();
            if (!IsNewer(description))
            {
                MessageBox.Show(_owner, "PixelTuner is up to date.");
                return;
            }

            // Every file is fetched before any is replaced, so a failed download changes nothing.
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            using (WebClient client = new WebClient())
            {
                foreach (XElement file in description.Elements("File"))
                {
                    string name = (string)file.Attribute("Name");
                    files[name] = client.DownloadData(new Uri(DescriptionUri, name));
                }
            }

            if (Directory.Exists(BackupDirectory))
            {
                Directory.Delete(BackupDirectory, true);
            }
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                string target = Path.Combine(_programDirectory, file.Key);
                string backup = Path.Combine(BackupDirectory, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(backup));
                // A running program's file can be moved away but not overwritten.
                if (File.Exists(target))
                {
                    File.Move(target, backup);
                }
                _replaced.Add(file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, file.Value);
            }
            MessageBox.Show(_owner, "The update is installed. Restart PixelTuner to use it.");
        }

        public void RollBack()
        {
            foreach (string name in _replaced)
            {
                string target = Path.Combine(_programDirectory, name);
                string backup = Path.Combine(BackupDirectory, name);
                if (File.Exists(target))
                {
                    File.Delete(target);
                }
                if (File.Exists(backup))
                {
                    File.Move(backup, target);
                }
            }
            _replaced.Clear();
        }

        private XElement ReadDescription()
        {
            using (WebClient client = new WebClient())
            {
                return XElement.Parse(client.DownloadString(DescriptionUri));
            }
        }

        private static bool IsNewer(XElement description)
        {
            Version version = new Version((string)description.Attribute("Version"));
            return version > Assembly.GetEntryAssembly().GetName().Version;
        }
    }
}

// Stand-in for UnityEngine.SystemInfo (Unity engine, not rebuilt): this machine's identity; graphics answers the null device (nothing renders).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        private static readonly Lazy<string> UniqueId = new Lazy<string>(ComputeUniqueId);

        /// <summary>Stable per machine: SHA-1 of the OS machine id (or of an id kept in the user's local data folder).</summary>
        public static string deviceUniqueIdentifier => UniqueId.Value;

        public static string deviceName => Environment.MachineName;

        public static string deviceModel
        {
            get
            {
                string product = ReadFirstLine("/sys/class/dmi/id/product_name");
                string vendor = ReadFirstLine("/sys/class/dmi/id/sys_vendor");
                if (string.IsNullOrEmpty(product)) return RuntimeInformation.OSDescription;
                return string.IsNullOrEmpty(vendor) ? product : product + " (" + vendor + ")";
            }
        }

        // No graphics device is opened: Unity's null device answers.
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => string.Empty;
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsDeviceID => 0;
        public static int graphicsDeviceVendorID => 0;
        public static int graphicsShaderLevel => 0;
        public static bool supportsInstancing => false;

        private static string ComputeUniqueId()
        {
            string machineId = ReadFirstLine("/etc/machine-id");
            if (string.IsNullOrEmpty(machineId)) machineId = ReadFirstLine("/var/lib/dbus/machine-id");
            if (string.IsNullOrEmpty(machineId)) machineId = KeptId();
            using (var sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(machineId));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        private static string KeptId()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn");
            string file = Path.Combine(folder, "device-id");
            try
            {
                string kept = ReadFirstLine(file);
                if (!string.IsNullOrEmpty(kept)) return kept;
                string id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(folder);
                File.WriteAllText(file, id);
                return id;
            }
            catch (IOException)
            {
                return Environment.MachineName;
            }
            catch (UnauthorizedAccessException)
            {
                return Environment.MachineName;
            }
        }

        private static string ReadFirstLine(string path)
        {
            try
            {
                if (!File.Exists(path)) return null;
                string text = File.ReadAllText(path).Trim();
                int nl = text.IndexOf('\n');
                return nl >= 0 ? text.Substring(0, nl).Trim() : text;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}

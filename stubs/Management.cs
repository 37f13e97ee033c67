/* Stand-in for WMI (System.Management), in an assembly of its own name: it answers
   "Select * From Win32_USBControllerDevice" and "Select * From Win32_PnPEntity Where DeviceID = '...'"
   over the USB devices listed in the text file named by USB_DEVICES, one a line: its DeviceID, a tab,
   its Caption. No file, no devices. */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        internal readonly string Text;

        public ObjectQuery(string queryString) { Text = queryString; }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object GetPropertyValue(string propertyName) { return Properties[propertyName]; }
    }

    public class ManagementObjectCollection : List<ManagementObject> { }

    public class ManagementObjectSearcher
    {
        static readonly Regex Wql = new Regex(@"^\s*Select\s+\*\s+From\s+(\w+)(?:\s+Where\s+DeviceID\s*=\s*'((?:[^'\\]|\\.)*)')?\s*$", RegexOptions.IgnoreCase);
        readonly ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query) { this.query = query; }

        public ManagementObjectCollection Get()
        {
            Match match = Wql.Match(query.Text);
            // Only the two query shapes above are answered; other text throws ArgumentException
            // here, where WMI would run any valid WQL query.
            if (!match.Success) throw new ArgumentException("Invalid query: " + query.Text);
            string className = match.Groups[1].Value;
            string deviceId = match.Groups[2].Success ? Regex.Replace(match.Groups[2].Value, @"\\(.)", "$1") : null;
            ManagementObjectCollection found = new ManagementObjectCollection();
            string list = Environment.GetEnvironmentVariable("USB_DEVICES");
            if (string.IsNullOrEmpty(list) || !File.Exists(list)) return found;
            foreach (string line in File.ReadAllLines(list))
            {
                string[] fields = line.Split('\t');
                if (fields.Length < 2) continue;
                ManagementObject device = new ManagementObject();
                if (className.Equals("Win32_USBControllerDevice", StringComparison.OrdinalIgnoreCase) && deviceId == null)
                {
                    // WMI's Dependent paths start with the machine and namespace; this one gives
                    // only the class and key.
                    device.Properties["Dependent"] = "Win32_PnPEntity.DeviceID=\"" + fields[0].Replace("\\", "\\\\") + "\"";
                }
                else if (className.Equals("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase) && (deviceId == null || deviceId.Equals(fields[0], StringComparison.OrdinalIgnoreCase)))
                {
                    device.Properties["DeviceID"] = fields[0];
                    device.Properties["Caption"] = fields[1];
                }
                else continue;
                found.Add(device);
            }
            return found;
        }
    }
}

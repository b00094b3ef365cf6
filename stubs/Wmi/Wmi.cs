// Stand-in for WMI (System.Management) that csrfctl and wwanatcommand query; see README.md.
// Instances come from a text file, one a line: the class, then PROPERTY=value pairs, each field
// separated by '|' (for example "Win32_POTSModem|Name=Modem #2|AttachedTo=COM9"). Its path is
// $WMI_INSTANCES_FILE, or wmi_instances.txt in the working directory. It answers
// SELECT * FROM Class [WHERE Prop='v' [AND Prop2='v2' ...]].
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, string> properties;

        internal ManagementObject(Dictionary<string, string> properties)
        {
            this.properties = properties;
        }

        /// <summary>The property's value, or null when the instance has no such property.</summary>
        public object this[string propertyName]
        {
            get
            {
                string value;
                // A property the instance lacks gives null in this stub, while real WMI throws
                // ManagementException. Every value here is a string, where WMI gives each property
                // its own type.
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private static readonly Regex select = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(.*?))?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex condition = new Regex(@"^\s*(\w+)\s*=\s*'([^']*)'\s*$");
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match m = select.Match(query);
            if (!m.Success)
                throw new ArgumentException("Invalid query: " + query);
            var wanted = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (m.Groups[2].Success)
            {
                foreach (string part in Regex.Split(m.Groups[2].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    Match c = condition.Match(part);
                    if (!c.Success)
                        throw new ArgumentException("Invalid query: " + query);
                    wanted[c.Groups[1].Value] = c.Groups[2].Value;
                }
            }

            string path = Environment.GetEnvironmentVariable("WMI_INSTANCES_FILE") ?? "wmi_instances.txt";
            var found = new List<ManagementObject>();
            if (!File.Exists(path))
                return new ManagementObjectCollection(found);
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split('|');
                if (!string.Equals(fields[0].Trim(), m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    continue;
                var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string field in fields.Skip(1))
                {
                    int eq = field.IndexOf('=');
                    if (eq > 0)
                        properties[field.Substring(0, eq).Trim()] = field.Substring(eq + 1);
                }
                string value;
                if (wanted.All(w => properties.TryGetValue(w.Key, out value) && string.Equals(value, w.Value, StringComparison.OrdinalIgnoreCase)))
                    found.Add(new ManagementObject(properties));
            }
            return new ManagementObjectCollection(found);
        }
    }
}

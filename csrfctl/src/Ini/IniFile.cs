/*
 * Reads and writes key/value strings in one INI file through the Win32 private-profile functions.
 * The file path is fixed when the object is built. Writes go straight to
 * WritePrivateProfileString, and reads copy the value out of a fixed buffer.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace Ini
    {
    public class IniFile
        {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        public IniFile(string INIPath)
            {
            path = INIPath;
            }

        /// <summary>
        /// 寫入
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
            {
            WritePrivateProfileString(Section, Key, Value, this.path);
            }

        /// <summary>
        /// 讀取
        /// </summary>
        public string IniReadValue(string Section, string Key)
            {
            // Reads go through a 16383-character buffer, so a longer value comes back cut to fit.
            // A missing section or key yields the empty default passed as the third argument.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(16383);
            GetPrivateProfileString(Section, Key, "", temp, 16383, this.path);
            return temp.ToString();
            }
        }
    }

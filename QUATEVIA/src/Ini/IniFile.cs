/*
 * Reads and writes values in one INI file through the kernel32 profile-string functions. Each call
 * names the file by the stored path.
 */
using System.Text;
using System.Runtime.InteropServices; 

namespace Ini
{
	/// <summary>
	/// Description résumée de IniFile.
	/// </summary>
	public class IniFile
	{
       [DllImport("kernel32")]  
       private static extern long  WritePrivateProfileString(string section, string key, string val, string filePath);
	   [DllImport("kernel32")]  
       private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string INIPath)
        { 
            path = INIPath;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        { 
			WritePrivateProfileString(Section, Key, Value, this.path);
		}

        public string IniReadValue(string Section,string Key)
        {
            StringBuilder temp = new StringBuilder(255);
            // The buffer holds 255 characters, so a longer value comes back cut. A missing key or
            // section yields the empty default.
            GetPrivateProfileString(Section, Key,"", temp, 255, this.path);
            return temp.ToString();  
        }

		/// <summary>
		/// Public and unchecked. Set by the constructor and read on every call.
		/// </summary>
		public string path;
	}
}

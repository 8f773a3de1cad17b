/*
 * Reads values from Config.ini in the application base directory. Each call scans the whole file
 * line by line, so nothing is cached between calls.
 */
using System;
using System.IO;

namespace Brisalin.IBOSS.PRD.Basics.Library
{
    /// <summary>
    /// INI 配置文件读取（应用程序目录下）
    /// </summary>
    public class INIUtility
    {
        /// <summary>
        /// 配置文件
        /// </summary>
        public enum IniFile
        {
            /// <summary>
            /// Config.ini
            /// </summary>
            Config_File
        }

        private readonly string filePath;

        private INIUtility(string filePath)
        {
            this.filePath = filePath;
        }

        public static INIUtility Instance(IniFile iniFile)
        {
            // Each call returns a new instance for the file in
            // AppDomain.CurrentDomain.BaseDirectory.
            return new INIUtility(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.ini"));
        }

        /// <summary>
        /// 读取节中的键值，没有时为空串
        /// </summary>
        public string ReadIniData(string section, string key)
        {
            string currentSection = null;
            // File.ReadAllLines throws if the file is missing. The first matching key in the
            // matching section wins: under [Db], the line " Host = x " gives "x".
            foreach (string rawLine in File.ReadAllLines(filePath))
            {
                string line = rawLine.Trim();
                // equals must be above 0, so a line that starts with = or has no = is never read
                // as a key.
                int equals = line.IndexOf('=');
                // A bracketed line switches the current section. Key lines before the first header
                // have a null section and never match a named section.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0 && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}

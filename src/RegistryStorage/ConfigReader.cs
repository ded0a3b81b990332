/*
 * Reads a per-device string from an INI-style profile file in the user's roaming application-data
 * folder through the Win32 GetPrivateProfileString call. ReadValue handles only int and string
 * targets; any other type, and any exception, yields the caller's default.
 */
using System;
using System.IO;
using System.Text;
using App.Strings;

#pragma warning disable CA1031

namespace RegistryStorage
{
    internal class ConfigReader
    {
        private static string ConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringPool.Text91());

        private static T ReadValue<T>(string section, string key, T defaultValue, string filePath)
        {
            try
            {
                string defaultText = StringPool.Text88();
                StringBuilder buffer = new StringBuilder(512);

                // The return value is ignored. When the key is missing, the call copies
                // defaultText into the buffer, so callers get that text rather than defaultValue.
                // Values longer than the 511 characters that fit are cut short.
                NativeMethods.GetPrivateProfileString(section, key, defaultText, buffer, buffer.Capacity, filePath);

                if (typeof(T) == typeof(int))
                {
                    int value = 0;
                    // A failed parse leaves 0, not defaultValue: "abc" comes back as 0.
                    int.TryParse(buffer.ToString(), out value);
                    return (T)(object)value;
                }

                if (typeof(T) == typeof(string))
                {
                    return (T)(object)buffer.ToString();
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }

            return defaultValue;
        }

        public static string ReadConfigValue(string deviceId)
        {
            return ReadValue<string>(StringPool.Text89(), string.Format(StringPool.Text90(), deviceId), string.Empty, ConfigFilePath);
        }
    }
}

/*
 * Reads and writes DVBSBridge settings under HKEY_LOCAL_MACHINE, lists the configured sources,
 * copies a module file when it is missing or its file version differs, and loads a plug-in's
 * configuration class by reflection. The getters and setters build a full registry path from the
 * root key's name plus dvbsBridgeKey and pass it to GetRegistryValue and SetRegistryValue.
 * GetSourceNames opens the key directly instead. CopyModule depends on CompareFileVersions, which
 * needs both files to exist.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DVBSBridge.Config
{
    /// <summary>
    /// Shared DVBSBridge configuration helpers.
    /// </summary>
    public class General
    {
        public const string dvbsBridgeKey = "SOFTWARE\\DVBSBridge";

        public static string GetCurrentSourceName()
        {
            // Registry.GetValue gives the "" default when the value is absent, but null when the
            // key itself does not exist.
            return GetRegistryValue(Registry.LocalMachine + "\\" + dvbsBridgeKey, "CurrentSource", "");
        }

        public static void SetCurrentSourceName(string currentSource)
        {
            SetRegistryValue(Registry.LocalMachine + "\\" + dvbsBridgeKey, "CurrentSource", currentSource);
        }

        public static string[] GetSourceNames()
        {
            string[] sourceNames = null;
            string sourcesKey = dvbsBridgeKey + "\\Sources";
            // Each subkey of Sources is one source name. If the Sources key is missing, null is
            // returned rather than an empty array.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(sourcesKey);
            if (key != null)
            {
                sourceNames = key.GetSubKeyNames();
                key.Close();
            }
            return sourceNames;
        }

        public static string GetInstallPath()
        {
            return GetRegistryValue(Registry.LocalMachine + "\\" + dvbsBridgeKey, "Install Path", "");
        }

        public static void SetInstallPath(string installPath)
        {
            SetRegistryValue(Registry.LocalMachine + "\\" + dvbsBridgeKey, "Install Path", installPath);
        }

        public static string GetRegistryValue(string subKey, string valueName, string defaultValue)
        {
            // The cast throws if the stored value is not a string, such as a DWORD.
            return (string)Registry.GetValue(subKey, valueName, defaultValue);
        }

        public static int GetRegistryValue(string subKey, string valueName, int defaultValue)
        {
            object value = Registry.GetValue(subKey, valueName, defaultValue);
            // A null result means the key is missing, so the default is used. A stored value that
            // is not a DWORD makes the cast throw.
            return value != null ? (int)value : defaultValue;
        }

        public static void SetRegistryValue(string subKey, string valueName, object value)
        {
            // SetValue creates the key if needed and picks the registry type from the object, for
            // example an int becomes a DWORD and a string becomes a string value.
            Registry.SetValue(subKey, valueName, value);
        }

        public static bool CompareFileVersions(string source, string destination)
        {
            bool same = true;
            Version sourceVersion = new Version(FileVersionInfo.GetVersionInfo(source).FileVersion.Replace(',', '.'));
            Version destinationVersion = new Version(FileVersionInfo.GetVersionInfo(destination).FileVersion.Replace(',', '.'));
            if (sourceVersion != destinationVersion)
            {
                same = false;
            }
            return same;
        }

        public static bool CopyModule(string source, string destination)
        {
            bool result = true;
            // Any version difference triggers the copy, so an older source also overwrites a newer
            // destination.
            if (!File.Exists(destination) || !CompareFileVersions(source, destination))
            {
                File.Copy(source, destination, true);
            }
            return result;
        }

        public General()
        {
        }

        public class PropertyObject
        {
            public object classObject;
            public MethodInfo methodRefreshParameters;
            public MethodInfo methodApplyParameters;
            public MethodInfo methodResetToDefaults;

            /// <summary>
            /// Creates DVBSBridge.&lt;className&gt;.Configuration from the given assembly, passing
            /// install to its constructor. A MethodInfo field stays null if the class has no method
            /// of that name.
            /// </summary>
            public PropertyObject(string dllPath, string className, bool install)
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(dllPath);
                    string typeName = "DVBSBridge." + className + ".Configuration";
                    object[] args = new object[] { install };
                    // ignoreCase is true, so the type name is matched regardless of case.
                    classObject = assembly.CreateInstance(typeName, true, BindingFlags.Instance | BindingFlags.Public, null, args, CultureInfo.CurrentCulture, null);
                    Type type = classObject.GetType();
                    methodRefreshParameters = type.GetMethod("RefreshParameters");
                    methodApplyParameters = type.GetMethod("ApplyParameters");
                    methodResetToDefaults = type.GetMethod("ResetToDefaultParameters");
                }
                catch (FileNotFoundException ex)
                {
                    // Only a missing file is caught here, and all fields then remain null.
                    MessageBox.Show(ex.Message, "DVBSBridge Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }
    }
}

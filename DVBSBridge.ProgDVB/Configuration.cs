/*
 * Holds the settings DVBSBridge uses to run ProgDVB as a source and moves them between these
 * properties and one registry key through the Config.General helpers. The constructor with install
 * false loads the stored values at once, while install true keeps the compiled defaults.
 * ApplyParameters writes every value back; in install mode it also writes three fixed file names,
 * otherwise it copies a module file into ProgDVB's Modules folder. sourceApplicationPath is
 * derived by the SourceApplication setter and shared with ApplyParameters.
 */
using System.IO;
using Microsoft.Win32;

namespace DVBSBridge.ProgDVB
{
	public class Configuration
	{									
		/// <summary>
		/// Full key path, hive included, passed unchanged to every registry read and write here.
		/// </summary>
		private const string sourceSubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DVBSBridge\Sources\ProgDVB";
	
		/// <summary>
		/// These three bare file names are stored only in install mode.
		/// </summary>
		private const string sourceControlFile = "pdmcesourcectrl.dll";
		private const string frequencyMapFile = "pdmcebridge_channels.ini";
		private const string logFile = "pdmcebridge.log";
		
		/// <summary>
		/// The defaults are constants so they can serve as attribute arguments as well as initial,
		/// reset and fallback values; the timeouts are in seconds.
		/// </summary>
		private const string sourceApplicationDefault = @"c:\progdvb\progdvb.exe";
		private const YesNo startAsServiceDefault = YesNo.Yes;
		private const int channelChangeTimeoutDefault = 10;
		private const int shutdownTimeoutDefault = 15;
		private const int waitForSignalTimeoutDefault = 5;
		private const int startupTimeoutDefault = 15;
		private const LogLevels logLevelDefault = LogLevels.ErrorsAndWarnings;
	
		/// <summary>
		/// Both enums are stored as ints, so member order sets the stored numbers: No is 0, Yes is
		/// 1, and NoLogging through ExtendedInfo are 0 to 3.
		/// </summary>
		public enum YesNo {No, Yes};
		public enum LogLevels {NoLogging, ErrorsAndWarnings, Info, ExtendedInfo};
	
		private static string moduleFile = "PDMCEBridge.module";
		/// <summary>
		/// Computed once per type, from the install path, when the class is first used; it is the
		/// source of the module copy.
		/// </summary>
		private static string moduleFullName = Config.General.GetInstallPath() 
			+ @"\sources\ProgDVB\" + moduleFile;
	
		/// <summary>
		/// Chooses the mode in both the constructor and ApplyParameters.
		/// </summary>
		bool install;

		/// <summary>
		/// Starts as "c:\progdvb", from the default executable, so the path matches
		/// sourceApplication before any setter runs.
		/// </summary>
		private string sourceApplicationPath = new FileInfo(sourceApplicationDefault).DirectoryName;

		public Configuration(bool install)
		{
			this.install = install;
			if (!install)
			{
				// With install true nothing is read, so the object keeps the compiled defaults.
				RefreshParameters();
			}
		}

		/// <summary>
		/// Loads through the property setters, so setting SourceApplication also rederives
		/// sourceApplicationPath; the value names must match those written in ApplyParameters, such
		/// as "ChChangeTimeout" and "Log level".
		/// </summary>
		public void RefreshParameters()
		{

			SourceApplication = Config.General.GetRegistryValue(
				sourceSubKey, "Executable", sourceApplicationDefault);
			// Enum values are read as ints with the default cast to int, then cast back.
			StartAsService = (YesNo) Config.General.GetRegistryValue(
				sourceSubKey, "StartAsService", (int)startAsServiceDefault);
			ChannelChangeTimeout = Config.General.GetRegistryValue(
				sourceSubKey, "ChChangeTimeout", channelChangeTimeoutDefault);
			ShutdownTimeout = Config.General.GetRegistryValue(
				sourceSubKey, "ShutdownTimeout", shutdownTimeoutDefault);
			WaitForSignal = Config.General.GetRegistryValue(
				sourceSubKey, "WaitForSignalTimeout", waitForSignalTimeoutDefault);
			StartupTimeout = Config.General.GetRegistryValue(
				sourceSubKey, "StartupTimeout", startupTimeoutDefault);
			LogLevel = (LogLevels) Config.General.GetRegistryValue(
				sourceSubKey, "Log level", (int)logLevelDefault);
		}

		public void ApplyParameters()
		{	
			if (install)
			{
				// Only install mode records the control, frequency map and log file names.
				Config.General.SetRegistryValue(sourceSubKey, "SourceControl", sourceControlFile);
				Config.General.SetRegistryValue(sourceSubKey, "FrequencyMapFile", frequencyMapFile);
				Config.General.SetRegistryValue(sourceSubKey, "Log file", logFile);
			}
			else
			{
				// Copy module file to source location
				string moduleDir = sourceApplicationPath + @"\Modules\";
				// The copy is skipped silently unless both the Modules folder and the module file
				// exist; the folder comes from the current SourceApplication.
				if (System.IO.Directory.Exists(moduleDir))
				{
					if (System.IO.File.Exists(moduleFullName))
					{
						Config.General.CopyModule(moduleFullName, moduleDir + moduleFile);
					}
				}
			}
			Config.General.SetRegistryValue(sourceSubKey, "Executable", SourceApplication);
			// ExecutableDir is derived from Executable and not read back by RefreshParameters.
			Config.General.SetRegistryValue(sourceSubKey, "ExecutableDir", sourceApplicationPath);
			Config.General.SetRegistryValue(sourceSubKey, "StartAsService", ((int) StartAsService));
			Config.General.SetRegistryValue(sourceSubKey, "ChChangeTimeout", ChannelChangeTimeout);
			Config.General.SetRegistryValue(sourceSubKey, "ShutdownTimeout", ShutdownTimeout);
			Config.General.SetRegistryValue(sourceSubKey, "WaitForSignalTimeout", WaitForSignal);
			Config.General.SetRegistryValue(
				sourceSubKey, "StartupTimeout", StartupTimeout);
			Config.General.SetRegistryValue(
				sourceSubKey, "Log level", (int) LogLevel);
		}

		/// <summary>
		/// Changes only the in-memory values, through the setters; nothing is stored until
		/// ApplyParameters runs.
		/// </summary>
		public void ResetToDefaultParameters()
		{
			SourceApplication = sourceApplicationDefault;
			StartAsService = startAsServiceDefault;
			ChannelChangeTimeout = channelChangeTimeoutDefault;
			ShutdownTimeout = shutdownTimeoutDefault;
			WaitForSignal = waitForSignalTimeoutDefault;
			StartupTimeout = startupTimeoutDefault;
			LogLevel = logLevelDefault;
		}

		private string sourceApplication = sourceApplicationDefault;
		
		/// <summary>
		/// The Editor attribute gives this property a file-name picker in a property editor.
		/// </summary>
		[System.ComponentModel.Category("General"),
		System.ComponentModel.Description("Specifies the ProgDVB executable"),
		System.ComponentModel.DefaultValueAttribute(sourceApplicationDefault),
		System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor),
		typeof(System.Drawing.Design.UITypeEditor))]
		public string SourceApplication
		{
			get
			{
				return sourceApplication;
			}
			set
			{
				sourceApplication = value;
			
				// The setter also derives sourceApplicationPath, which ApplyParameters uses as the
				// module folder base and stores as "ExecutableDir"; assigning the backing field
				// directly would leave that path stale.
				// FileInfo throws on an empty or malformed path, so SourceApplication must be
				// given a path with a file name. For "c:\progdvb\progdvb.exe" this gives
				// "c:\progdvb".
				sourceApplicationPath = new System.IO.FileInfo(sourceApplication).DirectoryName;
			}
		}


		private YesNo startAsService = startAsServiceDefault;

		[System.ComponentModel.DefaultValue(startAsServiceDefault), 
		System.ComponentModel.Category("General"),
		System.ComponentModel.Description
			 ("Specifies whether ProgDVB will be started and stopped automatically by DVBSBridge " +
			"service")]
		public YesNo StartAsService
		{
			get
			{
				return startAsService;
			}
			set
			{
				startAsService = value;
			}
		}
		
		private int channelChangeTimeout = channelChangeTimeoutDefault;
		
		[
		System.ComponentModel.Description(
		"Specifies the maximum time that DVBSBridge waits for ChannelChanged acknowledgement from ProgDVB after " +
		"it has requested channel change (in sec)"),
		System.ComponentModel.DefaultValue(channelChangeTimeoutDefault),
		System.ComponentModel.Category("Timeouts")
		]
		public int ChannelChangeTimeout
		{
			get
			{
				return channelChangeTimeout;
			}
			set
			{
				channelChangeTimeout = value;
			}
		}
		
		private int shutdownTimeout = shutdownTimeoutDefault;
		
		[
		System.ComponentModel.DefaultValueAttribute(shutdownTimeoutDefault), 
		System.ComponentModel.Category("Timeouts"), 
		System.ComponentModel.Description(
		"Specifies how long DVBSBridge service waits for ProgDVB to shutdown after it has received a request to " +
		"do so (only applicable when ProgDVB is running as a service) (in sec)")
		]
		public int ShutdownTimeout
		{
			get
			{
				return shutdownTimeout;
			}
			set
			{
				shutdownTimeout = value;
			}
		}

		/// <summary>
		/// Exposed as WaitForSignal but stored under "WaitForSignalTimeout".
		/// </summary>
		private int waitForSignalTimeout = waitForSignalTimeoutDefault;

		[System.ComponentModel.Description(
			 "Specifies how long DVBSBridge waits for the streaming data to appear after successful channel change. " +
			"Users with motorized satellite dish should set this value to 10-15 seconds, depending on the speed of the " +
			"motor. (in sec)"),
		System.ComponentModel.DefaultValueAttribute(waitForSignalTimeoutDefault),
		System.ComponentModel.Category("Timeouts")]
		public int WaitForSignal
		{
			get
			{
				return waitForSignalTimeout;
			}
			set
			{
				waitForSignalTimeout = value;
			}
		}
		
		private int startupTimeout = startupTimeoutDefault;
		
		[System.ComponentModel.Description(
		"Specifies how long DVBSBridge service waits for ProgDVB to become operational after its start-up (only " +
		"applicable when ProgDVB is running as a service) (in sec)"),
		System.ComponentModel.Category("Timeouts"),
		System.ComponentModel.DefaultValue(startupTimeoutDefault)]
		public int StartupTimeout
		{
			get
			{
				return startupTimeout;
			}
			set
			{
				startupTimeout = value;
			}
		}

		/// <summary>
		/// Stored in the registry as an int under "Log level".
		/// </summary>
		private LogLevels logLevel = logLevelDefault;

		[System.ComponentModel.DefaultValueAttribute(logLevelDefault),
		System.ComponentModel.Description("Specifies the log level"),
		System.ComponentModel.Category("Log")]
		public LogLevels LogLevel
		{
			get
			{
				return logLevel;
			}
			set
			{
				logLevel = value;
			}
		}
	}
}

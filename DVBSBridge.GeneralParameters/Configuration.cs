/*
 * Holds the settings of the DVBSBridge service and moves them between memory and the registry
 * through DVBSBridge.Config.General. On a normal run the constructor loads the log level, current
 * source and EPG timeouts from the registry. Callers then edit them through properties whose
 * Category, Description and DefaultValue attributes describe them for property-grid style editors.
 * ApplyParameters writes them back. With the install flag set, nothing is read, and
 * ApplyParameters also writes the log file path, the EPG directory and the three sink
 * registrations, and creates the EPG directory.
 */
using System;
using System.ComponentModel;
using DVBSBridge.Config;

namespace DVBSBridge.GeneralParameters
{
	public class Configuration
	{
		/// <summary>
		/// Stored in the registry as the underlying int. Casting an int to this enum does no range
		/// check, so a stored 7 becomes an undefined LogLevels value rather than an error.
		/// </summary>
		public enum LogLevels
		{
			NoLogging = 0,
			ErrorsAndWarnings = 1,
			Info = 2,
			ExtendedInfo = 3,
		}

		/// <summary>
		/// The EPG and Sinks keys are built by concatenation, so the EPG key is the root path
		/// followed by \EPG.
		/// </summary>
		private const string dvbsSubKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DVBSBridge";
		private const string epgDVBSubKey = dvbsSubKey + @"\EPG";
		private const string sinksDVBSubKey = dvbsSubKey + @"\Sinks";
		
		/// <summary>
		/// These constants seed the fields and serve as registry fallbacks, reset values and
		/// DefaultValue attribute arguments. Attribute arguments must be constants, which is why
		/// these are const.
		/// </summary>
		private const LogLevels logLevelDefault			= LogLevels.ErrorsAndWarnings;
		private const bool epgParsingEnabledDefault		= false;
		private const int epgNoDataTimeoutDefault		= 15;		// sec
		private const int epgParsingTimeoutDefault		= 300;	// sec
		/// <summary>
		/// 43200 s is 12 hours between rescans. The parsing default of 300 s is 5 minutes, and the
		/// start delay of 600 s is 10 minutes.
		/// </summary>
		private const int epgRescanTimeoutDefault		= 43200;	// sec
		private const int epgStartParsingTimeoutDefault = 600;	// sec

		/// <summary>
		/// When true, the constructor skips the registry read and ApplyParameters also writes the
		/// install-only values below.
		/// </summary>
		private bool install;
		/// <summary>
		/// Field initializers run before the constructor body, so both paths are fixed from the
		/// install path when the object is created.
		/// </summary>
		private string logFileName = DVBSBridge.Config.General.GetInstallPath() + "\\mbsrv.log";
		private string epgDir = DVBSBridge.Config.General.GetInstallPath() + "\\EPG";
		/// <summary>
		/// Each sink's settings go under its own subkey of Sinks. They are only ever written, never
		/// read back. bdaSinkPriority has the implicit default of 0.
		/// </summary>
		private bool bdaSinkActive = true;
		private int bdaSinkPriority;
		private string bdaSinkControl = "MBBdaSink.dll";
		private bool fileSinkActive = false;
		private int fileSinkPriority = 0;
		private string fileSinkControl = "MBFileSink.dll";
		private bool chChangerSinkActive = false;
		private int chChangerSinkPriority = 0;
		private string chChangerSinkControl = "MBRndChChangerSink.dll";
		private int chChangerSimPeriod = 10;


		/// <summary>
		/// Loaded by RefreshParameters but never written by ApplyParameters, and it has no setter.
		/// </summary>
		private string currentSource = "";
		private LogLevels logLevel		= logLevelDefault;
		private bool epgParsingEnabled	= epgParsingEnabledDefault;
		private int epgNoDataTimeout	= epgNoDataTimeoutDefault;
		private int epgParsingTimeout	= epgParsingTimeoutDefault;
		private int epgRescanTimeout	= epgRescanTimeoutDefault;
		private int epgStartParsingTimeout = epgStartParsingTimeoutDefault;

		public Configuration(bool install)
		{
			this.install = install;
			if(!install)
				RefreshParameters();
		}

		/// <summary>
		/// Each read passes a fallback value. CurrentSource passes its present value, which starts
		/// as an empty string. The boolean is stored as an int, so false is passed as 0, and any
		/// nonzero stored value, such as 2, converts to true. Values go through the property
		/// setters, which accept any int without checking.
		/// </summary>
		public void RefreshParameters()
		{
			this.currentSource		= DVBSBridge.Config.General.GetRegistryValue(dvbsSubKey, "CurrentSource", currentSource);
			this.EPGParsingEnabled	= Convert.ToBoolean(DVBSBridge.Config.General.GetRegistryValue(epgDVBSubKey, "EPGParsingEnabled", Convert.ToInt32(epgParsingEnabledDefault)));
			this.NoDataTimeout		= DVBSBridge.Config.General.GetRegistryValue(epgDVBSubKey, "EPGNoDataTimeout", epgNoDataTimeoutDefault);
			this.ParsingTimeout		= DVBSBridge.Config.General.GetRegistryValue(epgDVBSubKey, "EPGParsingTimeout", epgParsingTimeoutDefault);
			this.RescanTimeout		= DVBSBridge.Config.General.GetRegistryValue(epgDVBSubKey, "EPGRescanTimeout", epgRescanTimeoutDefault);
			this.StartParsingTimeout = DVBSBridge.Config.General.GetRegistryValue(epgDVBSubKey, "EPGStartParsingTimeout", epgStartParsingTimeoutDefault);
			this.LogLevel			= (LogLevels)DVBSBridge.Config.General.GetRegistryValue(dvbsSubKey, "Log level", (int)logLevelDefault);
		}

		public void ApplyParameters()
		{
			if(install)
			{
				DVBSBridge.Config.General.SetRegistryValue(dvbsSubKey, "Log file", this.logFileName);
				
				DVBSBridge.Config.General.SetRegistryValue(epgDVBSubKey, "EPGListingsDir", this.epgDir);
				// Runs after the path is registered. The Exists check skips creation when the
				// directory is already there.
				if(!System.IO.Directory.Exists(this.epgDir))
					System.IO.Directory.CreateDirectory(this.epgDir);

				// Booleans are written as 0 or 1 to match how RefreshParameters converts them
				// back.
				DVBSBridge.Config.General.SetRegistryValue(sinksDVBSubKey + @"\BDA", "Active", Convert.ToInt32(this.bdaSinkActive));
				DVBSBridge.Config.General.SetRegistryValue(sinksDVBSubKey + @"\BDA", "Priority", this.bdaSinkPriority);
				DVBSBridge.Config.General.SetRegistryValue(sinksDVBSubKey + @"\BDA", "SinkControl", this.bdaSinkControl);

				DVBSBridge.Config.General.SetRegistryValue(sinksDVBSubKey + @"\File", "Active", Convert.ToInt32(this.fileSinkActive));
				DVBSBridge.Config.General.SetRegistryValue(sinksDVBSubKey + @"\File", "Priority", this.fileSinkPriority);
				DVBSBridge.Config.General.SetRegistryValue(sinksDVBSubKey + @"\File", "SinkControl", this.fileSinkControl);

				DVBSBridge.Config.General.SetRegistryValue(sinksDVBSubKey + @"\RndChChanger", "Active", Convert.ToInt32(this.chChangerSinkActive));
				DVBSBridge.Config.General.SetRegistryValue(sinksDVBSubKey + @"\RndChChanger", "Priority", this.chChangerSinkPriority);
				DVBSBridge.Config.General.SetRegistryValue(sinksDVBSubKey + @"\RndChChanger", "SinkControl", this.chChangerSinkControl);
				DVBSBridge.Config.General.SetRegistryValue(sinksDVBSubKey + @"\RndChChanger", "SimulChChangePeriod", this.chChangerSimPeriod);
			}
			// The EPG settings and log level are written whether or not install is set, so edits
			// persist on normal runs too.
			DVBSBridge.Config.General.SetRegistryValue(epgDVBSubKey, "EPGParsingEnabled", Convert.ToInt32(this.EPGParsingEnabled));
			DVBSBridge.Config.General.SetRegistryValue(epgDVBSubKey, "EPGNoDataTimeout", this.NoDataTimeout);
			DVBSBridge.Config.General.SetRegistryValue(epgDVBSubKey, "EPGParsingTimeout", this.ParsingTimeout);
			DVBSBridge.Config.General.SetRegistryValue(epgDVBSubKey, "EPGRescanTimeout", this.RescanTimeout);
			DVBSBridge.Config.General.SetRegistryValue(epgDVBSubKey, "EPGStartParsingTimeout", this.StartParsingTimeout);
			DVBSBridge.Config.General.SetRegistryValue(dvbsSubKey, "Log level", (int)this.LogLevel);
		}

		/// <summary>
		/// Changes only the in-memory values of the editable properties. ApplyParameters must
		/// follow to persist them, and CurrentSource and the install-only fields are left as they
		/// are.
		/// </summary>
		public void ResetToDefaultParameters()
		{
			this.EPGParsingEnabled = epgParsingEnabledDefault;
			this.NoDataTimeout = epgNoDataTimeoutDefault;
			this.ParsingTimeout = epgParsingTimeoutDefault;
			this.RescanTimeout = epgRescanTimeoutDefault;
			this.StartParsingTimeout = epgStartParsingTimeoutDefault;
			this.LogLevel = logLevelDefault;
		}

		[Category("Application")]
		[Description("Current source application")]
		public string CurrentSource
		{
			get{ return currentSource; }
		}

		[Category("Application")]
		[Description("Specifies the log level of DVBSBridge service")]
		[DefaultValue(logLevelDefault)]
		public LogLevels LogLevel
		{
			get{ return logLevel; }
			set{ logLevel = value; }
		}

		[Category("EPG")]
		[Description("Specifies whether parsing of EPG information from the stream is enabled")]
		[DefaultValue(epgParsingEnabledDefault)]
		public bool EPGParsingEnabled
		{
			get{ return epgParsingEnabled; }
			set{ epgParsingEnabled = value; }
		}

		/// <summary>
		/// Seconds. Like the other timeout properties, it stores any value given, including zero or
		/// negatives.
		/// </summary>
		[Category("EPG")]
		[Description("Specifies the timeout before parsing engine receives at least one EIT packet on the currently selected channel (in sec)")]
		[DefaultValue(epgNoDataTimeoutDefault)]
		public int NoDataTimeout
		{
			get{ return epgNoDataTimeout; }
			set{ epgNoDataTimeout = value; }
		}

		[Category("EPG")]
		[Description("Specifies the timeout value to complete parsing of the EPG information once it was actually started (in sec)")]
		[DefaultValue(epgParsingTimeoutDefault)]
		public int ParsingTimeout
		{
			get{ return epgParsingTimeout; }
			set{ epgParsingTimeout = value; }
		}

		[Category("EPG")]
		[Description("Specifies the time period between two consequitive EPG scannings (in sec)")]
		[DefaultValue(epgRescanTimeoutDefault)]
		public int RescanTimeout
		{
			get{ return epgRescanTimeout; }
			set{ epgRescanTimeout = value; }
		}

		[Category("EPG")]
		[Description("Specifies the time period, which should elapse after playback or recording has been stopped, before EPG parsing begins (in sec)")]
		[DefaultValue(epgStartParsingTimeoutDefault)]
		public int StartParsingTimeout
		{
			get{ return epgStartParsingTimeout; }
			set{ epgStartParsingTimeout = value; }
		}
	}
}

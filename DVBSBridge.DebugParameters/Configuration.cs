/*
 * Holds the bridge's debug settings and moves them between memory and a registry key under
 * HKEY_LOCAL_MACHINE. The constructor loads them from the registry unless it is told it runs
 * during install. RefreshParameters reads the settings, ApplyParameters writes them, and
 * ResetToDefaultParameters restores the constants in memory only. The properties carry Category,
 * Description and DefaultValue attributes from System.ComponentModel, so a property grid can show
 * and edit them.
 */
using DVBSBridge.Config;
using System.ComponentModel;

namespace DVBSBridge.DebugParameters {
    public class Configuration {
        public enum YesNo { No, Yes };
        public enum TunerControlTypes { BDAdriver, TunerSimulator, SourceApplication};

        /// <summary>
        /// Full key path, hive included, passed to General for every read and write.
        /// </summary>
        private const string debugSubKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\DVBSBridge\\Debug";
     
        private const YesNo duplicateStreamToFileDefault = YesNo.No;
        private const int emulatorStreamDelayDefault = 0;
        private const int simChannelChangePeriodDefault = 15;
        private const TunerControlTypes tunerControlTypeDefault = TunerControlTypes.BDAdriver;

        /// <summary>
        /// Kept from the constructor, where it only decides whether the registry is read at
        /// construction.
        /// </summary>
        private bool install;
        private YesNo duplicateStreamToFile;
        private int emulatorStreamDelay;
        /// <summary>
        /// Only this field has an initializer. During install the other fields stay at their zero
        /// values, No, 0 and BDAdriver, which equal their defaults, so all four start at their
        /// defaults without a registry read.
        /// </summary>
        private int simChannelChangePeriod = simChannelChangePeriodDefault;
        private TunerControlTypes tunerControlType;

        public Configuration(bool install) {
            this.install = install;
            if (!install) RefreshParameters();
        }

        public void RefreshParameters() {
            // Stored ints are cast to the enums without a check, so a stored 5 becomes a
            // TunerControlTypes value with no name. These value names must match those in
            // ApplyParameters; the period is stored as SimulChChangePeriod, not under its property
            // name.
            DuplicateStreamToFile = (YesNo)General.GetRegistryValue(debugSubKey, "DuplicateStreamToFile", (int)duplicateStreamToFileDefault);
            EmulatorStreamDelay = General.GetRegistryValue(debugSubKey, "EmulatorStreamDelay", emulatorStreamDelayDefault);
            SimChannelChangePeriod = General.GetRegistryValue(debugSubKey, "SimulChChangePeriod", simChannelChangePeriodDefault);
            TunerControlType = (TunerControlTypes)General.GetRegistryValue(debugSubKey, "TunerControlType", (int)tunerControlTypeDefault);
        }

        public void ApplyParameters() {
            General.SetRegistryValue(debugSubKey, "DuplicateStreamToFile", (int)DuplicateStreamToFile);
            General.SetRegistryValue(debugSubKey, "EmulatorStreamDelay", EmulatorStreamDelay);
            General.SetRegistryValue(debugSubKey, "SimulChChangePeriod", SimChannelChangePeriod);
            General.SetRegistryValue(debugSubKey, "TunerControlType", (int)TunerControlType);
        }

        /// <summary>
        /// Changes only the in-memory values; ApplyParameters must run afterward to write them to
        /// the registry.
        /// </summary>
        public void ResetToDefaultParameters() {
            DuplicateStreamToFile = duplicateStreamToFileDefault;
            EmulatorStreamDelay = emulatorStreamDelayDefault;
            SimChannelChangePeriod = simChannelChangePeriodDefault;
            TunerControlType = tunerControlTypeDefault;
        }
        
        #region Properties 

        /// <summary>
        /// DefaultValue uses the same constants as ResetToDefaultParameters, so a property grid
        /// treats reset values as unchanged.
        /// </summary>
        [Category("Debug"), Description("Store the stream to file.")]
        [DefaultValue(duplicateStreamToFileDefault)]
        public YesNo DuplicateStreamToFile {
            get { return duplicateStreamToFile; }
            set { duplicateStreamToFile = value; }
        }

        [DefaultValue(emulatorStreamDelayDefault)]
        [Category("Debug"), Description("Delay in sec between channel changed event and start streaming (simulator only).")]
        public int EmulatorStreamDelay {
            get { return emulatorStreamDelay; }
            set { emulatorStreamDelay = value; }
        }

        [Category("Debug"), Description("Time between channel changes (simulator only).")]
        [DefaultValue(simChannelChangePeriodDefault)]
        public int SimChannelChangePeriod {
            get { return simChannelChangePeriod; }
            set { simChannelChangePeriod = value;}
        }

        [Category("Debug"), Description("Set channel change source.")]
        [DefaultValue(tunerControlTypeDefault)]
        public TunerControlTypes TunerControlType {
            get { return tunerControlType; }
            set { tunerControlType = value; }
        }
        #endregion
    }
}

/*
 * Drives each job of the configuration program end to end. Command-line installs go through Main
 * via Program.Run, and window jobs open the form with Program.Start, edit grids and invoke
 * handlers by name through reflection. Each test first resets the registry under its own key,
 * usually with Program.Installed, then seeds values and reads them back with Program.Value to
 * check what the form showed or saved. An Answerer around each window answers message boxes and
 * records their captions, so each asserted caption list states exactly which boxes a job raised
 * and in what order.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace DVBSBridge.Config.Tests {
	/// <summary>
	/// One test for each job, run as the user runs it.
	/// </summary>
	public class JobTests {
		[Fact]
		public void InstallWritesTheDefaultsSilently() {
			Program.ClearRegistry();
			// The EPG folder is removed first, so the later Directory.Exists check shows that
			// /install created it rather than finding it left by an earlier run.
			string epg = Path.Combine(Program.InstallDir, "EPG");
			if (Directory.Exists(epg))
				Directory.Delete(epg);

			// An empty caption list means /install finished without a single message box; Run
			// makes the install folder the current directory, which is why every expected path
			// below starts with InstallDir.
			Assert.Empty(Program.Run("/install"));

			Assert.Equal(Program.InstallDir, Program.Value("", "Install Path"));
			Assert.Equal(Program.InstallDir + "\\mbsrv.log", Program.Value("", "Log file"));
			Assert.Equal(Program.InstallDir + "\\EPG", Program.Value(@"\EPG", "EPGListingsDir"));
			Assert.True(Directory.Exists(epg));
			Assert.Equal("MBBdaSink.dll", Program.Value(@"\Sinks\BDA", "SinkControl"));
			// Numbers stored in the registry come back from Registry.GetValue boxed as int, so
			// they compare equal to plain int literals here.
			Assert.Equal(0, Program.Value(@"\Sinks\File", "Active"));
			Assert.Equal(10, Program.Value(@"\Sinks\RndChChanger", "SimulChChangePeriod"));
			Assert.Equal(43200, Program.Value(@"\EPG", "EPGRescanTimeout"));
			Assert.Equal(1, Program.Value("", "Log level"));
			Assert.Equal(15, Program.Value(@"\Debug", "SimulChChangePeriod"));
		}

		[Fact]
		public void InstallSourceWritesTheSourceDefaults() {
			Program.ClearRegistry();
			Program.Run("/install");

			Assert.Empty(Program.Run("/installsource", "progdvb"));

			// The list holds exactly this one source, and it also becomes the current source,
			// checked a few lines down.
			Assert.Equal(new[] { "progdvb" }, General.GetSourceNames());
			Assert.Equal("pdmcesourcectrl.dll", Program.Value(@"\Sources\progdvb", "SourceControl"));
			Assert.Equal("pdmcebridge_channels.ini", Program.Value(@"\Sources\progdvb", "FrequencyMapFile"));
			Assert.Equal("pdmcebridge.log", Program.Value(@"\Sources\progdvb", "Log file"));
			Assert.Equal(@"c:\progdvb\progdvb.exe", Program.Value(@"\Sources\progdvb", "Executable"));
			Assert.Equal(10, Program.Value(@"\Sources\progdvb", "ChChangeTimeout"));
			Assert.Equal("progdvb", General.GetCurrentSourceName());

			// Once a source is listed, installing one leaves the current source alone.
			General.SetCurrentSourceName("other");
			Program.Run("/installsource", "progdvb");
			Assert.Equal("other", General.GetCurrentSourceName());
		}

		[Fact]
		public void PlainStartShowsAndSavesTheStoredValues() {
			Program.Installed();
			// Values that differ from the defaults are seeded before the window opens, to show
			// that the grids read the registry: NoDataTimeout comes from EPG\EPGNoDataTimeout and
			// ChannelChangeTimeout from the source's ChChangeTimeout.
			General.SetRegistryValue(Program.Key + @"\EPG", "EPGNoDataTimeout", 42);
			General.SetRegistryValue(Program.SourceKey, "ChChangeTimeout", 7);

			using (Answerer answerer = new Answerer(DialogResult.Yes)) {
				using (DVBSBridgeConfigForm form = Program.Start(false)) {
					Assert.Equal(42, Program.Shown(form, "generalPropertyGrid", "NoDataTimeout"));
					Assert.Equal(7, Program.Shown(form, "sourcePropertyGrid", "ChannelChangeTimeout"));

					Program.Edit(form, "generalPropertyGrid", "NoDataTimeout", "50");
					Program.Click(form, "buttonApply_Click");
					Assert.Equal(50, Program.Value(@"\EPG", "EPGNoDataTimeout"));
					// Apply is disabled once the edit is stored.
					Assert.False(Program.Field<Button>(form, "buttonApply").Enabled);

					Program.Edit(form, "sourcePropertyGrid", "ChannelChangeTimeout", "20");
					Program.Click(form, "buttonOk_Click");
					Assert.Equal(20, Program.Value(@"\Sources\progdvb", "ChChangeTimeout"));
					// OK stores the source grid's edit and closes the window, which IsDisposed
					// confirms.
					Assert.True(form.IsDisposed);
				}
				// No captions: neither Apply nor OK asked anything.
				Assert.Empty(answerer.Captions);

				using (DVBSBridgeConfigForm form = Program.Start(false)) {
					Assert.Equal(20, Program.Shown(form, "sourcePropertyGrid", "ChannelChangeTimeout"));
					Program.Edit(form, "generalPropertyGrid", "LogLevel", "Info");
					Program.Click(form, "buttonCancel_Click");
					Assert.True(form.IsDisposed);
				}
				Assert.Equal(new[] { "Close DVBSBridge Configuration" }, answerer.Captions);
			}
			// Cancel with a pending edit raised one question, answered Yes; Log level then reads 2
			// instead of the 1 that /install wrote, so the Yes kept the Info edit.
			Assert.Equal(2, Program.Value("", "Log level"));
		}

		[Fact]
		public void ResetToDefaultsShowsAndSavesTheDefaults() {
			Program.Installed();
			General.SetRegistryValue(Program.Key + @"\EPG", "EPGParsingTimeout", 1);
			General.SetRegistryValue(Program.SourceKey, "StartupTimeout", 2);
			General.SetRegistryValue(Program.Key + @"\Debug", "EmulatorStreamDelay", 3);

			using (Answerer answerer = new Answerer(DialogResult.Yes))
			using (DVBSBridgeConfigForm form = Program.Start(true)) {
				// The seeded 1, 2 and 3 differ from the defaults, so each reset button is seen to
				// replace its own grid's value with 300, 15 and 0.
				Program.Click(form, "buttonGeneralRTD_Click");
				Program.Click(form, "buttonSourceRTD_Click");
				Program.Click(form, "buttonDebugRTD_Click");
				Assert.Equal(300, Program.Shown(form, "generalPropertyGrid", "ParsingTimeout"));
				Assert.Equal(15, Program.Shown(form, "sourcePropertyGrid", "StartupTimeout"));
				Assert.Equal(0, Program.Shown(form, "debugPropertyGrid", "EmulatorStreamDelay"));

				Program.Click(form, "buttonApply_Click");
			}
			// The defaults reach the registry through the Apply click made before the window was
			// disposed.
			Assert.Equal(300, Program.Value(@"\EPG", "EPGParsingTimeout"));
			Assert.Equal(15, Program.Value(@"\Sources\progdvb", "StartupTimeout"));
			Assert.Equal(0, Program.Value(@"\Debug", "EmulatorStreamDelay"));
		}

		[Fact]
		public void SavingSourceSettingsCopiesTheModuleWhenItsVersionDiffers() {
			Program.Installed();
			// An assembly serves as the shipped module because it carries a file version to
			// compare; InPlayerFolder then points Executable at a ProgDVB folder with no module,
			// so the first Apply has to copy it.
			string shipped = Module.Ship(typeof(object).Assembly.Location);
			string copied = Module.InPlayerFolder();

			using (Answerer answerer = new Answerer(DialogResult.OK))
			using (DVBSBridgeConfigForm form = Program.Start(false)) {
				Program.Click(form, "buttonApply_Click");
				Assert.Equal(File.ReadAllBytes(shipped), File.ReadAllBytes(copied));

				// Backdating the copy to 2000 and finding that year kept shows the second Apply
				// did not rewrite a module whose version matches.
				File.SetLastWriteTimeUtc(copied, new System.DateTime(2000, 1, 1));
				Program.Click(form, "buttonApply_Click");
				Assert.Equal(2000, File.GetLastWriteTimeUtc(copied).Year);

				// A different assembly has another file version, so the next Apply replaces it
				// with the shipped bytes.
				File.Copy(typeof(Assert).Assembly.Location, copied, true);
				Program.Click(form, "buttonApply_Click");
				Assert.Equal(File.ReadAllBytes(shipped), File.ReadAllBytes(copied));
				Assert.Empty(answerer.Captions);
			}
		}

		[Fact]
		public void ChangeSourceLoadsAndStoresAListedSource() {
			Program.Installed();
			General.SetCurrentSourceName("gone");
			// The current source names one with no key, and broken gets a key with no values, so
			// it can't be loaded beside the installed progdvb.
			Registry.LocalMachine.CreateSubKey(General.dvbsBridgeKey + @"\Sources\broken").Close();

			using (Answerer answerer = new Answerer(DialogResult.Yes))
			using (DVBSBridgeConfigForm form = Program.Start(false)) {
				// With the current source not listed, the form starts holding no source object.
				Assert.Null(Program.Field<General.PropertyObject>(form, "sourceObject"));
				Program.Click(form, "changeSourceButton_Click");
				ComboBox sources = Program.Field<ComboBox>(form, "sourcesComboBox");
				Assert.True(sources.Enabled);

				// Setting SelectedItem acts as a user's pick: progdvb loads, becomes current,
				// enables Apply and locks the list again.
				sources.SelectedItem = "progdvb";
				Assert.Equal("progdvb", General.GetCurrentSourceName());
				object shown = Program.Field<PropertyGrid>(form, "sourcePropertyGrid").SelectedObject;
				Assert.Equal("DVBSBridge.ProgDVB.Configuration", shown.GetType().FullName);
				Assert.True(Program.Field<Button>(form, "buttonApply").Enabled);
				Assert.False(sources.Enabled);

				// The broken source first asks Change Source, answered Yes, then fails with an
				// error box; the current source and the grid's object stay those of progdvb.
				sources.SelectedItem = "broken";
				Assert.Equal(new[] { "Change Source", "DVBSBridge Configuration Error" }, answerer.Captions);
				Assert.Equal("progdvb", General.GetCurrentSourceName());
				Assert.Same(shown, Program.Field<PropertyGrid>(form, "sourcePropertyGrid").SelectedObject);
			}
		}

		[Fact]
		public void DebugTabShowsAndSavesTheDebugSettingsOnlyWithDebug() {
			Program.Installed();
			// 25 is seeded under Debug\SimulChChangePeriod, which the debug grid shows as
			// SimChannelChangePeriod.
			General.SetRegistryValue(Program.Key + @"\Debug", "SimulChChangePeriod", 25);

			using (Answerer answerer = new Answerer(DialogResult.OK)) {
				using (DVBSBridgeConfigForm form = Program.Start(true)) {
					Assert.Contains(Program.Field<TabPage>(form, "debugTab"), Program.Field<TabControl>(form, "tabControl1").TabPages.Cast<TabPage>());
					Assert.Equal(25, Program.Shown(form, "debugPropertyGrid", "SimChannelChangePeriod"));
					Program.Edit(form, "debugPropertyGrid", "TunerControlType", "TunerSimulator");
					Program.Click(form, "buttonApply_Click");
				}
				// Choosing TunerSimulator in the grid is stored as the number 1.
				Assert.Equal(1, Program.Value(@"\Debug", "TunerControlType"));

				// Without debug, the debug tab page is not among the tab control's pages.
				using (DVBSBridgeConfigForm form = Program.Start(false))
					Assert.DoesNotContain(Program.Field<TabPage>(form, "debugTab"), Program.Field<TabControl>(form, "tabControl1").TabPages.Cast<TabPage>());
				Assert.Empty(answerer.Captions);
			}
		}

		[Fact]
		public void ServiceTabStartsAndStopsTheService() {
			Program.Installed();

			using (Answerer answerer = new Answerer(DialogResult.OK))
			using (DVBSBridgeConfigForm form = Program.Start(false)) {
				// serviceTab_Enter is invoked like a click handler, so the tab reads the service
				// state before any button is used.
				Program.Click(form, "serviceTab_Enter");
				AssertService(form, "Stopped", true);
				Program.Click(form, "buttonStartSrv_Click");
				AssertService(form, "Running", false);
				Program.Click(form, "buttonStopSrv_Click");
				AssertService(form, "Stopped", true);

				// Start fails on a paused service: the error is shown and the window stays.
				object controller = Program.Field<object>(form, "serviceController");
				// The controller keeps its state in a private field named status; with Paused
				// there its Start throws InvalidOperationException, since Start accepts only
				// Stopped, and the form must show one error box while the label stays Paused with
				// Start enabled.
				controller.GetType().GetField("status", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, ServiceControllerStatus.Paused);
				Program.Click(form, "buttonStartSrv_Click");
				AssertService(form, "Paused", true);
				Assert.Equal(new[] { "DVBSBridge Configuration Error" }, answerer.Captions);
			}
		}

		/// <summary>
		/// canStart true expects Start enabled and Stop disabled, false the reverse, so exactly one
		/// button is on; the status is compared as the label's text.
		/// </summary>
		static void AssertService(DVBSBridgeConfigForm form, string status, bool canStart) {
			Assert.Equal(status, Program.Field<Label>(form, "labelSrvStatus").Text);
			Assert.Equal(canStart, Program.Field<Button>(form, "buttonStartSrv").Enabled);
			Assert.Equal(!canStart, Program.Field<Button>(form, "buttonStopSrv").Enabled);
		}
	}
}

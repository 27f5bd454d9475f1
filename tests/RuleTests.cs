/*
 * Checks the rules the jobs rest on: registry defaults, module copying by file version, and how
 * the form and PropertyObject report failures with an error box. Each test uses the shared Program
 * helpers and an Answerer to record the boxes shown.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DVBSBridge.Config.Tests {
	/// <summary>
	/// The rules and error paths that the jobs rest on.
	/// </summary>
	public class RuleTests {
		[Fact]
		public void GetRegistryValueFallsBackToTheDefaultWhenTheKeyOrValueIsMissing() {
			Program.ClearRegistry();
			// After ClearRegistry the whole key is gone and the default comes back; with the key
			// present but the value absent the default is returned again, as an int or a string by
			// the type passed.
			Assert.Equal(7, General.GetRegistryValue(Program.Key, "Missing", 7));

			General.SetRegistryValue(Program.Key, "Other", 1);
			Assert.Equal(7, General.GetRegistryValue(Program.Key, "Missing", 7));
			Assert.Equal("default", General.GetRegistryValue(Program.Key, "Missing", "default"));
		}

		[Fact]
		public void CopyModuleGoesByFileVersionNotContent() {
			string directory = Path.Combine(Program.InstallDir, "versions");
			Directory.CreateDirectory(directory);
			string source = Path.Combine(directory, "source.module");
			string destination = Path.Combine(directory, "destination.module");
			File.Copy(typeof(object).Assembly.Location, source, true);
			// Another file of the same version stays; one of another version is replaced.
			File.Copy(typeof(System.Uri).Assembly.Location, destination, true);
			// CompareFileVersions answers true for matching versions even though the bytes differ,
			// as the destination left unchanged after CopyModule shows.
			Assert.True(General.CompareFileVersions(source, destination));
			General.CopyModule(source, destination);
			Assert.Equal(File.ReadAllBytes(typeof(System.Uri).Assembly.Location), File.ReadAllBytes(destination));

			File.Copy(typeof(Assert).Assembly.Location, destination, true);
			Assert.False(General.CompareFileVersions(source, destination));
			General.CopyModule(source, destination);
			Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(destination));
		}

		[Fact]
		public void ApplyThatFailsShowsTheErrorAndKeepsTheEditsAndTheWindow() {
			Program.Installed();
			Module.Ship(typeof(object).Assembly.Location);
			// A module without a file version can't be compared.
			File.WriteAllText(Module.InPlayerFolder(), "no version");

			using (Answerer answerer = new Answerer(DialogResult.Yes))
			using (DVBSBridgeConfigForm form = Program.Start(false)) {
				Program.Edit(form, "sourcePropertyGrid", "ShutdownTimeout", "30");
				// OK with an edit pending fails on the unversioned module: one error box, the
				// window stays and Apply remains enabled, so the edit is not lost.
				Program.Click(form, "buttonOk_Click");
				Assert.Equal(new[] { "DVBSBridge Configuration Error" }, answerer.Captions);
				Assert.False(form.IsDisposed);
				Assert.True(Program.Field<Button>(form, "buttonApply").Enabled);

				// A second Apply fails the same way, yet the grid still holds 30; Cancel then also
				// ends on the error box and does not close the window.
				Program.Click(form, "buttonApply_Click");
				Assert.Equal(30, Program.Shown(form, "sourcePropertyGrid", "ShutdownTimeout"));
				Program.Click(form, "buttonCancel_Click");
				Assert.Equal("DVBSBridge Configuration Error", answerer.Captions.Last());
				Assert.False(form.IsDisposed);
			}
		}

		[Fact]
		public void PropertyObjectOfAMissingLibraryShowsTheErrorAndHoldsNoObject() {
			using (Answerer answerer = new Answerer(DialogResult.OK)) {
				// A path to a library that does not exist leaves classObject and
				// methodApplyParameters null and shows one error box rather than throwing.
				General.PropertyObject missing = new General.PropertyObject(Path.Combine(Program.InstallDir, "Missing.dll"), "GeneralParameters", false);
				Assert.Null(missing.classObject);
				Assert.Null(missing.methodApplyParameters);
				Assert.Equal(new[] { "DVBSBridge Configuration Error" }, answerer.Captions);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DVBSBridge.Config.Tests {
	/// <summary>
	/// Runs the program from a copy of the install folder, with a registry of the tests' own, and
	/// reaches the form's controls and handlers as the user does.
	/// </summary>
	static class Program {
		public const string Key = @"HKEY_LOCAL_MACHINE\" + General.dvbsBridgeKey;
		public const string SourceKey = Key + @"\Sources\progdvb";
		public static readonly string InstallDir = Path.Combine(Path.GetTempPath(), "dvbsbridge-" + Guid.NewGuid().ToString("N"));

		static Program() {
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", InstallDir + "-registry");
			string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
			foreach (string file in Directory.GetFiles(bin, "*", SearchOption.AllDirectories)) {
				string target = InstallDir + file.Substring(bin.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
		}

		public static void ClearRegistry() {
			Registry.LocalMachine.DeleteSubKeyTree(General.dvbsBridgeKey, false);
		}

		/// <summary>
		/// Starts the program in the install folder with these arguments, through Main, and returns
		/// the captions of the message boxes it showed.
		/// </summary>
		public static List<string> Run(params string[] args) {
			Environment.CurrentDirectory = InstallDir;
			using (Answerer answerer = new Answerer(DialogResult.OK)) {
				typeof(DVBSBridgeConfigForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
				return answerer.Captions;
			}
		}

		public static void Installed() {
			ClearRegistry();
			Run("/install");
			Run("/installsource", "progdvb");
		}

		/// <summary>Opens the window as Main does for a plain start, or with /debug.</summary>
		public static DVBSBridgeConfigForm Start(bool debug) {
			DVBSBridgeConfigForm form = new DVBSBridgeConfigForm(false, debug, "");
			form.Show();
			return form;
		}

		public static object Value(string subKey, string name) {
			return Registry.GetValue(Key + subKey, name, null);
		}

		public static T Field<T>(DVBSBridgeConfigForm form, string name) {
			return (T)typeof(DVBSBridgeConfigForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		public static void Click(DVBSBridgeConfigForm form, string handler) {
			typeof(DVBSBridgeConfigForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, null });
		}

		public static object Shown(DVBSBridgeConfigForm form, string grid, string property) {
			object shown = Field<PropertyGrid>(form, grid).SelectedObject;
			return TypeDescriptor.GetProperties(shown)[property].GetValue(shown);
		}

		/// <summary>Types a value into a grid's row, as the grid does it.</summary>
		public static void Edit(DVBSBridgeConfigForm form, string grid, string property, string text) {
			object shown = Field<PropertyGrid>(form, grid).SelectedObject;
			PropertyDescriptor descriptor = TypeDescriptor.GetProperties(shown)[property];
			descriptor.SetValue(shown, descriptor.Converter.ConvertFromString(text));
			Click(form, grid + "_PropertyValueChanged");
		}
	}

	/// <summary>
	/// The ProgDVB module as DVBSBridge ships it, and ProgDVB's Modules folder that it is copied to.
	/// </summary>
	static class Module {
		public static string Ship(string file) {
			string shipped = Path.Combine(Program.InstallDir, "sources", "ProgDVB", "PDMCEBridge.module");
			// Not File.Copy: under MONO_IOMAP a new file goes to the folder Sources/progdvb, whose
			// name differs only in case.
			Process.Start("install", "-D \"" + file + "\" \"" + shipped + "\"").WaitForExit();
			return shipped;
		}

		/// <summary>Points the source at a ProgDVB folder whose Modules folder has no module yet.</summary>
		public static string InPlayerFolder() {
			string player = Path.Combine(Program.InstallDir, "ProgDVB");
			Directory.CreateDirectory(Path.Combine(player, "Modules"));
			General.SetRegistryValue(Program.SourceKey, "Executable", Path.Combine(player, "progdvb.exe"));
			string copied = Path.Combine(player, "Modules", "PDMCEBridge.module");
			File.Delete(copied);
			return copied;
		}
	}

	/// <summary>
	/// Answers each message box on the test's thread as a user would and records its caption; after
	/// ten seconds it closes any window left open, so that no test waits on one.
	/// </summary>
	class Answerer : IDisposable {
		public readonly List<string> Captions = new List<string>();
		readonly Timer timer = new Timer();
		int ticks;

		public Answerer(DialogResult answer) {
			timer.Interval = 50;
			timer.Tick += delegate {
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) {
					if (form.Modal) {
						Captions.Add(form.Text);
						form.DialogResult = answer;
					} else if (form.Visible && ticks == 200) {
						Captions.Add("left open: " + form.Text);
						form.Close();
					}
				}
				ticks++;
			};
			timer.Start();
		}

		public void Dispose() {
			timer.Dispose();
		}
	}
}

/*
 * Edits three groups of parameters (general, debug and the current source) in property grids, and
 * starts or stops the Windows service "DVBSBridgeSrv". Each group is a General.PropertyObject
 * loaded from a DLL under installPath, and the form calls the reset, refresh and apply methods
 * that object exposes. Main turns the command line into install, debug and source-name flags, and
 * Load picks a mode from them. The two silent install modes reset the defaults, apply them and
 * close without user input. In interactive mode the Apply button's Enabled state is the
 * unsaved-changes flag that OK, Apply and Cancel rely on.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.ServiceProcess;
using System.Resources;

namespace DVBSBridge.Config {
	/// <summary>
	/// Configuration form for the general, source and debug parameters and the service.
	/// </summary>
	public class DVBSBridgeConfigForm : System.Windows.Forms.Form {
		/// <summary>
		/// Every DLL path is built from this value, so it must be final before Load runs; the
		/// constructor replaces it in install mode.
		/// </summary>
		String installPath = General.GetInstallPath();
		/// <summary>
		/// When set by /install, Load resets and applies the general (and, if loaded, debug)
		/// parameters, then closes.
		/// </summary>
		bool install = false;
		/// <summary>
		/// Set when a source name is passed to the constructor; Load then writes that source's
		/// defaults and closes.
		/// </summary>
		bool installSource = false;
		/// <summary>
		/// Name used to build the source DLL path and class name; it is restored to its old value
		/// when switching to another source fails.
		/// </summary>
		String currentSourceName = "";
		/// <summary>
		/// Decides whether the debug tab is kept and the debug group applied;
		/// InitDebugParametersObject clears it if loading fails.
		/// </summary>
		bool debug = false;

		private ServiceController serviceController;

		/// <summary>
		/// Polls the service status once per second while a start or stop is pending;
		/// RefreshServiceTab stops it when a stable state is reached.
		/// </summary>
		System.Windows.Forms.Timer timerSrvStatus = new System.Windows.Forms.Timer();

		/// <summary>
		/// Each stays null until loaded; ApplyParameters skips a null object, so a missing source
		/// group is simply not written.
		/// </summary>
		General.PropertyObject generalObject = null;
		General.PropertyObject sourceObject = null;
		General.PropertyObject debugObject = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage sourcesTab;
		private System.Windows.Forms.TabPage generalTab;
		private System.Windows.Forms.TabPage debugTab;
		private System.Windows.Forms.PropertyGrid sourcePropertyGrid;
		private System.Windows.Forms.Button buttonSourceRTD;
		private System.Windows.Forms.ComboBox sourcesComboBox;
		private System.Windows.Forms.Button changeSourceButton;
		private System.Windows.Forms.Label labelCurSource;
		private System.Windows.Forms.PropertyGrid generalPropertyGrid;
		private System.Windows.Forms.Button buttonGeneralRTD;
		private System.Windows.Forms.Button buttonDebugRTD;
		private System.Windows.Forms.TabPage serviceTab;
		private System.Windows.Forms.Label labelSrvStatus;
		private System.Windows.Forms.Label labelSrvStatusStatic;
		private System.Windows.Forms.Button buttonStopSrv;
		private System.Windows.Forms.Button buttonStartSrv;
		private System.Windows.Forms.PropertyGrid debugPropertyGrid;
		
		/// <summary>
		/// InitializeComponent runs first because Load and the Init methods use the grids and tabs.
		/// An empty sourceName means no silent source install.
		/// </summary>
		public DVBSBridgeConfigForm(bool install, bool debug, String sourceName) {
			InitializeComponent();

			this.install = install;
			this.debug = debug;

			if (install) {
				// The current directory becomes the install path and is passed to
				// General.SetInstallPath before any DLL is loaded.
				installPath = System.Environment.CurrentDirectory;
				General.SetInstallPath(installPath);
			}

			if (sourceName.Length != 0) {
				currentSourceName = sourceName;
				installSource = true;
			}
		}

		/// <summary>
		/// The general group is loaded first; if it fails, the form is already closing and nothing
		/// else is loaded.
		/// </summary>
		private void DVBSBridgeConfigForm_Load(object sender, EventArgs e) {
			if (!InitGeneralParametersObject())
				return;

			String[] sourceNames = General.GetSourceNames();
			bool debugLoaded = InitDebugParametersObject();

			// Silent install: write default parameters and quit
			if (install) {
				// Defaults are written through ApplyParameters; the debug reset only happens when
				// the debug DLL loaded.
				generalObject.methodResetToDefaults.Invoke(generalObject.classObject, null);
				if (debugLoaded)
					debugObject.methodResetToDefaults.Invoke(debugObject.classObject, null);

				ApplyParameters();
				Close();
				return;
			}

			// Silent source install: write source defaults and quit
			if (installSource) {
				if (InitCurrentSourceObject())
					sourceObject.methodResetToDefaults.Invoke(sourceObject.classObject, null);

				// With no source list available, the named source is recorded as the current one.
				if (sourceNames == null)
					General.SetCurrentSourceName(currentSourceName);

				ApplyParameters();
				Close();
				return;
			}

			// Interactive mode only: the service controller and timer are set up here, so the
			// silent modes never touch the service.
			InitServiceTab();
			buttonSourceRTD.Enabled = false;

			if (sourceNames == null) {
				tabControl1.Controls.Remove(sourcesTab);
				MessageBox.Show("No sources are available !", "DVBSBridge Configuration",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
			} else {
				currentSourceName = General.GetCurrentSourceName();

				// With no stored current source, the first listed name becomes current and is
				// stored, then the general grid is re-read.
				if (currentSourceName == null || currentSourceName.Length == 0) {
					currentSourceName = sourceNames[0];
					General.SetCurrentSourceName(currentSourceName);
					RefreshGeneral();
				}

				// Only the entry equal to the current name (ignoring case) triggers a load. If
				// that load fails, the code falls back to the first name. Example: names {"A","B"}
				// and current "b" match "B"; if B fails, "A" is stored and loaded. If the current
				// name is not in the list, no source object is loaded and the reset button stays
				// disabled.
				foreach (String sourceName in sourceNames) {
					if (String.Compare(currentSourceName, sourceName, true) == 0 && !InitCurrentSourceObject()) {
						currentSourceName = sourceNames[0];
						General.SetCurrentSourceName(sourceNames[0]);
						InitCurrentSourceObject();
						RefreshGeneral();
					}
				}

				InitSourcesComboBox(sourceNames);
				// The combo box stays locked until the user confirms a change with
				// changeSourceButton.
				sourcesComboBox.Enabled = false;
			}

			// Starts with no unsaved changes; grid edits and resets enable it again.
			buttonApply.Enabled = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DVBSBridgeConfigForm));
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonApply = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.generalTab = new System.Windows.Forms.TabPage();
            this.buttonGeneralRTD = new System.Windows.Forms.Button();
            this.generalPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.sourcesTab = new System.Windows.Forms.TabPage();
            this.sourcePropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.buttonSourceRTD = new System.Windows.Forms.Button();
            this.sourcesComboBox = new System.Windows.Forms.ComboBox();
            this.changeSourceButton = new System.Windows.Forms.Button();
            this.labelCurSource = new System.Windows.Forms.Label();
            this.debugTab = new System.Windows.Forms.TabPage();
            this.buttonDebugRTD = new System.Windows.Forms.Button();
            this.debugPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.serviceTab = new System.Windows.Forms.TabPage();
            this.labelSrvStatus = new System.Windows.Forms.Label();
            this.labelSrvStatusStatic = new System.Windows.Forms.Label();
            this.buttonStopSrv = new System.Windows.Forms.Button();
            this.buttonStartSrv = new System.Windows.Forms.Button();

            this.tabControl1.SuspendLayout();
            this.generalTab.SuspendLayout();
            this.sourcesTab.SuspendLayout();
            this.debugTab.SuspendLayout();
            this.serviceTab.SuspendLayout();
            this.SuspendLayout();

            this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOk.Location = new System.Drawing.Point(200, 412);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(69, 24);
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);

            this.buttonApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApply.Location = new System.Drawing.Point(286, 412);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new System.Drawing.Size(69, 24);
            this.buttonApply.TabIndex = 6;
            this.buttonApply.Text = "Apply";
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);

            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(372, 412);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(69, 24);
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);

            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.generalTab);
            this.tabControl1.Controls.Add(this.sourcesTab);
            this.tabControl1.Controls.Add(this.debugTab);
            this.tabControl1.Controls.Add(this.serviceTab);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(431, 385);
            this.tabControl1.TabIndex = 9;

            this.generalTab.Controls.Add(this.buttonGeneralRTD);
            this.generalTab.Controls.Add(this.generalPropertyGrid);
            this.generalTab.Location = new System.Drawing.Point(4, 22);
            this.generalTab.Name = "generalTab";
            this.generalTab.Padding = new System.Windows.Forms.Padding(3);
            this.generalTab.Size = new System.Drawing.Size(423, 359);
            this.generalTab.TabIndex = 1;
            this.generalTab.Text = "General";
            this.generalTab.UseVisualStyleBackColor = true;

            this.buttonGeneralRTD.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonGeneralRTD.Location = new System.Drawing.Point(299, 329);
            this.buttonGeneralRTD.Name = "buttonGeneralRTD";
            this.buttonGeneralRTD.Size = new System.Drawing.Size(104, 24);
            this.buttonGeneralRTD.TabIndex = 1;
            this.buttonGeneralRTD.Text = "Reset to Defaults";
            this.buttonGeneralRTD.UseVisualStyleBackColor = true;
            this.buttonGeneralRTD.Click += new System.EventHandler(this.buttonGeneralRTD_Click);

            this.generalPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.generalPropertyGrid.Location = new System.Drawing.Point(21, 21);
            this.generalPropertyGrid.Name = "generalPropertyGrid";
            this.generalPropertyGrid.Size = new System.Drawing.Size(381, 302);
            this.generalPropertyGrid.TabIndex = 0;
            this.generalPropertyGrid.ToolbarVisible = false;
            this.generalPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.generalPropertyGrid_PropertyValueChanged);
            
            this.sourcesTab.Controls.Add(this.sourcePropertyGrid);
            this.sourcesTab.Controls.Add(this.buttonSourceRTD);
            this.sourcesTab.Controls.Add(this.sourcesComboBox);
            this.sourcesTab.Controls.Add(this.changeSourceButton);
            this.sourcesTab.Controls.Add(this.labelCurSource);
            
            this.sourcesTab.Location = new System.Drawing.Point(4, 22);
            this.sourcesTab.Name = "sourcesTab";
            this.sourcesTab.Padding = new System.Windows.Forms.Padding(3);
            this.sourcesTab.Size = new System.Drawing.Size(423, 359);
            this.sourcesTab.TabIndex = 0;
            this.sourcesTab.Text = "Sources";
            this.sourcesTab.UseVisualStyleBackColor = true;

            this.sourcePropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.sourcePropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.sourcePropertyGrid.Location = new System.Drawing.Point(21, 55);
            this.sourcePropertyGrid.Name = "sourcePropertyGrid";
            this.sourcePropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.sourcePropertyGrid.Size = new System.Drawing.Size(381, 268);
            this.sourcePropertyGrid.TabIndex = 0;
            this.sourcePropertyGrid.ToolbarVisible = false;
            this.sourcePropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.sourcePropertyGrid_PropertyValueChanged);
            
            this.buttonSourceRTD.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSourceRTD.AutoEllipsis = true;
            this.buttonSourceRTD.Location = new System.Drawing.Point(299, 329);
            this.buttonSourceRTD.Name = "buttonSourceRTD";
            this.buttonSourceRTD.Size = new System.Drawing.Size(104, 24);
            this.buttonSourceRTD.TabIndex = 8;
            this.buttonSourceRTD.Text = "Reset to Defaults";
            this.buttonSourceRTD.Click += new System.EventHandler(this.buttonSourceRTD_Click);
            
            this.sourcesComboBox.FormattingEnabled = true;
            this.sourcesComboBox.Location = new System.Drawing.Point(21, 28);
            this.sourcesComboBox.Name = "sourcesComboBox";
            this.sourcesComboBox.Size = new System.Drawing.Size(228, 21);
            this.sourcesComboBox.TabIndex = 3;
            this.sourcesComboBox.SelectedIndexChanged += new System.EventHandler(this.sourcesComboBox_SelectedIndexChanged);
            
            this.changeSourceButton.Location = new System.Drawing.Point(271, 25);
            this.changeSourceButton.Name = "changeSourceButton";
            this.changeSourceButton.Size = new System.Drawing.Size(131, 24);
            this.changeSourceButton.TabIndex = 4;
            this.changeSourceButton.Text = "ChangeSource";
            this.changeSourceButton.UseVisualStyleBackColor = true;
            this.changeSourceButton.Click += new System.EventHandler(this.changeSourceButton_Click);
            
            this.labelCurSource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCurSource.Location = new System.Drawing.Point(17, 3);
            this.labelCurSource.Name = "labelCurSource";
            this.labelCurSource.Size = new System.Drawing.Size(239, 22);
            this.labelCurSource.TabIndex = 5;
            this.labelCurSource.Text = "Current source:";
            this.labelCurSource.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            
            this.debugTab.Controls.Add(this.buttonDebugRTD);
            this.debugTab.Controls.Add(this.debugPropertyGrid);
            this.debugTab.Location = new System.Drawing.Point(4, 22);
            this.debugTab.Name = "debugTab";
            this.debugTab.Padding = new System.Windows.Forms.Padding(3);
            this.debugTab.Size = new System.Drawing.Size(423, 359);
            this.debugTab.TabIndex = 2;
            this.debugTab.Text = "Debug";
            this.debugTab.UseVisualStyleBackColor = true;
            
            this.buttonDebugRTD.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDebugRTD.Location = new System.Drawing.Point(299, 329);
            this.buttonDebugRTD.Name = "buttonDebugRTD";
            this.buttonDebugRTD.Size = new System.Drawing.Size(104, 24);
            this.buttonDebugRTD.TabIndex = 1;
            this.buttonDebugRTD.Text = "Reset to Defaults";
            this.buttonDebugRTD.UseVisualStyleBackColor = true;
            this.buttonDebugRTD.Click += new System.EventHandler(this.buttonDebugRTD_Click);
            
            this.debugPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.debugPropertyGrid.Location = new System.Drawing.Point(21, 21);
            this.debugPropertyGrid.Name = "debugPropertyGrid";
            this.debugPropertyGrid.Size = new System.Drawing.Size(381, 302);
            this.debugPropertyGrid.TabIndex = 0;
            this.debugPropertyGrid.ToolbarVisible = false;
            this.debugPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.debugPropertyGrid_PropertyValueChanged);
            
            this.serviceTab.Controls.Add(this.labelSrvStatus);
            this.serviceTab.Controls.Add(this.labelSrvStatusStatic);
            this.serviceTab.Controls.Add(this.buttonStopSrv);
            this.serviceTab.Controls.Add(this.buttonStartSrv);
            this.serviceTab.Location = new System.Drawing.Point(4, 22);
            this.serviceTab.Name = "serviceTab";
            this.serviceTab.Padding = new System.Windows.Forms.Padding(3);
            this.serviceTab.Size = new System.Drawing.Size(423, 359);
            this.serviceTab.TabIndex = 3;
            this.serviceTab.Text = "Service";
            this.serviceTab.UseVisualStyleBackColor = true;
            this.serviceTab.Enter += new System.EventHandler(this.serviceTab_Enter);

            this.labelSrvStatus.AutoEllipsis = true;
            this.labelSrvStatus.AutoSize = true;
            this.labelSrvStatus.Location = new System.Drawing.Point(143, 29);
            this.labelSrvStatus.Name = "labelSrvStatus";
            this.labelSrvStatus.Size = new System.Drawing.Size(35, 13);
            this.labelSrvStatus.TabIndex = 3;
            this.labelSrvStatus.Text = "label2";
            
            this.labelSrvStatusStatic.AutoSize = true;
            this.labelSrvStatusStatic.Location = new System.Drawing.Point(19, 29);
            this.labelSrvStatusStatic.Name = "labelSrvStatusStatic";
            this.labelSrvStatusStatic.Size = new System.Drawing.Size(118, 13);
            this.labelSrvStatusStatic.TabIndex = 2;
            this.labelSrvStatusStatic.Text = "DVBSBridge Service is:";
            
            this.buttonStopSrv.Location = new System.Drawing.Point(108, 207);
            this.buttonStopSrv.Name = "buttonStopSrv";
            this.buttonStopSrv.Size = new System.Drawing.Size(206, 70);
            this.buttonStopSrv.TabIndex = 1;
            this.buttonStopSrv.Text = "Stop Service";
            this.buttonStopSrv.UseVisualStyleBackColor = true;
            this.buttonStopSrv.Click += new System.EventHandler(this.buttonStopSrv_Click);
            
            this.buttonStartSrv.Location = new System.Drawing.Point(108, 82);
            this.buttonStartSrv.Name = "buttonStartSrv";
            this.buttonStartSrv.Size = new System.Drawing.Size(206, 70);
            this.buttonStartSrv.TabIndex = 0;
            this.buttonStartSrv.Text = "Start service";
            this.buttonStartSrv.UseVisualStyleBackColor = true;
            this.buttonStartSrv.Click += new System.EventHandler(this.buttonStartSrv_Click);

            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(455, 455);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.buttonOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(463, 482);
            this.Name = "DVBSBridgeConfigForm";
            this.Text = "DVBSBridge Configuration";
            this.Load += new System.EventHandler(this.DVBSBridgeConfigForm_Load);
            this.tabControl1.ResumeLayout(false);
            this.generalTab.ResumeLayout(false);
            this.sourcesTab.ResumeLayout(false);
            this.debugTab.ResumeLayout(false);
            this.serviceTab.ResumeLayout(false);
            this.serviceTab.PerformLayout();
            this.ResumeLayout(false);
        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			// Example: "/installsource Foo" sets sourceName to "Foo"; "/installsource" without a
			// name is ignored. "/install" also turns on debug so the debug defaults get written,
			// and "/debug" is honoured only as the first argument.
			bool install = false;
			String sourceName = "";
			bool debug = false;


			if (args.Length > 0) {
				if (String.Compare(args[0], "/install", true) == 0) {
					install = true;
					debug = true;
				} else if (String.Compare(args[0], "/installsource", true) == 0 && args.Length > 1) {
					sourceName = args[1];
				}
				if (String.Compare(args[0], "/debug", true) == 0) {
					debug = true;
				}			
			}

			Application.Run(new DVBSBridgeConfigForm(install, debug, sourceName));			
		}

		/// <summary>
		/// Loads the "GeneralParameters" class from its DLL, passing the install flag. On failure
		/// it shows an error, closes the form and returns false so Load stops.
		/// </summary>
		private bool InitGeneralParametersObject() {
			bool result = true;

			String assemblyFilename = installPath + "\\DVBSBridge.Config.GeneralParameters.dll";

			generalObject = new General.PropertyObject(assemblyFilename, "GeneralParameters", install);

			if (generalObject.classObject != null)
				generalPropertyGrid.SelectedObject = generalObject.classObject;
			else {
				MessageBox.Show("Please reinstall DVBSBridge application !", "DVBSBridge Configuration",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				Close();
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Returns true when debug is off, because the tab is simply removed. On a load failure it
		/// also clears debug, so later apply and refresh calls skip the debug group.
		/// </summary>
		private bool InitDebugParametersObject() {
			bool result = true;

			if (debug) { 
				String assemblyFilename = installPath + "\\DVBSBridge.Config.DebugParameters.dll";

				debugObject = new General.PropertyObject(assemblyFilename, "DebugParameters", install);
			
				if (debugObject.classObject != null)
					debugPropertyGrid.SelectedObject = debugObject.classObject;
				else {
					if (debug) {
						MessageBox.Show("Debug Tab is disabled.", "DVBSBridge Configuration",
							MessageBoxButtons.OK, MessageBoxIcon.Information);
						debug = false;
					}
					tabControl1.Controls.Remove(debugTab);
					result = false;
				}
			} else
				tabControl1.Controls.Remove(debugTab);

			return result;
		}

		/// <summary>
		/// Example: name "Foo" gives installPath\Sources\Foo\DVBSBridge.Foo.Config.dll with class
		/// name "Foo". The result goes into a temporary object first, so a failed load leaves any
		/// previous sourceObject and grid untouched.
		/// </summary>
		private bool InitCurrentSourceObject() {
			bool result = true;

			String assemblyFilename = installPath + "\\Sources\\" + currentSourceName + "\\DVBSBridge." +
				currentSourceName + ".Config.dll";

			if (File.Exists(assemblyFilename)) {
				General.PropertyObject tmpObject = new General.PropertyObject(assemblyFilename,
					currentSourceName, installSource);
				
				if (tmpObject.classObject == null) {
					MessageBox.Show("Error loading " + currentSourceName +
						" module configuration.\nPlease reinstall this module !", "DVBSBridge Configuration Error",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					result = false;
				} else {
					buttonSourceRTD.Enabled = true;
					sourceObject = tmpObject;
					sourcePropertyGrid.SelectedObject = sourceObject.classObject;
				}
			} else {
				MessageBox.Show("Error loading " + currentSourceName +
					" module configuration.\nPlease reinstall this module !", "DVBSBridge Configuration Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				result = false;
			}

			
			return result;
		}

		private void InitSourcesComboBox(String[] sourceNames) {

			// Setting SelectedIndex here raises SelectedIndexChanged, but the name equals
			// currentSourceName, so no reload happens.
			sourcesComboBox.Items.AddRange(sourceNames);
			// FindStringExact returns -1 when no name matches, which leaves the combo box with no
			// selection.
			sourcesComboBox.SelectedIndex = sourcesComboBox.FindStringExact(currentSourceName);
		}

		/// <summary>
		/// The timer is only configured here. It is started by entering the service tab or by the
		/// start and stop buttons.
		/// </summary>
		private void InitServiceTab() {
			serviceController = new ServiceController("DVBSBridgeSrv");
			timerSrvStatus.Interval = 1000;
			timerSrvStatus.Tick += new EventHandler(timerSrvStatus_Tick);
		}

		private void timerSrvStatus_Tick(object sender, EventArgs e) {
			RefreshServiceTab();
		}

		/// <summary>
		/// Stable states (Stopped, Paused, Running) stop the timer, while pending states keep it
		/// polling. Any exception, for example a missing service, puts its message in the label and
		/// disables both buttons, and the timer is left running.
		/// </summary>
		private void RefreshServiceTab() {
			try {
				serviceController.Refresh();

				switch (serviceController.Status) {
				case ServiceControllerStatus.Stopped:
				case ServiceControllerStatus.Paused:
					timerSrvStatus.Stop();

					buttonStartSrv.Enabled = true;
					buttonStopSrv.Enabled = false;
					break;
				case ServiceControllerStatus.StopPending:
				case ServiceControllerStatus.PausePending:
					buttonStartSrv.Enabled = true;
					buttonStopSrv.Enabled = false;
					break;
				case ServiceControllerStatus.Running:
					timerSrvStatus.Stop();

					buttonStartSrv.Enabled = false;
					buttonStopSrv.Enabled = true;
					break;
				case ServiceControllerStatus.StartPending:
				case ServiceControllerStatus.ContinuePending:
					buttonStartSrv.Enabled = false;
					buttonStopSrv.Enabled = true;
					break;
				}

				labelSrvStatus.Text = serviceController.Status.ToString();
			} catch(Exception exception) {

				labelSrvStatus.Text = exception.Message;
				buttonStartSrv.Enabled = false;
				buttonStopSrv.Enabled = false;
			}
		}

		/// <summary>
		/// The grid is refreshed after the object re-reads its values, because it is not notified
		/// of changes made to the object.
		/// </summary>
		private void RefreshGeneral() {
			generalObject.methodRefreshParameters.Invoke(generalObject.classObject, null);
			generalPropertyGrid.Refresh();
		}

		private void RefreshSource() {
			sourceObject.methodRefreshParameters.Invoke(sourceObject.classObject, null);
			sourcePropertyGrid.Refresh();
		}

		private void RefreshDebug() {
			debugObject.methodRefreshParameters.Invoke(debugObject.classObject, null);
			debugPropertyGrid.Refresh();
		}

		/// <summary>
		/// Groups are applied in the order general, debug, source. An exception stops the rest, but
		/// groups already applied stay written. Apply is disabled only when every group succeeded,
		/// and OK, Cancel and Apply use the return value.
		/// </summary>
		private bool ApplyParameters() {
			bool result = false;
			
			try {
				if (generalObject != null) {
					generalObject.methodApplyParameters.Invoke(generalObject.classObject, null);
				}

				if (debug && (debugObject != null)) {
					debugObject.methodApplyParameters.Invoke(debugObject.classObject, null);
				}

				if (sourceObject != null) {
					sourceObject.methodApplyParameters.Invoke(sourceObject.classObject, null);
				}

				buttonApply.Enabled = false;
				result = true;
			} catch (Exception exception) {
				MessageBox.Show("Could not apply parameters.\n\n" + exception.InnerException.Message +
					"\n\nPlease stop DVBSBridge service or source application!", "DVBSBridge Configuration Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return result;
		}

		private void changeSourceButton_Click(object sender, EventArgs e) {

			DialogResult result = MessageBox.Show(this, "Do you want to change current source application?",
				"Change Source" , MessageBoxButtons.YesNo, MessageBoxIcon.Question);

			if (result == DialogResult.Yes) {
				sourcesComboBox.Enabled = true;
				sourcesComboBox.DroppedDown = true;
			}
		}

		/// <summary>
		/// The chosen source is loaded at once and stored through General.SetCurrentSourceName
		/// before Apply. Apply is enabled so its parameters are written too. If loading fails, the
		/// old name is restored.
		/// </summary>
		private void sourcesComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			String currentSourceNameOld = currentSourceName;

			if (String.Compare(currentSourceName, sourcesComboBox.SelectedItem.ToString(), true) != 0) {
				currentSourceName = sourcesComboBox.SelectedItem.ToString();
				
				if (InitCurrentSourceObject()) {
					sourcePropertyGrid.SelectedObject = sourceObject.classObject;
					buttonApply.Enabled = true;
					General.SetCurrentSourceName(currentSourceName);
				} else
					currentSourceName = currentSourceNameOld;
			}

			// The combo box is locked again whatever the outcome, so a further change needs
			// another confirmation.
			sourcesComboBox.Enabled = false;
		}

		private void buttonOk_Click(object sender, EventArgs e) {
			// The form stays open after a failed apply so the edits are not lost.
			if (ApplyParameters())
				Close();
		}

		/// <summary>
		/// After applying, each object is told to re-read its parameters so the grids show the
		/// stored values. After a failure the grids keep the unsaved edits.
		/// </summary>
		private void buttonApply_Click(object sender, EventArgs e) {
			if (!ApplyParameters())
				return;
			RefreshGeneral();
			if (sourceObject != null)
				RefreshSource();
			if (debug)
				RefreshDebug();
		}

		/// <summary>
		/// An enabled Apply button means unsaved edits. "Yes" applies them and keeps the form open
		/// if that fails, while "No" discards them.
		/// </summary>
		private void buttonCancel_Click(object sender, EventArgs e) {
			// Check if parameters were changed but not applied
			
			if (buttonApply.Enabled) {
				DialogResult result = MessageBox.Show(this, "Do you want to save changes?",
					"Close DVBSBridge Configuration", MessageBoxButtons.YesNo,
					MessageBoxIcon.Question);

				if (result == DialogResult.Yes && !ApplyParameters())
					return;
			}

			Close();
		}

		/// <summary>
		/// The reset only changes the in-memory object; nothing is stored until Apply or OK.
		/// </summary>
		private void buttonGeneralRTD_Click(object sender, EventArgs e) {
			DialogResult result = MessageBox.Show(this, "All parameters will be reset to defaults !\nAre you sure?",
				"Reset to Defaults", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

			if (result == DialogResult.Yes) {
				generalObject.methodResetToDefaults.Invoke(generalObject.classObject, null);
				generalPropertyGrid.Refresh();
				buttonApply.Enabled = true;
			}
		}

		private void buttonSourceRTD_Click(object sender, EventArgs e) {
			DialogResult result = MessageBox.Show(this, "All parameters will be reset to defaults !\nAre you sure?",
				"Reset to Defaults", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

			if (result == DialogResult.Yes) {
				sourceObject.methodResetToDefaults.Invoke(sourceObject.classObject, null);
				sourcePropertyGrid.Refresh();
				buttonApply.Enabled = true;
			}
		}

		private void buttonDebugRTD_Click(object sender, EventArgs e) {
			DialogResult result = MessageBox.Show(this, "All parameters will be reset to defaults !\nAre you sure?",
				"Reset to Defaults", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

			if (result == DialogResult.Yes) {
				debugObject.methodResetToDefaults.Invoke(debugObject.classObject, null);
				debugPropertyGrid.Refresh();
				buttonApply.Enabled = true;
			}
		}

		/// <summary>
		/// Any grid edit marks the form as having unsaved changes.
		/// </summary>
		private void sourcePropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
			buttonApply.Enabled = true;
		}

		private void generalPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
			buttonApply.Enabled = true;
		}

		private void debugPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
			buttonApply.Enabled = true;
		}

		private void buttonStartSrv_Click(object sender, EventArgs e) {
			// Polling starts before the request so the label follows the pending state until it
			// settles. The status is refreshed even after an error so the buttons match the real
			// state.
			timerSrvStatus.Start();
			try {
				serviceController.Start();
			} catch (Exception exception) {
				MessageBox.Show(exception.Message, "DVBSBridge Configuration Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			serviceController.Refresh();
			RefreshServiceTab();
		}

		private void buttonStopSrv_Click(object sender, EventArgs e) {
			timerSrvStatus.Start();
			try {
				serviceController.Stop();
			} catch (Exception exception) {
				MessageBox.Show(exception.Message, "DVBSBridge Configuration Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			serviceController.Refresh();
			RefreshServiceTab();
		}

		/// <summary>
		/// Entering the tab shows the current status at once and keeps polling until the service
		/// reaches a stable state.
		/// </summary>
		private void serviceTab_Enter(object sender, EventArgs e) {
			timerSrvStatus.Start();
			RefreshServiceTab();
		}
	}
}

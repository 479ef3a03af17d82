using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WindowsWhere {
	
	/// <summary>
	/// Main program form.
	/// </summary>
	
	public class ProgramForm : Form {
		private static string ApplicationName = "WindowsWhere";

		// Windows class and text for newly created, uninitialized windows.
		private static string ExplorerWindowClass = "CabinetWClass";
		/// <summary>
		/// Title an explorer window reports before it has navigated to a folder. Such windows are
		/// not keyed until a real title appears.
		/// </summary>
		private static string ExplorerWindowText = "Windows Explorer";

		// List of all explorer windows manager by this application.
		private List<Window> m_Windows = new List<Window>();

		// Hooks into Windows shell messages.
		private GlobalHooks m_GlobalHooks;

		/// <summary>
		/// Applications settings.
		/// </summary>
		
		WindowsWhereSettings Settings{ get; set; }

		/// <summary>
		/// File where application settings are saved between execution sessions.
		/// </summary>
		
		private string SettingsFile {
			// Every read of this property touches the file system and may create the folder. It is
			// evaluated again inside error messages.
			get {
				// Path to the application folder for the current user.
				string UserAppFolder = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );

				// Path to settings folder.
				string SettingsFolder = Path.Combine( UserAppFolder, "WindowsWhere" );

				// Create the settings folder if needed.
				if( !Directory.Exists( SettingsFolder ) ) {
					Directory.CreateDirectory( SettingsFolder );
				}

				// Path to settings file.
				return Path.Combine( SettingsFolder, "settings.xml" );
			}
		}

		/// <summary>
		/// Registry information to support starting this application with Windows.
		/// </summary>

		private Microsoft.Win32.RegistryKey m_RegistryKey = Registry.CurrentUser.OpenSubKey( "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true );

		/// <summary>
		/// Starts with Windows state of the application.
		/// </summary>

		public bool StartWithWindows {
			
			get { 
				// A missing Run value yields the empty-string default, which reads as false.
				return (string)m_RegistryKey.GetValue( ApplicationName, string.Empty ) != string.Empty;
			}
			
			set {
				// The menu check follows the requested value even when the registry already
				// matches.
				menuFileStartWithWindows.Checked = value;

				// The registry is written or deleted only on a real change. DeleteValue throws
				// when the value is absent, so the current state is checked first.
				if( value && !StartWithWindows ) {
					// Enable starting with Windows.
					m_RegistryKey.SetValue( ApplicationName, "\"" + Application.ExecutablePath + "\"" );
				} else {
					// Disable starting with Windows.
					if( !value && StartWithWindows ) {
						m_RegistryKey.DeleteValue( ApplicationName );
					}
				}

			}
		}

		/// <summary>
		/// Whether window management is currently enabled.
		/// </summary>
		
		public bool IsRunning {
			get { 
				return Settings.IsRunning;
			}
			
			set { 
				// Stored in Settings, so the running state is persisted on the next save and
				// restored at start-up.
				Settings.IsRunning = value;
				menuFileRun.Checked = value;
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		
		public ProgramForm() {
			// Create the basic controls.
			InitializeComponent();
			
			// Load the settings file.
			LoadSettings();

			// Create the global hooks.
			m_GlobalHooks = new GlobalHooks( this.Handle );
			// The hooks are created with this.Handle, which forces the form's window handle to
			// exist before the form is shown.
			m_GlobalHooks.Shell.WindowCreated += Shell_WindowCreated;
			m_GlobalHooks.Shell.WindowDestroyed += new GlobalHooks.WindowEventHandler( Shell_WindowDestroyed );

			// Initialize controls with current state.			
			menuFileRun.Checked = IsRunning;
			// Reads the Run key rather than the settings file, so the registry is the sole source
			// of this state.
			menuFileStartWithWindows.Checked = StartWithWindows;
			notifyIcon.DoubleClick += NotifyIcon_DoubleClick;

			Resize += new EventHandler( ProgramForm_Resize );
			Load += new EventHandler( ProgramForm_Load );

			// Start management if needed.
			if( IsRunning ) {
				Log( "starting immediately." );
				// Start runs inside the constructor, before Load. Existing windows are
				// repositioned before the form is displayed.
				Start();
			} else {
				Log( "not starting immediately." );
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		
		protected override void Dispose( bool disposing ) {
			// Make sure stopped. Dispose can run more than once while closing; stopping only a
			// running form keeps the saved running state.
			if( IsRunning ) {
				Stop();
			}
			
			// Call the base class method.
			if( disposing && components != null ) {
				components.Dispose();
			}
			// Stop has already saved settings and released managed windows before the base
			// disposal runs.
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof(ProgramForm) );
			this.grpWindows = new System.Windows.Forms.GroupBox();
			this.listWindows = new System.Windows.Forms.ListBox();
			this.menu = new System.Windows.Forms.MenuStrip();
			this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.menuFileRun = new System.Windows.Forms.ToolStripMenuItem();
			this.menuFileStartWithWindows = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.menuFileExit = new System.Windows.Forms.ToolStripMenuItem();
			this.menuHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.menuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.grpLog = new System.Windows.Forms.GroupBox();
			this.listLog = new System.Windows.Forms.ListBox();
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.grpWindows.SuspendLayout();
			this.menu.SuspendLayout();
			this.grpLog.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpWindows
			// 
			this.grpWindows.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.grpWindows.Controls.Add(this.listWindows);
			this.grpWindows.Location = new System.Drawing.Point(12, 27);
			this.grpWindows.Name = "grpWindows";
			this.grpWindows.Size = new System.Drawing.Size(705, 297);
			this.grpWindows.TabIndex = 4;
			this.grpWindows.TabStop = false;
			this.grpWindows.Text = "Managed Windows";
			// 
			// listWindows
			// 
			this.listWindows.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.listWindows.Location = new System.Drawing.Point(3, 16);
			this.listWindows.Name = "listWindows";
			this.listWindows.Size = new System.Drawing.Size(699, 277);
			this.listWindows.TabIndex = 3;
			// 
			// menu
			// 
			this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.menuFile,
									this.menuHelp});
			this.menu.Location = new System.Drawing.Point(0, 0);
			this.menu.Name = "menu";
			this.menu.Size = new System.Drawing.Size(729, 24);
			this.menu.TabIndex = 5;
			this.menu.Text = "menuStrip1";
			// 
			// menuFile
			// 
			this.menuFile.CheckOnClick = true;
			this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.menuFileRun,
									this.menuFileStartWithWindows,
									this.toolStripSeparator1,
									this.menuFileExit});
			this.menuFile.Name = "menuFile";
			this.menuFile.Size = new System.Drawing.Size(37, 20);
			this.menuFile.Text = "&File";
			// 
			// menuFileRun
			// 
			this.menuFileRun.Name = "menuFileRun";
			this.menuFileRun.Size = new System.Drawing.Size(176, 22);
			this.menuFileRun.Text = "Run";
			this.menuFileRun.Click += new System.EventHandler(this.menuFileRun_Click);
			// 
			// menuFileStartWithWindows
			// 
			this.menuFileStartWithWindows.Name = "menuFileStartWithWindows";
			this.menuFileStartWithWindows.Size = new System.Drawing.Size(176, 22);
			this.menuFileStartWithWindows.Text = "Start with &Windows";
			this.menuFileStartWithWindows.Click += new System.EventHandler(this.menuFileStartWithWindows_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(173, 6);
			// 
			// menuFileExit
			// 
			this.menuFileExit.Name = "menuFileExit";
			this.menuFileExit.Size = new System.Drawing.Size(176, 22);
			this.menuFileExit.Text = "E&xit";
			this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.menuHelpAbout});
			this.menuHelp.Name = "menuHelp";
			this.menuHelp.Size = new System.Drawing.Size(44, 20);
			this.menuHelp.Text = "&Help";
			// 
			// menuHelpAbout
			// 
			this.menuHelpAbout.Name = "menuHelpAbout";
			this.menuHelpAbout.Size = new System.Drawing.Size(152, 22);
			this.menuHelpAbout.Text = "&About";
			this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
			// 
			// grpLog
			// 
			this.grpLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.grpLog.Controls.Add(this.listLog);
			this.grpLog.Location = new System.Drawing.Point(12, 329);
			this.grpLog.Name = "grpLog";
			this.grpLog.Size = new System.Drawing.Size(705, 135);
			this.grpLog.TabIndex = 6;
			this.grpLog.TabStop = false;
			this.grpLog.Text = "Log";
			// 
			// listLog
			// 
			this.listLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.listLog.FormattingEnabled = true;
			this.listLog.Location = new System.Drawing.Point(3, 21);
			this.listLog.Name = "listLog";
			this.listLog.Size = new System.Drawing.Size(699, 108);
			this.listLog.TabIndex = 0;
			// 
			// notifyIcon
			// 
			this.notifyIcon.BalloonTipText = "WindowsWhere";
			this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
			this.notifyIcon.Text = "WindowsWhere";
			this.notifyIcon.Visible = true;
			// 
			// ProgramForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(729, 467);
			this.Controls.Add(this.grpLog);
			this.Controls.Add(this.grpWindows);
			this.Controls.Add(this.menu);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menu;
			this.Name = "ProgramForm";
			this.Text = "WindowsWhere";
			this.grpWindows.ResumeLayout(false);
			this.menu.ResumeLayout(false);
			this.menu.PerformLayout();
			this.grpLog.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox grpWindows;
		private System.Windows.Forms.ListBox listWindows;
		private System.Windows.Forms.MenuStrip menu;
		private System.Windows.Forms.ToolStripMenuItem menuFile;
		private System.Windows.Forms.ToolStripMenuItem menuHelp;
		private System.Windows.Forms.ToolStripMenuItem menuFileRun;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem menuFileExit;
		private System.Windows.Forms.GroupBox grpLog;
		private System.Windows.Forms.ListBox listLog;
		private System.Windows.Forms.ToolStripMenuItem menuFileStartWithWindows;
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private System.Windows.Forms.ToolStripMenuItem menuHelpAbout;
		#endregion
		
		/// <summary>
		/// Minimize the application to the system tray.
		/// </summary>
		
		private void MinimizeToTray() {
			// Setting Minimized raises Resize, which calls back into this method. The guard stops
			// that from repeating the assignment.
			if( WindowState != FormWindowState.Minimized ) {
				WindowState = FormWindowState.Minimized;
			}

			// Hiding removes the form from the taskbar; only the tray icon restores it.
			Hide();
		}

		/// <summary>
		/// Restore the application from the system tray.
		/// </summary>
		
		private void RestoreFromTray() {
			Show();
			WindowState = FormWindowState.Normal;
			BringToFront();
			Focus();
		}

		/// <summary>
		/// Start managing windows.
		/// </summary>
		
		private void Start() {
			IsRunning = true;

			// Find all visible saved Windows Explorer windows.
			EnumWindowList windows = new EnumWindowList( true, true, true, "Program Manager" );
			// Every enumerated window goes through AddWindow, which keeps only explorer windows
			// with a real title.
			foreach( Window w in windows ) {
				// See if the window should be managed.
				AddWindow( w );
			}

			UpdateWindowList();
			
			Log( "starting hook." );
			// The hook starts only after existing windows are registered, so creation events
			// concern new windows only.
			m_GlobalHooks.Shell.Start();
		}

		/// <summary>
		/// Stop managing windows.
		/// </summary>
		
		private void Stop() {
			// Settings are saved first, while m_Windows still holds the live windows whose
			// rectangles SaveState reads.
			SaveSettings();
			IsRunning = false;

			Log( "stopping hook." );
			m_GlobalHooks.Shell.Stop();

			// Stop managing all windows.
			if( m_Windows != null ) {
				foreach( Window w in m_Windows ) {
					// Stop managing the window.
					w.StopManaging();
				}
			}

			// After clearing, later destroy events find no window and save nothing.
			m_Windows.Clear();
			UpdateWindowList();
		}

		/// <summary>
		/// Called when a window creation message is received from the shell.
		/// </summary>
		
		private void Shell_WindowCreated( IntPtr handle ) {

			// Create a new Window instance for this handle.
			Window w = new Window( handle );

			AddWindow( w );
		}

		/// <summary>
		/// Called when a window destruction message is received from the shell.
		/// </summary>
		
		private void Shell_WindowDestroyed( IntPtr handle ) {

			// Only managed windows are found. Destruction of any other window changes no saved
			// state.
			Window w = FindWindow( handle );
			if( w != null ) {
				// Save the state.
				SaveState( w );

				// Remove the window from the list.
				RemoveWindow( handle );
			}

			// The list is refreshed even when the window was not managed.
			UpdateWindowList();
		}

		/// <summary>
		/// Add the window to the managed list of windows.
		/// </summary>
		
		private void AddWindow( Window w ) {

			// Window information.
			if( w.WindowClass == ExplorerWindowClass ) {

				// If the explorer window has an real title then start managing it.
				if( w.WindowText != ExplorerWindowText ) {
					// Start managing the window.
					m_Windows.Add( w );

					// Load the window's state.
					LoadState( w );

				// Otherwise wait some period of time and check again.
				} else {

					// Wait some period of time.
					System.Threading.Thread.Sleep( Settings.WaitTime );

					// See if we should start managing it.
					if( w.WindowText != ExplorerWindowText ) {
						// Start managing, the window.
						m_Windows.Add( w );

						// Load the window's state.
						LoadState( w );
						
					// The title is still bad, so ignore the window.
					} else {
						Log( "uninitialized explorer window." );
					}
				}
			} else {
				Log( "non-explorer window." );
			}

			// Runs for rejected windows too, so the displayed list always mirrors m_Windows.
			UpdateWindowList();
		}

		/// <summary>
		/// Returns the Window for the specified window handle or null if not found.
		/// </summary>
		
		private Window FindWindow( IntPtr handle ) {
			foreach( Window w in m_Windows ) {
				if( w.Handle == handle ) {
					return w;
				}
			}

			return null;
		}

		/// <summary>
		/// Remove the window with the specified handle from the list.
		/// </summary>
		
		private void RemoveWindow( IntPtr handle ) {
			// Removes only the first entry with this handle. A handle added twice leaves one entry
			// behind.
			for( int i = 0; i < m_Windows.Count; i++ ) {
				if( m_Windows[i].Handle == handle ) {
					m_Windows.RemoveAt( i );
					break;
				}
			}
		}

		/// <summary>
		/// Update the list window.
		/// </summary>
		
		private void UpdateWindowList() {
			listWindows.Items.Clear();
			foreach( Window w in m_Windows ) {
				listWindows.Items.Add( w.WindowText );
			}
		}

		/// <summary>
		/// Add a message to the log.
		/// </summary>
		
		private void Log( string s ) {
			listLog.Items.Add( "Log: " + s );
			// Scrolls so the newest entry is visible.
			listLog.TopIndex = listLog.Items.Count - 1;
		}
		
		/// <summary>
		/// Add an error to the log.
		/// </summary>
		
		private void Error( string s ) {
			listLog.Items.Add( "Error: " + s );
			listLog.TopIndex = listLog.Items.Count - 1;
		}

		/// <summary>
		/// Restore the window state.
		/// </summary>
		
		private void LoadState( Window w ) {
			string windowTitle = w.WindowText;

			// Sanity check.
			if( Settings.WindowSettings.ContainsKey( windowTitle ) ) {
				WindowSettings settings = Settings.WindowSettings[windowTitle];
				// Applies the saved rectangle immediately. No check is made that it still lies on
				// a connected screen.
				w.Rectangle = settings.Rectangle;
				Log( "set position (" + settings.Rectangle.X + ", " + settings.Rectangle.Y + ")" );
				Log( "set size (" + settings.Rectangle.Width + ", " + settings.Rectangle.Height + ")" );
				Log( "loaded window settings (" + windowTitle + ")" );
			} else {
				Log( "no window settings (" + windowTitle + ")" );
			}
		}

		/// <summary>
		/// Save the state of a window.
		/// </summary>
		
		private void SaveState( Window w ) {
			string windowTitle = w.WindowText;

			try {
				// Sanity check.
				Rectangle r = w.Rectangle;
				// Windows reports minimised windows at -32000. Saving that would reopen the folder
				// off-screen, so such positions are rejected and the previous entry kept.
				if( r.X == -32000 || r.Y == -32000 ) {
					Error( "invalid window position (" + windowTitle + ")" );
					
				// Insert or update the window settings.
				} else if( Settings.WindowSettings.ContainsKey( windowTitle ) ) {
					// Update settings
					WindowSettings settings = Settings.WindowSettings[windowTitle];
					// WindowSettings is a class, so replacing its Rectangle updates the stored
					// dictionary entry in place.
					settings.Rectangle = r;
					Log( "updated window settings (" + windowTitle + ")" );					
				} else {
					// Create settings.
					Settings.WindowSettings[windowTitle] = new WindowSettings( r );
					Log( "saved window settings (" + windowTitle + ")" );
				}

			// Caught this exception when closing some windows.
			// No error associated with it, so ignoring it.
			} catch( InvalidOperationException ) {
				// The window keeps its previous saved entry, if any.
				Log( "unable to save window settings (" + windowTitle + ")" );
			}
		}

		/// <summary>
		/// Load the settings from the global settings file.
		/// </summary>
		
		private void LoadSettings() {

			// Start with the defaults.
			Settings = new WindowsWhereSettings();

			try {
				// See if the file exists.
				if( File.Exists( SettingsFile ) ) {
					using( XmlTextReader xmlReader = new XmlTextReader( SettingsFile ) ) {
						// With no resolver, external DTDs and entities in the file are not
						// fetched.
						xmlReader.XmlResolver = null;

						// Create a serializer.
						XmlSerializer serializer = new XmlSerializer( typeof( WindowsWhereSettings ) );

						// Deserialize the data.
						Settings = (WindowsWhereSettings)serializer.Deserialize( xmlReader );

						// Clean up.
						xmlReader.Close();
					}
					// On any failure the defaults assigned above stay in place. Saving will then
					// overwrite the file with them.
					Log( "loaded global settings (" + SettingsFile + ")" );
				} else {
					Log( "global settings file does not exist." );
				}
			} catch( Exception e ) {
				// Log the error.
				Error( "unable to load global settings (" + SettingsFile + ")" );
				// Shown from the constructor, so it appears before the main form.
				MessageBox.Show( "Unable to load settings:\n  " + e.CompleteMessage(), "WindowsWhere - Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		/// <summary>
		/// Save the settings to the global settings file.
		/// </summary>
		
		private void SaveSettings() {

			// Save all window settings.
			foreach( Window w in m_Windows ) {
				// Each live window's rectangle is captured into Settings before the file is
				// written. Windows still open therefore persist too.
				SaveState( w );
			}

			// Save to the global settings file.
			try {
				// Overwrites the whole file as UTF-8, so every window title round-trips.
				using( XmlTextWriter xmlWriter = new XmlTextWriter( SettingsFile, System.Text.Encoding.UTF8 ) ) {

					// Create a serializer.
					XmlSerializer serializer = new XmlSerializer( typeof( WindowsWhereSettings ) );

					// Serialize the data.
					serializer.Serialize( xmlWriter, Settings );

					// Clean up.
					xmlWriter.Close();
				}
				
				// Add an entry to the log.
				Log( "saved gobal settings." );
				
			} catch( Exception e ) {
				// Log the error.
				Error( "unable to save global settings (" + SettingsFile + ")" );
				MessageBox.Show( "Unable to save global settings:\n  " + e.CompleteMessage(), "WindowsWhere - Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		
		/// <summary>
		/// Override the Process Windows Messages method.
		/// </summary>
		
		protected override void WndProc( ref Message m ) {

			// Check the message if necessary.
			if( IsRunning && m_GlobalHooks != null ) {
				// Hook messages are forwarded only while running, so WindowCreated and
				// WindowDestroyed fire only then.
				m_GlobalHooks.ProcessWindowMessage( ref m );
			}

			// Call the base class version.
			base.WndProc( ref m );
			
		}

		/// <summary>
		/// OnClosed event handler.
		/// </summary>
		
		protected override void OnClosed( EventArgs e ) {

			// Save the settings.
			SaveSettings();
			
			// Remove the system tray icon.
			notifyIcon.Visible = false;

			// Call the base class
			base.OnClosed( e );

			// Make sure the application exits.
			Application.Exit();
		}

		/// <summary>
		/// ProcessCmdKey event handler.
		/// </summary>
		
		protected override bool ProcessCmdKey( ref Message msg, Keys keyData ) {
			// Handle the escape key to minimize to the tray.
			if( ( msg.Msg == Win32.WM_KEYDOWN ) && ( keyData == Keys.Escape ) ) {
				// Escape hides to the tray instead of closing, so management keeps running.
				MinimizeToTray();
				return true;
			}

			// Otherwise let the default handler process the key.
			return base.ProcessCmdKey( ref msg, keyData );
		}

		#region Event Handlers
		
		/// <summary>
		/// File->Run menu event handler.
		/// </summary>
		
		private void menuFileRun_Click(object sender, EventArgs e) {
			if( !IsRunning ) {
				Start();
			} else {
				Stop();
			}
		}
		
		/// <summary>
		/// File->Exit menu event handler.
		/// </summary>
		
		private void menuFileExit_Click(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// File->StartWithWindows menu event handler.
		/// </summary>

		private void menuFileStartWithWindows_Click( object sender, System.EventArgs e ) {
			// The setter updates both the registry and the menu check.
			StartWithWindows = !StartWithWindows;
		}

		/// <summary>
		/// Help->About menu event handler.
		/// </summary>
		
		private void menuHelpAbout_Click( object sender, System.EventArgs e ) {
			AboutDialog about = new AboutDialog();
			about.ShowDialog();
			about.Dispose();
		}

		/// <summary>
		/// Called when the window is resizing.
		/// </summary>
		
		private void ProgramForm_Resize( object sender, EventArgs e ) {
			// Any minimise, including from the title bar, sends the form to the tray.
			if( WindowState == FormWindowState.Minimized ) {
				MinimizeToTray();
			}
		}

		/// <summary>
		/// Called when the form is loaded.
		/// </summary>
		
		private void ProgramForm_Load( object sender, EventArgs e ) {
			if( StartWithWindows ) {
				// When launched at sign-in, the form goes straight to the tray.
				MinimizeToTray();
			}
		}

		/// <summary>
		/// Called when the tray icon is double clicked.
		/// </summary>
		
		private void NotifyIcon_DoubleClick( object sender, EventArgs e ) {
			RestoreFromTray();
		}

		#endregion
	}
}

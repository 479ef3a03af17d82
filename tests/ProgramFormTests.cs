/*
 * NUnit tests that drive ProgramForm on the UI thread through its menu items, private fields and
 * the real settings file and Run registry value. Windows to manage come from a helper process in
 * the stubs folder, which opens a titled top-level window and prints its handle. Each test starts
 * with no settings file and no Run value. Teardown disposes every form and ends every helper
 * process. Waiting is done by Pump, which processes messages until a condition holds, because
 * ProgramForm reacts to shell messages and timers only while messages are handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using NUnit.Framework;

namespace WindowsWhere {
	
	/// <summary>
	/// One test a job of ProgramForm, on the desktop stand-in's real windows.
	/// </summary>
	
	[TestFixture]
	public class ProgramFormTests {
		
		/// <summary>
		/// Path of the settings file that ProgramForm reads and writes. Tests write and read it
		/// directly.
		/// </summary>
		private static string SettingsFile = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "WindowsWhere", "settings.xml" );
		/// <summary>
		/// Helper processes keyed by the window handle each one reported, so a test can end a
		/// specific window.
		/// </summary>
		private Dictionary<IntPtr, Process> m_Explorers = new Dictionary<IntPtr, Process>();
		private List<Form> m_Forms = new List<Form>();
		
		[SetUp]
		public void SetUp() {
			// CreateDirectory makes the later Delete and writes succeed on a fresh profile.
			Directory.CreateDirectory( Path.GetDirectoryName( SettingsFile ) );
			File.Delete( SettingsFile );
			// The false argument means a missing value is not an error.
			RunKey().DeleteValue( "WindowsWhere", false );
		}
		
		[TearDown]
		public void TearDown() {
			foreach( Form f in m_Forms ) {
				f.Dispose();
			}
			foreach( Process p in m_Explorers.Values ) {
				if( !p.HasExited ) {
					p.Kill();
				}
				// Waiting for exit keeps one test's windows from being seen by the next.
				p.WaitForExit();
			}
			m_Forms.Clear();
			m_Explorers.Clear();
			// Lets destroy notifications and disposal messages drain before the next test creates
			// forms.
			Pump( () => false, 200 );
		}
		
		[Test]
		public void StartReadsSettingsFile() {
			// With no file, the form logs the absence and keeps its defaults.
			Assert.Contains( "Log: global settings file does not exist.", Log( Open() ) );
			
			WriteSettings( 7, false );
			ProgramForm valid = Open();
			StringAssert.StartsWith( "Log: loaded global settings (", Log( valid )[0] );
			Assert.AreEqual( 7, Settings( valid ).WaitTime );
			
			// Truncated XML makes loading fail. The form then shows a modal error box, so it must
			// be closed automatically or Open would block.
			File.WriteAllText( SettingsFile, "<WindowsWhereSettings><WaitTime>7" );
			List<Form> dialogs = new List<Form>();
			ProgramForm malformed = CloseDialogs( dialogs, Open );
			Assert.AreEqual( "WindowsWhere - Error", dialogs.Single().Text );
			StringAssert.StartsWith( "Error: unable to load global settings (", Log( malformed )[0] );
			// Falls back to a WaitTime of 100 when the file cannot be read.
			Assert.AreEqual( 100, Settings( malformed ).WaitTime );
		}
		
		[Test]
		public void RunManagesExistingWindows() {
			// Only Documents has a saved rectangle, yet Run lists both windows. Only Documents is
			// moved to Saved.
			WriteSettings( 100, false, "Documents" );
			IntPtr documents = Explorer( "Documents", 10, 10, 100, 100 );
			Explorer( "Pictures", 20, 20, 100, 100 );
			ProgramForm form = Open();
			Click( form, "menuFileRun" );
			CollectionAssert.AreEquivalent( new[] { "Documents", "Pictures" }, Listed( form ) );
			Assert.AreEqual( Saved, new Window( documents ).Rectangle );
			
			// IsRunning true in the file makes the form start managing windows on load, with no
			// menu click.
			WriteSettings( 100, true );
			ProgramForm running = Open();
			Assert.Contains( "Log: starting immediately.", Log( running ) );
			CollectionAssert.AreEquivalent( new[] { "Documents", "Pictures" }, Listed( running ) );
		}
		
		[Test]
		public void RunningManagesNewExplorerWindowsOnly() {
			WriteSettings( 100, true, "Music" );
			ProgramForm form = Open();
			IntPtr music = Explorer( "Music", 10, 10, 100, 100 );
			Assert.IsTrue( Pump( () => Listed( form ).Contains( "Music" ) ) );
			Assert.AreEqual( Saved, new Window( music ).Rectangle );
			
			// The last argument keeps the window untitled for 50 ms. It is still managed, so the
			// form must wait for a title before matching.
			Explorer( "Late", 10, 10, 100, 100, 50 );
			Assert.IsTrue( Pump( () => Listed( form ).Contains( "Late" ) ) );
			
			// Untitled far longer than the 100 ms WaitTime, so the form gives up and logs an
			// uninitialised window.
			Explorer( "Never", 10, 10, 100, 100, 60000 );
			Assert.IsTrue( Pump( () => Log( form ).Contains( "Log: uninitialized explorer window." ) ) );
			
			// Counted before showing a plain Form, so the assertion detects one more non-explorer
			// log line for that form.
			int others = Log( form ).Count( s => s == "Log: non-explorer window." );
			Form other = new Form();
			m_Forms.Add( other );
			other.Show();
			Assert.IsTrue( Pump( () => Log( form ).Count( s => s == "Log: non-explorer window." ) > others ) );
			CollectionAssert.AreEquivalent( new[] { "Music", "Late" }, Listed( form ) );
		}
		
		[Test]
		public void ClosingManagedWindowSavesIt() {
			IntPtr documents = Explorer( "Documents", 40, 50, 300, 200 );
			// -32000 is where Windows places minimised windows. Saving such a position is rejected
			// and logged as an error.
			IntPtr minimised = Explorer( "Minimised", -32000, -32000, 300, 200 );
			WriteSettings( 100, true );
			ProgramForm form = Open();
			
			// Ending the helper's standard input is how this test closes that window. The form
			// must then save its last rectangle under its title.
			m_Explorers[documents].StandardInput.Close();
			Assert.IsTrue( Pump( () => Log( form ).Contains( "Log: saved window settings (Documents)" ) ) );
			CollectionAssert.AreEquivalent( new[] { "Minimised" }, Listed( form ) );
			IntPtr reopened = Explorer( "Documents", 10, 10, 100, 100 );
			Assert.IsTrue( Pump( () => Listed( form ).Contains( "Documents" ) ) );
			// The reopened window takes the rectangle saved from the closed one, not its own start
			// position.
			Assert.AreEqual( new Rectangle( 40, 50, 300, 200 ), new Window( reopened ).Rectangle );
			
			m_Explorers[minimised].StandardInput.Close();
			Assert.IsTrue( Pump( () => Log( form ).Contains( "Error: invalid window position (Minimised)" ) ) );
		}
		
		[Test]
		public void RunAgainSavesAndStops() {
			Explorer( "Documents", 40, 50, 300, 200 );
			WriteSettings( 100, true );
			ProgramForm form = Open();
			Click( form, "menuFileRun" );
			
			// Clicking Run while running stops managing. It empties the list and saves each
			// window's rectangle first.
			Assert.IsFalse( form.IsRunning );
			Assert.IsEmpty( Listed( form ) );
			Assert.AreEqual( new Rectangle( 40, 50, 300, 200 ), ReadSettings().WindowSettings["Documents"].Rectangle );
			Explorer( "Pictures", 10, 10, 100, 100 );
			// Waits a fixed 500 ms to show that a new window is ignored once stopped.
			Pump( () => false, 500 );
			Assert.IsFalse( Log( form ).Contains( "Log: no window settings (Pictures)" ) );
		}
		
		[Test]
		public void StartWithWindowsWritesRunValue() {
			ProgramForm form = Open();
			Click( form, "menuFileStartWithWindows" );
			// The Run value is the executable path in double quotes, so paths containing spaces
			// start correctly.
			Assert.AreEqual( "\"" + Application.ExecutablePath + "\"", RunKey().GetValue( "WindowsWhere" ) );
			Assert.IsTrue( Item( form, "menuFileStartWithWindows" ).Checked );
			
			// While the Run value exists, a freshly shown form ends up hidden.
			Assert.IsFalse( Open().Visible );
			
			Click( form, "menuFileStartWithWindows" );
			Assert.IsNull( RunKey().GetValue( "WindowsWhere" ) );
			Assert.IsFalse( Item( form, "menuFileStartWithWindows" ).Checked );
		}
		
		[Test]
		public void EscapeHidesToTrayAndDoubleClickRestores() {
			ProgramForm form = Open();
			// 0x0100 is the key-down id. PreProcessMessage returning true means the form handled
			// Escape itself.
			Message escape = Message.Create( form.Handle, 0x0100, (IntPtr)Keys.Escape, IntPtr.Zero );
			Assert.IsTrue( form.PreProcessMessage( ref escape ) );
			Assert.IsFalse( form.Visible );
			
			NotifyIcon icon = (NotifyIcon)Get( form, "notifyIcon" );
			// OnDoubleClick is protected, so it is invoked through reflection to raise the icon's
			// DoubleClick event.
			typeof( NotifyIcon ).GetMethod( "OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( icon, new object[] { EventArgs.Empty } );
			Assert.IsTrue( form.Visible );
			Assert.AreEqual( FormWindowState.Normal, form.WindowState );
		}
		
		[Test]
		public void AboutOpensDialog() {
			ProgramForm form = Open();
			List<Form> dialogs = new List<Form>();
			// The About dialog is modal, so the click does not return until the timer closes it.
			CloseDialogs( dialogs, () => Click( form, "menuHelpAbout" ) );
			Assert.IsInstanceOf<AboutDialog>( dialogs.Single() );
		}
		
		[Test]
		public void ExitSavesAndEnds() {
			Explorer( "Documents", 40, 50, 300, 200 );
			WriteSettings( 100, true );
			// Application.Run gives the form its own message loop, so Exit can end the loop the
			// way it does in the program.
			ProgramForm form = new ProgramForm();
			bool ended = true;
			form.Shown += delegate { Item( form, "menuFileExit" ).PerformClick(); };
			// If Exit never ends the loop, after 10 s the guard ends it and marks the test failed.
			Timer guard = new Timer { Interval = 10000 };
			guard.Tick += delegate { ended = false; Application.ExitThread(); };
			guard.Start();
			Application.Run( form );
			guard.Dispose();
			
			Assert.IsTrue( ended );
			WindowsWhereSettings saved = ReadSettings();
			// Exit stores IsRunning true, so the next start resumes managing windows.
			Assert.IsTrue( saved.IsRunning );
			Assert.AreEqual( new Rectangle( 40, 50, 300, 200 ), saved.WindowSettings["Documents"].Rectangle );
		}
		
		[Test]
		public void SettingsXmlRoundTrip() {
			WindowsWhereSettings settings = new WindowsWhereSettings { WaitTime = 9, IsRunning = true };
			// Has no window entries, which checks that an empty dictionary also round-trips.
			WindowsWhereSettings empty = new WindowsWhereSettings { WaitTime = 9, IsRunning = true };
			// The key contains XML special characters to check that escaping survives the round
			// trip.
			settings.WindowSettings["A & <B>"] = new WindowSettings( new Rectangle( 1, 2, 3, 4 ) );
			settings.WindowSettings["C"] = new WindowSettings( new Rectangle( -5, 6, 7, 8 ) );
			
			foreach( WindowsWhereSettings written in new[] { settings, empty } ) {
				// Written indented, with the dictionary moved before the other elements.
				StringWriter text = new StringWriter();
				new XmlSerializer( typeof( WindowsWhereSettings ) ).Serialize( text, written );
				XDocument document = XDocument.Parse( text.ToString() );
				XElement dictionary = document.Root.Element( "WindowSettings" );
				// The dictionary element is moved before WaitTime and IsRunning, showing that
				// reading does not depend on element order.
				dictionary.Remove();
				document.Root.AddFirst( dictionary );
				
				XmlTextReader reader = new XmlTextReader( new StringReader( document.ToString() ) );
				WindowsWhereSettings read = (WindowsWhereSettings)new XmlSerializer( typeof( WindowsWhereSettings ) ).Deserialize( reader );
				Assert.AreEqual( 9, read.WaitTime );
				Assert.IsTrue( read.IsRunning );
				CollectionAssert.AreEquivalent( written.WindowSettings.Keys, read.WindowSettings.Keys );
				foreach( string title in written.WindowSettings.Keys ) {
					Assert.AreEqual( written.WindowSettings[title].Rectangle, read.WindowSettings[title].Rectangle );
				}
			}
		}
		
		[Test]
		public void CompleteMessageNestsInnerMessages() {
			// Utilities is looked up by name and called through reflection.
			MethodInfo complete = typeof( ProgramForm ).Assembly.GetType( "WindowsWhere.Utilities" ).GetMethod( "CompleteMessage" );
			Exception nested = new Exception( "A", new Exception( "B", new Exception( "C" ) ) );
			// Inner messages follow on new lines, each indented by two spaces at every depth. A
			// single exception gives its message alone.
			Assert.AreEqual( "A\n  B\n  C", complete.Invoke( null, new object[] { nested } ) );
			Assert.AreEqual( "A", complete.Invoke( null, new object[] { new Exception( "A" ) } ) );
		}
		
		/// <summary>
		/// Rectangle written for every title passed to WriteSettings, and expected on windows moved
		/// from saved settings.
		/// </summary>
		private static readonly Rectangle Saved = new Rectangle( 50, 60, 320, 240 );
		
		/// <summary>
		/// Writes a settings file; each named window has the rectangle Saved.
		/// </summary>
		
		private static void WriteSettings( int waitTime, bool isRunning, params string[] titles ) {
			WindowsWhereSettings settings = new WindowsWhereSettings { WaitTime = waitTime, IsRunning = isRunning };
			foreach( string title in titles ) {
				settings.WindowSettings[title] = new WindowSettings( Saved );
			}
			// The using block closes the file before the form opens it.
			using( StreamWriter writer = new StreamWriter( SettingsFile ) ) {
				new XmlSerializer( typeof( WindowsWhereSettings ) ).Serialize( writer, settings );
			}
		}
		
		private static WindowsWhereSettings ReadSettings() {
			using( StreamReader reader = new StreamReader( SettingsFile ) ) {
				return (WindowsWhereSettings)new XmlSerializer( typeof( WindowsWhereSettings ) ).Deserialize( reader );
			}
		}
		
		private static RegistryKey RunKey() {
			// Opened writable so SetUp can delete the value.
			return Registry.CurrentUser.OpenSubKey( "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true );
		}
		
		/// <summary>
		/// Creates and shows the program's form, as the program starts it.
		/// </summary>
		
		private ProgramForm Open() {
			ProgramForm form = new ProgramForm();
			m_Forms.Add( form );
			form.Show();
			// Gives the form 200 ms to handle load and any start-up work before assertions.
			Pump( () => false, 200 );
			return form;
		}
		
		/// <summary>
		/// Runs the action while closing each modal dialog that it opens; collects the dialogs.
		/// </summary>
		
		private static T CloseDialogs<T>( List<Form> dialogs, Func<T> action ) {
			// A Windows Forms timer ticks on the UI thread, including inside a modal dialog's
			// loop, which is where it finds and closes the dialog.
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += delegate {
				// ToList copies the open forms first, because closing changes OpenForms during the
				// loop.
				foreach( Form f in Application.OpenForms.Cast<Form>().Where( f => f.Modal ).ToList() ) {
					dialogs.Add( f );
					f.Close();
				}
			};
			timer.Start();
			try {
				return action();
			} finally {
				timer.Dispose();
			}
		}
		
		private static void CloseDialogs( List<Form> dialogs, Action action ) {
			CloseDialogs( dialogs, () => { action(); return 0; } );
		}
		
		/// <summary>
		/// Opens a stand-in Explorer window and returns its handle.
		/// </summary>
		
		private IntPtr Explorer( string title, int x, int y, int width, int height, int untitledMs = 0 ) {
			// The helper is found two folders above the test assembly's folder.
			string explorer = Path.Combine( Path.GetDirectoryName( typeof( ProgramFormTests ).Assembly.Location ), "../../stubs/explorer" );
			// The title is quoted so titles with spaces stay one argument. The last argument is
			// how long the window stays untitled, in milliseconds.
			ProcessStartInfo info = new ProcessStartInfo( explorer, string.Format( "\"{0}\" {1} {2} {3} {4} {5}", title, x, y, width, height, untitledMs ) );
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			Process p = Process.Start( info );
			// ReadLine blocks until the helper prints its window's handle as a decimal number on
			// the first line.
			IntPtr handle = (IntPtr)long.Parse( p.StandardOutput.ReadLine() );
			m_Explorers[handle] = p;
			return handle;
		}
		
		/// <summary>
		/// Handles the form's messages until the condition holds or the time runs out.
		/// </summary>
		
		private static bool Pump( Func<bool> condition, int milliseconds = 5000 ) {
			Stopwatch clock = Stopwatch.StartNew();
			while( !condition() && clock.ElapsedMilliseconds < milliseconds ) {
				Application.DoEvents();
				System.Threading.Thread.Sleep( 10 );
			}
			// Checked once more after the loop, so the result is true when the condition became
			// true just at the deadline.
			return condition();
		}
		
		private static object Get( object o, string name ) {
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			FieldInfo field = o.GetType().GetField( name, flags );
			// Looks for a private field first, then a private property. A name that is neither
			// makes the property lookup return null, and the call then throws.
			return field != null ? field.GetValue( o ) : o.GetType().GetProperty( name, flags ).GetValue( o, null );
		}
		
		private static WindowsWhereSettings Settings( ProgramForm form ) {
			return (WindowsWhereSettings)Get( form, "Settings" );
		}
		
		private static ToolStripMenuItem Item( ProgramForm form, string name ) {
			return (ToolStripMenuItem)Get( form, name );
		}
		
		private static void Click( ProgramForm form, string name ) {
			Item( form, name ).PerformClick();
			// A short pump lets messages posted by the click's handler run before the test
			// inspects the form.
			Pump( () => false, 100 );
		}
		
		private static List<string> Log( ProgramForm form ) {
			// Items are read as strings, so the log and window lists must hold only strings.
			return ( (ListBox)Get( form, "listLog" ) ).Items.Cast<string>().ToList();
		}
		
		private static List<string> Listed( ProgramForm form ) {
			return ( (ListBox)Get( form, "listWindows" ) ).Items.Cast<string>().ToList();
		}
	}
}

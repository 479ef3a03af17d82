using System.Drawing;
using System.Xml.Serialization;

namespace WindowsWhere {
	/// <summary>
	/// Container class for all global application settings.
	/// </summary>
	
	
	[XmlRoot( ElementName = "WindowsWhereSettings" )]
	public class WindowsWhereSettings {
		
		/// <summary>
		/// Number of milliseconds to wait after a window has been created to begin managing it.
		/// </summary>
		
		[XmlElement( ElementName = "WaitTime" )]
		public int WaitTime{ get; set; }
		
		/// <summary>
		/// Whether window management was enabled when the application was last closed.
		/// </summary>
		
		[XmlElement( ElementName = "IsRunning" )]
		public bool IsRunning{ get; set; }
		
		/// <summary>
		/// Window titles and their associated settings.
		/// These settings are saved between execution sessions.
		/// </summary>
		
		[XmlElement( ElementName = "WindowSettings" )]
		public SerializableDictionary<string, WindowSettings> WindowSettings{
			// Keyed by window title, so two folders whose windows share a title share one saved
			// rectangle. The most recently saved one wins.
			get; set;
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		
		public WindowsWhereSettings() {
			// Defaults apply whenever the settings file is absent, unreadable or lacks an element.
			// This wait blocks the UI thread once per untitled explorer window.
			WaitTime = 100;
			IsRunning = false;
			// The dictionary is never null, so lookups in ProgramForm need no null check.
			WindowSettings = new SerializableDictionary<string, WindowSettings>();
		}
	}

	/// <summary>
	/// Container class for individual window settings.
	/// </summary>
	
	public class WindowSettings {
		
		/// <summary>
		/// Last screen position of the window.
		/// </summary>

		[XmlElement(ElementName = "Rectangle")]
		public Rectangle Rectangle { get; set; }

		/// <summary>
		/// Default constructor.
		/// </summary>

		public WindowSettings() {
		}

		/// <summary>
		/// Constructor with all values.
		/// </summary>

		public WindowSettings( Rectangle r ) {
			// Stores the rectangle as given, including a minimised position; callers filter that
			// out before constructing.
			Rectangle = r;
		}
	}
}

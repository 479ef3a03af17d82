using System;
using System.Windows.Forms;

namespace WindowsWhere {
	
	/// <summary>
	/// Application entry point.
	/// </summary>
	
	static class Program {
		
		/// <summary>
		/// Runs the main program form.
		/// </summary>
		
		[STAThread]
		static void Main() {
			Application.Run( new ProgramForm() );
		}
	}
}

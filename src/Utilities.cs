using System;
using System.Text;

namespace WindowsWhere {
	
	/// <summary>
	/// Miscellaneous utility functions.
	/// </summary>
	
	static class Utilities {
		
		/// <summary>
		/// Returns the concatenation of all exception messages.
		/// </summary>
		
		public static string CompleteMessage( this Exception e ) {
			StringBuilder message = new StringBuilder();
			
			// The outermost message comes first; each inner exception follows on a new indented
			// line.
			message.Append( e.Message );
			e = e.InnerException;
			while( e != null ) {
				// Example: "A" with inner "B" gives "A\n  B".
				message.Append( "\n  " );
				message.Append( e.Message );
				e = e.InnerException;
			}
			
			return message.ToString();
		}
	}
}

using System;
using System.Collections.Generic;

namespace WindowsWhere {
	
	/// <summary>
	/// List of the current top-level windows.
	/// </summary>
	
	public class EnumWindowList : List<Window> {
		
		/// <summary>
		/// Enumerates the top-level windows, keeping visible, titled or unowned windows only as
		/// asked, and leaving out windows with the excluded title.
		/// </summary>
		
		public EnumWindowList( bool visibleOnly, bool titledOnly, bool unownedOnly, string excludedTitle ) {
			Win32.EnumWindows( delegate( IntPtr handle, IntPtr lParam ) {
				Window w = new Window( handle );
				string text = w.WindowText;
				
				if( ( !visibleOnly || Win32.IsWindowVisible( handle ) )
					&& ( !titledOnly || text.Length > 0 )
					&& ( !unownedOnly || Win32.GetWindow( handle, Win32.GW_OWNER ) == IntPtr.Zero )
					&& text != excludedTitle ) {
					Add( w );
				}
				
				// Continue the enumeration.
				return true;
			}, IntPtr.Zero );
		}
	}
}

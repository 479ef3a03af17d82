/*
 * Declares the user32 functions and constants used to find top-level windows, read their titles,
 * classes and rectangles, move them, and receive shell notifications about windows being created
 * or destroyed. Shell notifications arrive as a message whose id comes from RegisterWindowMessage.
 * They only arrive after a window handle is registered with RegisterShellHookWindow, and they stop
 * after DeregisterShellHookWindow.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WindowsWhere {
	
	/// <summary>
	/// Win32 API declarations and constants.
	/// </summary>
	
	static class Win32 {
		
		/// <summary>
		/// Key-down message id. The tests send this same value as a literal to simulate Escape.
		/// </summary>
		public const int WM_KEYDOWN = 0x0100;
		/// <summary>
		/// Shell hook codes, carried in the wParam of the registered shell message. The lParam is
		/// the affected window's handle.
		/// </summary>
		public const int HSHELL_WINDOWCREATED = 1;
		public const int HSHELL_WINDOWDESTROYED = 2;
		/// <summary>
		/// With GetWindow, returns the window's owner, or zero when it has none.
		/// </summary>
		public const uint GW_OWNER = 4;
		
		/// <summary>
		/// Screen rectangle of a window.
		/// </summary>
		
		[StructLayout( LayoutKind.Sequential )]
		public struct RECT {
			public int Left;
			public int Top;
			/// <summary>
			/// Right and Bottom are edges, not sizes, so width is Right minus Left. For example,
			/// Left 40 and Right 340 give a width of 300.
			/// </summary>
			public int Right;
			public int Bottom;
		}
		
		/// <summary>
		/// Called by EnumWindows for each top-level window; returns false to stop.
		/// </summary>
		
		public delegate bool EnumWindowsProc( IntPtr hWnd, IntPtr lParam );
		
		/// <summary>
		/// The delegate passed here must stay referenced until the call returns. Returning false
		/// from it ends enumeration early.
		/// </summary>
		[DllImport( "user32.dll" )]
		public static extern bool EnumWindows( EnumWindowsProc lpEnumFunc, IntPtr lParam );
		
		[DllImport( "user32.dll" )]
		public static extern bool IsWindowVisible( IntPtr hWnd );
		
		[DllImport( "user32.dll" )]
		public static extern IntPtr GetWindow( IntPtr hWnd, uint uCmd );
		
		/// <summary>
		/// Gives the title length without the terminating null, so a buffer for GetWindowText needs
		/// one more character than this value.
		/// </summary>
		[DllImport( "user32.dll", CharSet = CharSet.Auto )]
		public static extern int GetWindowTextLength( IntPtr hWnd );
		
		[DllImport( "user32.dll", CharSet = CharSet.Auto )]
		public static extern int GetWindowText( IntPtr hWnd, StringBuilder lpString, int nMaxCount );
		
		[DllImport( "user32.dll" )]
		public static extern int GetClassName( IntPtr hWnd, StringBuilder lpClassName, int nMaxCount );
		
		[DllImport( "user32.dll" )]
		public static extern bool GetWindowRect( IntPtr hWnd, out RECT lpRect );
		
		/// <summary>
		/// Takes a position plus width and height, not the right and bottom edges that RECT
		/// reports.
		/// </summary>
		[DllImport( "user32.dll" )]
		public static extern bool MoveWindow( IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint );
		
		/// <summary>
		/// Returns the same message id for the same string in every process, which lets the shell
		/// and the program agree on it.
		/// </summary>
		[DllImport( "user32.dll" )]
		public static extern int RegisterWindowMessage( string lpString );
		
		[DllImport( "user32.dll" )]
		public static extern bool RegisterShellHookWindow( IntPtr hWnd );
		
		[DllImport( "user32.dll" )]
		public static extern bool DeregisterShellHookWindow( IntPtr hWnd );
	}
}

using System;
using System.Drawing;
using System.Text;

namespace WindowsWhere {
	
	/// <summary>
	/// A top-level window, read and moved through its handle.
	/// </summary>
	
	public class Window {
		
		// Handle of the window; zero once the window is no longer managed.
		private IntPtr m_Handle;
		
		/// <summary>
		/// Constructor with the window's handle.
		/// </summary>
		
		public Window( IntPtr handle ) {
			m_Handle = handle;
		}
		
		/// <summary>
		/// Handle of the window.
		/// </summary>
		
		public IntPtr Handle {
			get { return m_Handle; }
		}
		
		/// <summary>
		/// Class name of the window.
		/// </summary>
		
		public string WindowClass {
			get {
				StringBuilder className = new StringBuilder( 256 );
				Win32.GetClassName( m_Handle, className, className.Capacity );
				return className.ToString();
			}
		}
		
		/// <summary>
		/// Current title of the window.
		/// </summary>
		
		public string WindowText {
			get {
				StringBuilder text = new StringBuilder( Win32.GetWindowTextLength( m_Handle ) + 1 );
				Win32.GetWindowText( m_Handle, text, text.Capacity );
				return text.ToString();
			}
		}
		
		/// <summary>
		/// Screen position and size of the window.
		/// </summary>
		
		public Rectangle Rectangle {
			get {
				Win32.RECT r;
				if( !Win32.GetWindowRect( m_Handle, out r ) ) {
					throw new InvalidOperationException( "unable to read the window rectangle." );
				}
				return Rectangle.FromLTRB( r.Left, r.Top, r.Right, r.Bottom );
			}
			
			set {
				Win32.MoveWindow( m_Handle, value.X, value.Y, value.Width, value.Height, true );
			}
		}
		
		/// <summary>
		/// Release the window; it is no longer read or moved.
		/// </summary>
		
		public void StopManaging() {
			m_Handle = IntPtr.Zero;
		}
	}
}

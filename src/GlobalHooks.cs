using System;
using System.Windows.Forms;

namespace WindowsWhere {
	
	/// <summary>
	/// Hooks into the Windows shell's window messages.
	/// </summary>
	
	public class GlobalHooks {
		
		/// <summary>
		/// Handler of a window event with the window's handle.
		/// </summary>
		
		public delegate void WindowEventHandler( IntPtr handle );
		
		/// <summary>
		/// The shell hook: window creation and destruction.
		/// </summary>
		
		public ShellHook Shell{ get; private set; }
		
		/// <summary>
		/// Constructor with the handle of the window that receives the hook messages.
		/// </summary>
		
		public GlobalHooks( IntPtr handle ) {
			Shell = new ShellHook( handle );
		}
		
		/// <summary>
		/// Raises the hook events for a received hook message.
		/// </summary>
		
		public void ProcessWindowMessage( ref Message m ) {
			Shell.ProcessWindowMessage( ref m );
		}
		
		/// <summary>
		/// Shell hook registered through RegisterShellHookWindow.
		/// </summary>
		
		public class ShellHook {
			
			// Window that receives the shell messages.
			private IntPtr m_Handle;
			
			// Message number of the shell messages.
			private int m_Message;
			
			// Whether the window is registered.
			private bool m_IsActive;
			
			/// <summary>
			/// Raised when a top-level window is created.
			/// </summary>
			
			public event WindowEventHandler WindowCreated;
			
			/// <summary>
			/// Raised when a top-level window is destroyed.
			/// </summary>
			
			public event WindowEventHandler WindowDestroyed;
			
			/// <summary>
			/// Constructor with the handle of the window that receives the shell messages.
			/// </summary>
			
			public ShellHook( IntPtr handle ) {
				m_Handle = handle;
				m_Message = Win32.RegisterWindowMessage( "SHELLHOOK" );
			}
			
			/// <summary>
			/// Start receiving shell messages.
			/// </summary>
			
			public void Start() {
				if( !m_IsActive ) {
					m_IsActive = Win32.RegisterShellHookWindow( m_Handle );
				}
			}
			
			/// <summary>
			/// Stop receiving shell messages; harmless when not started.
			/// </summary>
			
			public void Stop() {
				if( m_IsActive ) {
					Win32.DeregisterShellHookWindow( m_Handle );
					m_IsActive = false;
				}
			}
			
			/// <summary>
			/// Raises WindowCreated or WindowDestroyed for a shell message.
			/// </summary>
			
			public void ProcessWindowMessage( ref Message m ) {
				if( m.Msg != m_Message ) {
					return;
				}
				
				switch( m.WParam.ToInt32() ) {
					case Win32.HSHELL_WINDOWCREATED:
						if( WindowCreated != null ) {
							WindowCreated( m.LParam );
						}
						break;
					case Win32.HSHELL_WINDOWDESTROYED:
						if( WindowDestroyed != null ) {
							WindowDestroyed( m.LParam );
						}
						break;
				}
			}
		}
	}
}

/*
 * Builds a fixed-size About dialog in code, with one label and an OK button that closes it with an
 * OK result. The caller shows it modally, and because of CenterParent it opens centred on the
 * owner form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsWhere {
	
	/// <summary>
	/// Modal dialog with the program's name and version.
	/// </summary>
	
	public class AboutDialog : Form {
		
		/// <summary>
		/// Default constructor.
		/// </summary>
		
		public AboutDialog() {
			Label label = new Label();
			label.Text = Application.ProductName + " " + Application.ProductVersion;
			label.Location = new Point( 12, 12 );
			label.AutoSize = true;
			
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			// The default button size is 75 by 23, so x = 197 ends it at 272. That leaves the same
			// 12-pixel right margin as the label's left inset in the 284-wide client area, and its
			// bottom edge at 63 stays inside the 75-pixel height.
			ok.Location = new Point( 197, 40 );
			
			Text = "About " + Application.ProductName;
			ClientSize = new Size( 284, 75 );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			// Enter clicks OK, and OK's DialogResult ends the modal loop.
			AcceptButton = ok;
			Controls.Add( label );
			Controls.Add( ok );
		}
	}
}

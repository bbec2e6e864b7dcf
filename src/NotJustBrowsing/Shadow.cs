/*
 * A small fixed tool window, 30% opaque and filled with the window-text colour, shown without a
 * taskbar entry or control box.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NotJustBrowsing
{
 public class Shadow : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;

		public Shadow()
		{
			//
			// Required for Windows Form Designer support.
			//
			InitializeComponent();
		}

		private void DisposeComponents()
		{
			if( components != null )
				components.Dispose();
		}

		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.WindowText;
			this.ClientSize = new System.Drawing.Size(150, 178);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "Shadow";
			this.Opacity = 0.3;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
		}
		
		protected override void Dispose(bool disposing)
		{
			// Components are released only on an explicit Dispose, not during finalization.
			if(disposing)
			{
				DisposeComponents();
			}
			base.Dispose( disposing );
		}
	}
}

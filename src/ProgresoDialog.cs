using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace telvevel.cliente
{
	/// <summary>
	/// Summary description for ProgresoDialog.
	/// </summary>
	public class ProgresoDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label MessageLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// A borderless, centered window kept out of the taskbar. HandleFirmar shows it modelessly
		/// and refreshes it so the first message is drawn before the blocking work.
		/// </summary>
		public ProgresoDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.MessageLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// MessageLabel
			// 
			this.MessageLabel.FlatStyle = FlatStyle.System;
			this.MessageLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.MessageLabel.ForeColor = System.Drawing.Color.Black;
			this.MessageLabel.Location = new System.Drawing.Point(16, 16);
			this.MessageLabel.Name = "MessageLabel";
			this.MessageLabel.Size = new System.Drawing.Size(344, 32);
			this.MessageLabel.TabIndex = 0;
			this.MessageLabel.Text = "Test";
			//
			// ProgresoDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(376, 72);
			this.Controls.Add(this.MessageLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgresoDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Progreso";
			this.TransparencyKey = System.Drawing.Color.LightCoral;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Does nothing if the label has not been created yet.
		/// </summary>
		public void SetMessage(String message)
		{
			if(this.MessageLabel != null)
			{
				this.MessageLabel.Text = message;
			}
		}	
	}
}

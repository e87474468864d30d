/*
 * Modal confirmation dialog with Export and Cancel buttons and a read-only text box, whose text
 * and layout come from the form's resources. The caller reads DialogResult: Export or Enter gives
 * OK, and Cancel or Escape gives Cancel.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace
{
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic("core.TraceEditor.Trace.chm::/export_symbolic_trace_config.htm")]
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_export_symbolic_configuration.htm")]
	public class ExportSymbolicTraceConfig : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button m_btExport;
		private System.Windows.Forms.Button m_btCancel;
        /// <summary>
        /// Read-only and shown in the light control colour, so it only displays the text applied
        /// from resources.
        /// </summary>
        private TextBox textBox1;

		public ExportSymbolicTraceConfig()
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
			// Components are released only on explicit disposal, not when called from the
			// finalizer.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportSymbolicTraceConfig));
            this.m_btExport = new System.Windows.Forms.Button();
            this.m_btCancel = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_btExport
            // 
            resources.ApplyResources(this.m_btExport, "m_btExport");
            this.m_btExport.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btExport.Name = "m_btExport";
            this.m_btExport.UseVisualStyleBackColor = true;
            // 
            // m_btCancel
            // 
            resources.ApplyResources(this.m_btCancel, "m_btCancel");
            this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btCancel.Name = "m_btCancel";
            this.m_btCancel.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // ExportSymbolicTraceConfig
            // 
            this.AcceptButton = this.m_btExport;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.m_btExport);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportSymbolicTraceConfig";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

	}
}

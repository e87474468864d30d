using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	partial class FontSelectionControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FontSelectionControl));
            this._btSelectFont = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _btSelectFont
            // 
            resources.ApplyResources(this._btSelectFont, "_btSelectFont");
            this._btSelectFont.Name = "_btSelectFont";
            this._btSelectFont.UseVisualStyleBackColor = true;
            this._btSelectFont.Click += new System.EventHandler(this._btSelectFont_Click);
            // 
            // FontSelectionControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this._btSelectFont);
            this.Name = "FontSelectionControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

		}

		#endregion

		private Button _btSelectFont;
	}
}

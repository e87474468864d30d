using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	partial class ColorSelectionControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorSelectionControl));
            this._colorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker(true, false, true);
            this.SuspendLayout();
            // 
            // _colorPicker
            // 
            resources.ApplyResources(this._colorPicker, "_colorPicker");
            this._colorPicker.Color = System.Drawing.Color.Black;
            this._colorPicker.Name = "_colorPicker";
            this._colorPicker.SelectedNamedColor = null;
            this._colorPicker.SelectedColorChanged += new System.EventHandler(this._colorPickerSelectedColorChanged);
            // 
            // ColorSelectionControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this._colorPicker);
            this.Name = "StyleColorSelectionControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

		}

		#endregion

		private ColorPicker _colorPicker;
	}
}

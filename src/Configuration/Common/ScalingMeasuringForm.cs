/*
 * Measures the display scaling once per process and caches it in static fields.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	/// <remarks>Sets and remebers the scaling factor for x and y axis.</remarks>
	sealed internal class ScalingMeasuringForm : Form
	{
		private readonly IContainer components = null;
		private TextBox _tbDummyForScaleWithFixedSize100x20Under96dpi;

		private static SizeF _scalingFactors;
		private static bool _bScalingFactorsDetermined = false;

		/// <summary>
		/// Private, so instances exist only inside ScalingFactors.
		/// </summary>
		private ScalingMeasuringForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The first read builds a hidden form, which is never shown. The form's font-based
		/// autoscaling resizes the text box. Its size is then divided by 100×20; for example, a
		/// width of 125 and height of 25 give factors of 1.25 and 1.25. The form is disposed, and
		/// later reads return the cached value.
		/// </summary>
		internal static SizeF ScalingFactors
		{
			get
			{
				if (!_bScalingFactorsDetermined)
				{
					using (ScalingMeasuringForm scalingMeasuringForm = new ScalingMeasuringForm())
					{
						const int iWidth = 100;
						const int iHeight = 20;

						float fRatioWidth = scalingMeasuringForm._tbDummyForScaleWithFixedSize100x20Under96dpi.Size.Width / (float)iWidth;
						float fRatioHeight = scalingMeasuringForm._tbDummyForScaleWithFixedSize100x20Under96dpi.Size.Height / (float)iHeight;
						_scalingFactors = new SizeF(fRatioWidth, fRatioHeight);
					}

					_bScalingFactorsDetermined = true;
				}

				return _scalingFactors;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScalingMeasuringForm));
            this._tbDummyForScaleWithFixedSize100x20Under96dpi = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _tbDummyForScaleWithFixedSize100x20Under96dpi
            // 
            resources.ApplyResources(this._tbDummyForScaleWithFixedSize100x20Under96dpi, "_tbDummyForScaleWithFixedSize100x20Under96dpi");
            this._tbDummyForScaleWithFixedSize100x20Under96dpi.Name = "_tbDummyForScaleWithFixedSize100x20Under96dpi";
            // 
            // ScalingMeasuringForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._tbDummyForScaleWithFixedSize100x20Under96dpi);
            this.Name = "ScalingMeasuringForm";
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
	}
}

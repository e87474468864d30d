/*
 * Measures how much the current font and display scaling enlarge controls. It builds a form that
 * is never shown and reads a text box laid out from resources under AutoScaleMode.Font. The width
 * is divided by 100 and the height by 20, so a 125 x 25 box gives factors 1.25 x 1.25. The result
 * is cached in static fields for later calls.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    internal sealed class ScalingMeasuringForm : Form
    {
        internal static SizeF ScalingFactors
        {
            get
            {
                if (!_bScalingFactorsDetermined)
                {
                    using (ScalingMeasuringForm smf = new ScalingMeasuringForm())
                    {
                        float fltScalingFactorX = smf._tbDummyForScaleWithFixedSize100x20Under96dpi.Size.Width / 100f;
                        float fltScalingFactorY = smf._tbDummyForScaleWithFixedSize100x20Under96dpi.Size.Height / 20f;
                        _scalingFactors = new SizeF(fltScalingFactorX, fltScalingFactorY);
                    }
                    // The flag is set only after the measuring form is disposed, so the form is
                    // built at most once unless building it throws.
                    _bScalingFactorsDetermined = true;
                }
                return _scalingFactors;
            }
        }

        private readonly System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox _tbDummyForScaleWithFixedSize100x20Under96dpi;
        private static SizeF _scalingFactors;
        private static bool _bScalingFactorsDetermined;

        private ScalingMeasuringForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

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
    }
}

/*
 * A settings page that lets the user pick a diagram background colour and a background colour for
 * selections, and shows a plot preview. The controller assigned through Controller pushes state
 * into the page through the model-listener methods (ShowBackColor, ShowBackColorOnSelection,
 * UpdatePreview). User edits and button clicks go back to that controller through its
 * view-listener calls. A flag marks controller-driven colour updates, so that they are not
 * reported back as user edits. Controller must be assigned before any picker event or button click
 * reaches the handlers, because every handler calls it without a check.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.FPlot;
using System.Drawing;

namespace PELTELOR.ElreVia.Trace.Configuration.Appearance
{
	internal sealed class AppearanceSettingsControl : System.Windows.Forms.UserControl, IAppearanceSettingsControlModelListener
	{
		#region data member
		/// <summary>
		/// Receives every user edit and button click. It is set only through the write-only
		/// Controller property.
		/// </summary>
		private IAppearanceSettingsControlViewListener _appearanceSettingsControlViewListener;
		/// <summary>
		/// True only while a Show* method is pushing a colour into a picker. If the picker raises
		/// SelectedColorChanged during that call, the handlers see the flag and do not report the
		/// colour back to the controller, which would otherwise store it and redraw the preview
		/// again.
		/// </summary>
		private bool _bFromController;

		internal const string HelpURL = "elrevia.chm::/_cds_dlg_trace_display_settings.htm";

		private System.Windows.Forms.Button _buttonReset;
		private System.Windows.Forms.Button _btUseAsDefault;
		private global::PELTELOR.ElreVia.FPlot.FPlotControl _fplotPreview;
		private System.Windows.Forms.Panel m_panelPreview;
		private PELTELOR.ElreVia.Trace.Configuration.Common.ColorSelectionControl _backColorSelectionControl;
		private System.Windows.Forms.ErrorProvider _errorProvider;
		private System.Windows.Forms.Label _lblBackColor;
		private PELTELOR.ElreVia.Trace.Configuration.Common.ColorSelectionControl _backColorOnSelectionSelectionControl;
		private System.Windows.Forms.Label _lblBackColorOnSelection;
		private System.ComponentModel.IContainer components;
		#endregion

		public AppearanceSettingsControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Write-only. It is assigned after construction, because the designer-generated
		/// constructor takes no arguments.
		/// </summary>
		internal IAppearanceSettingsControlViewListener Controller
		{
			set
			{
				_appearanceSettingsControlViewListener = value;
			}
		}
		#region standard methods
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
			// Runs whether or not disposing is true, so the base control is always released.
			base.Dispose( disposing );
		}

		#region Windows.Forms.Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppearanceSettingsControl));
			this._buttonReset = new System.Windows.Forms.Button();
			this._btUseAsDefault = new System.Windows.Forms.Button();
			this._fplotPreview = new global::PELTELOR.ElreVia.FPlot.FPlotControl();
			this.m_panelPreview = new System.Windows.Forms.Panel();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this._lblBackColor = new System.Windows.Forms.Label();
			this._lblBackColorOnSelection = new System.Windows.Forms.Label();
			this._backColorOnSelectionSelectionControl = new PELTELOR.ElreVia.Trace.Configuration.Common.ColorSelectionControl();
			this._backColorSelectionControl = new PELTELOR.ElreVia.Trace.Configuration.Common.ColorSelectionControl();
			this.m_panelPreview.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// _buttonReset
			// 
			resources.ApplyResources(this._buttonReset, "_buttonReset");
			this._buttonReset.Name = "_buttonReset";
			this._buttonReset.Click += new System.EventHandler(this._buttonReset_Click);
			// 
			// _btUseAsDefault
			// 
			resources.ApplyResources(this._btUseAsDefault, "_btUseAsDefault");
			this._btUseAsDefault.Name = "_btUseAsDefault";
			this._btUseAsDefault.Click += new System.EventHandler(this._btUseAsDefault_Click);
			// 
			// _fplotPreview
			// 
			resources.ApplyResources(this._fplotPreview, "_fplotPreview");
			this._fplotPreview.MixedChannel = false;
			this._fplotPreview.MultiChannel = false;
			this._fplotPreview.Name = "_fplotPreview";
			this._fplotPreview.TabStop = false;
			// 
			// m_panelPreview
			// 
			resources.ApplyResources(this.m_panelPreview, "m_panelPreview");
			this.m_panelPreview.Controls.Add(this._fplotPreview);
			this.m_panelPreview.Name = "m_panelPreview";
			// 
			// _errorProvider
			// 
			this._errorProvider.ContainerControl = this;
			// 
			// _lblBackColor
			// 
			resources.ApplyResources(this._lblBackColor, "_lblBackColor");
			this._lblBackColor.Name = "_lblBackColor";
			// 
			// _lblBackColorOnSelection
			// 
			resources.ApplyResources(this._lblBackColorOnSelection, "_lblBackColorOnSelection");
			this._lblBackColorOnSelection.Name = "_lblBackColorOnSelection";
			// 
			// _backColorOnSelectionSelectionControl
			// 
			resources.ApplyResources(this._backColorOnSelectionSelectionControl, "_backColorOnSelectionSelectionControl");
			this._backColorOnSelectionSelectionControl.Name = "_backColorOnSelectionSelectionControl";
			this._backColorOnSelectionSelectionControl.SelectedColorChanged += new System.EventHandler(this._backColorOnSelectionPicker_SelectedColorChanged);
			// 
			// _backColorSelectionControl
			// 
			resources.ApplyResources(this._backColorSelectionControl, "_backColorSelectionControl");
			this._backColorSelectionControl.Name = "_backColorSelectionControl";
			this._backColorSelectionControl.SelectedColorChanged += new System.EventHandler(this._backColorPicker_SelectedColorChanged);
			// 
			// AppearanceSettingsControl
			// 
			this.Controls.Add(this._lblBackColorOnSelection);
			this.Controls.Add(this._backColorOnSelectionSelectionControl);
			this.Controls.Add(this._lblBackColor);
			this.Controls.Add(this._backColorSelectionControl);
			this.Controls.Add(this.m_panelPreview);
			this.Controls.Add(this._btUseAsDefault);
			this.Controls.Add(this._buttonReset);
			resources.ApplyResources(this, "$this");
			this.MinimumSize = new System.Drawing.Size(250, 250);
			this.Name = "AppearanceSettingsControl";
			this.m_panelPreview.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion

		#region IAppearanceSettingsControlModelListener Members

		public void ShowBackColor(Color color)
		{
			// The finally block clears the flag even if SetSelectedColor throws, so later genuine
			// user edits are not silently ignored.
			_bFromController = true;
			try
			{
				_backColorSelectionControl.SetSelectedColor(color, false);
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void ShowBackColorOnSelection(Color color)
		{
			_bFromController = true;
			try
			{
				_backColorOnSelectionSelectionControl.SetSelectedColor(color, false);
			}
			finally
			{
				_bFromController = false;
			}
		}

		/// <summary>
		/// The scaler is swapped before the BeginUpdate/EndUpdate bracket, and the three config
		/// setters run inside it.
		/// </summary>
		public void UpdatePreview(IAxisScaler scaler, PlotDiagramConfig diagramConfig, PlotAxisConfig xAxisConfig, PlotAxisConfig yAxisConfig)
		{
			_fplotPreview.ChangeScaler(scaler);
			_fplotPreview.BeginUpdate();
			_fplotPreview.SetCommonDiagramConfig(diagramConfig);
			_fplotPreview.SetCommonXAxisConfig(xAxisConfig);
			_fplotPreview.SetCommonYAxisConfig(yAxisConfig);
			_fplotPreview.EndUpdate();
		}

		#endregion

		#region event handlers
		private void _backColorPicker_SelectedColorChanged(object sender, EventArgs e)
		{
			// Changes caused by ShowBackColor are dropped here, so only user picks reach the
			// controller.
			if (!_bFromController)
			{
				Color c = _backColorSelectionControl.SelectedColor;
				_appearanceSettingsControlViewListener.BackColorChanged(c);
			}
		}
		private void _backColorOnSelectionPicker_SelectedColorChanged(object sender, EventArgs e)
		{
			if (!_bFromController)
			{
				Color c = _backColorOnSelectionSelectionControl.SelectedColor;
				_appearanceSettingsControlViewListener.BackColorOnSelectionChanged(c);
			}
		}

		/// <summary>
		/// The controller answers a reset by pushing the restored colours and a new preview back
		/// through the Show* and UpdatePreview methods.
		/// </summary>
		private void _buttonReset_Click(object sender, System.EventArgs e)
		{
			_appearanceSettingsControlViewListener.Reset();
		}

		private void _btUseAsDefault_Click(object sender, EventArgs e)
		{
			_appearanceSettingsControlViewListener.UseAsDefault();
		}
		#endregion
	}
}

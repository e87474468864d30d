/*
 * Shows a modal dialog that wraps a trace configuration editor panel and adds OK and Cancel
 * buttons. Both constructors go through Initialize, which builds the controls and hands every
 * trace argument to the panel. The error constructor then also selects a stored error location in
 * the panel. Clicking OK saves the panel's changes, and ShowDialogAndStorePosition keeps the
 * dialog's position only for an OK result. A private layout engine makes the panel fill the dialog
 * and places the buttons at the bottom right, scaled by the measured scaling factors.
 */
namespace PELTELOR.ElreVia.Trace.Configuration
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.Layout;
    using PELTELOR.ElreVia.Controls.Common;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.TraceObject;
    using PELTELOR.ElreVia.Trace.Configuration.Common;

    public class TraceConfigDialog : Form, IHasAssociatedOnlineHelpTopic
    {
        #region Private Attributes
        private Button _btCancel;
        private Button _btOk;
        private TraceConfigEditor _panelTraceConfigEditor;
        private readonly System.ComponentModel.IContainer components;

        /// <summary>
        /// Error-selection state is fixed at construction and only set by the error constructor.
        /// Initialize reads it only when _bShowError is true.
        /// </summary>
        private readonly bool _bShowError;
        private readonly int _nErrorEntry = -1;
        private readonly InputPosition _nErrorInputPosition;
        private readonly short _nErrorOffset;
        private readonly int _nErrorLength;

        private TraceConfigDialogLayoutEngine _layoutEngine;
        #endregion
        #region Public Construction and Initialization
        internal TraceConfigDialog(
            int iProjectHandle, Guid gdApplication, IMetaObject moTrace, ITraceRecord6 traceRecord,
            ITraceSettings traceSettings, ITraceEditor traceEditor, int iRefreshRateMillis, EditAction editAction, ITraceDiagram diagram = null)
        {
            _bShowError = false;
            _nErrorEntry = -1;
            _nErrorInputPosition = InputPosition.None;
            _nErrorOffset = 0;
            _nErrorLength = 0;

            // The optional diagram is passed straight through, so it may be null.
            Initialize(iProjectHandle, gdApplication, moTrace, traceRecord, traceSettings, traceEditor, iRefreshRateMillis, editAction, diagram);
        }

        internal TraceConfigDialog(
            int iProjectHandle, Guid gdApplication, IMetaObject moTrace, ITraceRecord6 traceRecord,
            ITraceSettings traceSettings, ITraceEditor traceEditor, int iRefreshRateMillis, int nErrorEntry, InputPosition nErrorInputPosition, short nErrorOffset, int nErrorLength)
        {
            _bShowError = true;
            _nErrorEntry = nErrorEntry;
            _nErrorInputPosition = nErrorInputPosition;
            _nErrorOffset = nErrorOffset;
            _nErrorLength = nErrorLength;

            // The error-showing path always edits with EditAction.None and passes no diagram.
            Initialize(iProjectHandle, gdApplication, moTrace, traceRecord, traceSettings, traceEditor, iRefreshRateMillis, EditAction.None);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TraceConfigDialog));
            this._btCancel = new System.Windows.Forms.Button();
            this._btOk = new System.Windows.Forms.Button();
            this._panelTraceConfigEditor = new PELTELOR.ElreVia.Trace.Configuration.TraceConfigEditor();
            this.SuspendLayout();
            // 
            // _btCancel
            // 
            resources.ApplyResources(this._btCancel, "_btCancel");
            this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btCancel.Name = "_btCancel";
            // 
            // _btOk
            // 
            resources.ApplyResources(this._btOk, "_btOk");
            this._btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btOk.Name = "_btOk";
            this._btOk.Click += new System.EventHandler(this.OnbtOk_Click);
            // 
            // _panelTraceConfigEditor
            // 
            resources.ApplyResources(this._panelTraceConfigEditor, "_panelTraceConfigEditor");
            this._panelTraceConfigEditor.Name = "_panelTraceConfigEditor";
            // 
            // TraceConfigDialog
            // 
            this.AcceptButton = this._btOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btCancel;
            this.Controls.Add(this._btOk);
            this.Controls.Add(this._btCancel);
            this.Controls.Add(this._panelTraceConfigEditor);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TraceConfigDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Restores the stored position before showing the dialog. Stores state again only on OK,
        /// so moves or resizes made in a cancelled session are discarded. The GUID is the key for
        /// this dialog's stored state.
        /// </summary>
        internal DialogResult ShowDialogAndStorePosition(IWin32Window owner)
        {
            DialogResult drReturn = DialogResult.Cancel;
            Guid guidDialog = new Guid("{B76B0C95-74AF-4EA4-A99A-4F8F3DDC48C7}");

            DialogHelper.RestoreStateWithPosition(this, guidDialog);

            drReturn = this.ShowDialog(owner);

            if (DialogResult.OK == drReturn)
            {
                DialogHelper.StoreState(this, guidDialog);
            }
            return drReturn;
        }

        private void Initialize(int iProjectHandle, Guid gdApplication, IMetaObject moTrace, ITraceRecord6 traceRecord,
            ITraceSettings traceSettings, ITraceEditor traceEditor, int iRefreshRateMillis, EditAction editAction, ITraceDiagram diagram = null)
        {
            // Both constructors call Initialize once, and the null check keeps the controls from
            // being built twice.
            if (null == _panelTraceConfigEditor)
            {
                InitializeComponent();
            }
            _panelTraceConfigEditor.Initialize(iProjectHandle, gdApplication, moTrace, traceRecord, traceSettings, traceEditor, iRefreshRateMillis, editAction, diagram);
            if (_bShowError)
            {
                // Selection runs only after the panel has been initialized with the trace data.
                _panelTraceConfigEditor.Select(_nErrorEntry, _nErrorInputPosition, _nErrorOffset, _nErrorLength);
            }
        }
        #endregion
        #region IHasAssociatedOnlineHelpTopic implementation
        public string GetOnlineHelpKeyword()
        {
            // No keyword is given; help comes from the URL supplied by the editor panel.
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return _panelTraceConfigEditor.GetOnlineHelpUrl();
        }
        #endregion
        #region Dialog button event handlers
        void OnbtOk_Click(object sender, EventArgs e)
        {
            // The button's DialogResult is OK, so once this handler has saved the changes, the
            // dialog closes with OK and its position is stored.
            _panelTraceConfigEditor.SaveChanges();
        }
        #endregion
        #region Layouting
        /// <summary>
        /// Created on first access and reused for every later layout pass.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get
            {
                if (null == _layoutEngine)
                {
                    _layoutEngine = new TraceConfigDialogLayoutEngine();
                }
                return _layoutEngine;
            }
        }

        private class TraceConfigDialogLayoutEngine : LayoutEngine
        {
            readonly float _fScaleFactorX;
            readonly float _fScaleFactorY;

            #region Construction
            internal TraceConfigDialogLayoutEngine()
            {
                // The factors are read once, so one engine instance keeps the same scaling for its
                // whole life.
                SizeF sizeFactors = ScalingMeasuringForm.ScalingFactors;
                _fScaleFactorX = sizeFactors.Width;
                _fScaleFactorY = sizeFactors.Height;
            }
            #endregion
            private int ScaleHorizontally(int iWidth)
            {
                // The cast truncates. With a factor of 1.25, a width of 80 becomes 100 and a gap
                // of 5 becomes 6.
                return (int)(iWidth * _fScaleFactorX);
            }
            private int ScaleVertically(int iHeight)
            {
                return (int)(iHeight * _fScaleFactorY);
            }
            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                TraceConfigDialog tcDialog = (TraceConfigDialog)container;
                int iWidth = tcDialog.Bounds.Width;
                int iHeight = tcDialog.Bounds.Height;

                int iButtonWidth = ScaleHorizontally(80);
                int iButtonHeight = ScaleVertically(24);
                int iButtonGap = ScaleHorizontally(5);
                int iRightMargin = ScaleHorizontally(20);
                int iBottomMargin = ScaleVertically(20);
                // Bounds include the title bar, so the caption height is subtracted. For example,
                // with a height of 400, a scale of 1 and a caption of 23, the buttons get Y = 400
                // - 20 - 24 - 23 = 333.
                int iButtonY = tcDialog.Bounds.Height - iBottomMargin - iButtonHeight - SystemInformation.CaptionHeight;

                // The panel covers the whole dialog. The buttons stay visible because they were
                // added to Controls before the panel, which puts them above it in z-order.
                tcDialog._panelTraceConfigEditor.SetBounds(0, 0, iWidth, iHeight);

                Rectangle rButton = tcDialog._btCancel.Bounds;
                rButton.Width = iButtonWidth;
                rButton.Height = iButtonHeight;
                rButton.X = tcDialog.Bounds.Width - iRightMargin - iButtonWidth;
                rButton.Y = iButtonY;
                tcDialog._btCancel.Bounds = rButton;

                rButton = tcDialog._btOk.Bounds;
                rButton.Width = iButtonWidth;
                rButton.Height = iButtonHeight;
                // OK sits left of Cancel with the gap between them. With a width of 600 at scale
                // 1, Cancel gets X = 500 and OK gets X = 415, so OK ends at 495.
                rButton.X = tcDialog.Bounds.Width - iRightMargin - (2 * iButtonWidth) - iButtonGap;
                rButton.Y = iButtonY;
                tcDialog._btOk.Bounds = rButton;

                // Returning false tells the caller that the container's parent needs no further
                // layout.
                return false;
            }
        }
        #endregion
    }
}

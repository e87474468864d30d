/*
 * Backs the variable settings panel of a trace configuration editor: it pushes values to the view
 * through the model listener and receives edits through the view-listener callbacks. Initialize
 * must run first; it takes the selected variable nodes and fills the working-copy array that every
 * getter, setter and validation works on. Each setting is shown as the first variable's value plus
 * a flag saying whether the selected variables disagree. Edits are written to every selected
 * variable at once, then checked (variable names against parameters, trace variables and filters;
 * warning limits for number format and order). Variable-name and graph-color edits raise
 * ConfigChanged once per selected node.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.ObjectManager;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.Trace.Configuration.TableModel;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration.Variable
{
    sealed class VariableSettingsControlController : AbstractTraceConfigController, IVariableSettingsControlViewListener
    {
        /// <summary>
        /// Outbound channel to the view: every Show, SetEnabled, ShowError and SetFocus call in
        /// this class goes through it.
        /// </summary>
        private readonly IVariableSettingsControlModelListener _variableSettingsControlModelListener;
        /// <summary>
        /// Variables being edited, one per selected node, filled in Initialize. Index 0 is the
        /// variable that name edits and signal validation act on.
        /// </summary>
        private ITraceVariable[] _traceVariablesWorkingCopy;
        /// <summary>
        /// Nodes passed to Initialize; NotifyVariableChange raises one ConfigChanged per node.
        /// </summary>
        private VariableNode[] _variableNodes;
        /// <summary>
        /// Categories for the input assistant and IntelliSense: index 0 is the variable category,
        /// index 1 the parameter category, which exists only when the trace manager is used.
        /// </summary>
        private readonly IInputAssistantCategory[] _inputAssistantCategories;
        /// <summary>
        /// One-element array holding the variable category, returned by IntellisenseCategories
        /// while the signal is not Parameter.
        /// </summary>
        private readonly IInputAssistantCategory[] _intellisenseCategoriesVariable;
        /// <summary>
        /// One-element array holding the parameter category; assigned only when the trace manager
        /// is used, otherwise it stays null.
        /// </summary>
        private readonly IInputAssistantCategory[] _intellisenseCategoriesParameters;
        /// <summary>
        /// Parameter items used to map display paths back to parameter locations; loaded on demand
        /// the first time the signal becomes Parameter, or in Initialize for a single parameter
        /// selection.
        /// </summary>
        private IInputAssistantItem[] _paramInputAssistantItems;
        /// <summary>
        /// Set once by CreateVarInputCategory in the constructor and copied into AllowPointers
        /// before the variable input assistant opens.
        /// </summary>
        private readonly Boolean _bAllowPointerForVariable;
        /// <summary>
        /// Signal kind currently selected for editing; decides which validation branch and which
        /// IntelliSense categories apply.
        /// </summary>
        private ESignal _eSignal;
        private readonly ITraceEditor _traceEditor;
        /// <summary>
        /// While true, NotifyVariableChange does nothing, so Initialize can replay VariableChanged
        /// without raising ConfigChanged.
        /// </summary>
        private Boolean _bOmitNotificationDuringInitialize;
        /// <summary>
        /// Filters that can veto a name that was auto-detected as a parameter or trace variable;
        /// the first filter to reject it decides the error.
        /// </summary>
        private readonly IEnumerable<ITraceVariableFilter> _variableFilters;

        private readonly IAPEnvironmentFacade _aPEnvironmentFacade;

        #region ctor
        /// <summary>
        /// Tells the view which line and point types to offer, builds the input-assistant
        /// categories, and shows the parameter selection only when the trace manager is used. No
        /// variables are loaded here; Initialize does that.
        /// </summary>
        internal VariableSettingsControlController(IAPEnvironmentFacade aPEnvironmentFacade
              , IVariableSettingsControlModelListener variableSettingsControlModelListener
              , int iProjectHandle
              , Guid gdApplication
              , ITraceEditor traceEditor
              , IInputAssistantCategory paramInputCategory)
            : base(iProjectHandle, gdApplication, traceEditor)
        {
            _variableSettingsControlModelListener = variableSettingsControlModelListener;
            _traceEditor = traceEditor;
            _variableFilters = APEnvironment.CreateTraceVariableFilters();

            _aPEnvironmentFacade = aPEnvironmentFacade;

            // Unknown is listed along with the real line types; the Changed handlers treat Unknown
            // as a request to show the current value again, not as a value to store.
            ELineType[] lines = new ELineType[] {
                ELineType.Line,
                ELineType.Step,
                ELineType.None,
                ELineType.Unknown
            };
            _variableSettingsControlModelListener.ShowLineTypes(lines);

            EPointType[] points = new EPointType[] {
                EPointType.Dot,
                EPointType.Cross, 
                EPointType.None,
                EPointType.Unknown
            };
            _variableSettingsControlModelListener.ShowPointTypes(points);

            Boolean bIsTraceManagerUsed = IsTraceManagerUsed;
            // One category for variables only, or two when the trace manager adds the parameter
            // category at index 1.
            Int32 iCategoriesCount = bIsTraceManagerUsed ? 2 : 1;


            _inputAssistantCategories = new IInputAssistantCategory[iCategoriesCount];
            // Also sets the readonly pointer flag through the out parameter, which is only
            // possible inside the constructor.
            _inputAssistantCategories[0] = CreateVarInputCategory(Strings.TraceVariablesCategory, 
                s_PrimitiveTypeClasses, OnInputAssistantVariable, out _bAllowPointerForVariable);
            if (bIsTraceManagerUsed)
                _inputAssistantCategories[1] = paramInputCategory;

            _intellisenseCategoriesVariable = new IInputAssistantCategory[1];
            _intellisenseCategoriesVariable[0] = _inputAssistantCategories[0];
            if (bIsTraceManagerUsed)
            {
                // Each IntelliSense array holds one category, so the editor suggests either
                // variables or parameters, never both at once.
                _intellisenseCategoriesParameters = new IInputAssistantCategory[1];
                _intellisenseCategoriesParameters[0] = _inputAssistantCategories[1];
            }

            _variableSettingsControlModelListener.SetVisible(EditorPosition.ParameterSelection, bIsTraceManagerUsed);
        }
        #endregion

        #region Validations
        /// <summary>
        /// Checks a variable name, shows the result under the variable editor, and returns true
        /// when there is no error. When bAutoDetectSignal is set and the name matches exactly one
        /// of a trace-manager parameter or a trace variable, that kind is reported in eKindOfSignal
        /// and only the trace-variable filters decide the outcome. In every other case the current
        /// _eSignal picks the rule and eKindOfSignal stays Unknown.
        /// </summary>
        private Boolean ValidateVariable(String stVariable, bool bAutoDetectSignal, out ESignal eKindOfSignal)
        {
            eKindOfSignal = ESignal.Unknown;
            EKindOfError eKindOfError = EKindOfError.NoError;
            String stMessage = null;

            // Checked first: a name with invalid characters is rejected before any lookup, and
            // eKindOfSignal stays Unknown.
            if (!stVariable.ContainsIdentifierOnlyValidCharacters())
            {
                _variableSettingsControlModelListener.ShowError(EditorPosition.Variable, EKindOfError.NonASCIICharacters, Strings.Err_NonASCIICharacters);
                return false;
            }
            Boolean bIsTraceManagerParam = _aPEnvironmentFacade.ParameterExists(stVariable);

            EKindOfError eKindOfTraceVariableError;
            String stTraceVariableMessage;
            // Both lookups run every time, because auto-detection needs to know whether the name
            // is a parameter, a trace variable, or both.
            bool bIsTraceVariable = IsTraceVariable(stVariable, out _, out eKindOfTraceVariableError, out stTraceVariableMessage, out _);

            if (bAutoDetectSignal)
            {
                // A name that is both a parameter and a trace variable, or neither, is ambiguous
                // here and falls through to the check for the current signal.
                if (bIsTraceManagerParam && (!bIsTraceVariable))
                {
                    eKindOfSignal = ESignal.Parameter;
                    return ValidateVariableUsingTraceVariableFilter(stVariable);
                }
                if ((!bIsTraceManagerParam) && bIsTraceVariable)
                {
                    eKindOfSignal = ESignal.Variable;
                    return ValidateVariableUsingTraceVariableFilter(stVariable);
                }
            }

            // In Parameter mode only parameter existence counts and the trace-variable result is
            // ignored; an empty name gets the "please enter" message instead of "unknown".
            if (ESignal.Parameter == _eSignal)
            {
                if (!bIsTraceManagerParam)
                {
                    stMessage = String.IsNullOrEmpty(stVariable) ? Strings.PleaseEnterParameter : Strings.UnknownTraceParameter;
                    eKindOfError = EKindOfError.UnknownTraceParameter;
                }
            }
            else
            {
                eKindOfError = eKindOfTraceVariableError;
                stMessage = stTraceVariableMessage;
            }

            // Always called, so a NoError result clears an error that was shown earlier.
            _variableSettingsControlModelListener.ShowError(EditorPosition.Variable, eKindOfError, stMessage);
            return EKindOfError.NoError == eKindOfError;
        }

        /// <summary>
        /// Asks each filter in turn and stops at the first rejection. If the rejecting filter gives
        /// a message, it is shown as an OptionalError; if not, the generic NotATraceVariable error
        /// is used. With no filters, or when all accept, NoError is shown and the method returns
        /// true.
        /// </summary>
        private Boolean ValidateVariableUsingTraceVariableFilter(String stVariable)
        {
            String stMessage = String.Empty;
            EKindOfError eKindOfError = EKindOfError.NoError;
            String stMessageFromTraceVariableFilter = null;

            foreach (ITraceVariableFilter traceVariableFilter in _variableFilters)
            {
                if (!traceVariableFilter.IsVariableTraceable(stVariable, out stMessageFromTraceVariableFilter))
                {
                    stMessage = String.IsNullOrEmpty(stMessageFromTraceVariableFilter) ? Strings.NotATraceVariable : stMessageFromTraceVariableFilter;
                    eKindOfError = String.IsNullOrEmpty(stMessageFromTraceVariableFilter) ? EKindOfError.NotATraceVariable : EKindOfError.OptionalError;
                    break;
                }
            }

            _variableSettingsControlModelListener.ShowError(EditorPosition.Variable, eKindOfError, stMessage);
            return EKindOfError.NoError == eKindOfError;
        }
        #endregion

        #region IVariableSettingsControlViewListener Members
        /// <summary>
        /// Handles the user choosing a signal kind. Unknown only shows the selection's current
        /// signal again and leaves _eSignal unchanged. Any other value is stored and the first
        /// variable is checked again under the new rules, without auto-detection. Requires
        /// Initialize to have filled the working copy.
        /// </summary>
        public void SignalChanged(ESignal eSignal)
        {
            if (ESignal.Unknown == eSignal)
            {
                Boolean bNotUnique;
                _variableSettingsControlModelListener.ShowSignal(GetUniqueSignal(out bNotUnique), bNotUnique);
                return;
            }

            _eSignal = eSignal;

            // Parameter items are loaded once and then reused by VariableChanged to turn display
            // paths into parameter locations.
            if ((ESignal.Parameter == _eSignal) && (_paramInputAssistantItems == null))
                _paramInputAssistantItems = _aPEnvironmentFacade.DetermineParamInputAssistantItems(_iProjectHandle, _gdApplication);

            ESignal eOutSignal;
            // Auto-detection is off here, so the user's explicit choice is not overridden; the
            // name is only checked against it.
            ValidateVariable(_traceVariablesWorkingCopy[0].stVariableName, false, out eOutSignal);
        }

        /// <summary>
        /// Handles a new name for the first variable. A parameter display path is first turned back
        /// into its parameter location, which is the form that gets stored. The view is then given
        /// the readable name, listeners are told, and the name is checked with auto-detection. The
        /// signal shown changes only when the check passes and finds a different kind.
        /// </summary>
        public void VariableChanged(String stVariable)
        {
            Boolean bIsParamLoc = false;
            if (!String.IsNullOrEmpty(stVariable))
            {
                // Lookup of the typed text in the parameter items; with no match the text is kept
                // as typed.
                String stProjectParamLoc = _aPEnvironmentFacade.FindParamLocByDisplayPath(_paramInputAssistantItems, stVariable)?.ToString();
                if (!String.IsNullOrEmpty(stProjectParamLoc))
                    stVariable = stProjectParamLoc;

                bIsParamLoc = PH.IsParamLoc(stVariable);
            }

            // Only index 0 is written, so in a multi-selection a name edit reaches just the first
            // variable; Initialize enables the editor only for a single selection.
            _traceVariablesWorkingCopy[0].stVariableName = stVariable;

            String stShownVariable = stVariable;
            // A stored parameter location is shown by its display name, so the text box never
            // shows the raw location string.
            if (bIsParamLoc)
                stShownVariable = _aPEnvironmentFacade.GetParameterDisplayName(stVariable);
            _variableSettingsControlModelListener.ShowVariable(stShownVariable);
            NotifyVariableChange();

            ESignal eAutoDetectedSignal;
            // An auto-detected Unknown result, or a failed check, leaves the current signal as it
            // is.
            if (ValidateVariable(stVariable, true, out eAutoDetectedSignal))
            {
                if (ESignal.Unknown != eAutoDetectedSignal)
                {
                    if (_eSignal != eAutoDetectedSignal)
                    {
                        _eSignal = eAutoDetectedSignal;
                        _variableSettingsControlModelListener.ShowSignal(eAutoDetectedSignal, false);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the variable input assistant for the variable position only; any other position
        /// hits the debug assertion and does nothing.
        /// </summary>
        public void LauchInputAssistant(IWin32Window owner, EditorPosition eForWhichVariable)
        {
            String stSelectedVariable = null;
            if (eForWhichVariable == EditorPosition.LauchInputAssistantVariable)
            {
                // The pointer flag is shared base-class state, so it is set right before the base
                // dialog opens.
                AllowPointers = _bAllowPointerForVariable;
                stSelectedVariable = base.LauchInputAssistant(owner, _inputAssistantCategories);
                if (!String.IsNullOrEmpty(stSelectedVariable))
                {
                    // The signal is taken from the chosen item and shown before VariableChanged
                    // runs, so validation there starts with the matching signal and auto-detection
                    // rarely needs to change it.
                    _eSignal = DetermineSignal(stSelectedVariable);
                    _variableSettingsControlModelListener.ShowSignal(_eSignal, false);
                    VariableChanged(stSelectedVariable);
                }
            }
            else
                System.Diagnostics.Debug.Assert(false, "LauchInputAssistant: Unsupported EditorPosition value passed");
        }

        /// <summary>
        /// When bUnknownColor is set, the current color and the not-unique flag are only shown
        /// again. Otherwise the ARGB value is written to every selected variable. Unlike line,
        /// point and warning edits, this also raises ConfigChanged.
        /// </summary>
        public void GraphColorChanged(Color color, Boolean bUnknownColor)
        {
            if (bUnknownColor)
            {
                Boolean bNotUnique;
                _variableSettingsControlModelListener.ShowGraphColor(Color.FromArgb(GetUniqueGraphColor(out bNotUnique)), bNotUnique);
                return;
            }

            SetUniqueGraphColor(color.ToArgb());
            NotifyVariableChange();
        }

        /// <summary>
        /// Changes only the line part of the graph type. The point type is read from the first
        /// variable's graph type, joined with the new line type into one graph-type code, written
        /// to all variables, and shown as unique. For example, if the first variable's point type
        /// converts to Cross and the user picks Line, ConvertToGraphType gives 10.
        /// </summary>
        public void LineTypeChanged(ELineType eLineType)
        {
            if (ELineType.Unknown == eLineType)
            {
                Boolean bNotUnique;
                _variableSettingsControlModelListener.ShowLineType(GetUniqueLineType(out bNotUnique), bNotUnique);
                return;
            }

            Int32 iGraphType = GetFirstGraphType();
            EPointType ePointType = iGraphType.ConvertToPointType();
            // The same code goes to every selected variable, so they may end up with a point type
            // that only the first one had.
            iGraphType = ConvertToGraphType(eLineType, ePointType);

            SetUniqueGraphType(iGraphType);
            ShowGraphType(iGraphType, false);
        }

        /// <summary>
        /// Mirror of LineTypeChanged: the line type comes from the first variable and the new point
        /// type replaces the point part. For example, a Step line with a new Dot point gives code
        /// 4, which is stored for all variables.
        /// </summary>
        public void PointTypeChanged(EPointType ePointType)
        {
            if (EPointType.Unknown == ePointType)
            {
                Boolean bNotUnique;
                _variableSettingsControlModelListener.ShowPointType(GetUniquePointType(out bNotUnique), bNotUnique);
                return;
            }

            Int32 iGraphType = GetFirstGraphType();
            iGraphType = ConvertToGraphType(iGraphType.ConvertToLineType(), ePointType);

            SetUniqueGraphType(iGraphType);
            ShowGraphType(iGraphType, false);
        }

        /// <summary>
        /// Stores the min-warning switch for all variables and enables or disables its value and
        /// color editors. It then checks the stored limits again, since turning a limit on can make
        /// lower greater than upper; any error is shown at the min field.
        /// </summary>
        public void ActivateMinWarningOptionChanged(Boolean bActiveWarning)
        {
            SetUniqueActivateMinWarning(bActiveWarning);
            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MinWarningArea, bActiveWarning);
            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MinColor, bActiveWarning);

            Single fVal;
            CheckLimits(EditorPosition.Undefined, String.Empty, out fVal, EditorPosition.MinWarningArea);
        }

        /// <summary>
        /// Parses and range-checks the typed lower limit against the upper limit in effect; the
        /// value is stored only if both pass, otherwise the error is shown and the stored value
        /// stays as it was.
        /// </summary>
        public void LowerLimitChanged(String stValue)
        {
            Single fVal;
            Boolean bIsParsable = CheckLimits(EditorPosition.MinWarningArea, stValue, out fVal, EditorPosition.MinWarningArea);
            if (bIsParsable)
            {
                SetUniqueMinWarningArea(fVal);
            }
        }

        /// <summary>
        /// Same scheme as GraphColorChanged but for the min-warning color, and without raising
        /// ConfigChanged.
        /// </summary>
        public void MinWarningColorChanged(Color color, Boolean bUnknownColor)
        {
            if (bUnknownColor)
            {
                Boolean bNotUnique;
                _variableSettingsControlModelListener.ShowMinWarningColor(Color.FromArgb(GetUniqueMinWarningColor(out bNotUnique)), bNotUnique);
                return;
            }

            SetUniqueMinWarningColor(color.ToArgb());
        }

        /// <summary>
        /// Max-side counterpart of ActivateMinWarningOptionChanged; a resulting order error is
        /// shown at the max field.
        /// </summary>
        public void ActivateMaxWarningOptionChanged(Boolean bActiveWarning)
        {
            SetUniqueActivateMaxWarning(bActiveWarning);
            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MaxWarningArea, bActiveWarning);
            _variableSettingsControlModelListener.SetEnabled(EditorPosition.MaxColor, bActiveWarning);

            Single fVal;
            CheckLimits(EditorPosition.Undefined, String.Empty, out fVal, EditorPosition.MaxWarningArea);
        }

        /// <summary>
        /// Parses and checks the typed upper limit; stored for all variables only when it parses
        /// and is not below an active lower limit.
        /// </summary>
        public void UpperLimitChanged(String stValue)
        {
            Single fVal;
            Boolean bIsParsable = CheckLimits(EditorPosition.MaxWarningArea, stValue, out fVal, EditorPosition.MaxWarningArea);
            if (bIsParsable)
            {
                SetUniqueMaxWarningArea(fVal);
            }
        }

        /// <summary>
        /// Max-side counterpart of MinWarningColorChanged.
        /// </summary>
        public void MaxWarningColorChanged(Color color, Boolean bUnknownColor)
        {
            if (bUnknownColor)
            {
                Boolean bNotUnique;
                _variableSettingsControlModelListener.ShowMaxWarningColor(Color.FromArgb(GetUniqueMaxWarningColor(out bNotUnique)), bNotUnique);
                return;
            }

            SetUniqueMaxWarningColor(color.ToArgb());
        }

        public event VariableChangedEventHandler ConfigChanged;
        /// <summary>
        /// Raises ConfigChanged once per selected node with that node's variable, unless Initialize
        /// is running. Nothing is raised when no handler is attached.
        /// </summary>
        private void NotifyVariableChange()
        {
            if (_bOmitNotificationDuringInitialize)
                return;

            foreach (VariableNode variableNode in _variableNodes)
            {
                ITraceVariable traceVariable = variableNode.Variable;
                if (ConfigChanged != null)
                    ConfigChanged(this, new VariableChangedEventArgs(traceVariable));
            }
        }

        /// <summary>
        /// Splits a graph-type code into its line and point parts and shows both with the same
        /// not-unique flag.
        /// </summary>
        private void ShowGraphType(Int32 iGraphType, Boolean bGraphTypeNotUnique)
        {
            ELineType eLineType = iGraphType.ConvertToLineType();
            _variableSettingsControlModelListener.ShowLineType(eLineType, bGraphTypeNotUnique);
            _variableSettingsControlModelListener.ShowPointType(iGraphType.ConvertToPointType(), bGraphTypeNotUnique);
        }
        #endregion
            
        #region Tools

        /// <summary>
        /// Checks the warning limits and returns false on a parse error or when lower is greater
        /// than upper. The starting limits are the stored values when active, otherwise the double
        /// extremes, so an inactive side never causes an order error. The value from
        /// eEditorPositionProvidingValue replaces its side even if that side is inactive. fVal
        /// holds the parsed value on success and 0 on failure. Example: active lower 10 and a typed
        /// upper "5" gives 10 &gt; 5, so the error is shown at eEditorPositionForErrorMessage and
        /// false is returned.
        /// </summary>
        internal Boolean CheckLimits(EditorPosition eEditorPositionProvidingValue, String stValue, out Single fVal, EditorPosition eEditorPositionForErrorMessage)
        {
            Boolean bOk = true;
            fVal = 0;

            Boolean bConversionErrorInMinLimit = false;
            Boolean bConversionErrorInMaxLimit = false;

            double fLowerLimit = double.MinValue;
            double fUpperLimit = double.MaxValue;

            Boolean bNotUnique;
            if (GetUniqueActivateMinWarning(out bNotUnique))
                fLowerLimit = GetUniqueMinWarningArea(out bNotUnique);
            if (GetUniqueActivateMaxWarning(out bNotUnique))
                fUpperLimit = GetUniqueMaxWarningArea(out bNotUnique);
            // Undefined means no new text: only the stored limits are compared, and fVal stays 0.
            switch (eEditorPositionProvidingValue)
            {
                case EditorPosition.MinWarningArea:
                    fLowerLimit = ConfH.ConvertFromIEC(stValue, out bConversionErrorInMinLimit);
                    fVal = (Single)fLowerLimit;
                    break;
                case EditorPosition.MaxWarningArea:
                    fUpperLimit = ConfH.ConvertFromIEC(stValue, out bConversionErrorInMaxLimit);
                    fVal = (Single)fUpperLimit;
                    break;
                case EditorPosition.Undefined:
                    break;
            }

            // Both limit fields are cleared first, so an error left on the other field from an
            // earlier check goes away when the pair is now valid.
            _variableSettingsControlModelListener.ShowError(EditorPosition.MinWarningArea, EKindOfError.NoError, String.Empty);
            _variableSettingsControlModelListener.ShowError(EditorPosition.MaxWarningArea, EKindOfError.NoError, String.Empty);
            // A parse error takes priority; the order check runs only when both values are
            // numbers.
            if (bConversionErrorInMinLimit | bConversionErrorInMaxLimit)
            {
                _variableSettingsControlModelListener.ShowError(eEditorPositionForErrorMessage, EKindOfError.NumericValueExpected, Strings.NumericValueExpected);
                fVal = 0;
                bOk = false;
            }
            else if (fLowerLimit > fUpperLimit)
            {
                _variableSettingsControlModelListener.ShowError(eEditorPositionForErrorMessage, EKindOfError.LowerLimitGTUpperLimit, Strings.LowerLimitGTUpperLimit);
                fVal = 0;
                bOk = false;
            }
            return bOk;
        }

        /// <summary>
        /// Loads the selected nodes and fills every view field, each with its own not-unique flag.
        /// ConfigChanged is suppressed for the whole run, and the finally block switches it back on
        /// even if a step throws. For a single selection, VariableChanged is replayed so that
        /// parameter names are shown by display name and the name is validated.
        /// </summary>
        internal void Initialize(VariableNode[] variableNodes, Boolean bVariableAdded)
        {
            try
            {
                _bOmitNotificationDuringInitialize = true;

                _variableNodes = variableNodes;
                // A new array of the nodes' Variable values; all getters and setters work through
                // it, so it must be filled before the view callbacks below can run.
                _traceVariablesWorkingCopy = new ITraceVariable[variableNodes.Length];
                for (int i = 0; i < variableNodes.Length; i++)
                    _traceVariablesWorkingCopy[i] = variableNodes[i].Variable;

                Boolean bSingleSelection = 1 == variableNodes.Length;

                // IntelliSense callback is rebuilt on each Initialize from the current project,
                // application and categories.
                ConfH.IntelliSenseCB intelliSenseCB = new ConfH.IntelliSenseCB(_iProjectHandle, _gdApplication, _inputAssistantCategories);
                _variableSettingsControlModelListener.InitializeVariableSelection(_inputAssistantCategories, intelliSenseCB.Callback);

                Boolean bNotUnique;

                // Signal comes from the first variable's name; the flag marks a selection that
                // mixes parameters and variables.
                _eSignal = GetUniqueSignal(out bNotUnique);
                _variableSettingsControlModelListener.ShowSignal(_eSignal, bNotUnique);

                // For several variables this is the comma-joined list, shown read-only since the
                // editor is disabled further down.
                String stVariable = VariableName;
                _variableSettingsControlModelListener.ShowVariable(stVariable);
                if (bSingleSelection)
                {
                    // Parameter items must be loaded before VariableChanged so the stored
                    // parameter location can be shown by its display name.
                    if (ESignal.Parameter == _eSignal)
                        _paramInputAssistantItems = PH.DetermineParamInputAssistantItems(_iProjectHandle, _gdApplication);
                    VariableChanged(stVariable);
                }

                bool bGraphColorNotUnique = false;
                bool bPointTypeNotUnique = false;
                bool bLineTypeNotUnique = false;

                bool bMinColorNotUnique = false;
                bool bMaxColorNotUnique = false;

                Boolean bActivateMinWarningNotUnique = false;
                Boolean bMinWarningAreaNotUnique = false;

                Boolean bActivateMaxWarningNotUnique = false;
                Boolean bMaxWarningAreaNotUnique = false;

                Int32 iGraphColor = GetUniqueGraphColor(out bGraphColorNotUnique);
                Int32 iMinColor = GetUniqueMinWarningColor(out bMinColorNotUnique);
                Int32 iMaxColor = GetUniqueMaxWarningColor(out bMaxColorNotUnique);

                EPointType ePointType = GetUniquePointType(out bPointTypeNotUnique);
                ELineType eLineType = GetUniqueLineType(out bLineTypeNotUnique);

                _variableSettingsControlModelListener.ShowGraphColor(Color.FromArgb(iGraphColor), bGraphColorNotUnique);
                _variableSettingsControlModelListener.ShowLineType(eLineType, bLineTypeNotUnique);
                _variableSettingsControlModelListener.ShowPointType(ePointType, bPointTypeNotUnique);

                Boolean bActivateMinWarning = GetUniqueActivateMinWarning(out bActivateMinWarningNotUnique);
                Single fMinWarningArea = GetUniqueMinWarningArea(out bMinWarningAreaNotUnique);

                _variableSettingsControlModelListener.ShowActivateMinWarningOption(bActivateMinWarning, bActivateMinWarningNotUnique);
                _variableSettingsControlModelListener.SetEnabled(EditorPosition.MinWarningArea, bActivateMinWarning);
                _variableSettingsControlModelListener.SetEnabled(EditorPosition.MinColor, bActivateMinWarning);
                // Limits are stored as Single but are shown as IEC LREAL literals.
                _variableSettingsControlModelListener.ShowLowerLimit(APEnvironment.TraceConfigurationUtilities.ConvertToIEC(fMinWarningArea, TypeClass.LReal), bMinWarningAreaNotUnique);
                _variableSettingsControlModelListener.ShowMinWarningColor(Color.FromArgb(iMinColor), bMinColorNotUnique);

                Boolean bActivateMaxWarning = GetUniqueActivateMaxWarning(out bActivateMaxWarningNotUnique);
                Single fMaxWarningArea = GetUniqueMaxWarningArea(out bMaxWarningAreaNotUnique);

                _variableSettingsControlModelListener.ShowActivateMaxWarningOption(bActivateMaxWarning, bActivateMaxWarningNotUnique);
                _variableSettingsControlModelListener.SetEnabled(EditorPosition.MaxWarningArea, bActivateMaxWarning);
                _variableSettingsControlModelListener.SetEnabled(EditorPosition.MaxColor, bActivateMaxWarning);
                _variableSettingsControlModelListener.ShowUpperLimit(APEnvironment.TraceConfigurationUtilities.ConvertToIEC(fMaxWarningArea, TypeClass.LReal), bMaxWarningAreaNotUnique);
                _variableSettingsControlModelListener.ShowMaxWarningColor(Color.FromArgb(iMaxColor), bMaxColorNotUnique);

                // Focus is posted to the primary thread so it applies after the view has finished
                // updating, letting the user type the new variable's name at once.
                if (bVariableAdded)
                    APEnvironment.Engine.InvokeInPrimaryThread(new SetFocusDelegate(SetFocus), new object[] { EditorPosition.Variable }, true);

                Single fVal = 0;
                // Checks the limits loaded above so an existing lower-above-upper conflict is
                // shown right away.
                CheckLimits(EditorPosition.Undefined, String.Empty, out fVal, EditorPosition.MinWarningArea);

                // Name and input-assistant editing is allowed only for a single variable outside a
                // device trace, which matches VariableChanged writing only index 0.
                Boolean bEnable = !_traceEditor.IsDeviceTrace() && bSingleSelection;
                _variableSettingsControlModelListener.SetEnabled(EditorPosition.Variable, bEnable);
                _variableSettingsControlModelListener.SetEnabled(EditorPosition.LauchInputAssistantVariable, bEnable);
            }
            finally
            {
                _bOmitNotificationDuringInitialize = false;
            }
        }

        /// <summary>
        /// Delegate type needed to post SetFocus through InvokeInPrimaryThread.
        /// </summary>
        private delegate void SetFocusDelegate(EditorPosition eEditorPosition);
        private void SetFocus(EditorPosition eEditorPosition)
        {
            _variableSettingsControlModelListener.SetFocus(eEditorPosition);
        }

        #endregion

        #region CopyTo
        /// <summary>
        /// Copies every trace-variable setting, including name, graph name and guid, from source to
        /// target. Enabled is copied only when both objects implement ITraceVariable4; otherwise
        /// the target keeps its own value.
        /// </summary>
        internal static void CopyTo(ITraceVariable source, ITraceVariable target)
        {
            target.bActivateMaxWarning = source.bActivateMaxWarning;
            target.bActivateMinWarning = source.bActivateMinWarning;
            target.nGraphColor = source.nGraphColor;
            target.nGraphType = source.nGraphType;
            target.nMaxColor = source.nMaxColor;
            target.fMaxWarningArea = source.fMaxWarningArea;
            target.nMinColor = source.nMinColor;
            target.fMinWarningArea = source.fMinWarningArea;
            target.stVariableName = source.stVariableName;
            target.stGraphName = source.stGraphName;
            target.guid = source.guid;
            if (source is ITraceVariable4 sourceVariable4 && target is ITraceVariable4 targetVariable4)
                targetVariable4.Enabled = sourceVariable4.Enabled;
        }
        #endregion
        
        /// <summary>
        /// Turns a line and point pair into a graph-type code through a fixed table. Any pair that
        /// yields 0 is returned as 1, so None/None and any Unknown input give the same code as
        /// Line/Dot. Example: Step with Cross gives 11.
        /// </summary>
        private static Int32 ConvertToGraphType(ELineType eLineType, EPointType ePointType)
        {
            Int32 iGraphType = 0;
            switch (eLineType)
            {
                case ELineType.None:
                    switch (ePointType)
                    {
                        case EPointType.None:
                            iGraphType = 0;
                            break;
                        case EPointType.Dot:
                            iGraphType = 5;
                            break;
                        case EPointType.Cross:
                            iGraphType = 2;
                            break;
                    }
                    break;
                case ELineType.Line:
                    switch (ePointType)
                    {
                        case EPointType.None:
                            iGraphType = 8;
                            break;
                        case EPointType.Dot:
                            iGraphType = 1;
                            break;
                        case EPointType.Cross:
                            iGraphType = 10;
                            break;
                    }
                    break;
                case ELineType.Step:
                    switch (ePointType)
                    {
                        case EPointType.None:
                            iGraphType = 9;
                            break;
                        case EPointType.Dot:
                            iGraphType = 4;
                            break;
                        case EPointType.Cross:
                            iGraphType = 11;
                            break;
                    }
                    break;
            }
            // Zero is never returned; it becomes 1.
            if (iGraphType == 0)
                iGraphType = 1;
            return iGraphType;
        }

        /// <summary>
        /// IntelliSense offers parameters only while the signal is Parameter, and variables
        /// otherwise.
        /// </summary>
        protected override IInputAssistantCategory[] IntellisenseCategories
        {
            get
            {
                if (ESignal.Parameter == _eSignal)
                    return _intellisenseCategoriesParameters;
                return _intellisenseCategoriesVariable;
            }
        }

        /// <summary>
        /// Passes a selection range straight through to the view.
        /// </summary>
        internal void Select(InputPosition inputPosition, Int16 sOffset, Int32 nLength)
        {
            _variableSettingsControlModelListener.Select(inputPosition, sOffset, nLength);
        }

        #region multi selection
        /// <summary>
        /// False both before Initialize (array null) and for a multi-selection.
        /// </summary>
        private Boolean IsSingleSelection
        {
            get { return (null != _traceVariablesWorkingCopy) && (1 == _traceVariablesWorkingCopy.Length); }
        }


        /// <summary>
        /// Text for the variable field. Empty before Initialize or with no variables. For one
        /// variable it is the stored name as is. For several, the names are joined with ", " and
        /// parameter locations are replaced by their visible names, giving for example "a, b".
        /// </summary>
        private String VariableName
        {
            get
            {
                if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                    return String.Empty;

                String stVariable = null;
                if (IsSingleSelection)
                    stVariable = _traceVariablesWorkingCopy[0].stVariableName;
                else
                {
                    StringBuilder stb = new StringBuilder();
                    for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    {
                        if (0 < i)
                            stb.Append(", ");
                        if (APEnvironment.ParamHelper.IsParamLoc(_traceVariablesWorkingCopy[i].stVariableName))
                            stb.Append(APEnvironment.ParamHelper.VisibleName(_traceVariablesWorkingCopy[i].stVariableName, false));
                        else
                            stb.Append(_traceVariablesWorkingCopy[i].stVariableName);
                    }
                    stVariable = stb.ToString();
                }
                return stVariable;
            }
        }

        /// <summary>
        /// Reports the first variable's signal. bNotUnique is true when the names resolve to more
        /// than one signal kind. With no variables it returns Variable and bNotUnique stays true.
        /// </summary>
        private ESignal GetUniqueSignal(out Boolean bNotUnique)
        {
            bNotUnique = true;
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return ESignal.Variable;

            ESignal eSignal = DetermineSignal(_traceVariablesWorkingCopy[0].stVariableName);
            if (IsSingleSelection)
                bNotUnique = false;
            else
            {
                // The dictionary is used only as a set of distinct signals; its values are never
                // read.
                Dictionary<ESignal, Object> signalMap = new Dictionary<ESignal, object>();
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    signalMap[DetermineSignal(_traceVariablesWorkingCopy[i].stVariableName)] = null;

                bNotUnique = 1 < signalMap.Count;
            }
            return eSignal;
        }

        /// <summary>
        /// Same scheme as the other GetUnique methods: the first variable's value is returned, and
        /// bNotUnique is set when the selection holds more than one distinct value. With no
        /// variables it returns 0 and bNotUnique stays true.
        /// </summary>
        private Int32 GetUniqueGraphColor(out Boolean bNotUnique)
        {
            bNotUnique = true;
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return 0;

            Int32 iGraphColor = _traceVariablesWorkingCopy[0].nGraphColor;
            if (IsSingleSelection)
                bNotUnique = false;
            else
            {
                Dictionary<Int32, Object> colorMap = new Dictionary<int, object>();
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    colorMap[_traceVariablesWorkingCopy[i].nGraphColor] = null;

                bNotUnique = 1 < colorMap.Count;
            }
            return iGraphColor;
        }

        private Int32 GetUniqueMinWarningColor(out Boolean bNotUnique)
        {
            bNotUnique = true;
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return 0;

            Int32 iMinColor = _traceVariablesWorkingCopy[0].nMinColor;
            if (IsSingleSelection)
                bNotUnique = false;
            else
            {
                Dictionary<Int32, Object> colorMap = new Dictionary<int, object>();
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    colorMap[_traceVariablesWorkingCopy[i].nMinColor] = null;

                bNotUnique = 1 < colorMap.Count;
            }
            return iMinColor;
        }

        private Int32 GetUniqueMaxWarningColor(out Boolean bNotUnique)
        {
            bNotUnique = true;
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return 0;

            Int32 iMaxColor = _traceVariablesWorkingCopy[0].nMaxColor;
            if (IsSingleSelection)
                bNotUnique = false;
            else
            {
                Dictionary<Int32, Object> colorMap = new Dictionary<int, object>();
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    colorMap[_traceVariablesWorkingCopy[i].nMaxColor] = null;

                bNotUnique = 1 < colorMap.Count;
            }
            return iMaxColor;
        }

        /// <summary>
        /// Compares line types taken from each graph-type code, so variables that differ only in
        /// point type still count as unique here. With no variables it returns Unknown.
        /// </summary>
        private ELineType GetUniqueLineType(out Boolean bNotUnique)
        {
            bNotUnique = true;
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return ELineType.Unknown;

            ELineType eLineType = _traceVariablesWorkingCopy[0].nGraphType.ConvertToLineType();
            if (IsSingleSelection)
                bNotUnique = false;
            else
            {
                Dictionary<ELineType, Object> lineTypeMap = new Dictionary<ELineType, object>();
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    lineTypeMap[_traceVariablesWorkingCopy[i].nGraphType.ConvertToLineType()] = null;

                bNotUnique = 1 < lineTypeMap.Count;
            }

            return eLineType;
        }

        /// <summary>
        /// Point-type counterpart of GetUniqueLineType; differences in line type alone do not set
        /// bNotUnique.
        /// </summary>
        private EPointType GetUniquePointType(out Boolean bNotUnique)
        {
            bNotUnique = true;
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return EPointType.Unknown;

            EPointType ePointType = _traceVariablesWorkingCopy[0].nGraphType.ConvertToPointType();
            if (IsSingleSelection)
                bNotUnique = false;
            else
            {
                Dictionary<EPointType, Object> pointTypeMap = new Dictionary<EPointType, object>();
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    pointTypeMap[_traceVariablesWorkingCopy[i].nGraphType.ConvertToPointType()] = null;

                bNotUnique = 1 < pointTypeMap.Count;
            }
            return ePointType;
        }

        /// <summary>
        /// Returns false with bNotUnique true when there are no variables; CheckLimits then treats
        /// the lower limit as inactive.
        /// </summary>
        private Boolean GetUniqueActivateMinWarning(out Boolean bNotUnique)
        {
            bNotUnique = true;
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return false;

            Boolean bActivateMinWarning = _traceVariablesWorkingCopy[0].bActivateMinWarning;
            if (IsSingleSelection)
                bNotUnique = false;
            else
            {
                Dictionary<Boolean, Object> warningMap = new Dictionary<bool, object>();
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    warningMap[_traceVariablesWorkingCopy[i].bActivateMinWarning] = null;

                bNotUnique = 1 < warningMap.Count;
            }
            return bActivateMinWarning;
        }

        /// <summary>
        /// Float keys compare by exact value, so limits that differ only in a tiny fraction count
        /// as not unique.
        /// </summary>
        private Single GetUniqueMinWarningArea(out Boolean bNotUnique)
        {
            bNotUnique = true;
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return 0;

            Single fMinWarningArea = _traceVariablesWorkingCopy[0].fMinWarningArea;
            if (IsSingleSelection)
                bNotUnique = false;
            else
            {
                Dictionary<Single, Object> warningMap = new Dictionary<float, object>();
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    warningMap[_traceVariablesWorkingCopy[i].fMinWarningArea] = null;

                bNotUnique = 1 < warningMap.Count;
            }
            return fMinWarningArea;
        }

        private Boolean GetUniqueActivateMaxWarning(out Boolean bNotUnique)
        {
            bNotUnique = true;
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return false;

            Boolean bActivateMaxWarning = _traceVariablesWorkingCopy[0].bActivateMaxWarning;
            if (IsSingleSelection)
                bNotUnique = false;
            else
            {
                Dictionary<Boolean, Object> warningMap = new Dictionary<bool, object>();
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    warningMap[_traceVariablesWorkingCopy[i].bActivateMaxWarning] = null;

                bNotUnique = 1 < warningMap.Count;
            }
            return bActivateMaxWarning;
        }

        private Single GetUniqueMaxWarningArea(out Boolean bNotUnique)
        {
            bNotUnique = true;
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return 0;

            Single fMaxWarningArea = _traceVariablesWorkingCopy[0].fMaxWarningArea;
            if (IsSingleSelection)
                bNotUnique = false;
            else
            {
                Dictionary<Single, Object> warningMap = new Dictionary<float, object>();
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    warningMap[_traceVariablesWorkingCopy[i].fMaxWarningArea] = null;

                bNotUnique = 1 < warningMap.Count;
            }
            return fMaxWarningArea;
        }

        /// <summary>
        /// All SetUnique methods write the same value to every selected variable and do nothing
        /// before Initialize, while the array is still null.
        /// </summary>
        private void SetUniqueGraphType(Int32 iGraphType)
        {
            if (null != _traceVariablesWorkingCopy)
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    _traceVariablesWorkingCopy[i].nGraphType = iGraphType;
        }

        private void SetUniqueGraphColor(Int32 iGraphColor)
        {
            if (null != _traceVariablesWorkingCopy)
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    _traceVariablesWorkingCopy[i].nGraphColor = iGraphColor;
        }

        private void SetUniqueActivateMinWarning(Boolean bActivateMinWarning)
        {
            if (null != _traceVariablesWorkingCopy)
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    _traceVariablesWorkingCopy[i].bActivateMinWarning = bActivateMinWarning;
        }

        private void SetUniqueMinWarningArea(Single fMinWarningArea)
        {
            if (null != _traceVariablesWorkingCopy)
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    _traceVariablesWorkingCopy[i].fMinWarningArea = fMinWarningArea;
        }

        private void SetUniqueMinWarningColor(Int32 iMinColor)
        {
            if (null != _traceVariablesWorkingCopy)
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    _traceVariablesWorkingCopy[i].nMinColor = iMinColor;
        }

        private void SetUniqueActivateMaxWarning(Boolean bActivateMaxWarning)
        {
            if (null != _traceVariablesWorkingCopy)
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    _traceVariablesWorkingCopy[i].bActivateMaxWarning = bActivateMaxWarning;
        }

        private void SetUniqueMaxWarningArea(Single fMaxWarningArea)
        {
            if (null != _traceVariablesWorkingCopy)
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    _traceVariablesWorkingCopy[i].fMaxWarningArea = fMaxWarningArea;
        }

        private void SetUniqueMaxWarningColor(Int32 iMaxColor)
        {
            if (null != _traceVariablesWorkingCopy)
                for (int i = 0; i < _traceVariablesWorkingCopy.Length; i++)
                    _traceVariablesWorkingCopy[i].nMaxColor = iMaxColor;
        }

        /// <summary>
        /// Graph-type code of the first variable, or 0 with no variables. LineTypeChanged and
        /// PointTypeChanged use it to keep the part of the code the user did not change.
        /// </summary>
        private Int32 GetFirstGraphType()
        {
            if ((null == _traceVariablesWorkingCopy) || (0 == _traceVariablesWorkingCopy.Length))
                return 0;
            return _traceVariablesWorkingCopy[0].nGraphType;
        }
        #endregion
    }
}

/*
 * Keeps an ITraceRecord7 working copy of a trace record in step with the record settings view.
 * Each user edit arrives through an IRecordSettingsControlViewListener method, which writes the
 * value into the working copy, validates it and sends text, errors, and enabled and visible states
 * back through the model listener. Initialize must run before any other handler, because it stores
 * the working copy that nearly every method reads, and it replays the stored values through the
 * same change handlers. CheckTriggerVar, CheckTriggerLevel and CheckCondition do the validation,
 * branching on whether the trace manager is used, whether this is a device trace and whether the
 * trigger is a parameter. Task changes, advanced settings and resolution changes all end in
 * MeasurementIntervalChanged, which recomputes the runtime buffer size and the buffer duration
 * shown.
 */
namespace PELTELOR.ElreVia.Trace.Configuration.Record
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Windows.Forms;
  using PELTELOR.ElreVia.Controls.Common;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.LanguageModel;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.Core.Online;
  using PELTELOR.ElreVia.IECTextEditor;
  using PELTELOR.ElreVia.InputAssistant;
  using PELTELOR.ElreVia.LanguageModelUtilities;
  using PELTELOR.ElreVia.Trace.Configuration.Advanced;
  using PELTELOR.ElreVia.Trace.Configuration.Common;
  using PELTELOR.ElreVia.Trace.Configuration.Common.Task;
  using PELTELOR.ElreVia.Trace.Configuration.Variable;
  using PELTELOR.ElreVia.TraceObject;

  /// <summary>
  /// Relies on base-class state, such as the project handle and application guid passed to the base
  /// constructor, for every lookup of tasks, parameters and expressions.
  /// </summary>
  [SuppressMessage("Major Code Smell", "S1200:Classes should not be coupled to too many other classes",
    Justification = "Further reduction of class coupling will lead to unreasonably splitting this class.")]
  internal sealed class RecordSettingsControlController : AbstractTraceConfigController, IRecordSettingsControlViewListener
  {
    #region Fields

    /// <summary>
    /// The only way back to the view: every Show, SetEnabled, SetVisible, ShowError and Select call
    /// goes through this listener.
    /// </summary>
    private readonly IRecordSettingsControlModelListener _recordSettingsControlModelListener;
    /// <summary>
    /// Set by Initialize; the handlers read it without a null check, so Initialize must run before
    /// any of them, and only GetAllTasks tests it for null.
    /// </summary>
    private ITraceRecord7 _traceRecordWorkingCopy;
    /// <summary>
    /// Cached task list; GetAllTasks reloads it when it is null or when any cached task reports
    /// Valid as false.
    /// </summary>
    private ITaskWrapper[] _allTasks;
    /// <summary>
    /// Input assistant arrays are passed to the input assistant launch and to the intellisense
    /// callbacks built in Initialize, while the intellisense arrays below are what
    /// IntellisenseCategories returns for the kind of editor being served.
    /// </summary>
    private readonly IInputAssistantCategory[] _inputAssistantCategoriesTriggerVariable;
    private readonly IInputAssistantCategory[] _inputAssistantCategoriesTriggerLevelVariable;
    private readonly IInputAssistantCategory[] _inputAssistantCategoriesRecordCondition;
    private readonly IInputAssistantCategory[] _intellisenseCategoriesTriggerVariable;
    private readonly IInputAssistantCategory[] _intellisenseCategoriesTriggerLevelVariable;
    private readonly IInputAssistantCategory[] _intellisenseCategoriesTriggerParameters;
    /// <summary>
    /// Filled on first need when the trigger signal is Parameter and kept afterwards;
    /// TriggerVariableChanged uses it to map a parameter display path to a parameter location.
    /// </summary>
    private IInputAssistantItem[] _paramInputAssistantItems;
    /// <summary>
    /// Last kind set by BeforeVariableSelection or LauchInputAssistant; it decides which array
    /// IntellisenseCategories returns.
    /// </summary>
    private EKindOfVariable _eKindOfVariableForInputAssistant;

    /// <summary>postTriggerSamples syntax ok</summary>
    private bool _bPostTriggerSamplesSyntaxOk;

    /// <summary>
    /// Pointer permissions handed out by CreateVarInputCategory for each category;
    /// LauchInputAssistant copies the matching one into AllowPointers before opening the input
    /// assistant.
    /// </summary>
    private readonly bool _bAllowPointerForTriggerVariable;
    private readonly bool _bAllowPointerForTriggerLevelVariable;
    private readonly bool _bAllowPointerForConditionVariable;
    /// <summary>
    /// Variable or parameter trigger; CheckTriggerVar, GetTriggerType, TriggerVariableChanged and
    /// IntellisenseCategories all branch on it.
    /// </summary>
    private ESignal _eTriggerSignal;
    /// <summary>
    /// Shared settings object; the advanced dialog writes uiBufferPerVariable into it and, when it
    /// is an ITraceSettings2, the buffer size override flag as well.
    /// </summary>
    private readonly ITraceSettings _traceSettings;
    /// <summary>
    /// Refresh rate in milliseconds, multiplied by 1000 for the buffer size computation in
    /// MeasurementIntervalChanged and passed unchanged to the advanced dialog.
    /// </summary>
    private readonly int _iRefreshRateMillis;
    /// <summary>
    /// The trace object; its ParentObjectGuid is the context for typing expressions and checking
    /// the condition, and it is passed when tasks are listed.
    /// </summary>
    private readonly IMetaObject _moTrace;

    #endregion

    #region Ctor

    /// <summary>
    /// All category arrays are readonly and built only here, so which categories each editor
    /// offers, parameters included, is fixed when the controller is constructed.
    /// </summary>
    internal RecordSettingsControlController(IRecordSettingsControlModelListener recordSettingsControlModelListener,
      int iProjectHandle, Guid gdApplication, IMetaObject moTrace, ITraceSettings traceSettings, ITraceEditor traceEditor,
      int iRefreshRateMillis, IInputAssistantCategory paramInputCategory)
      : base(iProjectHandle, gdApplication, traceEditor)
    {
      _recordSettingsControlModelListener = recordSettingsControlModelListener;
      _traceSettings = traceSettings;
      _iRefreshRateMillis = iRefreshRateMillis;
      _moTrace = moTrace;

      // Offers positive, negative and both edges to the view; TriggerEnabledChanged separately
      // replaces an undefined edge with Rising.
      _recordSettingsControlModelListener.ShowTriggerEdges(new[] { TriggerEdge.Positive, TriggerEdge.Negative, TriggerEdge.Both });

      // As for trace variables, the parameter category is offered for the trigger only when the
      // trace manager is used.
      var bIsTraceManagerUsed = IsTraceManagerUsed;
      // One variable category, restricted to primitive type classes, serves both the input
      // assistant and intellisense for a variable trigger.
      var catTriggerVariable = CreateVarInputCategory(Strings.TraceTriggersCategory,
        s_PrimitiveTypeClasses, OnInputAssistantVariable, out _bAllowPointerForTriggerVariable);
      _inputAssistantCategoriesTriggerVariable = bIsTraceManagerUsed
        ? new IInputAssistantCategory[] { catTriggerVariable, paramInputCategory }
        : new IInputAssistantCategory[] { catTriggerVariable };
      // Intellisense for a variable trigger leaves out the parameter category; when the signal is
      // Parameter, IntellisenseCategories returns _intellisenseCategoriesTriggerParameters
      // instead, and that array is empty without the trace manager.
      _intellisenseCategoriesTriggerVariable = new IInputAssistantCategory[] { catTriggerVariable };
      _intellisenseCategoriesTriggerParameters = bIsTraceManagerUsed
        ? new IInputAssistantCategory[] { paramInputCategory }
        : Array.Empty<IInputAssistantCategory>();

      _inputAssistantCategoriesTriggerLevelVariable = new IInputAssistantCategory[] { CreateVarInputCategory(Strings.TraceTriggerLevelCategory,
        s_PrimitiveTypeClasses, OnInputAssistantVariable, out _bAllowPointerForTriggerLevelVariable) };
      // The trigger level shares this same array instance for input assistant and intellisense.
      _intellisenseCategoriesTriggerLevelVariable = _inputAssistantCategoriesTriggerLevelVariable;

      // A record condition must be BOOL, so only BOOL variables are offered.
      _inputAssistantCategoriesRecordCondition = new IInputAssistantCategory[] { CreateVarInputCategory(Strings.TraceConditionCategory,
        s_AllowedConditionTypeClasses, OnInputAssistantVariable, out _bAllowPointerForConditionVariable) };
    }

    #endregion

    #region Private functions

    /// <summary>
    /// Checks the syntax and semantic of the trigger variable.
    /// </summary>
    /// <returns>True, if the syntax is ok. False else.</returns>
    private bool CheckTriggerVar()
    {
      // An empty string means valid; it is also the text shown, so a passing check clears any
      // earlier error at this position.
      var stErr = string.Empty;
      if (ESignal.Parameter == _eTriggerSignal)
      {
        // A parameter trigger is only checked for existence here; its type matters later, in
        // GetTriggerType and CheckTriggerLevel.
        if (!APEnvironment.ParamHelper.ParameterExists(_traceRecordWorkingCopy.stTriggerVariable))
        {
          stErr = Strings.UnknownTriggerParameter;
        }
      }
      else
      {
        // Only the error text from IsTraceVariable is kept; its other outputs are discarded.
        IsTraceVariable(_traceRecordWorkingCopy.stTriggerVariable, out _, out _, out stErr, out _);
      }
      _recordSettingsControlModelListener.ShowError(EditorPosition.TriggerVariable, stErr);
      return string.IsNullOrEmpty(stErr);
    }

    /// <summary>
    /// Checks the syntax and semantic of the trigger level.
    /// </summary>
    /// <returns>True, if the syntax is ok. False else.</returns>
    private bool CheckTriggerLevel()
    {
      // no check needed for native on device trace, if an analog value gets delivered
      // to parseable trigger level compareValue, a boolean value will be returned (no error, just always 1/0)
      if (IsDeviceTrace)
      {
        return true;
      }

      // Traced rules: a BOOL trigger with level "5" gives NoTriggerLevelAllowedForBooleanTrigger,
      // an INT trigger with an empty level gives ExpectedTriggerLevelForAnalogTrigger, and an INT
      // trigger with "5" goes on to the syntax check below.
      var stTriggerLevel = _traceRecordWorkingCopy.TriggerLevel;
      var stErr = string.Empty;
      var type = GetTriggerType();
      // When the trigger type cannot be found, the analog or boolean rule is skipped; under the
      // trace manager any non-empty level is then rejected as InvalidTriggerLevel.
      if (type != null)
      {
        var bAnalog = !IsBool(type);
        if (bAnalog && string.IsNullOrEmpty(stTriggerLevel))
        {
          stErr = Strings.ExpectedTriggerLevelForAnalogTrigger;
        }
        else if (!bAnalog && !string.IsNullOrEmpty(stTriggerLevel))
        {
          stErr = Strings.NoTriggerLevelAllowedForBooleanTrigger;
        }
      }

      if (stErr == string.Empty && stTriggerLevel != string.Empty)
      {
        if (IsTraceManagerUsed)
        {
          // With the trace manager the level is checked as text against the trigger's type class,
          // looking through pointers to the base type.
          if (type == null || !TraceManager.IsTriggerLevelValid(stTriggerLevel, GetTypeClassOrPointersBaseType(type)))
          {
            stErr = Strings.InvalidTriggerLevel;
          }
        }
        else
        {
          // Without the trace manager the level is typed as an expression in the application; an
          // unresolved expression is invalid, and a compiled type that cannot be assigned to the
          // trigger's compiled type is rejected, while types that are not ICompiledType2 pass.
          var exprType = GetExprTypePre(stTriggerLevel);
          if (exprType == null)
          {
            stErr = Strings.InvalidTriggerLevel;
          }
          else
          {
            if (exprType is ICompiledType2 exprCompiledType && type is ICompiledType2 triggerCompiledType && !Helper.IsAssignableTo(exprCompiledType, triggerCompiledType))
            {
              stErr = Strings.InvalidTriggerLevelType;
            }
          }
        }
      }

      _recordSettingsControlModelListener.ShowError(EditorPosition.TriggerLevel, stErr);
      return string.IsNullOrEmpty(stErr);
    }

    /// <summary>
    /// Checks the syntax and semantic of the record condition.
    /// </summary>
    /// <returns>True, if the syntax and semantic is ok. False else.</returns>
    private bool CheckCondition()
    {
      var stErr = string.Empty;
      var bOk = true;
      var stCondition = _traceRecordWorkingCopy.stCondition;
      // Device traces and an empty condition skip every check and clear any error shown for the
      // condition.
      if (IsDeviceTrace || string.IsNullOrEmpty(stCondition))
      {
        _recordSettingsControlModelListener.ShowError(EditorPosition.RecordCondition, string.Empty);
        return true;
      }

      IType condType = null;

      // If the device supports extended record conditions we forward even var paths to device but
      // for some devices this is not possible and we have to do the typehelper way.
      if (IsTraceManagerUsed && !TraceManager.DoesDeviceSupportExtendedRecordConditions())
      {
        // Devices without extended record conditions accept only a plain trace variable, so any
        // IsTraceVariable failure is reported as UnknownCondition in place of its own message.
        if (!ConfH.IsTraceVariable(_moTrace.ParentObjectGuid, stCondition, true, out condType, out stErr))
        {
          stErr = Strings.UnknownCondition;
          bOk = false;
        }
      }
      else
      {
        // Otherwise the condition may be any expression that resolves in the context of the
        // trace's parent object.
        condType = GetExprTypePre(stCondition);
      }

      // The checks run in order and each is guarded by bOk, so only the first failure's message is
      // shown, and condType is known to be non-null by the time its Class is read.
      if (bOk && condType == null)
      {
        stErr = Strings.UnknownCondition;
        bOk = false;
      }

      if (bOk && APEnvironment.TypeHelper.ContainsPointerDeref(stCondition))
      {
        stErr = Strings.RecordConditionContainsPointerDeRef;
        bOk = false;
      }

      if (bOk && !IsBool(condType.Class))
      {
        // The message names the actual type, e.g. an INT condition is reported with its type text
        // filled in.
        stErr = string.Format(Strings.RecordConditionInvalidType_1, condType.ToString());
        bOk = false;
      }

      _recordSettingsControlModelListener.ShowError(EditorPosition.RecordCondition, stErr);
      return bOk;
    }

    /// <summary>
    /// Determines whether the specified type class is BOOL.
    /// </summary>
    /// <param name="tc">The type class.</param>
    /// <returns>True, if the specified type class is BOOL.</returns>
    public static bool IsBool(TypeClass tc)
    {
      // BIT and REF_TO_BOOL count as boolean too, so triggers of these classes get no trigger
      // level.
      return TypeClass.BOOL == tc
          || TypeClass.BIT == tc
          || TypeClass.REF_TO_BOOL == tc;
    }

    /// <summary>
    /// Determines whether the specified type class or the base type (if type is pointer type) is BOOL.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>
    /// True, if the specified type class or the base type (if type is pointer type) is BOOL. False else.
    /// </returns>
    internal static bool IsBool(IType type)
    {
      // Pointers are unwrapped first, so a pointer to BOOL also counts as boolean.
      return IsBool(GetTypeClassOrPointersBaseType(type));
    }

    /// <summary>
    /// Gets the the  type class or, if type is a pointer type, the base type.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    internal static TypeClass GetTypeClassOrPointersBaseType(IType type)
    {
      // The recursion unwraps nested pointers, e.g. a pointer to a pointer to BOOL yields BOOL.
      if (type is IPointerType pointerType)
      {
        return GetTypeClassOrPointersBaseType(pointerType.Base);
      }

      return type.Class;
    }

    /// <summary>
    /// Determines the cycle time of the specified task in microseconds.
    /// </summary>
    /// <returns>
    /// The task cycle time or null if:
    ///  - The task cycle time could not be determined
    ///  - stTaskName is empty and more than one task exists.
    /// </returns>
    private ulong? GetTaskCycleMicros()
    {
      // Uses the task name from the working copy and the task list from GetAllTasks, which may
      // reload and re-show the tasks as a side effect.
      return Utils.GetTaskCycleTimeMicros(_traceRecordWorkingCopy.stTaskName, GetAllTasks(), _iProjectHandle, _gdApplication);
    }

    /// <summary>
    /// Update the control, that shows the buffer duration
    /// </summary>
    private void UpdateBufferDuration()
    {
      // The duration is left blank when the cycle time is unknown or the post-trigger text did not
      // parse; otherwise BufferDurationMicros is divided by 1000 for formatting, e.g. 2,000,000
      // microseconds becomes 2000.0 milliseconds.
      var ulCycleTime = GetTaskCycleMicros();

      String stBufferDuration = string.Empty;
      if (ulCycleTime != null && _bPostTriggerSamplesSyntaxOk)
      {
        stBufferDuration = MillisToStr(APEnvironment.TraceConfigurationUtilities.BufferDurationMicros(
          _traceRecordWorkingCopy.uiPostTriggerSamples,
          _traceRecordWorkingCopy.uiEveryNCycles,
          ulCycleTime.Value) / 1000.0);
      }
      _recordSettingsControlModelListener.ShowBufferDuration(stBufferDuration);
    }

    /// <summary>
    /// Gets the type of the trigger.
    /// </summary>
    /// <returns></returns>
    private IType GetTriggerType()
    {
      // Parameter triggers are typed by the parameter helper and variables by expression info in
      // the application; an unresolved variable gives null, which callers treat as an unknown
      // type.
      if (ESignal.Parameter == _eTriggerSignal)
      {
        return APEnvironment.ParamHelper.GetParamType(_traceRecordWorkingCopy.stTriggerVariable);
      }
      else
      {
        var exprInfo = APEnvironment.TypeHelper.GetIECExprInfo(_traceRecordWorkingCopy.stTriggerVariable, _gdApplication);
        if (exprInfo == null)
        {
          return null;
        }
        return exprInfo.Type;
      }
    }

    #endregion

    #region IRecordSettingsControlViewListener Members

    /// <summary>
    /// Is called when trigger enabled was changed. 
    /// </summary>
    /// <param name="bEnabled">if true trigger enabled.</param>
    public void TriggerEnabledChanged(bool bEnabled)
    {
      // The four trigger editors follow the checkbox state.
      _recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerVariable, bEnabled);
      _recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerEdge, bEnabled);
      _recordSettingsControlModelListener.SetEnabled(EditorPosition.PostTrigger, bEnabled);
      _recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerLevel, bEnabled);
      if (bEnabled)
      {
        // Enabling sets the Use flag, replaces an undefined edge with Rising, shows the stored
        // values again and revalidates through TriggerVariableChanged, which also decides whether
        // the level editor stays enabled.
        _traceRecordWorkingCopy.tfTriggerFlags |= TriggerFlags.Use;
        if (TriggerEdge.Undefined == _traceRecordWorkingCopy.teTriggerEdge)
        {
          _traceRecordWorkingCopy.teTriggerEdge = TriggerEdge.Rising;
        }
        _recordSettingsControlModelListener.ShowTriggerEdge(_traceRecordWorkingCopy.teTriggerEdge);
        _recordSettingsControlModelListener.ShowPostTrigger(_traceRecordWorkingCopy.uiPostTriggerSamples);
        _recordSettingsControlModelListener.ShowTriggerLevel(_traceRecordWorkingCopy.TriggerLevel);
        TriggerVariableChanged(_traceRecordWorkingCopy.stTriggerVariable);
      }
      else
      {
        // Disabling clears the Use flag, the edge and the trigger variable in the working copy;
        // post-trigger samples and trigger level stay in the record, and the view is only shown 0
        // and an empty level.
        _traceRecordWorkingCopy.tfTriggerFlags &= ~TriggerFlags.Use;
        _traceRecordWorkingCopy.teTriggerEdge = TriggerEdge.Undefined;
        _traceRecordWorkingCopy.stTriggerVariable = string.Empty;
        _recordSettingsControlModelListener.ShowTriggerVariable(string.Empty);
        _recordSettingsControlModelListener.ShowTriggerEdge(TriggerEdge.Undefined);
        _recordSettingsControlModelListener.ShowPostTrigger(0);
        _recordSettingsControlModelListener.ShowTriggerLevel(string.Empty);
        // Errors are cleared for every trigger editor, so no old message stays on a disabled
        // control.
        _recordSettingsControlModelListener.ShowError(EditorPosition.TriggerVariable, string.Empty);
        _recordSettingsControlModelListener.ShowError(EditorPosition.TriggerEdge, string.Empty);
        _recordSettingsControlModelListener.ShowError(EditorPosition.PostTrigger, string.Empty);
        _recordSettingsControlModelListener.ShowError(EditorPosition.TriggerLevel, string.Empty);
      }
    }

    public void TriggerSignalChanged(ESignal eTriggerSignal)
    {
      _eTriggerSignal = eTriggerSignal;

      // Parameter items are loaded at most once and are kept when the user switches back and forth
      // between signal kinds.
      if (ESignal.Parameter == _eTriggerSignal && _paramInputAssistantItems == null)
      {
        _paramInputAssistantItems = PH.DetermineParamInputAssistantItems(_iProjectHandle, _gdApplication);
      }

      // Switching the signal kind drops the current trigger text, and the empty value is then
      // revalidated under the new kind.
      _recordSettingsControlModelListener.ShowTriggerVariable(string.Empty);
      TriggerVariableChanged(string.Empty);
    }

    /// <summary>Is called when trigger variable was changed.</summary>
    /// <param name="stVariable">The modified trigger variable.</param>
    public void TriggerVariableChanged(string stVariable)
    {
      var ioIsParamLoc = false;
      if (!string.IsNullOrEmpty(stVariable))
      {
        // Under the trace manager, a parameter entered by its display path is replaced by its
        // parameter location, and that location is what gets stored; when no match is found, the
        // typed text is kept.
        if (IsTraceManagerUsed && ESignal.Parameter == _eTriggerSignal)
        {
          var paramLoc = PH.FindParamLocByDisplayPath(_paramInputAssistantItems, stVariable)?.ToString();
          if (!string.IsNullOrEmpty(paramLoc))
          {
            stVariable = paramLoc;
          }
        }

        // A parameter location is stored as is, but the view is shown its visible name instead.
        ioIsParamLoc = PH.IsParamLoc(stVariable);
      }

      _traceRecordWorkingCopy.stTriggerVariable = stVariable;

      var stShowTriggerVariable = stVariable;
      if (ioIsParamLoc)
      {
        stShowTriggerVariable = APEnvironment.ParamHelper.VisibleName(stVariable, false);
      }

      _recordSettingsControlModelListener.ShowTriggerVariable(stShowTriggerVariable);
      // The return value is ignored here; only the error CheckTriggerVar shows matters.
      CheckTriggerVar();

      // The level editor stays enabled when the trigger type is unknown; a boolean trigger
      // disables it and erases the stored level, e.g. changing from an INT trigger with level 5 to
      // a BOOL trigger erases the 5.
      var enableTriggerLevel = true;
      var type = GetTriggerType();
      if (type != null)
      {
        enableTriggerLevel = !IsBool(type);
      }

      _recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerLevel, enableTriggerLevel);
      if (enableTriggerLevel)
      {
        CheckTriggerLevel();
      }
      else
      {
        _traceRecordWorkingCopy.TriggerLevel = string.Empty;
        _recordSettingsControlModelListener.ShowTriggerLevel(string.Empty);
        _recordSettingsControlModelListener.ShowError(EditorPosition.TriggerLevel, string.Empty);
      }
    }

    /// <summary>Is called when trigger level was changed.</summary>
    /// <param name="stVariable">The modified trigger level.</param>
    public void TriggerLevelChanged(string stVariable)
    {
      // Echoes the text back to the view and validates it against the current trigger type.
      _traceRecordWorkingCopy.TriggerLevel = stVariable;
      _recordSettingsControlModelListener.ShowTriggerLevel(stVariable);
      CheckTriggerLevel();
    }

    /// <summary>Is called when record condition was changed.</summary>
    /// <param name="stVariable">The modified record condition.</param>
    public void RecordConditionChanged(string stVariable)
    {
      // Echoes the text back to the view and validates it with CheckCondition.
      _traceRecordWorkingCopy.stCondition = stVariable;
      _recordSettingsControlModelListener.ShowRecordCondition(stVariable);
      CheckCondition();
    }

    /// <exclude />
    public void BeforeVariableSelection(EKindOfVariable eKindOfVariable)
    {
      // Records which editor intellisense is serving, so that IntellisenseCategories returns the
      // categories for that editor.
      _eKindOfVariableForInputAssistant = eKindOfVariable;
    }

    /// <summary>
    /// Is called when the InputAssistent wants to be started for the specified kind of variable.
    /// </summary>
    /// <param name="owner">The owner of the <see cref="InputAssistant"/>.</param>
    /// <param name="eKindOfVariable">The kind of variable.</param>
    public void LauchInputAssistant(IWin32Window owner, EKindOfVariable eKindOfVariable)
    {
      _eKindOfVariableForInputAssistant = eKindOfVariable;
      string varInNew = null;
      switch (eKindOfVariable)
      {
        case EKindOfVariable.TriggerVariable:
          // Each editor has its own pointer permission, taken from the category built for it in
          // the constructor.
          AllowPointers = _bAllowPointerForTriggerVariable;
          varInNew = LauchInputAssistant(owner, _inputAssistantCategoriesTriggerVariable);
          if (!string.IsNullOrEmpty(varInNew))
          {
            // A selected trigger may be a variable or a parameter, so the signal kind is derived
            // from the selection and shown before TriggerVariableChanged, whose mapping and
            // validation depend on it; an empty or null result changes nothing.
            _eTriggerSignal = DetermineSignal(varInNew);
            _recordSettingsControlModelListener.ShowTriggerSignal(_eTriggerSignal);
            TriggerVariableChanged(varInNew);
          }
          break;

        case EKindOfVariable.TriggerLevelVariable:
          AllowPointers = _bAllowPointerForTriggerLevelVariable;
          varInNew = LauchInputAssistant(owner, _inputAssistantCategoriesTriggerLevelVariable);
          if (!string.IsNullOrEmpty(varInNew))
          {
            TriggerLevelChanged(varInNew);
          }
          break;

        case EKindOfVariable.RecordCondition:
          AllowPointers = _bAllowPointerForConditionVariable;
          varInNew = LauchInputAssistant(owner, _inputAssistantCategoriesRecordCondition);
          if (!string.IsNullOrEmpty(varInNew))
          {
            RecordConditionChanged(varInNew);
          }
          break;
      }
    }

    /// <summary>
    /// Is called when the AdvancedSettings dialog should be opened.
    /// </summary>
    /// <param name="owner">The owner of the dialog.</param>
    public void OpenAdvancedSettingsDialog(IWin32Window owner)
    {
      AdvancedSettingsDialog advancedSettingsDialog = null;
      try
      {
        var deviceTrace = IsDeviceTrace;
        // A device trace gets no cycle time, and later skips writing the buffer settings back.
        ulong? taskCycleTimeMillis = null;

        if (!deviceTrace)
        {
          taskCycleTimeMillis = GetTaskCycleMicros();
        }

        advancedSettingsDialog = new AdvancedSettingsDialog(taskCycleTimeMillis,
                                                            _traceRecordWorkingCopy,
                                                            _traceSettings,
                                                            IsTraceManagerUsed,
                                                            MetaObject,
                                                            deviceTrace,
                                                            _iRefreshRateMillis);
        // Fixed key under which the dialog's size and position are restored before showing and
        // stored after OK.
        var settingsID = new Guid("{72C0B4D7-7C62-453C-8866-71CBDA1C0733}");
        DialogHelper.RestoreStateWithPosition(advancedSettingsDialog, settingsID);
        // Nothing is written back unless the dialog returns OK.
        if (DialogResult.OK == advancedSettingsDialog.ShowDialog(owner))
        {
          DialogHelper.StoreState(advancedSettingsDialog, settingsID);
          if (!deviceTrace)
          {
            // The override flag is written only when the settings object also implements
            // ITraceSettings2.
            var newTraceSettings = _traceSettings as ITraceSettings2;
            if (newTraceSettings != null)
            {
              newTraceSettings.bOverrideRTSBufferSize = advancedSettingsDialog.OverrideRTSBufferSize;
            }
            _traceRecordWorkingCopy.uiEveryNCycles = advancedSettingsDialog.EveryNCycles;
            _traceRecordWorkingCopy.uiBufferEntries = advancedSettingsDialog.RTSBufferSize;
            _traceSettings.uiBufferPerVariable = advancedSettingsDialog.TraceBufferSize;
            UpdateBufferDuration();
          }
          // Runs after the dialog values are written, so unless the override flag is set,
          // MeasurementIntervalChanged replaces uiBufferEntries from the dialog with a computed
          // size.
          MeasurementIntervalChanged();
        }
      }
      finally
      {
        // The finally block disposes the dialog on every path; the null check covers a failure
        // before it was created.
        if (advancedSettingsDialog != null)
        {
          advancedSettingsDialog.Dispose();
        }
      }
    }

    /// <summary>
    /// Is called when the autostart option changed by the user.
    /// </summary>
    /// <param name="bAutostart">if set to <c>true</c> autostart should be enabled.</param>
    public void AutostartOptionChanged(bool bAutostart)
    {
      // Autostart is kept in two places, the Autostart packet flag and bAutostart, and both are
      // updated together; Initialize shows autostart as on when either one is set.
      var pf = _traceRecordWorkingCopy.pfPacketFlags;
      if (bAutostart)
      {
        pf |= PacketFlags.Autostart;
      }
      else
      {
        pf &= ~PacketFlags.Autostart;
      }
      _traceRecordWorkingCopy.pfPacketFlags = pf;
      _traceRecordWorkingCopy.bAutostart = bAutostart;
    }

    /// <summary>
    /// Called if the genereate visu cod option changed by the user.
    /// </summary>
    /// <param name="bGenerateVisuCode">If true code will be generated and reference will scanned by visu manger.</param>
    public void GenerateVisuCodeChanged(bool bGenerateVisuCode)
    {
      _traceRecordWorkingCopy.bGenerateVisuCode = bGenerateVisuCode;
    }

    /// <summary>
    /// Is called when the comment textbox changed by the user.
    /// </summary>
    /// <param name="stComment">The comment.</param>
    public void CommentChanged(string stComment)
    {
      _traceRecordWorkingCopy.stComment = stComment;
    }

    /// <summary>
    /// Is called if trigger edge changed.
    /// </summary>
    /// <param name="eTriggerEdge">New trigger edge.</param>
    public void TriggerEdgeChanged(TriggerEdge eTriggerEdge)
    {
      // Stored without validation; the view offers only the edges passed to ShowTriggerEdges.
      _traceRecordWorkingCopy.teTriggerEdge = eTriggerEdge;
    }

    /// <summary>
    /// Is called if the resolution changes.
    /// </summary>
    /// <param name="eResolution">The new resolution.</param>
    public void ResolutionChanged(EResolution eResolution)
    {
      // recalculate min, max, range & tick distance, if user enables or disables microseconds resolution
      var ta = _traceRecordWorkingCopy.TimeAxis;
      // The old range is captured before the switch so it can be rescaled. The axis values are
      // kept in the record's unit, so Micro multiplies min, max, range and tick distance by 1000
      // and Milli divides them, for example a range of 5 becomes 5000 or 0.005. Any other value
      // changes nothing.
      var dMiRe = ta.Range;

      switch (eResolution)
      {
        case EResolution.Micro:
          _traceRecordWorkingCopy.Resolution = EResolution.Micro;
          ta.MinVal *= 1000;
          ta.MaxVal *= 1000;
          ta.Range = dMiRe * 1000.0;
          ta.TickMarkFixedDistance *= 1000;
          break;

        case EResolution.Milli:
          _traceRecordWorkingCopy.Resolution = EResolution.Milli;
          ta.MinVal /= 1000;
          ta.MaxVal /= 1000;
          ta.Range = dMiRe / 1000.0;
          ta.TickMarkFixedDistance /= 1000;
          break;
      }

      // The new resolution feeds the resolution warning and the buffer size that
      // MeasurementIntervalChanged computes.
      MeasurementIntervalChanged();
    }

    /// <inheritdoc />
    public void TaskChanged(ITaskWrapper task)
    {
      // The name is validated, then drives the cycle time for the buffer duration and the interval
      // for the buffer size and the resolution warning.
      _traceRecordWorkingCopy.stTaskName = task.Name;
      var stErr = Utils.ValidateTaskName(_traceRecordWorkingCopy.stTaskName);
      _recordSettingsControlModelListener.ShowError(EditorPosition.Task, stErr);

      UpdateBufferDuration();
      MeasurementIntervalChanged();
    }

    /// <summary>
    /// Is called when the postTriggerSamples value changed by the user.
    /// </summary>
    /// <param name="stValue">The value of the control.</param>
    public void PostTriggerChanged(string stValue)
    {
      // When parsing fails, the stored sample count keeps its old value and the flag blanks the
      // buffer duration until valid text arrives, e.g. "12a" shows InvalidPostTriggerSyntax and an
      // empty duration.
      uint uiPostTriggerSamples = 0;
      _bPostTriggerSamplesSyntaxOk = Utils.ParseUInt(stValue, out uiPostTriggerSamples);
      var stErr = string.Empty;
      if (_bPostTriggerSamplesSyntaxOk)
      {
        _traceRecordWorkingCopy.uiPostTriggerSamples = uiPostTriggerSamples;
      }
      else
      {
        stErr = Strings.InvalidPostTriggerSyntax;
      }
      _recordSettingsControlModelListener.ShowError(EditorPosition.PostTrigger, stErr);
      UpdateBufferDuration();
    }
    #endregion

    #region Gui controls init

    /// <summary>
    /// Initializes the gui controls. Is called when the user switches to the RecordSettings area.
    /// </summary>
    internal void Initialize(ITraceRecord6 traceRecordWorkingCopy)
    {
      // The cast throws InvalidCastException unless the record also implements ITraceRecord7.
      _traceRecordWorkingCopy = (ITraceRecord7)traceRecordWorkingCopy;

      // Each editor gets its own intellisense callback, bound to the same category array its input
      // assistant uses.
      var intelliSenseCBTriggerVariable = new ConfH.IntelliSenseCB(_iProjectHandle, _gdApplication, _inputAssistantCategoriesTriggerVariable);
      var intelliSenseCBTriggerLevelVariables = new ConfH.IntelliSenseCB(_iProjectHandle, _gdApplication, _inputAssistantCategoriesTriggerLevelVariable);
      var intelliSenseCBRecordConditionVariable = new ConfH.IntelliSenseCB(_iProjectHandle, _gdApplication, _inputAssistantCategoriesRecordCondition);

      _recordSettingsControlModelListener.InitializeTriggerVariableSelection(_inputAssistantCategoriesTriggerVariable, new IntelliSenseItemsCallback(intelliSenseCBTriggerVariable.Callback));
      _recordSettingsControlModelListener.InitializeTriggerLevelVariableSelection(_inputAssistantCategoriesTriggerLevelVariable, new IntelliSenseItemsCallback(intelliSenseCBTriggerLevelVariables.Callback));
      _recordSettingsControlModelListener.InitializeRecordConditionSelection(_inputAssistantCategoriesRecordCondition, new IntelliSenseItemsCallback(intelliSenseCBRecordConditionVariable.Callback));

      // The signal is derived from the stored trigger before TriggerVariableChanged runs, and
      // parameter items are loaded first, because the display path lookup and validation in that
      // call depend on both.
      _eTriggerSignal = DetermineSignal(_traceRecordWorkingCopy.stTriggerVariable);
      _recordSettingsControlModelListener.ShowSignal(_eTriggerSignal);
      if (ESignal.Parameter == _eTriggerSignal)
      {
        _paramInputAssistantItems = PH.DetermineParamInputAssistantItems(_iProjectHandle, _gdApplication);
      }
      _recordSettingsControlModelListener.ShowTriggerVariable(_traceRecordWorkingCopy.stTriggerVariable);
      TriggerVariableChanged(_traceRecordWorkingCopy.stTriggerVariable);
      // The trigger level variable selector is visible only without the trace manager.
      _recordSettingsControlModelListener.SetVisible(EditorPosition.TriggerLevelVariable, !IsTraceManagerUsed);
      _recordSettingsControlModelListener.ShowTriggerLevel(_traceRecordWorkingCopy.TriggerLevel);
      // Checks the level again after TriggerVariableChanged; for a boolean trigger the level was
      // already cleared, so this finds nothing to report.
      CheckTriggerLevel();
      _recordSettingsControlModelListener.ShowRecordCondition(_traceRecordWorkingCopy.stCondition);
      // Stores the same condition text again and runs CheckCondition.
      RecordConditionChanged(_traceRecordWorkingCopy.stCondition);
      var pf = _traceRecordWorkingCopy.pfPacketFlags;
      // Either the packet flag or bAutostart being set shows autostart as on.
      var bAutostart = (int)(PacketFlags.Autostart & pf) != 0;
      bAutostart |= _traceRecordWorkingCopy.bAutostart;
      _recordSettingsControlModelListener.ShowAutostartOption(bAutostart);
      _recordSettingsControlModelListener.ShowComment(_traceRecordWorkingCopy.stComment);
      var bTriggerEnabled = (int)(_traceRecordWorkingCopy.tfTriggerFlags & TriggerFlags.Use) != 0;
      _recordSettingsControlModelListener.ShowTriggerEnabled(bTriggerEnabled);
      if (bTriggerEnabled)
      {
        _recordSettingsControlModelListener.ShowTriggerEdge(_traceRecordWorkingCopy.teTriggerEdge);
      }
      var eResolution = _traceRecordWorkingCopy.Resolution;
      _recordSettingsControlModelListener.ShowResolution(eResolution);
      _recordSettingsControlModelListener.ShowPostTrigger(_traceRecordWorkingCopy.uiPostTriggerSamples);

      // The stored sample count is treated as valid, so the buffer duration can be shown until the
      // user types invalid text.
      _bPostTriggerSamplesSyntaxOk = true;

      // Three task error cases: no tasks at all, no task name, or a name not found among the
      // tasks; a task that is found is shown, and its name is still validated.
      var tasks = GetAllTasks();
      var task = Utils.FindTaskByName(_traceRecordWorkingCopy.stTaskName, tasks);
      String stErrTask = string.Empty;
      if (task == null)
      {
        if (tasks == null || tasks.Length == 0)
        {
          stErrTask = Strings.NoTaskDefined;
        }
        else if (string.IsNullOrEmpty(_traceRecordWorkingCopy.stTaskName))
        {
          stErrTask = Strings.TaskNotDefined;
        }
        else
        {
          stErrTask = string.Format(Strings.TaskNotFound_1, _traceRecordWorkingCopy.stTaskName);
        }
      }
      else
      {
        _recordSettingsControlModelListener.ShowTask(task);
        stErrTask = Utils.ValidateTaskName(_traceRecordWorkingCopy.stTaskName);
      }
      _recordSettingsControlModelListener.ShowError(EditorPosition.Task, stErrTask);
      UpdateBufferDuration();

      // Runs after the trigger values are shown, so its enabled states win; when the trigger is
      // off it also clears the stored trigger variable and edge.
      TriggerEnabledChanged(bTriggerEnabled);

      var bTracePOUNeeded = IsTracePOUNeeded;
      _recordSettingsControlModelListener.SetVisible(EditorPosition.GenerateVisuCode, bTracePOUNeeded);
      // When no trace POU is needed and the compiler version check passes, visu code generation is
      // turned off and the trace object's language model is removed.
      if (!bTracePOUNeeded && APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 2, 0))
      {
        _traceRecordWorkingCopy.bGenerateVisuCode = false;
        RemoveLanguageModel();
      }
      _recordSettingsControlModelListener.ShowGenerateVisuCode(_traceRecordWorkingCopy.bGenerateVisuCode);

      // Without the trace manager, the resolution, persistent record and parameter selection
      // controls are hidden.
      var bShowRecordingTab = true;
      if (!IsTraceManagerUsed)
      {
        bShowRecordingTab = false;
        _recordSettingsControlModelListener.SetVisible(EditorPosition.Resolution, false);
        _recordSettingsControlModelListener.SetVisible(EditorPosition.PersistentRecord, false);
      }
      _recordSettingsControlModelListener.SetVisible(EditorPosition.ParameterSelection, bShowRecordingTab);

      MeasurementIntervalChanged();

      // Device traces lock all editors after everything has been shown, overriding the enabled
      // states set earlier in this method.
      if (IsDeviceTrace)
      {
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.Trigger, false);
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerVariable, false);
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerEdge, false);
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.TriggerLevel, false);
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.PostTrigger, false);
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.Task, false);
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.Comment, false);
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.RecordCondition, false);
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.PersistentRecord, false);
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.GenerateVisuCode, false);
        _recordSettingsControlModelListener.SetEnabled(EditorPosition.Resolution, false);
      }
    }

    /// <exclude />
    private ITaskWrapper[] GetAllTasks()
    {
      // The cache is reused only when it exists and every task in it is valid; the scan stops at
      // the first invalid task, which triggers a reload.
      var bTasksNotValid = _allTasks == null;
      if (!bTasksNotValid)
      {
        var i = 0;
        var bFinished = false;
        while (i < _allTasks.Length && !bFinished)
        {
          bFinished = !_allTasks[i].Valid;
          if (!bFinished)
            i++;
        }
        bTasksNotValid = bFinished;
      }

      if (bTasksNotValid)
      {
        // When the project no longer exists, null is returned and the cache is left as it was.
        if (APEnvironment.ObjectMgr is IObjectManager8 objMgr8 && !objMgr8.ExistsProject(_iProjectHandle))
        {
          return null;
        }

        string stIgnoreTaskName = null;
        // For device traces the record's own task name is passed as stIgnoreTaskName; without a
        // working copy there is no name yet, so null is returned.
        if (IsDeviceTrace)
        {
          if (_traceRecordWorkingCopy == null)
          {
            return null;
          }
          stIgnoreTaskName = _traceRecordWorkingCopy.stTaskName;
        }

        _allTasks = Utils.DetermineAllTasksOfApplication(_iProjectHandle,
                                                         _gdApplication, _moTrace, stIgnoreTaskName);
        // Each reload sends the new list to the view and then shows the selected task again, or
        // its error.
        _recordSettingsControlModelListener.ShowTasks(_allTasks);

        if (_traceRecordWorkingCopy != null && !string.IsNullOrEmpty(_traceRecordWorkingCopy.stTaskName))
        {
          var task = Utils.FindTaskByName(_traceRecordWorkingCopy.stTaskName, _allTasks);
          var stErrTask = string.Empty;

          if (task == null)
          {
            if (_allTasks.Length == 0)
            {
              stErrTask = Strings.NoTaskDefined;
            }
            else if (string.IsNullOrEmpty(_traceRecordWorkingCopy.stTaskName))
            {
              stErrTask = Strings.TaskNotDefined;
            }
            else
            {
              stErrTask = string.Format(Strings.TaskNotFound_1, _traceRecordWorkingCopy.stTaskName);
            }
            _recordSettingsControlModelListener.ShowError(EditorPosition.Task, stErrTask);
          }
          else
          {
            _recordSettingsControlModelListener.ShowTask(task);
          }
        }
      }
      return _allTasks;
    }

    /// <summary>
    /// Convert millis to string
    /// </summary>
    private static string MillisToStr(double dTMillis)
    {
      return Utils.MillisToStr(dTMillis);
    }

    /// <inheritdoc />
    protected override IInputAssistantCategory[] IntellisenseCategories
    {
      get
      {
        // The record condition uses its input assistant array directly; an unset or other kind
        // gives no categories.
        return _eKindOfVariableForInputAssistant switch
        {
          EKindOfVariable.TriggerVariable => ESignal.Parameter == _eTriggerSignal ? _intellisenseCategoriesTriggerParameters : _intellisenseCategoriesTriggerVariable,
          EKindOfVariable.TriggerLevelVariable => _intellisenseCategoriesTriggerLevelVariable,
          EKindOfVariable.RecordCondition => _inputAssistantCategoriesRecordCondition,
          _ => Array.Empty<IInputAssistantCategory>(),
        };
      }
    }

    private bool IsTracePOUNeeded
    {
      get
      {
        // True as soon as any requirement asks for a trace POU for this object; false when none
        // does or the collection is empty.
        var reqs = APEnvironment.CreateTracePouCodeGenerationRequirements();
        foreach (var req in reqs)
        {
          if (req.RequiresTracePou(MetaObject.ProjectHandle, MetaObject.ObjectGuid))
            return true;
        }

        return false;
      }
    }

    private IType GetExprTypePre(string stExpr)
    {
      // Types the expression in the context of the trace's parent object; null when it cannot be
      // resolved.
      var exprInfo = Helper.GetExprInfoPre(_moTrace.ParentObjectGuid, stExpr);
      if (exprInfo == null)
      {
        return null;
      }
      return exprInfo.Type;
    }

    private ulong? GetTaskIntervalMicros()
    {
      // The interval comes from ConfH for the stored task name, separately from
      // GetTaskCycleMicros, which goes through the cached task list.
      return ConfH.TaskIntervalMicros(_moTrace, _traceRecordWorkingCopy.stTaskName);
    }

    private void MeasurementIntervalChanged()
    {
      // Nothing is recomputed for a device trace, without ITraceSettings2, or when the task
      // interval is unknown; the buffer duration is refreshed in every case.
      var ts = _traceSettings as ITraceSettings2;
      var taskIntervalMicros = GetTaskIntervalMicros();

      if (ts != null && taskIntervalMicros != null && !IsDeviceTrace)
      {
        if (!ts.bOverrideRTSBufferSize)
        {
          // Unless the user overrides it, the runtime buffer size is computed from the task
          // interval, every-n-cycles, the refresh rate in microseconds (100 ms becomes 100000),
          // the largest variable size and the trace manager flag, then cast to uint.
          var iBufSize = ConfH.RecRTSBufferSize(taskIntervalMicros.Value,
                                          _traceRecordWorkingCopy.uiEveryNCycles,
                                          (ulong)this._iRefreshRateMillis * 1000,
                            Helper.GetMaxVarSize(_moTrace, _traceRecordWorkingCopy),
                                          IsTraceManagerUsed);
          _traceRecordWorkingCopy.uiBufferEntries = (uint)iBufSize;
        }

        if (IsTraceManagerUsed)
        {
          var bResMicroSet = Utils.IsResolutionMicroseconds(_traceRecordWorkingCopy);
          // The warning depends on the task interval and on whether microsecond resolution is set;
          // an empty message clears the error.
          var stMess = ConfH.GetResolutionWarning(taskIntervalMicros.Value, bResMicroSet);
          _recordSettingsControlModelListener.ShowError(EditorPosition.Resolution, stMess);
        }
      }
      UpdateBufferDuration();
    }
    #endregion

    #region Library loading and removing

    internal void LoadNeededLibraries()
    {
      // Runs only when a primary project exists, and loads the TraceManager placeholder library
      // into it for the trace's parent application.
      if (APEnvironment.Engine.Projects.PrimaryProject != null)
      {
        var primaryProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
        var applictionGuid = _moTrace.ParentObjectGuid;
        var success = APEnvironment.LibraryLoader.LoadPlaceholderLibrary("TraceManager", "TraceManager, * (System)",
                                primaryProjectHandle, applictionGuid, Guid.Empty, true);
      }
    }

    internal void RemoveLanguageModel()
    {
      var metaObj = _moTrace;
      // Removes the language model of the trace object itself, identified by its project handle
      // and object guid.
      APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(metaObj.ProjectHandle, metaObj.ObjectGuid);
    }
    #endregion

    internal void Select(InputPosition inputPosition, short sOffset, int nLength)
    {
      // Forwards a selection request unchanged to the view, which highlights the given range in
      // the editor at that position.
      _recordSettingsControlModelListener.Select(inputPosition, sOffset, nLength);
    }
  }
}

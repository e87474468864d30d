/*
 * Internal helpers for trace configuration. They size sample buffers from a task interval and a
 * duration, parse numbers and convert IEC literals, find application and system task names and
 * cycle times, check trace variables, and turn editor selection data in an IDataObject into a
 * qualified variable expression. Object lookups go through APEnvironment.ObjectMgr by project
 * handle and GUID, and climb ParentObjectGuid links until they reach a device or Guid.Empty.
 * Selection handling runs GetSelectionFromDataObject, then GetVarsForExpression, then
 * GetQualifiedExpression, with the OnlineState from the first step supplying the instance path.
 * The nested IntelliSenseCB answers input assistant requests for one application. The two IEC
 * converters are static fields set up when the class is initialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    static internal class ConfH
    {
        /// <summary>
        /// Recommended buffer size in samples for the runtime system.
        /// </summary>
        /// <param name="ulTaskIntervalMicros">Task interval in microseconds.</param>
        public static uint RecRTSBufferSize(ulong ulTaskIntervalMicros, uint uiEveryNth,
            ulong ulRefreshDurationMicros, uint uiMaxVarSize, bool bTraceManager)
        {
            // The duration to cover is four refresh periods, but at least 2 s (2000000 µs).
            // Example: interval 10000 µs, every 1st sample, refresh 100000 µs gives 400000 µs,
            // raised to 2000000 µs, so ceil(2000000/10000)+1 = 201 samples.
            uint nrMessagesPerSampling = MinBufferSize(ulTaskIntervalMicros, uiEveryNth,
                Math.Max(4 * ulRefreshDurationMicros, 2000000));

            // limit by maximum message size 32K
            uint nMaxMsg = bTraceManager
                ? uint.MaxValue
                : (uint) (32767 / Math.Max((uint) 4, uiMaxVarSize));
            // The 32K cap applies only without the trace manager, and variable sizes below 4 count
            // as 4. For example, size 8 caps at 32767/8 = 4095, so 201 stays 201. The result is
            // never below 10.
            return
                Math.Max((uint) 10,
                    Math.Min(nrMessagesPerSampling,
                        nMaxMsg));
        } // RecRTSBufferSize


        /// <summary>Number of samples needed for the requested duration.</summary>
        /// <param name="ulTaskIntervalMicros">Task interval in microseconds.</param>
        /// <param name="ulDurationMicros">In microseconds.</param>
        public static uint MinBufferSize(ulong ulTaskIntervalMicros, uint uiEveryNth, ulong ulDurationMicros)
        {
            // The assert is debug-only. In release a zero divisor makes the quotient infinite when
            // the duration is nonzero, which then trips the uint.MaxValue check and throws
            // ArgumentException.
            Debug.Assert(uiEveryNth != 0 && ulTaskIntervalMicros != 0);
            if (ulDurationMicros == 0)
                return 0;

            double doubleQ = uiEveryNth;
            double doubleU = ulTaskIntervalMicros;

            // The +1 is there because N samples span N-1 intervals. Example: 1000 µs at a 300 µs
            // interval gives ceil(3.33)+1 = 5 samples, which cover 4*300 = 1200 µs.
            double doublR = Math.Ceiling(ulDurationMicros / (doubleQ * doubleU)) + 1;
            if (doublR > uint.MaxValue)
            {
                throw new ArgumentException("MinBufferSize");
            }

            return (uint) doublR;
        }


        /// <summary>Duration in microseconds covered by the given number of samples.</summary>
        public static double BufferDurationMicros(uint uiSamples, uint uiEveryNth, ulong ulTaskIntervalMicros)
        {
            Debug.Assert(uiEveryNth != 0 && ulTaskIntervalMicros != 0);
            if (uiSamples == 0)
                return 0;
            // Inverse of MinBufferSize: 5 samples, every 2nd, 1000 µs gives 4*2*1000 = 8000 µs.
            // Converting to double before multiplying keeps large products from overflowing uint.
            return (uiSamples - 1) * (double) uiEveryNth * ulTaskIntervalMicros;
        }


        #region InputAssistant

        public static IInputAssistantCategory2 CreateParamInputCategory()
        {
            var coreInputAssistantCategory = APEnvironment.CreateParameterInputAssistantCategory();
            coreInputAssistantCategory.Name = Strings.TraceParameterCategory;

            return coreInputAssistantCategory;
        } // CreateParamInputCategory


        #endregion InputAssistant


        #region Parsing

        public static bool ParseUInt(string stValue, out uint ui)
        {
            // NumberStyles.None accepts digits only. "12" parses, but " 12", "+12", "1,000" and
            // values above uint.MaxValue fail and leave ui at 0.
            return uint.TryParse(stValue, NumberStyles.None, NumberFormatInfo.InvariantInfo, out ui);
        }

        #endregion Parsing

        #region IEC conversion

        /// <summary>
        /// Converts the value to an IEC literal according to the type class.
        /// </summary>
        public static string ConvertToIEC(object o, TypeClass tc)
        {
            // Uses the shared static converter that was created with decimal display mode.
            return s_converterToIEC.GetLiteralText(o, tc);
        }

        /// <summary>
        /// Converts an IEC literal to a double, check bError before using the result.
        /// </summary>
        public static double ConvertFromIEC(string stValue, out bool bError)
        {
            bError = false;
            try
            {
                // Only the boxed runtime type of the parsed value decides the result; the returned
                // TypeClass is ignored. Large long or ulong values can lose precision as a double.
                s_converterFromIEC.GetLiteralValue(stValue, out object o, out TypeClass tc);

                if (o is ulong)
                    return (ulong)o;
                if (o is long)
                    return (long)o;
                if (o is float)
                    return (float)o;
                if (o is double)
                    return (double)o;
                if (o is short)
                    return (short)o;
                if (o is ushort)
                    return (ushort)o;
                if (o is int)
                    return (int)o;
                if (o is uint)
                    return (uint)o;
                if (o is sbyte)
                    return (sbyte)o;
                if (o is byte)
                    return (byte)o;
                
                // Reached for any other boxed type, such as a bool, or for a null value.
                bError = true;
                return 0;
            }
            catch
            {
                bError = true;
                return 0;
            }
        }

        #endregion

        #region Trace signals and tasks

        public static TraceSignal CreateNewTraceSignal(ITraceObject5 tro, TraceRec tr)
        {
            // Creates a fresh variable on the trace object for every call, then delegates.
            return CreateNewTraceSignal(tro.CreateTraceVariable(), tr);
        }

        public static TraceSignal CreateNewTraceSignal(ITraceVariable itv, TraceRec tr)
        {
            // The signal buffer holds tr.Settings.uiBufferPerVariable samples, and its graph color
            // is drawn at random from the shared palette.
            var ret = new TraceSignal(itv, tr.Settings.uiBufferPerVariable,
                tr.MicroSeconds) { nGraphColor = APEnvironment.TraceVariableColorPalette.GetRandomColor() };
            return ret;
        }

        public static List<string> GetTaskNames(IMetaObject mo)
        {
            // Application tasks come first, without CommModule tasks. System task names follow
            // only when the device's target settings enable the trace manager.
            var taskNames = new List<string>(Fun.Map<ITaskObject, string>(to => to.Name, string.Empty, ApplicationTasks(mo)));
            IDeviceObject devObj = GetDeviceObject(mo);
            if (devObj != null)
            {
                var targetSettings = APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(devObj.DeviceIdentification);

                if (LocalTargetSettings.Tracemanager.GetBoolValue(targetSettings))
                {
                    string stTmTaskNames = LocalTargetSettings.SystemTasks.GetStringValue(targetSettings);
                    if (stTmTaskNames != string.Empty)
                    {
                        // The setting is a comma-separated list, and each entry is trimmed; "T1,
                        // T2" adds "T1" and "T2".
                        foreach (string s in stTmTaskNames.Split(',')) taskNames.Add(s.Trim());
                    }
                }
            }

            return taskNames;
        }

        public static bool IsTaskDefined(IMetaObject moTrace, string stTaskName)
        {
            // The match ignores case under the invariant culture and also covers system task names
            // from the target settings.
            return Fun.Exists<string>(GetTaskNames(moTrace), st => StrEqI(stTaskName, st));
        }

        public static ITaskObject FindTaskByName(IMetaObject moTrace, string stTaskName)
        {
            // Searches application tasks only, so a system task name from the target settings is
            // never found here.
            return Fun.Find<ITaskObject>(to => StrEqI(stTaskName, to.Name),
                ApplicationTasks(moTrace)
            );
        }

        public static ulong? TaskIntervalMicros(IMetaObject moTrace, string stTaskName)
        {
            ITaskObject to = FindTaskByName(moTrace, stTaskName);
            // Passes the trace object's own GUID, so the device search in the overload starts at
            // the trace object itself.
            return TaskIntervalMicros(moTrace.ProjectHandle, moTrace.ObjectGuid, stTaskName, to);
        }

        public static ulong? TaskIntervalMicros(int nProj, Guid gdObj, string stTaskName, ITaskObject to)
        {
            if (to != null)
            {
                // The direct casts require the task's parent to be a task configuration and its
                // checker to implement ITaskChecker4; otherwise they throw.
                var tasks = (ITaskConfigObject)GetParentObject(to);
                    
                var checker = (ITaskChecker4)tasks.Checker;
                if (checker.HasKnownInterval(to) && checker.EvaluateTaskInterval(to, out var span, out string stMaxJitter))
                {
                    // TimeSpan ticks are 100 ns, so dividing by 10 gives microseconds: 10 ms =
                    // 100000 ticks, which gives 10000 µs. An unknown or failing interval gives
                    // null.
                    return (ulong) span.Ticks / 10;
                }
                return null;
            }

            // Without a task object, as for system tasks, the cycle time comes from the first
            // system task cycle time provider for the nearest device at or above gdObj.
            var edm = GetDeviceObjectStub(nProj, gdObj);
            if (edm != null)
            {
                // The device object's GUID is the one passed to the provider.
                var gdTrace = edm.ObjectGuid;
                var ctp = APEnvironment.TryCreateFirstSystemTaskCycleTimeProvider();
                if (ctp != null)
                    return  ctp.GetCycleTimeMicros(nProj, gdTrace, stTaskName);
            }

            return null;
        }

        private static IObject GetParentObject(IObject o)
        {
            return
                APEnvironment.ObjectMgr.GetObjectToRead(o.MetaObject.ProjectHandle, o.MetaObject.ParentObjectGuid)
                    .Object;
        }

        /// <summary>
        /// Uses the invariant culture and ignores case; two null strings compare equal.
        /// </summary>
        public static bool StrEqI(string stA, string stB)
        {
            return string.Compare(stA, stB, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Starts at the parent of moTrace, climbs until it meets an object of device type, and
        /// loads that object in full. Returns null when it reaches the root without finding one.
        /// </summary>
        internal static IDeviceObject GetDeviceObject(IMetaObject moTrace)
        {
            int nProj = moTrace.ProjectHandle;
            Guid p = moTrace.ParentObjectGuid;
            for (; p != Guid.Empty;)
            {
                IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(nProj, p);
                if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
                {
                    return APEnvironment.ObjectMgr.GetObjectToRead(nProj, p).Object as IDeviceObject;
                }

                p = mos.ParentObjectGuid;
            }

            return null;
        }

        /// <summary>
        /// Unlike GetDeviceObject, it includes gdObj itself in the search and returns only the
        /// stub, without loading the object.
        /// </summary>
        private static IMetaObjectStub GetDeviceObjectStub(int nProj, Guid gdObj)
        {
            Guid p = gdObj;
            for (; p != Guid.Empty;)
            {
                IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(nProj, p);
                if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
                {
                    return mos;
                }

                p = mos.ParentObjectGuid;
            }

            return null;
        }

        internal static IEnumerable<ITaskObject> ApplicationTasks(int nProj, Guid gdApp)
        {
            List<ITaskObject> taskObjects = new List<ITaskObject>();

            // Applicationobj
            IMetaObjectStub moApp = APEnvironment.ObjectMgr.GetMetaObjectStub(nProj, gdApp);
            // If gdApp is not an application, an empty list is returned.
            if (typeof(IApplicationObject).IsAssignableFrom(moApp.ObjectType))
            {
                IMetaObject applicationObj = APEnvironment.ObjectMgr.GetObjectToRead(nProj, gdApp);
                foreach (Guid gdAppChild in applicationObj.SubObjectGuids)
                {
                    IMetaObjectStub moAppChild = APEnvironment.ObjectMgr.GetMetaObjectStub(nProj, gdAppChild);
                    // Only direct children that are task configurations are read; CommModule tasks
                    // are left out. The list is filled eagerly.
                    if (typeof(ITaskConfigObject).IsAssignableFrom(moAppChild.ObjectType))
                    {
                        ITaskConfigObject toConfig = APEnvironment.ObjectMgr.GetObjectToRead(nProj, gdAppChild).Object as ITaskConfigObject;
                        foreach (ITaskObject tObj in toConfig.Tasks)
                        {
                            if (tObj.KindOf != KindOfTask.CommModule)
                                taskObjects.Add(tObj);
                        }
                    }
                }
            }

            return taskObjects;
        }

        private static IEnumerable<ITaskObject> ApplicationTasks(IMetaObject mo)
        {
            // Treats the parent of mo as the application; if the parent is not one, there are no
            // tasks.
            return ApplicationTasks(mo.ProjectHandle, mo.ParentObjectGuid);
        }

        #endregion Trace signals and tasks


        public static bool IsTraceVariable(Guid gdApp, string stVarName, bool bTraceManagerUsed, out IType t, out string stErrorMsg)
        {
	        // Uses the shared default handler and reads its ErrorMessage after the check to fill
	        // stErrorMsg.
	        bool isTraceVar = IsTraceVariable(gdApp, stVarName, bTraceManagerUsed, out t, DefaultDeterminationErrorHandler.Instance);
            stErrorMsg = DefaultDeterminationErrorHandler.Instance.ErrorMessage;
            return isTraceVar;
        }


        public static bool IsTraceVariable(Guid gdApp, string stVarName, bool bTraceManagerUsed, out IType t,
            ITypeDeterminationErrorHandler errorHandler)
        {
            // t stays null unless both handler checks let the call go on; each check can stop it
            // with false.
            t = null;
            IIECExprInfo ieci = Helper.GetExprInfoPre(gdApp, stVarName);

            if (!errorHandler.HandleNotATraceVariable(ieci, stVarName))
	            return false;
				
            if (!errorHandler.HandleMonitoringAttributeMissing(ieci, bTraceManagerUsed))
                return false;

	        t = errorHandler.HandleValidTraceVar(ieci);
	        return true;
        } // IsTraceVariable

        public static string GetResolutionWarning(ulong ulTaskIntervalMicros, bool bMicroSeconds)
        {
            // Only a millisecond resolution warns. Examples: interval 1000 or 500 gives the
            // too-low warning, 1500 gives the not-a-multiple warning, and 2000 gives "". With
            // microsecond resolution the result is always "".
            if (!bMicroSeconds && ulTaskIntervalMicros <= 1000)
                return string.Format(Strings.Wrn_ResolutionTooLow_1,
                    ulTaskIntervalMicros.ToString(NumberFormatInfo.InvariantInfo));
            if (!bMicroSeconds && ulTaskIntervalMicros % 1000 != 0)
                return string.Format(Strings.Wrn_IntervalNotMultipleOfResolution_1,
                    ulTaskIntervalMicros.ToString(NumberFormatInfo.InvariantInfo));
            return "";
        }


        /// <summary>
        /// Builds the qualified expression of the first variable in the editor selection data of the data object.
        /// </summary>
        public static bool GetQualifiedExpressionFromSelectionData(IDataObject dataObject, out string stQualifiedExpression)
        {
            stQualifiedExpression = "";

            var vars = GetVarsFromSelectionData(dataObject, out var pcc, out var onlineState);

            // Only the first variable pair is used; any others are ignored.
            if (vars == null || Fun.IsEmpty(vars))
                return false;


            Tuple<ISignature, IVariable> first = Fun.First(vars);
            bool hasQualifiedExpression = GetQualifiedExpression(onlineState, pcc, first.Item1, first.Item2,
                out stQualifiedExpression);
            
            return hasQualifiedExpression;
        }


        /// <summary>
        /// Equality means both objects write identical bytes through the binary archive writer, not
        /// that they are the same reference. The null asserts are debug-only.
        /// </summary>
        internal static bool ObjectsAreEqualByGenericSerialization(IArchivable obj1, IArchivable obj2)
        {
            Debug.Assert(obj1 != null, "obj1 != null");
            Debug.Assert(obj2 != null, "obj2 != null");
            byte[] bytes1 = Serialize2Bytes(obj1);
            byte[] bytes2 = Serialize2Bytes(obj2);
            return bytes1.SequenceEqual(bytes2);
        }

        private static byte[] Serialize2Bytes(IArchivable obj)
        {
            Debug.Assert(obj != null, "obj != null");
            var stream = new ChunkedMemoryStream();
            IArchiveWriter writer = APEnvironment.CreateBinaryArchiveWriter();
            // Both objects are written with the same writer type and Unicode encoding, so their
            // byte streams can be compared directly.
            writer.Initialize(stream, Encoding.Unicode);
            writer.Save(obj);
            return stream.ToArray();
        }


        /// <summary>
        /// These converters are created once, when ConfH is first initialized, through
        /// APEnvironment.LanguageModelMgr.
        /// </summary>
        private static readonly IConverterToIEC s_converterToIEC =
            APEnvironment.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);

        private static readonly IConverterFromIEC s_converterFromIEC =
            APEnvironment.LanguageModelMgr.GetConverterFromIEC();

        /// <summary>
        /// Gets the variables of the expression at the editor selection stored in the data object.
        /// </summary>
        public static IEnumerable<Tuple<ISignature, IVariable>>GetVarsFromSelectionData(IDataObject dataObject,
            out IPreCompileContext pcc, out OnlineState onlineState)
        {
            // An unreadable selection gives an empty list rather than null. pcc and onlineState
            // are still passed back to the caller.
            if (GetSelectionFromDataObject(dataObject, out string stQual, out Guid gdObj, out pcc, out onlineState))
            {
                return GetVarsForExpression(pcc, gdObj, stQual);
            }

            return new List<Tuple<ISignature, IVariable>>();
        }


        /// <summary>
        /// Gets all identifier infos (pairs of signature/variable) corresponding to an expression in a certain application context.
        /// Identifier infos with empty signature or empty variable are ignored.
        /// If there is no precompile scope or no identifier info, an empty list is returned.
        /// </summary>
        public static IEnumerable<Tuple<ISignature, IVariable>> GetVarsForExpression(IPreCompileContext pcc, Guid gdObj, string stExpression)
        {
            // pcc must not be null. A scope that is not IPrecompileScope5 gives an empty list.
            if (!(pcc.CreatePrecompileScope(gdObj) is IPrecompileScope5 scope))
                return new List<Tuple<ISignature, IVariable>>();

            var identifierInfos = scope.GetIdentifierInfo (stExpression);
            if (identifierInfos == null)
                return new List<Tuple<ISignature, IVariable>>();
            // Pairs missing a signature or a variable are dropped. The query is deferred, so it
            // runs again on each enumeration.
            var varInfos = identifierInfos.Where(it => it.Signature != null && it.Variable != null);
            var varAndSigInfos = varInfos.Select(info => Tuple.Create(info.Signature, info.Variable));

            return varAndSigInfos;
        }

        public static bool GetQualifiedExpression (OnlineState onlineState, IPreCompileContext pcc, ISignature sig, IVariable var, out string stQualifiedExpression)
        {
            Debug.Assert(pcc != null && sig != null && var != null);
            string stInstancePath = "";
            // An online instance path takes precedence. Offline, the prefix is the name of the
            // signature's object in the primary project, and the call fails if that object does
            // not exist there.
            if (onlineState.InstancePath != null)
            {
                stInstancePath = onlineState.InstancePath;
            }
            else
            {
                int nPrimaryProjHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                Guid sigObjectGuid = sig.ObjectGuid;
                if (!APEnvironment.ObjectMgr.ExistsObject (nPrimaryProjHandle, sigObjectGuid))
                {
                    stQualifiedExpression = "";
                    return false;
                }

                stInstancePath = APEnvironment.ObjectMgr.GetMetaObjectStub(nPrimaryProjHandle, sigObjectGuid).Name;
            }

            // Example: prefix "P" and variable OrgName "x" give "P.x".
            stQualifiedExpression = string.Format("{0}.{1}", stInstancePath, var.OrgName);

            return true;
        }

        public static bool GetSelectionFromDataObject(IDataObject dataObject, out string stExpression, out Guid gdObj, out IPreCompileContext pcc, out OnlineState onlineState)
        {
            // Outputs are reset first. After parsing has begun, however, a false return can leave
            // gdObj, pcc and onlineState partly filled.
            stExpression = null;
            gdObj = Guid.Empty;
            pcc = null;

            onlineState.InstancePath = null;
            onlineState.OnlineApplication = Guid.Empty;

            if (dataObject != null && dataObject.GetDataPresent("AP_EditorSelectionData"))
            {
                try
                {
                    // The data must hold exactly six semicolon-separated fields: project handle,
                    // object GUID, position, length, online application GUID and instance path. A
                    // path containing ';' therefore fails the count check.
                    string[] parts = ((string) dataObject.GetData("AP_EditorSelectionData")).Split(';');

                    int nProj = -1;
                    int nLength = 0;
                    long lPosition;

                    if (parts.Length != 6 ||
                        !int.TryParse(parts[0], out nProj) ||
                        !Guid.TryParse(parts[1], out gdObj) ||
                        !long.TryParse(parts[2], out lPosition) ||
                        !int.TryParse(parts[3], out nLength) ||
                        !Guid.TryParse(parts[4], out onlineState.OnlineApplication))
                    {
                        return false;
                    }

                    onlineState.InstancePath = parts[5];
                    // The literal "(null)" stands for no instance path.
                    if (onlineState.InstancePath == "(null)")
                        onlineState.InstancePath = null;

                    long line;
                    short start;

                    // A negative length marks a selection made backwards from the position. The
                    // start column moves back by the length, so the position becomes the start:
                    // start 20 with length -5 becomes start 15 with length 5.
                    if (nLength < 0)
                    {
                        nLength = -nLength;
                        PositionHelper.SplitPosition(lPosition, out line, out start);
                        start -= (short) nLength;
                        lPosition = PositionHelper.CombinePosition(line, start);
                    }

                    PositionHelper.SplitPosition(lPosition, out line, out start);
                    var sp = new SourcePosition(nProj, gdObj, line, start, (short)nLength);

                    // The text of the innermost expression at the span is preferred.
                    var expr = APEnvironment.LanguageModelMgr.FindExpressionAtSourcePosition(sp, WhatToFind.Innermost, out pcc);
                    if (expr != null)
                    {
                        stExpression = expr.ToString();
                        return true;
                    }

                    // With no expression but a precompile context, the raw source text of the span
                    // is read from the object instead.
                    if (pcc != null)
                    {
                        var mo = APEnvironment.ObjectMgr.GetObjectToRead(nProj, gdObj);
                        Debug.Assert (mo != null);
                        IObject obj = mo.Object;
                        Debug.Assert (obj != null);
                        stExpression = obj.GetContentString(ref lPosition, ref nLength, true);
                        return true;
                    }
                }
                catch
                {
                }
            }

            return false;
        } //GetSelectionFromDataObject

        /// <summary>
        /// Input assistant callback bound to one project, one application and a fixed set of
        /// categories. Callback fills three arrays of equal length, index-aligned, for icons, texts
        /// and descriptions.
        /// </summary>
        internal class IntelliSenseCB
        {
            private readonly int _projectHandle;
            private readonly Guid _appGuid;
            private readonly IInputAssistantCategory[] _categories;

            public IntelliSenseCB(int projectHandle, Guid appGuid, IInputAssistantCategory[] categories)
            {
                _projectHandle = projectHandle;
                _appGuid = appGuid;
                _categories = categories;
            }

            public void Callback(string stAccessPath, out Icon[] icons, out string[] texts,
                out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
            {
                // Keywords are never offered.
                bIncludeKeywordsIfAppropriate = false;

                // A null, blank or "." path counts as top level and lists items from the
                // categories. Any other path lists the subelements of that path in the
                // application's precompile context.
                if (AccessIsTopLevel(stAccessPath))
                {
                    IIntelliSenseBuilder intelliSenseBuilder = APEnvironment.CreateIntelliSenseBuilder();
                    intelliSenseBuilder.Categories = _categories;
                    
                    IList<IInputAssistantItem> selectable =
                        GetSelectable(intelliSenseBuilder.GetItems(stAccessPath, _projectHandle, _appGuid));

                    int nCount = selectable.Count;
                    icons = new Icon[nCount];
                    texts = new string[nCount];
                    descriptions = new string[nCount];

                    for (int i = nCount; i-- != 0;)
                    {
                        // The direct cast requires each selectable item to implement
                        // IInputAssistantItem2. The loop fills from the last index down, keeping
                        // the original order.
                        IInputAssistantItem2 item = (IInputAssistantItem2) selectable[i];
                        icons[i] = item.Icon;
                        texts[i] = item.Name;
                        descriptions[i] = item.Comment ?? string.Empty;
                    }
                }
                else
                {
                    IPreCompileContext pcc = APEnvironment.LanguageModelMgr.GetPrecompileContext(_appGuid);

                    FindSubelementsFlags options = 0;

                    // No search flags are set; a null result becomes an empty array, which makes
                    // the outputs empty.
                    var infos = pcc.FindSubelements(Guid.Empty, stAccessPath, options, out bool ignore) ??
                                Array.Empty<IIdentifierInfo>();
                    
                    int nCount = infos.Length;
                    icons = new Icon[nCount];
                    texts = new string[nCount];
                    descriptions = new string[nCount];

                    for (int i = 0; i < infos.Length; i++)
                    {
                        var it = infos[i];
                        icons[i] = IntelliSenseIconService.GetIcon(it);
                        texts[i] = it.Name;
                        descriptions[i] = it.Comment ?? string.Empty;
                    }
                }
            }
            
            private static bool AccessIsTopLevel(string stAccessPath)
            {
                return stAccessPath == null || stAccessPath.Trim().Length == 0 || stAccessPath == ".";
            }

            /// <summary>
            /// Keeps items that are selectable or that contain sub-items, so groups holding entries
            /// still show.
            /// </summary>
            private static IList<IInputAssistantItem> GetSelectable(IEnumerable<IInputAssistantItem> items)
            {
                List<IInputAssistantItem> res = new List<IInputAssistantItem>();

                foreach (IInputAssistantItem item in items)
                    if (item.Selectable || item.GetItems().Length != 0)
                        res.Add(item);

                return res;
            }
        }
    }
}

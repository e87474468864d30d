using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{


	/// <summary>
	/// Static helpers for the trace editor; every member is static, so the class is only a
	/// container and is never instantiated.
	/// </summary>
	internal abstract class Helper
	{
		/// <summary>
		/// Berechnet produktspezifische PacketFlags: Funktioniert nur im ELREVIA-Kontext
		/// </summary>
		public static PacketFlags GetPacketFlags(TraceRec tr)
		{
			// Flags are built from zero, so any flag not set below stays cleared.
			PacketFlags pf = (PacketFlags)0;

			// The TwinCAT flag stands for microsecond timestamps; without it the record is read as
			// milliseconds.
			if(tr.MicroSeconds)
				pf |= PacketFlags.TwinCAT;				// was kind of arbitrarily chosen; holds for 't' timestamps
			else
				pf |= PacketFlags.Milliseconds; // for backward compatibility: see comment above

			if(tr.Autostart)
			{
				pf |= PacketFlags.AutoStart;
			}
			else
				pf &= ~PacketFlags.AutoStart;

			// Trim means a condition made only of whitespace does not set TriggerCondition.
			// Condition must not be null here, or Trim throws.
			if(tr.Condition.Trim() != "")
				pf |= PacketFlags.TriggerCondition;

			return pf;
		}
      
		/// <summary>
		/// The timestamp unit and AutoStart are restored from the flags; TriggerCondition is not
		/// read back, since it follows from the condition text.
		/// </summary>
		public static void SetPropertiesAccordingPacketFlags(ITraceRecord tr)
		{
			tr.bAutostart = (tr.pfPacketFlags & PacketFlags.AutoStart) != 0;
			if((tr.pfPacketFlags & PacketFlags.TwinCAT) != 0)
			{
				tr.bMicroSeconds = true;
			}
			else
			{
				tr.bMicroSeconds = false;
			}
		}

		public static TriggerFlags GetTriggerFlags(TraceRec tr)
		{
			// Without Autostart all trigger flags are dropped and 0 is returned; with it
			// AutoRestart is always added.
			if((tr.TriggerFlags & TriggerFlags.Autostart) == 0)
				return 0;
			else
				return tr.TriggerFlags | TriggerFlags.AutoRestart;
		}

		/// <summary>
		/// Erzeugt den kompilierten Typ (ICompiledType) zum übergebenen Typbezeichner. Als 
		/// Typbezeichner sind alle Standardtypen zulässig; für alles andere wird null 
		/// zurückgegeben.
		/// </summary>
		public static ICompiledType ParseType(string stType)
		{
			// Scanner and parser are shared static instances, so these parse calls are not
			// reentrant and must not run on two threads at once.
			s_scanner.Initialize(stType);
			return s_parser.ParseTypeDeclaration();
		}

		/// <summary>
		/// Parst die Variablenexpression stExpression, gibt sie als (uncompilierter) Ausdruck 
		/// zurück. Wird ein Syntax-Fehler gefunden, wird null zurückgegeben
		/// </summary>
		public static IExpression ParseExpression(string stExpression)
		{
			s_scanner.Initialize(stExpression);
			return s_parser.ParseExpression();
		}

		/// <summary>
		/// Gibt t als ICompiledType zurück
		/// </summary>
		public static ICompiledType CompiledType(IType t)
		{
			// Types that are already compiled are returned as they are; others are rebuilt from
			// their TypeClass name, which can give null.
			ICompiledType ct = t as ICompiledType;
			if(ct != null)
				return ct;
			else
				return CompiledTypeFromClass(t.Class);
		}

		/// <summary>
		/// Liest den Typ tc ein (entspricht der Type-Enum des ITypeHelper)
		/// </summary>
		public static ICompiledType CompiledTypeFromClass(TypeClass tc)
		{
			string stTC;
			switch(tc)
			{
				// These two enum names differ from their type keywords, so they are mapped by
				// hand; every other TypeClass name is parsed as the keyword.
				case TypeClass.Timestamp:
					stTC = "DATE_AND_TIME";
					break;
				case TypeClass.Timeofday:
					stTC = "TIME_OF_DAY";
					break;
				default:
					stTC = tc.ToString();
					break;
			}
			return ParseType(stTC);
		}

		/// <summary>
		/// Liest den Größe des Typs t ein; 0, wenn Fehler auftreten
		/// </summary>
		public static uint GetTypeSize(IType t)
		{
			ICompiledType ct = CompiledType(t);
			// Size is asked with a null argument; a type that cannot be compiled yields 0 rather
			// than an error.
			return ct != null ? (uint)ct.Size(null) : 0;
		}


		/// <summary>
		/// Returns OK only when the expression parses, types without error and resolves to an
		/// address; otherwise ai may be null and exp may be partly set.
		/// </summary>
		public static TraceVarResult GetAddressInfo(Guid gdApp, string stExp,
			out IAddressInfo ai, out IExpression exp)
		{
			exp = null;
			ai = null;

			// Expression gegen den Applicationscope parsen und typisieren
			ICompileUtilities cu = APEnvironment.LanguageModelUtilities.CompileUtils;
			IEnumerable<IMessage> imsgEnum;
			ICompileUtilities7 cu2 = cu as ICompileUtilities7;
			IMessage imsg;
			// The older interface picks the first Error or Fatal message itself; the newer one
			// leaves that choice to GetOnlineVarReferenceRelevantError.
			if(cu2 == null)
			{
				exp = cu.ParseAndTypifyExpression(gdApp, stExp, -1,
																					out imsgEnum);
				imsg = Fun.Find(msg => msg.Severity == Severity.Error ||
																msg.Severity == Severity.Fatal,
												imsgEnum);
			}
			else
			{
				exp = cu2.ParseAndTypifyExpression2(gdApp, stExp, -1,
																					out imsgEnum, true);
				imsg = cu2.GetOnlineVarReferenceRelevantError(imsgEnum);
			}
			if(imsg!=null)
				return TraceVarResult.Error(ETraceVarResult.InvalidExpression, imsg.Text);
			if(exp == null)
				return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "Internal error");

			// Instanzpfad bestimmen
			IAddressInfoCreator aic = cu.CreateAddressInfoCreator();
			// The address is resolved against the path "Device.Application.", which has a trailing
			// dot.
			string stInstPath = GetInstancePath(gdApp);
			string stError;
			ai = aic.GetAddressInfo(stInstPath, exp, out stError);
			if(ai == null)
				return TraceVarResult.Error(ETraceVarResult.InvalidExpression, stError);
			return TraceVarResult.OK();
		}

		/// <summary>
		/// Assumes the application lies under a device; if none is found mosDev is null and the
		/// concatenation throws in release builds.
		/// </summary>
		public static string GetInstancePath(Guid gdApp)
		{
			int projectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
			IMetaObjectStub mosApp = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, gdApp);
			IMetaObjectStub mosDev = GetParentDevice(mosApp);
			Debug.Assert(mosDev != null, "mosDev != null");
			return mosDev.Name+"."+mosApp.Name+".";
		}


		public static IDeviceObject FindDeviceObject(int projectHandle, Guid objectGuid)
		{
			// Versuche, das zugrunde liegende Gerät in den Eltern zu finden
			IMetaObjectStub mosApp = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
			if(mosApp != null)
			{
				Guid gdObj = mosApp.ParentObjectGuid;
				// Walks up the parents until a device object is found; a parent that cannot be
				// read ends the search with null.
				while(gdObj != Guid.Empty)
				{
					IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, gdObj);
					if(mo == null)
						return null;
					IDeviceObject io = mo.Object as IDeviceObject;
					if(io != null)
						return io;
					gdObj = mo.ParentObjectGuid;
				}
			}
			return null;
		}

		/// <summary>
		/// Liefert null, falls kein übergeordnetes Gerät gefunden wird
		/// </summary>
		private static IMetaObjectStub GetParentDevice(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null, "mos != null");
			// Checks the object type on the stub, so the walk does not have to load whole objects.
			while(!typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
			{
				if(mos.ParentObjectGuid == Guid.Empty)
					return null;
				mos = APEnvironment.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle,
					mos.ParentObjectGuid);
			}
			return mos;
		}

		#region CompileMessages
		public static void ClearMessages()
		{
			IMessageCategory imc = TraceMessageCategory.Singleton;
			APEnvironment.MessageStorage.ClearMessages(imc);
		}

		/// <summary>
		/// Fügt die angegebene Fehlermeldung an. Position handelt sich um eine berechnete Position,
		/// die sich nach folgender Logik zusammensetzt:
		/// ip == InputPosition.Var
		///		Pos(ip, iVar)	=> iVar = -1
		///		Pos(ip, iVar, off) => iVar = Index der Variablen
		/// ip != InputPosition.Var
		///		Pos(ip, iVar) ist äquivalent zu Pos(ip)
		///		Pos(ip, iVar, off) ist äquivalent zu Pos(ip) + off
		/// </summary>
		public static void AddMessage(IMetaObject moTrace, string stMsg, long lPosition,
			short nLength, string stAdditionalText, Severity severity)
		{
			IMessageCategory imc = TraceMessageCategory.Singleton;
			string stMsg2 = stMsg + " " + stAdditionalText;
			IMessage im = new TraceMessage(moTrace.ProjectHandle, moTrace.ObjectGuid,
				stMsg2, lPosition, nLength, severity);
			APEnvironment.MessageStorage.AddMessage(imc, im);
		}

		/// <summary>
		/// s.o., ohne Zusatztext und mit Severity.Error
		/// </summary>
		public static void AddError(IMetaObject moTrace, string stMsg, long lPosition,
			short nLength)
		{
			AddMessage(moTrace, stMsg, lPosition, nLength, "", Severity.Error);
		}

		/// <summary>
		/// Gibt die interne Übersetzungsposition zurück. Wird sie an AddMessage gereicht, 
		/// werden die 'Offsets' verwendet, um die tatsächliche Position zu berechnen
		/// </summary>
		public static long Pos(InputPosition ip, int iVar, short sOffset)
		{
			int nIndex = ip == InputPosition.Variable ? iVar + 1 : 0;
			// This assumes (int)ip is below 100, or it overlaps the variable index.
			return (long)sOffset << 32 | 100 * nIndex + (int)ip;
		}

		/// <summary>
		/// s. Pos(ip, iVar, short) mit sOffset = 0
		/// </summary>
		public static long Pos(InputPosition ip, int iVar)
		{
			return Helper.Pos(ip, iVar, 0);
		}

		/// <summary>
		/// s. Pos(ip, iVar, short) mit iVar = -1 und sOffset = 0
		/// </summary>
		public static long Pos(InputPosition ip)
		{
			return Helper.Pos(ip, -1, 0);
		}
		#endregion

		/// <summary>
		/// Holt den Applicationname
		/// </summary>
		public static string GetApplicationName(IMetaObject moTrace)
		{
			IMetaObjectStub mos = APEnvironment.ObjectMgr.GetMetaObjectStub(moTrace.ProjectHandle,
				moTrace.ParentObjectGuid);
			if(mos != null)
				return mos.Name;
			return string.Empty;
		}

		/// <summary>
		/// Ermittelt, ob der Typ vom Programm angezeigt werden kann. LTime/Ltime_of_day 
		/// wird aufgrund fehlender Anzeigemöglichkeit ignoriert
		/// </summary>
		public static bool IsTraceType(TypeClass tc)
		{
			switch(tc)
			{
				case TypeClass.LTimestamp:
				case TypeClass.LTimeofday:
				case TypeClass.Reference:
				case TypeClass.Function:
				case TypeClass.Program:
				case TypeClass.FunctionBlock:
					return false;
				default:
					return true;
			}
		}

		public static ICompileContext4 GetCompileContext(Guid guidApplication)
		{
			return APEnvironment.LanguageModelMgr.GetCompileContext(guidApplication)
				as ICompileContext4;
		}

		/// <summary>
		/// Erzeugt einen globalen Scope zur angegebenen Application; null, falls die Application 
		/// nicht am aktiven Projekt hängt
		/// </summary>
		public static IScope CreateScope(Guid guidApplication)
		{
			ICompileContext4 cc = GetCompileContext(guidApplication);
			return cc != null ? cc.CreateGlobalIScope() : null;
		}

		private static string GetPoolFreeString(string stExpr)
		{
			// Strips the leading "__POOL." in any letter case; 7 is the length of that prefix.
			if(stExpr.ToUpperInvariant().StartsWith("__POOL."))
				return stExpr.Substring(7);
			else
				return stExpr;
		}

		public static IIECExprInfo GetExprInfoPre(Guid gdApp, string stExpr)
		{
			// Gibt es ein __POOL. am Anfang?
			string stExp = GetPoolFreeString(stExpr);
			return APEnvironment.TypeHelper.GetIECExprInfo(stExp, gdApp);
		}

		/// <summary>
		/// Bestimmt, ob der Ausdruck stExp eine Pointer-Dereferenzierung enthält
		/// </summary>
		public static bool ContainsPointerDeref(string stExp)
		{
			return APEnvironment.TypeHelper.ContainsPointerDeref(stExp);
		}

		/// <summary>
		/// Ermittelt die Zahl, die an den Controller unter allen Umständen mitgegeben wird;
		/// Dazu wird die Größe aller Variablen ermittelt und ihr Maximum gebildet; die Teilung der Memory-
		/// einheiten hängt nur von der Maximalgröße ab (siehe TraceRec.DatapairSize), implizit muss also
		/// auch die Gesamtgröße der Trace-Variablen kleiner sein als 2^16.
		/// </summary>
		public static uint GetMaxVarSize(IMetaObject moTrace, ITraceRecord tr)
		{
			// The maximum over all variable sizes, never less than 4. An empty variable list gives
			// 4, and a variable that cannot be resolved counts as 0.
			return Fun.Foldl1(
				Fun.Join<uint>(
					// mindestens 4 Bytes bereitstellen, um WORD-Spezifikation im Controller
					// einzuhalten
					Fun.Tuple<uint>(4),
					Fun.Map(v => GetVarSize(moTrace, v), uint.MinValue, tr.Variables)),
				(uiA, uiB) => Math.Max(uiA, uiB));
		}

		/// <summary>
		/// Liest die Größe einer Variablen ein
		/// </summary>
		public static uint GetVarSize(IMetaObject moTrace, ITraceMgrVariable v)
		{
			ParamLoc pl = ParamLoc.Parse(v.stVariableName);
			if(pl != null)
			{
				var pi = PH.FindParameter(pl);
				// Parameter sizes are given in bits and rounded up to whole bytes, so 9 bits gives
				// 2.
				return pi != null ? ((uint)pi.Element.GetBitSize() + 7) / 8 : 0;
			}
			else
			{
				IIECExprInfo expInfo = GetExprInfoPre(moTrace.ParentObjectGuid, v.stVariableName);
				// Expressions are resolved in the parent of the trace object, which is taken to be
				// the application.
				return expInfo != null ? Helper.GetTypeSize(expInfo.Type) : 0;
			}
		}

		/// <summary>
		/// Gibt true zurück, falls tc einer der Bool-Typen ist
		/// </summary>
		public static bool IsBool(TypeClass tc)
		{
			return tc == TypeClass.Bool ||
				tc == TypeClass.XBool ||
				tc == TypeClass.WBool;
		}

		/// <summary>
		/// Führt einen Typcheck von ctSrc auf ctDest durch
		/// </summary>
		public static bool IsAssignableTo(ICompiledType2 ctSrc, ICompiledType2 ctDest)
		{
			Debug.Assert(ctSrc != null && ctDest != null);
			return ctSrc.IsCompatible(ctDest, null);
		}

		/// <summary>
		/// Gibt einen I18N-zeichen String anhand des Ressource-Keys zurück
		/// </summary>
		internal static string I18N(string st, params object[] args)
		{
			// With no arguments the string is not passed to Format, so braces in the resource text
			// stay literal.
			if(args == null || args.Length == 0)
				return APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), st);
			return string.Format(APEnvironment.Engine.ResourceManager.GetString(typeof(Strings), st),
				args);
		}

		/// <summary>
		/// The field initializers run in textual order: s_scanner must stay above s_parser, which
		/// is created from it.
		/// </summary>
		private static readonly IScanner s_scanner = APEnvironment.LanguageModelMgr.CreateScanner("",
			false, false, false, false);
		private static readonly IParser3 s_parser = APEnvironment.LanguageModelMgr.CreateParser(
			s_scanner) as IParser3;
	} // Helper

  /// <summary>
  /// The type GUID identifies this message category; changing it separates it from messages stored
  /// under the old one.
  /// </summary>
  [TypeGuidAttribute("{05263FAF-C096-4326-BF22-4AF1F5404F54}")]
	public class TraceMessageCategory : IMessageCategory
	{
		public System.Drawing.Icon Icon
		{
			get { return null; }
		}

		public string Text
		{
			get { return "Trace"; }
		}

		public static readonly TraceMessageCategory Singleton = new TraceMessageCategory();
	}

	public class TraceMessage : IMessage
	{
		public TraceMessage(int nProjectHandle, Guid objectGuid,
			string stMessage, long nPosition, short nLength, Severity severity)
		{
			ProjectHandle = nProjectHandle;
			ObjectGuid = objectGuid;
			Text = stMessage;
			Position = nPosition;
			Length = nLength;
			Severity = severity;
		}

		public int ProjectHandle { get; }

		public Guid ObjectGuid { get; }

		public long Position { get; }

		/// <summary>
		/// Always 0; any offset is carried inside Position, in its upper 32 bits (see Pos).
		/// </summary>
		public short PositionOffset
		{
			get { return 0; }
		}

		public short Length { get; }

		public string Text { get; }

		public Severity Severity { get; }
	}

	/// <summary>
	/// Enthält das Ergebnis der Auswertungsroutine zu einer Variable
	/// </summary>
	internal struct TraceVarResult
	{
		/// <summary>
		/// Privater Konstruktor für einen Fehler
		/// </summary>
		private TraceVarResult(ETraceVarResult tvr, string stErrorMsg)
		{
			m_tvr = tvr;	m_stErrorMsg = stErrorMsg;
		}

		/// <summary>
		/// Gibt das Ergebnis vom Typ ETraceVarResult zurück
		/// </summary>
		public ETraceVarResult Result
		{
			get { return m_tvr; }
		}

		/// <summary>
		/// Gibt eine für den Anwender sprechende Fehlermeldung zurück
		/// </summary>
		public string ErrorText
		{
			get
			{
				// An OK result always has empty text, whatever message it holds.
				if(Result == ETraceVarResult.OK)
					return "";
				if(String.IsNullOrEmpty(m_stErrorMsg))
					return GetErrorText(m_tvr);
				else
					return String.Format("{0} ({1})", GetErrorText(m_tvr), m_stErrorMsg);
			}
		}

		/// <summary>
		/// Erzeugt ein TraceVarResult mit einem Fehler
		/// </summary>
		public static TraceVarResult Error(ETraceVarResult tvr, string stErrorMsg)
		{
			// Error results need a non-OK code and a non-null message; an empty message shows only
			// the generic text.
			Debug.Assert(tvr != ETraceVarResult.OK && stErrorMsg != null);
			return new TraceVarResult(tvr, stErrorMsg);
		}

		/// <summary>
		/// Erzeugt ein neues TraceVarResult, das OK ist
		/// </summary>
		public static TraceVarResult OK()
		{
			return new TraceVarResult(ETraceVarResult.OK, "");
		}

		/// <summary>
		/// Transformiert ETraceVarResult-Objekt in eine Fehlermeldung
		/// </summary>
		private static string GetErrorText(ETraceVarResult tvr)
		{
			switch(tvr)
			{
				case ETraceVarResult.OK:
					return "";
				case ETraceVarResult.ParameterNotFound:
					return Strings.Err_ParameterNotFound;
				case ETraceVarResult.InvalidParameter:
					return Strings.Err_InvalidParameter;
				case ETraceVarResult.InvalidParameterType:
					return Strings.Err_InvalidParameterType;
				case ETraceVarResult.MonitoringAttributeMissing:
					return Strings.Err_MonitoringAttributeIsMissing;
				case ETraceVarResult.MonitoringNotSupportedByDevice:
					return Strings.Err_MonitoringNotSupportedByDevice;
				case ETraceVarResult.ComplexBitAccessNotSupported:
					return Strings.Err_ComplexBitAccessNotSupported;
				case ETraceVarResult.InvalidExpression:
				default:
					return Strings.Err_InvalidExpression;
			}
		}
		private readonly ETraceVarResult m_tvr;
		private readonly string m_stErrorMsg;
	} // TraceVarResult

  internal static class TH {
    /// <summary>
    /// Konvertiert den LineType im FPlotinternen Grafikformat in die Graphtypenrepräsentation, die im
    /// Configurationsfile evtl. verwendet wird
    /// </summary>
    public static FPlot.PlotConfig.ELineType CvtToLineType(int nGraphType) {
      // The numbers are FPlot graph-type codes. Each code maps to one line style and, in
      // CvtToPointType, one point style; CvtToGraphType is the inverse for the nine valid pairs.
      switch(nGraphType) {
        case 1:
        case 8:
        case 10:
          return FPlot.PlotConfig.ELineType.Straight;
        case 2:
        case 5:
          return FPlot.PlotConfig.ELineType.Dot;
        case 4:
        case 9:
        case 11:
          return FPlot.PlotConfig.ELineType.Stair;
        // Code 0 is Dot with no points; unknown codes fall back to Straight.
        case 0:
          return FPlot.PlotConfig.ELineType.Dot;
        default:
          return FPlot.PlotConfig.ELineType.Straight;
      }
    }

    /// <summary>
    /// Konvertiert den PointType im FPlotinternen Grafikformat in die Graphtypenrepräsentation, die im
    /// Configurationsfile evtl. verwendet wird
    /// </summary>
    public static FPlot.PlotConfig.EPointType CvtToPointType(int nGraphType) {
      switch(nGraphType) {
        case 1:
        case 4:
        case 5:
          return FPlot.PlotConfig.EPointType.Triangle;
        case 2:
        case 10:
        case 11:
          return FPlot.PlotConfig.EPointType.Square;
        case 0:
        default:
          return FPlot.PlotConfig.EPointType.None;
      }
    }

    /// <summary>
    /// Wandelt ein Tuple aus LineType und PointType in eine Graphrepräsentation um
    /// </summary>
    public static int CvtToGraphType(FPlot.PlotConfig.ELineType lt, FPlot.PlotConfig.EPointType pt) {
      switch(lt) {
        case FPlot.PlotConfig.ELineType.Dot:
          switch(pt) {
            case FPlot.PlotConfig.EPointType.None:
              return 0;
            case FPlot.PlotConfig.EPointType.Triangle:
              return 5;
            case FPlot.PlotConfig.EPointType.Square:
              return 2;
          }
          Debug.Fail("Internal error");
          return 0;
        case FPlot.PlotConfig.ELineType.Straight:
          switch(pt) {
            case FPlot.PlotConfig.EPointType.None:
              return 8;
            case FPlot.PlotConfig.EPointType.Triangle:
              return 1;
            case FPlot.PlotConfig.EPointType.Square:
              return 10;
          }
          Debug.Fail("Internal error");
          return 0;
        case FPlot.PlotConfig.ELineType.Stair:
          switch(pt) {
            case FPlot.PlotConfig.EPointType.None:
              return 9;
            case FPlot.PlotConfig.EPointType.Triangle:
              return 4;
            case FPlot.PlotConfig.EPointType.Square:
              return 11;
          }
          Debug.Fail("Internal error");
          return 0;
      }
      Debug.Fail("Internal error");
      return 0;
    }

    /// <summary>
    /// Führt a außerhalb des aktuellen Threads durch (sinnvoll z.B. für den OnAppStateChanged-Handler
    /// von der VWin32-Klasse im WindowsCP
    /// </summary>
    public static void ExecuteDelayed(Action a) {
      // A WinForms timer runs its Tick on the UI message loop, so the action runs there after the
      // current handler returns. Stopping it first makes it run only once. The timer is not
      // disposed here.
      System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
      t.Interval = 1;
      t.Tick += (o,args) => {
        t.Stop();
        a();
      };
      t.Start();
    }

    /// <summary>
    /// Ermittelt, ob variable zu diagram gehört
    /// 
    /// true, falls es mindestens eine Variable in diagram gibt, deren Guid mit der Guid von variable
    /// übereinstimmt
    /// </summary>
    public static bool UsesVariable(this ITraceDiagram diagram, ITraceVariable3 variable)
    {
      if(diagram == null || variable == null)
        return false;

      // Counts every match; true as soon as at least one variable refers to this guid.
      var traceDiagramVariablesCount = diagram.Variables
        .Where(traceDiagramVariable => traceDiagramVariable.RelatedVariableIdentification == variable.guid)
        .Count();
      return 0 < traceDiagramVariablesCount;
    }

    /// <summary>
    /// Ermittelt zu diagram das gleiche ITraceDiagram in traceRecord
    /// 
    /// null, falls kein passendes ITraceDiagram gefunden wurde
    /// </summary>
    public static ITraceDiagram FindDiagram(this ITraceRecord6 traceRecord, ITraceDiagram diagram) {
      // Matches with Equals, not by reference; the first match is returned.
      var matchingDiagrams = traceRecord.Diagrams
        .Where(traceDiagram => traceDiagram.Equals(diagram))
        .ToArray();

      if(matchingDiagrams.Length == 0)
        return null;
      return matchingDiagrams[0];
    }
  }
}

/*
 * Declares the public contract of a trace editor. On top of the editor, view, printing and
 * controller interfaces it inherits, it exposes the trace record, settings and manager, plus
 * cursor management, stretch and compress, loading and export, device-trace actions, diagram
 * selection and configuration entry points. It holds no behavior of its own, so callers depend on
 * whichever class implements it.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.Core.Printing;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Project;
using System;

namespace PELTELOR.ElreVia.Trace
{
	public interface ITraceEditor : IEditor, IEditorView, IView, IPrintableEx, ITraceEditorController
	{
		IMetaObject MetaObject{ get; }

		bool IsDeviceTrace();
		bool ViewSettingsEqualToConfig();
		bool HasData();

		bool CanStretch();
		bool CanCompress();

		Guid DeviceGuid{ get; }

		void Stretch();

		void Compress();

		int GetNumFCursors();

		System.Collections.Generic.IList<FCursor> FCursors{ get; }

		void AddFCursor();
	
		void RemoveFCursors();

		TraceManager Manager{ get; }

		/// <summary>
		/// Failure is reported by the return value, with the message given through stErrMsg.
		/// </summary>
		bool LoadTrace(string stFileName, out string stErrMsg);

		void ExportSymbolicTraceConfig(string stFileName);

		/// <summary>
		/// Readable and writable, and typed by the nested EMode enum of Plotter.
		/// </summary>
		Plotter.EMode InteractionMode{ get; set; }
		
		TraceRec Record{ get; }

		ITraceSettings TraceSettings { get; }
		
		void ResetTrace();

		void ResetViewSettings();
	
		void UploadTrace();

		void UploadToDeviceTrace(TraceRec tr);

		string ApplicationPrefix { get; }

		string GetCursorTimeString();

		string MousePositionString { get; }

		TraceSignal GetSelectedSignal();

		int GetSelectedDiagramIndex();
		string GetTriggerText();
		DateTime GetTriggerStartTime();

		string GetFCursorValue(ITraceVariable tv);
		EAxisScaleMode YAxisScaleMode { get; }
		void ToggleAutoFitMode();

		void AddVariable(ITraceDiagram diagram);

		/// <summary>
		/// The diagram is optional and defaults to null, so callers may pass only the edit action.
		/// </summary>
		void OpenConfiguration(EditAction ea, PELTELOR.ElreVia.TraceObject.ITraceDiagram diagram = null);

		void SharedConnectDeviceTrace();

		void Statistics();

		void MakeModifiable();

		void ConfigChanged();

		/// <summary>Toggle horizontal auto scrolling</summary>
		void ToggleHorizontalAutoScrolling();

		/// <summary>Whether horizontal auto scrolling is active</summary>
		bool HorizontalAutoScrollingActive { get; }

		void CursorSnapBehaviourChanged();

		PELTELOR.ElreVia.TraceObject.ITraceDiagram SelectedDiagram { get; }
	}
}

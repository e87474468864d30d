// Stand-in for the host IDE's trace editor contracts: not the real one. It holds only the members the Trace
// plug-in calls. The plug-in implements these contracts; other host parts use them.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.TraceEditor
{
	/// <summary>The commands of the trace editor that an embedding owner can show or hide.</summary>
	public enum ETraceEditorCommand
	{
		AddCursor,
		AddFCursor = AddCursor,
		AddDiagram,
		AddPlotter,
		AddTrace,
		AddTraceToDiagram,
		AssignTypes,
		AutoFit,
		ToggleAutoFit = AutoFit,
		CompressTrace,
		Configure,
		ConfigureDiagram,
		Copy,
		OpenWindow,
		RemoveAllSignals,
		RemovePlotter,
		RemoveSignal,
		RemoveTrace,
		ResetView,
		StretchTrace,
		ToggleUnit,
		TraceStatistics,
		ZoomToSelectionAll,
		ZoomToSelectionHorizontal,
		ZoomToSelectionVertical
	}

	/// <summary>Online control of a trace editor.</summary>
	public interface ITraceEditorController
	{
		bool IsOnline();

		bool IsLoggedIn();

		bool IsRunning();

		bool CanStart { get; }

		void Start();

		bool CanStop { get; }

		void Stop();

		bool CanDownloadTrace { get; }

		void DownloadTrace();

		bool CanSaveTrace { get; }

		void SaveTrace(string stFileName);

		/// <summary>The names of the traces (packets) on the device.</summary>
		IList<string> GetOnlineTraces();
	}

	/// <summary>A trace editor that another editor shows inside its own view.</summary>
	public interface IEmbeddableTraceEditor
	{
		void SetObject(int nProjectHandle, Guid objectGuid);

		/// <summary>Reloads the object; the previous record is invalid afterwards.</summary>
		void Reload();

		/// <summary>Loads the device trace of that name; null when it cannot be loaded.</summary>
		ITraceRecord6 LoadDeviceTrace(string stTraceName);

		void ConfigChanged();

		void ResetViewSettings();

		void Start();

		void HideCommand(ETraceEditorCommand eCommand);
	}

	/// <summary>A view that embeds an IEmbeddableTraceEditor.</summary>
	public interface IEmbeddableTraceEditorOwner
	{
		IEmbeddableTraceEditor EmbeddableTraceEditor { get; }

		bool IsEmbeddableTraceEditorInFront { get; }

		bool IsCommandVisible(ETraceEditorCommand eCommand);
	}

	public interface ITraceVariableColorPalette
	{
		/// <summary>A graph color as ARGB value.</summary>
		int GetRandomColor();
	}
}

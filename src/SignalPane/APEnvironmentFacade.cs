/*
 * Desktop helpers for the trace signal pane: a replaceable facade that finds an object's
 * application in the primary project, a clipboard helper that serializes signals and diagrams to a
 * byte array, and scaling of stored column widths to the view width. The clipboard helper keeps
 * the last copied signals in memory under a fresh guid that is also serialized. Paste compares the
 * two guids to decide whether to return those in-memory signals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Trace.Obsolete.TableModel;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
	public static class APEnvironmentFacade
	{
		private static IAPEnvironmentFacade _facade;

		/// <summary>
		/// Created lazily on first read unless another implementation was assigned before.
		/// </summary>
		public static IAPEnvironmentFacade Instance { get => _facade ?? (_facade = new APEnvironmentFacadeDesktop()); set => _facade = value; }
	}

	public class APEnvironmentFacadeDesktop : IAPEnvironmentFacade
	{
		public string GetAppPrefix(Guid anyObjectInApp)
		{
			var hProject = APEnvironment.Engine.Projects.PrimaryProject.Handle;
			var metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(hProject, anyObjectInApp);
			var mosParent = APEnvironment.ObjectMgr.GetMetaObjectStub(hProject, metaObjectStub.ParentObjectGuid);
			// Walks up from the parent to the topmost ancestor, whose parent guid is empty. For an
			// object under App, itself under the root Device, the result is Device.App.; if the
			// parent is already the root, its name appears twice.
			var mosParentReverseIter = mosParent;
			while (mosParentReverseIter.ParentObjectGuid != Guid.Empty)
			{
				mosParentReverseIter = APEnvironment.ObjectMgr.GetMetaObjectStub(hProject, mosParentReverseIter.ParentObjectGuid);
			}
			return $"{mosParentReverseIter.Name}.{mosParent.Name}.";
		}

		public Guid GetAppOf(Guid gdTrace)
		{
			int hProject = APEnvironment.Engine.Projects.PrimaryProject.Handle;
			var mos = APEnvironment.ObjectMgr.GetObjectToRead(hProject, gdTrace);
			// The application is taken to be the trace object's direct parent.
			return mos.ParentObjectGuid;
		}
	}

	class CopyPasteHelper : ICopyPasteHelper
	{
		private delegate void CopyDelegate(TraceClipboardData data);

		/// <summary>
		/// Shared state of copy and paste: replaced on each copy, read by Paste and
		/// GetAdditionalClipboardDataForDiagramNode, and reset by Paste when a pasted diagram came
		/// from elsewhere.
		/// </summary>
		private AdditionalClipboardData m_additionalClipboardData;

		public void Copy(ISignalNode node)
		{
			Copy(traceClipboardData =>
			{
				traceClipboardData.AddPayload(node.Signal.Variable);
				// Keeps the full signal object, which Paste returns in place of the serialized
				// variable when the guids match.
				m_additionalClipboardData.Data.Add(node.Signal);
            });
		}

		public void Copy(DiagramNode node)
		{
			Copy(traceClipboardData =>
			{
				traceClipboardData.AddPayload(node.Diag.Diagram);
				foreach (var sn in node.Children.OfType<ISignalNode>())
				{
					m_additionalClipboardData.Data.Add(sn.Signal);
				}
			});
		}

		/// <summary>
		/// Shared body of both public Copy methods. It creates a new archive and companion data
		/// under one guid, lets the delegate fill both, saves the archive and puts its bytes on the
		/// clipboard. Failures go to the message service instead of being thrown.
		/// </summary>
		private void Copy(CopyDelegate copyDelegate)
		{
			try
			{
				var memstr = new MemoryStream();
				var archiveWriter = APEnvironment.CreateBinaryArchiveWriter();
				System.Diagnostics.Debug.Assert(archiveWriter != null);
				archiveWriter.Initialize(memstr, Encoding.Unicode);

				var traceClipboardData = new TraceClipboardData();
				m_additionalClipboardData = new AdditionalClipboardData();

				var dataGuid = Guid.NewGuid();
				traceClipboardData.AddDataGuid(dataGuid);
				m_additionalClipboardData.DataGuid = dataGuid;

				copyDelegate(traceClipboardData);

				archiveWriter.Save(traceClipboardData);
				memstr.Close();

				// GetBuffer can return more bytes than were written, because the buffer may be
				// larger than the data. The data object keeps the byte array under its type's
				// format, which CanPaste and Paste look for.
				Clipboard.SetDataObject(new DataObject(memstr.GetBuffer()));
			}
			catch (Exception e)
			{
				APEnvironment.Engine.MessageService.Error(e.Message);
			}
		}

		public object Paste()
		{
			try
			{
				IDataObject data = Clipboard.GetDataObject();

				if (data != null && data.GetDataPresent(typeof(Byte[])))
				{
					var ms = new MemoryStream((Byte[])data.GetData(typeof(Byte[])));
					var archiveReader = APEnvironment.CreateBinaryArchiveReader();
					System.Diagnostics.Debug.Assert(archiveReader != null);
					archiveReader.Initialize(ms);

					var traceClipboardData = archiveReader.Load() as TraceClipboardData;
					if (traceClipboardData == null)
					{
						return null;
					}

					var payload = traceClipboardData.GetPayload();

					var variable = payload as ITraceVariable3;
					if (variable != null)
					{
						var guid = traceClipboardData.GetDataGuid();
						// A matching guid means this instance made the copy, so the first
						// in-memory signal is returned instead of the bare variable. Callers can
						// therefore get a TraceSignal, an ITraceVariable3, an ITraceDiagram or
						// null.
						if (m_additionalClipboardData != null && guid == m_additionalClipboardData.DataGuid)
						{
							return m_additionalClipboardData.Data[0];
						}
						return variable;
					}

					var diagram = payload as ITraceDiagram;
					if (diagram != null)
					{
						// The in-memory signals go with the diagram only when the clipboard holds
						// this instance's copy; otherwise the diagram comes without them.
						if (m_additionalClipboardData == null || traceClipboardData.GetDataGuid() != m_additionalClipboardData.DataGuid)
							m_additionalClipboardData = new AdditionalClipboardData();
						return diagram;
					}
				}
			}
			catch
			{
			}

			// Reached for empty or foreign clipboard data and for any exception while reading it.
			return null;
		}

		public List<TraceSignal> GetAdditionalClipboardDataForDiagramNode()
		{
			// Returns a copy of the list, or null before the first copy.
			return m_additionalClipboardData?.Data.ToList();
		}

		public bool CanPaste
		{
			get
			{
				try
				{
					IDataObject idataObj = Clipboard.GetDataObject();
					// Only checks that a byte array is present, not that it deserializes, so Paste
					// can still return null.
					return (idataObj != null && idataObj.GetDataPresent(typeof(Byte[])));
				}
				catch
				{
					return false;
				}
			}
		}

		private class AdditionalClipboardData
		{
			public AdditionalClipboardData()
			{
				Data = new List<TraceSignal>();
			}

			public Guid DataGuid { get; set; }

			public List<TraceSignal> Data { get; set; }
		}
	}

	/// <summary>
	/// Helper class for fitting stored column widths to the window size 
	/// </summary>
	internal static class StoredColumnWidthsAdjuster
	{
		private const int CountColumnsWith1Cursor = 2; // Signalname + Value
		private const int CountColumnsWith2CursorsAndDelta = 4; // Signalname + Value1/2/Delta

		/// <summary>
		/// Lower bound for every scaled width, applied even when it makes the sum exceed the view
		/// width.
		/// </summary>
		private const int MinColumnWidth = 70; 

		
		/// <param name="gdTrace">The guid of the trace object</param>
		/// <param name="iTreeTableViewWidth">The width of the TreeView control displaying the trace</param>
		internal static void AdjustStoredColumnWidthsToCurrentWidth(Guid gdTrace, int iTreeTableViewWidth)
		{
			if (iTreeTableViewWidth == 0)
			{
				return; // Better keep stored widths in case the window is hidden on minimizing this application
			}

			AdjustStoredColumnWidthsToCurrentWidth(gdTrace, iTreeTableViewWidth, CountColumnsWith1Cursor);
			AdjustStoredColumnWidthsToCurrentWidth(gdTrace, iTreeTableViewWidth, CountColumnsWith2CursorsAndDelta);
		}

		/// <summary>
		/// Offline and online widths are scaled independently; a set whose stored widths sum to
		/// zero is skipped, which avoids dividing by zero.
		/// </summary>
		private static void AdjustStoredColumnWidthsToCurrentWidth(Guid gdTrace, int iTreeTableViewWidth, int iColCount)
		{
			int iSummedColWidth = 0;
			int iSummedColWidthOnline = 0;
			for (int i = 0; i < iColCount; i++)
			{
				iSummedColWidth += UserProjectOptions.GetColumnWidthOfSet(gdTrace, i, iColCount, false);
				iSummedColWidthOnline += UserProjectOptions.GetColumnWidthOfSet(gdTrace, i, iColCount, true);
			}
			if (iSummedColWidth != 0)
			{
				AdjustStoredColumnWidthsWithFactor(gdTrace, (double) iTreeTableViewWidth / iSummedColWidth, iColCount, false);
			}
			if (iSummedColWidthOnline != 0)
			{
				AdjustStoredColumnWidthsWithFactor(gdTrace, (double) iTreeTableViewWidth / iSummedColWidthOnline, iColCount, true);
			}
		}

		private static void AdjustStoredColumnWidthsWithFactor(Guid gdTrace, double dFactor, int iColCount, bool bIsOnline)
		{
			for (int i = 0; i < iColCount; i++)
			{
				int iSummedColWidth = UserProjectOptions.GetColumnWidthOfSet(gdTrace, i, iColCount, bIsOnline);
				// Truncates toward zero before clamping: widths 100 and 300 in a 200 pixel view
				// give factor 0.5, so 50 becomes 70 and 150 stays.
				iSummedColWidth = (int) (dFactor*iSummedColWidth);
				iSummedColWidth = Math.Max(iSummedColWidth, MinColumnWidth);
				UserProjectOptions.SetColumnWidthOfSet(gdTrace, i, iColCount, iSummedColWidth, bIsOnline);
			}
		}
	}
}

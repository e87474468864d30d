/*
 * Toggle command that flips the user option for snapping trace cursors to values and makes every
 * open trace editor pick up the change. It is shown only when CursorSnapHandlingFactory reports
 * the snap behaviour as configurable, and its checked state mirrors the option.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace
{
	[TypeGuid("{F9ACE0FC-064E-4BE6-AFE6-1D1720EDF388}")]
	internal sealed class SnapCursorsCommand : TraceBaseCommand, IToggleCommand
	{
		public SnapCursorsCommand()
		: base(Strings.SnapCursorsToValues, Strings.SnapCursorsToValues, 0, null, null)
		{
		}

		private IEnumerable<ITraceEditor> AllTraces
		{
			get
			{
				// A missing frame yields no views, so the enumeration ends empty.
				var views = APEnvironment.Engine.Frame?.GetViews();
				if (views != null)
				{
					foreach (var view in views)
					{
						ITraceEditor traceEditor = view as ITraceEditor;
						if (traceEditor != null)
						{
							yield return traceEditor;
						}
						// A view that is itself a trace editor and also owns an embedded editor in
						// front yields both.
						if (view is IEmbeddableTraceEditorOwner embeddableTraceEditorOwner && embeddableTraceEditorOwner.IsEmbeddableTraceEditorInFront)
						{
							traceEditor = embeddableTraceEditorOwner.EmbeddableTraceEditor as ITraceEditor;
							if (traceEditor != null)
							{
								yield return traceEditor;
							}
						}
					}
				}
			}
		}

		public bool Enabled
		{
			get
			{
				return true;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			if (!CursorSnapHandlingFactory.Instance.CursorSnapBehaviourConfigurable)
			{
				return false;
			}
			return CH.TraceInFrontOrActiveForContextMenu(bContextMenu) || CH.IsVisibleForEmbeddableTraceEditorOwnerInFront(bContextMenu, ETraceEditorCommand.OpenWindow);
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			// Cursors are removed while the old option is still set. Editors are told of the
			// change only after the flip, and AllTraces is enumerated anew for each loop.
			foreach (var trace in AllTraces)
			{
				trace.RemoveFCursors();
			}
			UserOptions.SnapCursorsToValues = !UserOptions.SnapCursorsToValues;
			foreach (var trace in AllTraces)
			{
				trace.CursorSnapBehaviourChanged();
			}
		}

		public bool RadioCheck
		{
			get { return false; }
		}

		public bool Checked
		{
			get
			{
				return UserOptions.SnapCursorsToValues;
			}
		}
	}
}

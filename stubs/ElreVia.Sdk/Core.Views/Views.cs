// Stand-in for the host IDE's view contracts: not the real one. It holds only the members the Trace
// plug-in calls, and those its classes implement for the host.
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Views
{
	public interface IView
	{
		Control Control { get; }
	}

	public interface IEditor
	{
		/// <summary>The host hands the editor the object to edit.</summary>
		void SetObject(int nProjectHandle, Guid objectGuid);

		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		/// <summary>The edited object, taken for modification; null when it cannot be modified.</summary>
		IMetaObject GetObjectToModify();
	}

	public interface IEditorView : IView
	{
		/// <summary>Shows the place of a message: its position and length in the edited object.</summary>
		void Select(long lPosition, int nLength);
	}

	public interface IEditorFactory
	{
		bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes);

		IEditor Create();
	}

	/// <summary>How the host lists an editor view factory.</summary>
	public interface IEditorViewFactory
	{
		string Name { get; }

		string Description { get; }

		Icon LargeIcon { get; }

		Icon SmallIcon { get; }
	}

	public interface IModelessEditorViewFactory : IEditorFactory, IEditorViewFactory
	{
		new IEditorView Create();
	}

	/// <summary>A field of the main window's status bar.</summary>
	public interface IStatusField
	{
		int Width { get; }

		/// <summary>Executed on double click; null for the default action.</summary>
		ICommand DoubleClickCommand { get; }

		Color BackColor { get; }

		Color ForeColor { get; }

		bool Visible { get; }
	}

	public interface ITextStatusField : IStatusField
	{
		string Text { get; }
	}

	/// <summary>Decides whether the command with this type guid is shown in a context menu.</summary>
	public delegate bool ContextMenuFilterCallback(Guid commandTypeGuid);

	/// <summary>The main window.</summary>
	public interface IFrame
	{
		/// <summary>The view that has the focus (any view, not only editors); null if none.</summary>
		IView ActiveView { get; }

		/// <summary>The editor view on top of the document area; null if none.</summary>
		IEditorView EditorViewInFront { get; }

		IView[] GetViews();

		/// <summary>
		/// Shows the context menu with the given id (Guid.Empty: the standard one) at the point in
		/// the control's coordinates; filter hides the commands for which it returns false.
		/// </summary>
		void DisplayContextMenu(Guid menuGuid, object context, ContextMenuFilterCallback filter, Control control, Point point);

		/// <summary>The icon of the object's type; null when there is none.</summary>
		Icon GetIconForObject(IMetaObjectStub metaObjectStub, bool bLarge);
	}

	public interface IFrame13 : IFrame
	{
		/// <summary>Null when the frame has no editor decorations.</summary>
		IEditorViewDecorationHandler EditorViewDecorationHandler { get; }
	}

	/// <summary>Info panels shown above an editor view, each identified by a key object.</summary>
	public interface IEditorViewDecorationHandler
	{
		bool ExistsInfoPanel(IEditorView view, object key);

		void RemoveInfoPanel(IEditorView view, object key);

		/// <summary>clickHandler may be null.</summary>
		void AddInfoPanel(IEditorView view, string stText, Severity severity, EventHandler clickHandler, object key);
	}
}

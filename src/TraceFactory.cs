using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Trace;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// The type GUID identifies this factory and must stay unchanged.
	/// </summary>
	[TypeGuid("{591287C5-97F7-4387-8FB8-40F36EFD07CC}")]
	public class TraceFactory :
		IModelessEditorViewFactory
	{
		#region IEditorFactory Members

		/// <summary>
		/// Teste, ob der angegebene Objekttyp editiert werden kann.
		/// </summary>
		/// <param name="objectType">Der zu testende Objekttyp.</param>
		/// <param name="embeddedObjectTypes">The types of objects embedded in the object.</param>
		/// <returns><c>true</c>, wenn der Objekttyp von diesem Editor editiert werden kann.</returns>
		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			// Any type implementing ITraceObject is accepted, derived types included; the embedded
			// object types are ignored.
			return typeof(ITraceObject).IsAssignableFrom(objectType);
		}

		/// <summary>
		/// Erzeugt einen Editor.
		/// </summary>
		/// <returns>Der erzeugte Editor.</returns>
		IEditor IEditorFactory.Create()
		{
			return Create();
		}

		#endregion

		#region IModelessEditorViewFactory Members

		/// <summary>
		/// Both explicit interface Create methods return the same new TraceEditor, so each call
		/// gives a separate editor instance.
		/// </summary>
		IEditorView IModelessEditorViewFactory.Create()
		{
			return Create();
		}

		internal TraceEditor Create()
		{
			return new TraceEditor();
		}

		#endregion

		#region IEditorViewFactory Members

		///<inheritdoc />
		public string Description
		{
			get { return Strings.TraceDescription; }
		}

		///<inheritdoc />
		public string Name
		{
			get { return Strings.Trace; }
		}

		///<inheritdoc />
		public Icon LargeIcon
		{
			// The icon is read from a resource embedded in this assembly, found by its full
			// resource name on each access.
			get { return ((IEngine)APEnvironment.Engine).ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Trace.Resources.TraceLarge.ico"); }
		}

		///<inheritdoc />
		public Icon SmallIcon
		{
			get { return ((IEngine)APEnvironment.Engine).ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Trace.Resources.TraceSmall.ico"); }
		}

		#endregion
	}
}

// Stand-in for the host IDE's engine: not the real one. It holds only the members the Trace
// plug-in calls, and what the host start sets.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using PELTELOR.ElreVia.Core.Project;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Core.Engine
{
	/// <summary>
	/// The engine of the stand-in host. Create it on the UI thread once the WinForms
	/// synchronization context is installed (e.g. after the main form was created):
	/// InvokeInPrimaryThread runs delegates through the context current at construction.
	/// </summary>
	public class Engine : IEngine9
	{
		private readonly SynchronizationContext _primaryContext;
		private readonly int _nPrimaryThreadId;
		private int _nLengthyOperations;

		/// <param name="objectManager">Holds the projects of the project manager.</param>
		/// <param name="commandLineArgs">The command line arguments (without the program path).</param>
		public Engine(ObjectManager.ObjectManager objectManager, string[] commandLineArgs)
		{
			if (objectManager == null)
			{
				throw new ArgumentNullException(nameof(objectManager));
			}
			SynchronizationContext context = SynchronizationContext.Current;
			// The plain base context posts to the thread pool, not to a UI thread.
			_primaryContext = context != null && context.GetType() != typeof(SynchronizationContext) ? context : null;
			_nPrimaryThreadId = Thread.CurrentThread.ManagedThreadId;
			Projects = new ProjectManager(objectManager);
			CommandLineManager = new CommandLineManager(commandLineArgs);
		}

		public ProjectManager Projects { get; }

		IProjectManager IEngine9.Projects => Projects;

		/// <summary>The main window; null until the host start sets it.</summary>
		public IFrame Frame { get; set; }

		public EditorManager EditorManager { get; } = new EditorManager();

		IEditorManager IEngine9.EditorManager => EditorManager;

		public ICommandLineManager CommandLineManager { get; }

		/// <summary>Set to null for "no OEM customization installed".</summary>
		public OEMCustomization OEMCustomization { get; set; } = new OEMCustomization();

		IOEMCustomization IEngine3.OEMCustomization => OEMCustomization;

		public IResourceManager ResourceManager { get; } = new ResourceManager();

		public IMessageService MessageService { get; set; } = new MessageService();

		/// <summary>The number of lengthy operations started and not yet finished.</summary>
		public int LengthyOperationCount => Volatile.Read(ref _nLengthyOperations);

		/// <summary>Raised (on the thread that started or finished one) when LengthyOperationCount changes.</summary>
		public event EventHandler LengthyOperationsChanged;

		public IProgressCallback StartLengthyOperation()
		{
			Interlocked.Increment(ref _nLengthyOperations);
			LengthyOperationsChanged?.Invoke(this, EventArgs.Empty);
			return new ProgressCallback(() =>
			{
				Interlocked.Decrement(ref _nLengthyOperations);
				LengthyOperationsChanged?.Invoke(this, EventArgs.Empty);
			});
		}

		public object InvokeInPrimaryThread(Delegate method, object[] args, bool bAsync)
		{
			if (method == null)
			{
				throw new ArgumentNullException(nameof(method));
			}
			if (_primaryContext == null || (!bAsync && Thread.CurrentThread.ManagedThreadId == _nPrimaryThreadId))
			{
				object result = Invoke(method, args);
				return bAsync ? null : result;
			}
			if (bAsync)
			{
				_primaryContext.Post(state => Invoke(method, args), null);
				return null;
			}
			object value = null;
			ExceptionDispatchInfo error = null;
			_primaryContext.Send(state =>
			{
				try
				{
					value = Invoke(method, args);
				}
				catch (Exception ex)
				{
					error = ExceptionDispatchInfo.Capture(ex);
				}
			}, null);
			error?.Throw();
			return value;
		}

		/// <summary>Calls the delegate; an exception it throws comes out unwrapped.</summary>
		private static object Invoke(Delegate method, object[] args)
		{
			try
			{
				return method.DynamicInvoke(args);
			}
			catch (TargetInvocationException ex) when (ex.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}
	}
}

// Stand-in for the host IDE's start-up: not the real one. It builds the host's services over one
// sample project, registers them with the component model and finds the plug-in's parts (editor
// factories, commands, status fields, task configuration extensions) by their interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TraceObject;
using AppObject = PELTELOR.ElreVia.ApplicationObject.ApplicationObject;
using DeviceObj = PELTELOR.ElreVia.DeviceObject.DeviceObject;
using ObjMgr = PELTELOR.ElreVia.ObjectManager.ObjectManager;

namespace PELTELOR.ElreVia.Ide
{
	/// <summary>
	/// The host's services and the sample project: a device with one application, its task
	/// configuration, a few global variables and one trace object tracing two of them.
	/// </summary>
	public sealed class Host : IDisposable
	{
		public const string PLUGIN_ASSEMBLY = "PELTELOR.ElreVia.Trace";

		public Host(string[] args)
		{
			ObjectManager = new ObjMgr();
			Engine = new Core.Engine.Engine(ObjectManager, args);
			MessageService = new MessageServiceWithKeys();
			Engine.MessageService = MessageService;
			MessageStorage = new Core.Messages.MessageStorage();
			TargetSettings = new TargetSettingsManager();
			OnlineManager = new OnlineManager();

			Register<IObjectManager>(ObjectManager);
			Register<IEngine9>(Engine);
			Register<IMessageServiceWithKeys>(MessageService);
			Register<IMessageStorage>(MessageStorage);
			Register<IOptionStorage>(new OptionStorage());
			Register<ITargetSettingsManager>(TargetSettings);
			Register<IObjectManagerUtilities3>(new ObjectManagerUtilities.ObjectManagerUtilities(ObjectManager));
			Register<ILibraryLoader6>(new LibraryLoader(ObjectManager));
			Register<IOnlineUIServices5>(new OnlineUIServices());
			Register<ICompilerVersionManager7>(new CompilerVersionManager());
			Register<IOnlineManager2>(OnlineManager);
			Register<IDeviceTraceManagerFactory>(new DeviceTraceManagerFactory());
			Register<InputAssistant.IInputAssistantCategory2>(new InputAssistant.ParameterInputAssistantCategory());

			BuildSampleProject();
			Plugin = Assembly.Load(PLUGIN_ASSEMBLY);
		}

		static void Register<T>(T instance)
		{
			ComponentModel.Singleton.RegisterInstance(instance);
		}

		public ObjMgr ObjectManager { get; }
		public Core.Engine.Engine Engine { get; }
		public MessageServiceWithKeys MessageService { get; }
		public Core.Messages.MessageStorage MessageStorage { get; }
		public TargetSettingsManager TargetSettings { get; }
		public OnlineManager OnlineManager { get; }
		public Assembly Plugin { get; }

		public int ProjectHandle { get; private set; }
		public Guid DeviceGuid { get; } = Guid.NewGuid();
		public Guid ApplicationGuid { get; } = Guid.NewGuid();
		public Guid TaskConfigGuid { get; } = Guid.NewGuid();
		public Guid TraceGuid { get; } = Guid.NewGuid();
		public OnlineDevice OnlineDevice { get; private set; }
		public SimulatedController Controller { get; private set; }

		void BuildSampleProject()
		{
			ProjectHandle = ObjectManager.CreateProject("Sample");
			Engine.Projects.PrimaryProject = Engine.Projects.GetProjectByHandle(ProjectHandle);

			var deviceId = new DeviceIdentification(4096, "0000 0001", "3.5.16.0");
			var device = new DeviceObj
			{
				DeviceIdentification = deviceId,
				DeviceParameterSet = new ParameterSet(0x1000, 0,
					new Parameter(1001, "CycleCounter", "Cycle counter", "UDINT", 32),
					new Parameter(1002, "Temperature", "Temperature", "REAL", 32))
			};
			var settings = new Core.TargetSettings.TargetSettings();
			settings.SetValue("trace", "tracemanager", "true");
			settings.SetValue("trace", "systemtasks", "");
			settings.SetValue("runtime_identification", "version", "3.5.16.0");
			TargetSettings.Settings.Add(deviceId, settings);

			var app = new AppObject();
			app.Enums.Add(new EnumDeclaration("E_State", new KeyValuePair<string, long>("Idle", 0),
				new KeyValuePair<string, long>("Running", 1), new KeyValuePair<string, long>("Error", 2)));
			app.GlobalVariables.Add(new VariableDeclaration("bRunning", "BOOL", "FALSE", "Machine is running"));
			app.GlobalVariables.Add(new VariableDeclaration("iCounter", "INT", "0", "Cycle counter"));
			app.GlobalVariables.Add(new VariableDeclaration("rSine", "REAL", "0.0", "Sine wave"));
			app.GlobalVariables.Add(new VariableDeclaration("eState", "E_State", "Idle", "Machine state"));

			var taskConfig = new TaskConfigObject { UseTaskGroups = true };
			var mainTask = new TaskObject { Interval = TimeSpan.FromMilliseconds(10) };
			var fastTask = new TaskObject { Interval = TimeSpan.FromMilliseconds(2) };

			ObjectManager.AddObject(ProjectHandle, Guid.Empty, DeviceGuid, device, "Device", -1);
			ObjectManager.AddObject(ProjectHandle, DeviceGuid, ApplicationGuid, app, "Application", -1);
			ObjectManager.AddObject(ProjectHandle, ApplicationGuid, TaskConfigGuid, taskConfig, "Task Configuration", -1);
			ObjectManager.AddObject(ProjectHandle, TaskConfigGuid, Guid.NewGuid(), mainTask, "MainTask", -1);
			ObjectManager.AddObject(ProjectHandle, TaskConfigGuid, Guid.NewGuid(), fastTask, "FastTask", -1);
			ObjectManager.AddObject(ProjectHandle, ApplicationGuid, TraceGuid, CreateSampleTrace("Trace"), "Trace", -1);
			((IProject3)Engine.Projects.PrimaryProject).SetDirty(false);

			Controller = new SimulatedController(app, new[] { mainTask, fastTask }, device);
			OnlineDevice = OnlineManager.AddDevice(DeviceGuid, Controller);
		}

		/// <summary>
		/// A trace on MainTask of GVL.iCounter and GVL.rSine in one diagram, with the samples of
		/// an earlier run (one second, every cycle) in its variables.
		/// </summary>
		static TraceObject.TraceObject CreateSampleTrace(string stName)
		{
			var trace = new TraceObject.TraceObject();
			var record = (TraceRecord)trace.Record;
			record.stRecordName = stName;
			record.stTaskName = "MainTask";
			record.uiEveryNCycles = 1;
			record.uiBufferEntries = 1000;
			record.bMicroSeconds = true;
			((ITraceSettings2)trace.Settings).uiBufferPerVariable = 10000;
			record.TimeAxis.Mode = EAxisScaleMode.Full;
			ITraceDiagram diagram = record.Diagrams.CreateDiagram();
			diagram.Appearance.YAxisDefault.Mode = EAxisScaleMode.Full;
			record.Diagrams.Add(diagram);
			string[] names = { "GVL.iCounter", "GVL.rSine" };
			int[] colors = { System.Drawing.Color.Blue.ToArgb(), System.Drawing.Color.Red.ToArgb() };
			for (int i = 0; i < names.Length; i++)
			{
				var variable = new TraceVariable { stVariableName = names[i], nGraphColor = colors[i] };
				variable.tmiVariableInfo.tcTypeClass = i == 0 ? TypeClass.Int : TypeClass.Real;
				for (int nCycle = 0; nCycle < 100; nCycle++)
				{
					variable.TimeStampBuffer.Add((ulong)nCycle * 10000);
					variable.ValueBuffer.Add(i == 0 ? (object)(short)nCycle : 10.0 * Math.Sin(nCycle / 20.0));
				}
				record.VariableList.Add(variable);
				diagram.Variables.Add(diagram.Variables.CreateVar(variable));
			}
			return trace;
		}

		/// <summary>An instance of each class of the plug-in that implements T.</summary>
		public IEnumerable<T> CreatePluginParts<T>()
		{
			return Plugin.GetTypes()
				.Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
				.Select(t => (T)Activator.CreateInstance(t));
		}

		/// <summary>
		/// The plug-in's editor factory that accepts the object's type, chosen by its TypeGuid.
		/// </summary>
		public IEditorFactory FindEditorFactory(Type objectType)
		{
			return CreatePluginParts<IEditorFactory>()
				.Where(f => TypeGuidAttribute.FromType(f.GetType()) != null)
				.FirstOrDefault(f => f.AcceptsObjectType(objectType, Type.EmptyTypes));
		}

		/// <summary>
		/// Opens the sample trace in the editor made by the plug-in's factory.
		/// </summary>
		public IEditorView OpenTrace()
		{
			IMetaObject mo = ObjectManager.GetObjectToRead(ProjectHandle, TraceGuid);
			var factory = (IModelessEditorViewFactory)FindEditorFactory(mo.Object.GetType());
			IEditorView view = factory.Create();
			((IEditor)view).SetObject(ProjectHandle, TraceGuid);
			Engine.EditorManager.Register((IEditor)view);
			return view;
		}

		/// <summary>
		/// Opens the device trace "DeviceTrace" below the device, which shows a packet of the device;
		/// the first call adds the object as the host's device trace factory makes it.
		/// </summary>
		public IEditorView OpenDeviceTrace()
		{
			const string stName = "DeviceTrace";
			Guid gdTrace = ObjectManager.GetObjectToRead(ProjectHandle, DeviceGuid).SubObjectGuids
				.FirstOrDefault(gd => ObjectManager.GetObjectToRead(ProjectHandle, gd).Name == stName);
			if (gdTrace == Guid.Empty)
			{
				var factory = new DeviceTraceObjectFactory();
				gdTrace = Guid.NewGuid();
				ObjectManager.AddObject(ProjectHandle, DeviceGuid, gdTrace, factory.Create(EDeviceTraceCreationFlags.None), stName, -1);
				factory.ObjectCreated(ProjectHandle, gdTrace);
			}
			var view = (IModelessEditorViewFactory)FindEditorFactory(typeof(TraceObject.TraceObject));
			IEditorView editorView = view.Create();
			((IEditor)editorView).SetObject(ProjectHandle, gdTrace);
			Engine.EditorManager.Register((IEditor)editorView);
			return editorView;
		}

		public void Dispose()
		{
			Controller.Dispose();
		}
	}
}

/*
 * Adapts two task sources to ITaskWrapper: a task known only by a name string, and a task object.
 * The name-only wrapper always reports Valid and asks ConfH for the interval without a task
 * object. The object wrapper takes its name from the object's meta object and hands the object
 * itself to the trace configuration utilities. TaskWrapperFactory, a lazily created single
 * instance, picks the wrapper by which overload is called.
 */
using System;
using PELTELOR.ElreVia.TaskConfig;		
namespace PELTELOR.ElreVia.Trace.Configuration.Common.Task
{
	internal sealed class SystemTasktWrapper : ITaskWrapper
	{
		private readonly string _stSystemTask;
		internal SystemTasktWrapper(string stSystemTask)	
		{
			_stSystemTask = stSystemTask;
		}

		#region ITaskWrapper Members
		public string Name
		{
			get
			{
				return _stSystemTask;
			}
		}
		public ulong? GetTaskCycleTimeMicros(int iProjectHandle, Guid gdApplication)
		{
			// No task object exists for a name-only task, so null is passed in its place.
			return ConfH.TaskIntervalMicros(iProjectHandle, gdApplication, _stSystemTask, null);
		}
		public bool Valid
		{
			get
			{
				return true;
			}
		}
		#endregion
	}

	internal sealed class TaskObjectWrapper : ITaskWrapper
	{
		private readonly ITaskObject _taskObject;
		internal TaskObjectWrapper(ITaskObject taskObject)
		{
			_taskObject = taskObject;
		}

		#region ITaskWrapper Members
		public string Name
		{
			get
			{
				return _taskObject.MetaObject.Name;
			}
		}
		public ulong? GetTaskCycleTimeMicros(int iProjectHandle, Guid gdApplication)
		{
			return APEnvironment.TraceConfigurationUtilities.TaskCycleTimeMicros2(iProjectHandle, gdApplication, this.Name, _taskObject);
		}
		public bool Valid
		{
			get
			{
				// Name also reads MetaObject, so a wrapper whose object has lost its meta object
				// reports invalid here.
				return (null != _taskObject.MetaObject); 
			}
		}
		#endregion
	}

	internal sealed class TaskWrapperFactory
	{	
		private static TaskWrapperFactory s_Instance;
		internal static TaskWrapperFactory Instance
		{
			get
			{
				if(null == s_Instance)
				{
					s_Instance = new TaskWrapperFactory();
				}
				return s_Instance;
			}
		}
		
		private TaskWrapperFactory()
		{
		}
		
		internal ITaskWrapper CreateInstance(ITaskObject taskObject)
		{
			return new TaskObjectWrapper(taskObject);
		}
		
		internal ITaskWrapper CreateInstance(string stSystemTask)
		{
			return new SystemTasktWrapper(stSystemTask);
		}
	}
}

// Stand-in for the host IDE's object manager: not the real one. It holds only the members the Trace
// plug-in calls, and what the host start needs to build a project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;
using Project = PELTELOR.ElreVia.Core.Project.Project;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// The projects in memory: per project a tree of objects (guid, parent, ordered sub objects,
	/// name, content). The contents are live: readers and modifiers get the same instance. Thread-safe.
	/// </summary>
	public class ObjectManager : IObjectManager8
	{
		private readonly object _lock = new object();
		private readonly Dictionary<int, ProjectData> _projects = new Dictionary<int, ProjectData>();
		private int _nLastHandle;

		/// <summary>
		/// Raised on the calling thread after SetObject ended a modification with success, or
		/// restored the object after a failed one.
		/// </summary>
		public event EventHandler<ObjectModifiedEventArgs> ObjectModified;

		/// <summary>Creates an empty project and returns its handle.</summary>
		public int CreateProject(string stId)
		{
			lock (_lock)
			{
				int nHandle = ++_nLastHandle;
				_projects.Add(nHandle, new ProjectData(new Project(nHandle, stId)));
				return nHandle;
			}
		}

		/// <summary>Null when there is no project with the handle.</summary>
		public Project GetProject(int nProjectHandle)
		{
			lock (_lock)
			{
				ProjectData project;
				return _projects.TryGetValue(nProjectHandle, out project) ? project.Project : null;
			}
		}

		/// <summary>The projects in the order they were created.</summary>
		public Project[] Projects
		{
			get
			{
				lock (_lock)
				{
					return _projects.Values.Select(p => p.Project).OrderBy(p => p.Handle).ToArray();
				}
			}
		}

		public bool ExistsProject(int nProjectHandle)
		{
			lock (_lock)
			{
				return _projects.ContainsKey(nProjectHandle);
			}
		}

		public bool ExistsObject(int nProjectHandle, Guid objectGuid)
		{
			lock (_lock)
			{
				ProjectData project;
				return _projects.TryGetValue(nProjectHandle, out project) && project.Nodes.ContainsKey(objectGuid);
			}
		}

		/// <summary>All objects, each before its sub objects, sub objects in their order.</summary>
		/// <exception cref="ArgumentException">No such project.</exception>
		public Guid[] GetAllObjects(int nProjectHandle)
		{
			lock (_lock)
			{
				ProjectData project = GetProjectData(nProjectHandle);
				var result = new List<Guid>();
				var pending = new Stack<Guid>(Enumerable.Reverse(project.TopLevel));
				while (pending.Count > 0)
				{
					Guid gd = pending.Pop();
					result.Add(gd);
					foreach (Guid gdSub in Enumerable.Reverse(project.Nodes[gd].Children))
					{
						pending.Push(gdSub);
					}
				}
				return result.ToArray();
			}
		}

		public IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid)
		{
			lock (_lock)
			{
				ObjectNode node = GetNode(nProjectHandle, objectGuid);
				return new MetaObjectStub
				{
					ProjectHandle = node.ProjectHandle,
					ObjectGuid = node.ObjectGuid,
					ParentObjectGuid = node.ParentObjectGuid,
					Name = node.Name,
					ObjectType = node.Object.GetType()
				};
			}
		}

		/// <summary>The object's live meta object: it always shows the current content and sub objects.</summary>
		public IObjectToRead GetObjectToRead(int nProjectHandle, Guid objectGuid)
		{
			lock (_lock)
			{
				return GetNode(nProjectHandle, objectGuid);
			}
		}

		/// <summary>
		/// The live meta object, for changes in place. A copy of the content as it is now is kept, so
		/// that SetObject with bSuccess false can restore it.
		/// </summary>
		public IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid)
		{
			ObjectNode node;
			IObject content;
			lock (_lock)
			{
				node = GetNode(nProjectHandle, objectGuid);
				content = node.Object;
			}
			string stCopy = Archive(content);
			lock (_lock)
			{
				node.Backup = stCopy;
			}
			return node;
		}

		/// <exception cref="ArgumentException">No such project, the guid is taken, or the index is out of range.</exception>
		/// <exception cref="InvalidObjectGuidException">No such parent.</exception>
		public void AddObject(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex)
		{
			if (obj == null)
			{
				throw new ArgumentNullException(nameof(obj));
			}
			lock (_lock)
			{
				ProjectData project = GetProjectData(nProjectHandle);
				if (objectGuid == Guid.Empty || project.Nodes.ContainsKey(objectGuid))
				{
					throw new ArgumentException(string.Format("The guid {0} cannot be used for a new object.", objectGuid), nameof(objectGuid));
				}
				List<Guid> siblings = parentObjectGuid == Guid.Empty
					? project.TopLevel
					: GetNode(nProjectHandle, parentObjectGuid).Children;
				if (nIndex < -1 || nIndex > siblings.Count)
				{
					throw new ArgumentOutOfRangeException(nameof(nIndex));
				}
				var node = new ObjectNode(_lock, nProjectHandle, objectGuid, parentObjectGuid, stName, obj);
				project.Nodes.Add(objectGuid, node);
				siblings.Insert(nIndex == -1 ? siblings.Count : nIndex, objectGuid);
				Attach(node, obj);
				project.Project.SetDirty(true);
			}
		}

		/// <summary>
		/// bSuccess true ends the modification: the project becomes dirty and ObjectModified is
		/// raised. bSuccess false puts back the content kept by GetObjectToModify if it was changed
		/// since (as a new instance, so holders of the old content must read the object again).
		/// </summary>
		public void SetObject(IMetaObject metaObject, bool bSuccess, object sender)
		{
			if (metaObject == null)
			{
				throw new ArgumentNullException(nameof(metaObject));
			}
			ObjectNode node;
			string stCopy;
			IObject content;
			lock (_lock)
			{
				node = GetNode(metaObject.ProjectHandle, metaObject.ObjectGuid);
				stCopy = node.Backup;
				content = node.Object;
				node.Backup = null;
				if (bSuccess)
				{
					_projects[node.ProjectHandle].Project.SetDirty(true);
				}
			}
			if (!bSuccess)
			{
				if (stCopy == null || Archive(content) == stCopy)
				{
					return;
				}
				IObject restored = Unarchive(stCopy);
				lock (_lock)
				{
					// Another modification may have ended meanwhile; it is kept then.
					if (node.Object != content)
					{
						return;
					}
					node.Object = restored;
					Attach(node, restored);
				}
			}
			ObjectModified?.Invoke(this, new ObjectModifiedEventArgs(node.ProjectHandle, node.ObjectGuid, sender));
		}

		private ProjectData GetProjectData(int nProjectHandle)
		{
			ProjectData project;
			if (!_projects.TryGetValue(nProjectHandle, out project))
			{
				throw new ArgumentException(string.Format("There is no project with the handle {0}.", nProjectHandle), nameof(nProjectHandle));
			}
			return project;
		}

		/// <exception cref="InvalidObjectGuidException">No such object in the project.</exception>
		private ObjectNode GetNode(int nProjectHandle, Guid objectGuid)
		{
			ProjectData project;
			ObjectNode node;
			if (!_projects.TryGetValue(nProjectHandle, out project) || !project.Nodes.TryGetValue(objectGuid, out node))
			{
				throw new InvalidObjectGuidException(objectGuid);
			}
			return node;
		}

		/// <summary>Connects the content with its place: its meta object, and the tasks of a task configuration.</summary>
		private void Attach(ObjectNode node, IObject obj)
		{
			if (obj is ObjectBase objectBase)
			{
				objectBase.MetaObject = node;
			}
			if (obj is TaskConfigObject taskConfig)
			{
				taskConfig.GetTasks = () => SubObjects(node).OfType<ITaskObject>();
			}
		}

		private List<IObject> SubObjects(ObjectNode node)
		{
			lock (_lock)
			{
				ProjectData project = _projects[node.ProjectHandle];
				return node.Children.Select(gd => project.Nodes[gd].Object).ToList();
			}
		}

		/// <summary>The content as archive text; null when it cannot be archived.</summary>
		private static string Archive(IObject obj)
		{
			var archivable = obj as IArchivable;
			if (archivable == null)
			{
				return null;
			}
			using (var stream = new MemoryStream())
			{
				var writer = new XmlArchiveWriter();
				writer.Initialize(stream, new UTF8Encoding(false));
				writer.Save(archivable);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static IObject Unarchive(string stArchive)
		{
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(stArchive)))
			{
				var reader = new XmlArchiveReader();
				reader.Initialize(stream);
				return (IObject)reader.Load();
			}
		}

		private sealed class ProjectData
		{
			internal ProjectData(Project project)
			{
				Project = project;
			}

			internal Project Project { get; }

			internal List<Guid> TopLevel { get; } = new List<Guid>();

			internal Dictionary<Guid, ObjectNode> Nodes { get; } = new Dictionary<Guid, ObjectNode>();
		}

		/// <summary>An object of a project; it is also the object's live meta object.</summary>
		private sealed class ObjectNode : IObjectToRead
		{
			private readonly object _lock;
			private IObject _object;

			internal ObjectNode(object sync, int nProjectHandle, Guid objectGuid, Guid parentObjectGuid, string stName, IObject obj)
			{
				_lock = sync;
				ProjectHandle = nProjectHandle;
				ObjectGuid = objectGuid;
				ParentObjectGuid = parentObjectGuid;
				Name = stName;
				_object = obj;
			}

			public int ProjectHandle { get; }

			public Guid ObjectGuid { get; }

			public Guid ParentObjectGuid { get; }

			public string Name { get; }

			public IObject Object
			{
				get
				{
					lock (_lock)
					{
						return _object;
					}
				}
				internal set
				{
					lock (_lock)
					{
						_object = value;
					}
				}
			}

			public Guid[] SubObjectGuids
			{
				get
				{
					lock (_lock)
					{
						return Children.ToArray();
					}
				}
			}

			/// <summary>The sub objects in order; guarded by the object manager's lock.</summary>
			internal List<Guid> Children { get; } = new List<Guid>();

			/// <summary>The archived content taken by GetObjectToModify; guarded by the object manager's lock.</summary>
			internal string Backup { get; set; }
		}
	}

	public class ObjectModifiedEventArgs : EventArgs
	{
		public ObjectModifiedEventArgs(int nProjectHandle, Guid objectGuid, object sender)
		{
			ProjectHandle = nProjectHandle;
			ObjectGuid = objectGuid;
			Sender = sender;
		}

		public int ProjectHandle { get; }

		public Guid ObjectGuid { get; }

		/// <summary>The one that modified the object (e.g. an editor); it need not react to the event.</summary>
		public object Sender { get; }
	}
}

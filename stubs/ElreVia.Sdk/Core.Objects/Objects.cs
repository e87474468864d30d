// Stand-in for the host IDE's object model: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Objects
{
	/// <summary>The content of a project object (e.g. a trace, a device).</summary>
	public interface IObject
	{
		IMetaObject MetaObject { get; }

		/// <summary>
		/// The content text at the position (an object-specific encoding of the place) and length;
		/// with bAdjustRange the object may move both to the range it actually returns.
		/// </summary>
		string GetContentString(ref long lPosition, ref int nLength, bool bAdjustRange);
	}

	/// <summary>A project object with its content.</summary>
	public interface IMetaObject
	{
		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		/// <summary>Guid.Empty for a top-level object.</summary>
		Guid ParentObjectGuid { get; }

		Guid[] SubObjectGuids { get; }

		string Name { get; }

		IObject Object { get; }
	}

	/// <summary>A meta object taken for reading only.</summary>
	public interface IObjectToRead : IMetaObject
	{
	}

	/// <summary>The description of a project object without loading its content.</summary>
	public interface IMetaObjectStub
	{
		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		/// <summary>Guid.Empty for a top-level object.</summary>
		Guid ParentObjectGuid { get; }

		string Name { get; }

		/// <summary>The type of the object's content.</summary>
		Type ObjectType { get; }
	}

	public interface IObjectFactory
	{
		/// <summary>Called after an object this factory created was added to the project.</summary>
		void ObjectCreated(int nProjectHandle, Guid objectGuid);
	}

	public interface IObjectManager
	{
		bool ExistsObject(int nProjectHandle, Guid objectGuid);

		/// <summary>The guids of all objects of the project.</summary>
		Guid[] GetAllObjects(int nProjectHandle);

		/// <exception cref="InvalidObjectGuidException">No such object.</exception>
		IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);

		/// <exception cref="InvalidObjectGuidException">No such object.</exception>
		IObjectToRead GetObjectToRead(int nProjectHandle, Guid objectGuid);

		/// <summary>
		/// The object taken for modification; changes to it are made in the project, and SetObject
		/// ends the modification.
		/// </summary>
		/// <exception cref="InvalidObjectGuidException">No such object.</exception>
		IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid);

		/// <summary>Adds the object below the parent; nIndex -1 appends it.</summary>
		void AddObject(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex);

		/// <summary>
		/// Ends the modification of an object taken with an editor's GetObjectToModify; bSuccess
		/// false discards the changes. The sender is not notified of the change.
		/// </summary>
		void SetObject(IMetaObject metaObject, bool bSuccess, object sender);
	}

	public interface IObjectManager8 : IObjectManager
	{
		bool ExistsProject(int nProjectHandle);
	}

	/// <summary>A meta object as data: the object manager fills it.</summary>
	public class MetaObject : IObjectToRead
	{
		public int ProjectHandle { get; set; }

		public Guid ObjectGuid { get; set; }

		public Guid ParentObjectGuid { get; set; }

		public Guid[] SubObjectGuids { get; set; } = new Guid[0];

		public string Name { get; set; }

		public IObject Object { get; set; }
	}

	/// <summary>A meta object stub as data: the object manager fills it.</summary>
	public class MetaObjectStub : IMetaObjectStub
	{
		public int ProjectHandle { get; set; }

		public Guid ObjectGuid { get; set; }

		public Guid ParentObjectGuid { get; set; }

		public string Name { get; set; }

		public Type ObjectType { get; set; }
	}

	public class InvalidObjectGuidException : Exception
	{
		public InvalidObjectGuidException(Guid objectGuid)
			: base(string.Format("There is no object with the guid {0}.", objectGuid))
		{
			ObjectGuid = objectGuid;
		}

		public Guid ObjectGuid { get; }
	}

	/// <summary>Ids handed out once: used ids are never handed out again.</summary>
	public interface IUniqueIdGenerator
	{
		/// <summary>Marks the id as used.</summary>
		void Use(uint id);

		/// <summary>The smallest unused id (from 1 on); bUse marks it as used.</summary>
		uint GetNext(bool bUse);
	}

	public class DefaultUniqueIdGenerator : IUniqueIdGenerator
	{
		private readonly HashSet<uint> _used = new HashSet<uint>();

		public void Use(uint id)
		{
			_used.Add(id);
		}

		public uint GetNext(bool bUse)
		{
			uint id = 1;
			while (_used.Contains(id))
			{
				++id;
			}
			if (bUse)
			{
				_used.Add(id);
			}
			return id;
		}
	}
}

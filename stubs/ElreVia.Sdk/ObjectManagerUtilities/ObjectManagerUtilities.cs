// Stand-in for the host IDE's object manager utilities: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManagerUtilities
{
	public interface IObjectManagerUtilities3
	{
		/// <summary>The objects below the parent (recursively) whose object implements the type.</summary>
		List<IObject> GetAllObjects(int nProjectHandle, Type objectType, Guid parentObjectGuid);

		/// <summary>The nearest ancestor of the object (or the object itself) whose object type implements the type; null if none.</summary>
		IMetaObjectStub FindOwningObject(int nProjectHandle, Guid objectGuid, Type ownerType);
	}

	/// <summary>Queries over the objects of an object manager.</summary>
	public class ObjectManagerUtilities : IObjectManagerUtilities3
	{
		private readonly IObjectManager _objectManager;

		public ObjectManagerUtilities(IObjectManager objectManager)
		{
			_objectManager = objectManager ?? throw new ArgumentNullException(nameof(objectManager));
		}

		/// <summary>
		/// Parents come before their sub objects, sub objects in their order. Guid.Empty as parent
		/// means the whole project.
		/// </summary>
		public List<IObject> GetAllObjects(int nProjectHandle, Type objectType, Guid parentObjectGuid)
		{
			if (objectType == null)
			{
				throw new ArgumentNullException(nameof(objectType));
			}
			var result = new List<IObject>();
			if (parentObjectGuid == Guid.Empty)
			{
				foreach (Guid gd in _objectManager.GetAllObjects(nProjectHandle))
				{
					AddIfOfType(result, _objectManager.GetObjectToRead(nProjectHandle, gd).Object, objectType);
				}
			}
			else
			{
				AddBelow(result, nProjectHandle, parentObjectGuid, objectType);
			}
			return result;
		}

		public IMetaObjectStub FindOwningObject(int nProjectHandle, Guid objectGuid, Type ownerType)
		{
			if (ownerType == null)
			{
				throw new ArgumentNullException(nameof(ownerType));
			}
			Guid gd = objectGuid;
			while (gd != Guid.Empty)
			{
				IMetaObjectStub stub = _objectManager.GetMetaObjectStub(nProjectHandle, gd);
				if (ownerType.IsAssignableFrom(stub.ObjectType))
				{
					return stub;
				}
				gd = stub.ParentObjectGuid;
			}
			return null;
		}

		private void AddBelow(List<IObject> result, int nProjectHandle, Guid parentObjectGuid, Type objectType)
		{
			foreach (Guid gd in _objectManager.GetObjectToRead(nProjectHandle, parentObjectGuid).SubObjectGuids)
			{
				AddIfOfType(result, _objectManager.GetObjectToRead(nProjectHandle, gd).Object, objectType);
				AddBelow(result, nProjectHandle, gd, objectType);
			}
		}

		private static void AddIfOfType(List<IObject> result, IObject obj, Type objectType)
		{
			if (objectType.IsInstanceOfType(obj))
			{
				result.Add(obj);
			}
		}
	}
}

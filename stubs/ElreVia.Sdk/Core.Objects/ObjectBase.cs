// Stand-in for the host IDE's project objects: not the real one. A plain base of the objects that
// the stand-in project holds.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
	/// <summary>
	/// A project object; the object manager sets its meta object when it adds it. Archives do not
	/// store the meta object.
	/// </summary>
	public abstract class ObjectBase : GenericObject2, IObject
	{
		[NonSerialized]
		private IMetaObject _metaObject;

		public IMetaObject MetaObject
		{
			get { return _metaObject; }
			set { _metaObject = value; }
		}

		public virtual string GetContentString(ref long lPosition, ref int nLength, bool bAdjustRange)
		{
			return string.Empty;
		}
	}
}

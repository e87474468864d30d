// Stand-in for the host IDE's component attributes: not the real one. It holds only the members the Trace
// plug-in calls.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
	/// <summary>The fixed guid that identifies a component class.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
	public sealed class TypeGuidAttribute : Attribute
	{
		public TypeGuidAttribute(string stGuid)
		{
			Guid = new Guid(stGuid);
		}

		public Guid Guid { get; }

		/// <summary>The attribute of the type itself (not inherited); null when it has none.</summary>
		public static TypeGuidAttribute FromType(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}
			return (TypeGuidAttribute)GetCustomAttribute(type, typeof(TypeGuidAttribute), false);
		}
	}
}

// Stand-in for the host IDE's object archives: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.IO;
using System.Text;

namespace PELTELOR.ElreVia.Core.Objects
{
	/// <summary>
	/// An object that can be stored in an archive: it needs a parameterless constructor (which may
	/// be non-public) to be read back.
	/// </summary>
	public interface IArchivable
	{
	}

	public interface IArchiveWriter
	{
		/// <summary>The archive is written to the stream, which stays open.</summary>
		void Initialize(Stream stream, Encoding encoding);

		/// <summary>Writes the object with everything it references.</summary>
		void Save(IArchivable obj);
	}

	public interface IArchiveReader
	{
		/// <summary>The archive is read from the stream's current position on.</summary>
		void Initialize(Stream stream);

		/// <summary>A new object equal to the one saved.</summary>
		IArchivable Load();
	}

	/// <summary>
	/// Base of archivable objects: the fields and properties marked [DefaultSerialization] are what
	/// an archive stores.
	/// </summary>
	public abstract class GenericObject2 : IArchivable
	{
	}

	public enum DuplicationMethod
	{
		/// <summary>A copy shares the member's value.</summary>
		Reference,
		/// <summary>A copy does not take over the member's value.</summary>
		Ignore
	}

	/// <summary>How the member is treated when its object is duplicated.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class DefaultDuplicationAttribute : Attribute
	{
		public DefaultDuplicationAttribute(DuplicationMethod method)
		{
			Method = method;
		}

		public DuplicationMethod Method { get; }
	}

	/// <summary>Stores the member in archives under the given name.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class DefaultSerializationAttribute : Attribute
	{
		public DefaultSerializationAttribute(string stName)
		{
			Name = stName;
		}

		public string Name { get; }
	}

	/// <summary>The value the member gets when an archive (written by an older version) lacks it.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class StorageDefaultValueAttribute : Attribute
	{
		public StorageDefaultValueAttribute(object value)
		{
			Value = value;
		}

		public object Value { get; }
	}

	/// <summary>The version (e.g. "3.5.11.0") since which the class or member is stored.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class StorageVersionAttribute : Attribute
	{
		public StorageVersionAttribute(string stVersion)
		{
			Version = stVersion;
		}

		public string Version { get; }
	}
}

// Stand-in for the host IDE's object archives: not the real one. It holds only the members the Trace
// plug-in calls; one XML format serves for both the XML and the binary archive it asks for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace PELTELOR.ElreVia.Core.Objects
{
	/// <summary>
	/// Writes an object graph as XML. An object stores its members marked [DefaultSerialization]
	/// (under that name); an object of a type without such members stores all its instance fields
	/// except [NonSerialized] ones. Framework lists and dictionaries store their items, arrays their
	/// elements, and simple values (numbers, strings, enums, Guid, dates, and framework types with a
	/// string converter such as Color or Font) their text. An object referenced twice is stored once.
	/// Delegates and components (e.g. controls) are stored as null.
	/// </summary>
	public class XmlArchiveWriter : IArchiveWriter
	{
		private Stream _stream;
		private Encoding _encoding;

		public void Initialize(Stream stream, Encoding encoding)
		{
			_stream = stream ?? throw new ArgumentNullException(nameof(stream));
			_encoding = encoding ?? new UTF8Encoding(false);
		}

		public void Save(IArchivable obj)
		{
			if (_stream == null)
			{
				throw new InvalidOperationException("The archive writer is not initialized.");
			}
			var settings = new XmlWriterSettings
			{
				Encoding = _encoding,
				Indent = false,
				NewLineHandling = NewLineHandling.Entitize,
				CloseOutput = false
			};
			var ids = new Dictionary<object, int>(ReferenceComparer.Instance);
			using (XmlWriter writer = XmlWriter.Create(_stream, settings))
			{
				writer.WriteStartElement(ArchiveFormat.Root);
				WriteValue(writer, obj, ids);
				writer.WriteEndElement();
			}
			_stream.Flush();
		}

		private static void WriteValue(XmlWriter writer, object value, Dictionary<object, int> ids)
		{
			if (value == null || value is Delegate || value is Component)
			{
				writer.WriteStartElement(ArchiveFormat.Null);
				writer.WriteEndElement();
				return;
			}
			Type type = value.GetType();
			if (ArchiveFormat.IsSimple(type))
			{
				writer.WriteStartElement(ArchiveFormat.Value);
				writer.WriteAttributeString(ArchiveFormat.TypeAttribute, ArchiveFormat.TypeName(type));
				string stText = ArchiveFormat.SimpleToString(value);
				if (ArchiveFormat.IsXmlText(stText))
				{
					writer.WriteString(stText);
				}
				else
				{
					writer.WriteAttributeString(ArchiveFormat.Base64Attribute, "true");
					writer.WriteString(Convert.ToBase64String(Encoding.UTF8.GetBytes(stText)));
				}
				writer.WriteEndElement();
				return;
			}
			int id = 0;
			if (!type.IsValueType)
			{
				if (ids.TryGetValue(value, out id))
				{
					writer.WriteStartElement(ArchiveFormat.Ref);
					writer.WriteAttributeString(ArchiveFormat.IdAttribute, id.ToString(CultureInfo.InvariantCulture));
					writer.WriteEndElement();
					return;
				}
				id = ids.Count + 1;
				ids.Add(value, id);
			}
			ArchiveFormat.Kind kind = ArchiveFormat.KindOf(type);
			writer.WriteStartElement(ArchiveFormat.ElementName(kind));
			if (id != 0)
			{
				writer.WriteAttributeString(ArchiveFormat.IdAttribute, id.ToString(CultureInfo.InvariantCulture));
			}
			switch (kind)
			{
				case ArchiveFormat.Kind.Bytes:
					writer.WriteString(Convert.ToBase64String((byte[])value));
					break;
				case ArchiveFormat.Kind.Array:
					writer.WriteAttributeString(ArchiveFormat.TypeAttribute, ArchiveFormat.TypeName(type.GetElementType()));
					foreach (object item in (Array)value)
					{
						WriteValue(writer, item, ids);
					}
					break;
				case ArchiveFormat.Kind.List:
					writer.WriteAttributeString(ArchiveFormat.TypeAttribute, ArchiveFormat.TypeName(type));
					foreach (object item in (IList)value)
					{
						WriteValue(writer, item, ids);
					}
					break;
				case ArchiveFormat.Kind.Dictionary:
					writer.WriteAttributeString(ArchiveFormat.TypeAttribute, ArchiveFormat.TypeName(type));
					foreach (DictionaryEntry entry in (IDictionary)value)
					{
						writer.WriteStartElement(ArchiveFormat.Entry);
						WriteValue(writer, entry.Key, ids);
						WriteValue(writer, entry.Value, ids);
						writer.WriteEndElement();
					}
					break;
				default:
					writer.WriteAttributeString(ArchiveFormat.TypeAttribute, ArchiveFormat.TypeName(type));
					foreach (ArchiveMember member in ArchiveMember.Of(type))
					{
						writer.WriteStartElement(ArchiveFormat.Member);
						writer.WriteAttributeString(ArchiveFormat.NameAttribute, member.Name);
						WriteValue(writer, member.GetValue(value), ids);
						writer.WriteEndElement();
					}
					break;
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Reads what XmlArchiveWriter wrote into new objects: an object is built with its
	/// parameterless constructor (uninitialized when it has none) and its stored members are set;
	/// a member the archive lacks gets its [StorageDefaultValue], if any, and otherwise keeps the
	/// constructor's value. Stored members the type no longer has are skipped.
	/// </summary>
	public class XmlArchiveReader : IArchiveReader
	{
		private Stream _stream;

		public void Initialize(Stream stream)
		{
			_stream = stream ?? throw new ArgumentNullException(nameof(stream));
		}

		/// <exception cref="XmlException">The stream holds no archive.</exception>
		public IArchivable Load()
		{
			if (_stream == null)
			{
				throw new InvalidOperationException("The archive reader is not initialized.");
			}
			XDocument document = XDocument.Parse(ReadText(_stream), LoadOptions.PreserveWhitespace);
			XElement root = document.Root;
			if (root == null || root.Name.LocalName != ArchiveFormat.Root)
			{
				throw new XmlException("The stream holds no object archive.");
			}
			XElement content = root.Elements().FirstOrDefault();
			return content == null ? null : ReadValue(content, new Dictionary<int, object>()) as IArchivable;
		}

		/// <summary>
		/// Decodes the rest of the stream by its byte order mark (or the zero bytes of UTF-16 text);
		/// trailing zero bytes, as a memory stream's whole buffer has them, are dropped.
		/// </summary>
		private static string ReadText(Stream stream)
		{
			byte[] bytes;
			using (var buffer = new MemoryStream())
			{
				stream.CopyTo(buffer);
				bytes = buffer.ToArray();
			}
			Encoding encoding;
			int nSkip = 0;
			if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
			{
				encoding = Encoding.Unicode;
				nSkip = 2;
			}
			else if (bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF)
			{
				encoding = Encoding.BigEndianUnicode;
				nSkip = 2;
			}
			else if (bytes.Length >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF)
			{
				encoding = Encoding.UTF8;
				nSkip = 3;
			}
			else if (bytes.Length >= 2 && bytes[1] == 0)
			{
				encoding = Encoding.Unicode;
			}
			else if (bytes.Length >= 2 && bytes[0] == 0)
			{
				encoding = Encoding.BigEndianUnicode;
			}
			else
			{
				encoding = Encoding.UTF8;
			}
			return encoding.GetString(bytes, nSkip, bytes.Length - nSkip).TrimEnd('\0', '\uFFFD');
		}

		private static object ReadValue(XElement element, Dictionary<int, object> objects)
		{
			string stKind = element.Name.LocalName;
			if (stKind == ArchiveFormat.Null)
			{
				return null;
			}
			if (stKind == ArchiveFormat.Ref)
			{
				int nRef = ReadId(element);
				object referenced;
				if (!objects.TryGetValue(nRef, out referenced))
				{
					throw new XmlException("The archive refers to the unknown object " + nRef + ".");
				}
				return referenced;
			}
			if (stKind == ArchiveFormat.Value)
			{
				string stText = element.Value;
				if ((string)element.Attribute(ArchiveFormat.Base64Attribute) == "true")
				{
					stText = Encoding.UTF8.GetString(Convert.FromBase64String(stText));
				}
				return ArchiveFormat.SimpleFromString(ArchiveFormat.ResolveType(TypeAttribute(element)), stText);
			}
			int id = element.Attribute(ArchiveFormat.IdAttribute) != null ? ReadId(element) : 0;
			object result;
			if (stKind == ArchiveFormat.ElementName(ArchiveFormat.Kind.Bytes))
			{
				result = Convert.FromBase64String(element.Value);
				Register(objects, id, result);
			}
			else if (stKind == ArchiveFormat.ElementName(ArchiveFormat.Kind.Array))
			{
				XElement[] items = element.Elements().ToArray();
				Array array = Array.CreateInstance(ArchiveFormat.ResolveType(TypeAttribute(element)), items.Length);
				Register(objects, id, array);
				for (int i = 0; i < items.Length; i++)
				{
					array.SetValue(ReadValue(items[i], objects), i);
				}
				result = array;
			}
			else if (stKind == ArchiveFormat.ElementName(ArchiveFormat.Kind.List))
			{
				var list = (IList)NewInstance(ArchiveFormat.ResolveType(TypeAttribute(element)));
				Register(objects, id, list);
				foreach (XElement item in element.Elements())
				{
					list.Add(ReadValue(item, objects));
				}
				result = list;
			}
			else if (stKind == ArchiveFormat.ElementName(ArchiveFormat.Kind.Dictionary))
			{
				var dictionary = (IDictionary)NewInstance(ArchiveFormat.ResolveType(TypeAttribute(element)));
				Register(objects, id, dictionary);
				foreach (XElement entry in element.Elements(ArchiveFormat.Entry))
				{
					XElement[] pair = entry.Elements().ToArray();
					if (pair.Length != 2)
					{
						throw new XmlException("A dictionary entry of the archive does not hold a key and a value.");
					}
					object key = ReadValue(pair[0], objects);
					dictionary[key] = ReadValue(pair[1], objects);
				}
				result = dictionary;
			}
			else if (stKind == ArchiveFormat.ElementName(ArchiveFormat.Kind.Object))
			{
				Type type = ArchiveFormat.ResolveType(TypeAttribute(element));
				result = NewInstance(type);
				Register(objects, id, result);
				ArchiveMember[] members = ArchiveMember.Of(type);
				var read = new HashSet<string>();
				foreach (XElement memberElement in element.Elements(ArchiveFormat.Member))
				{
					string stName = (string)memberElement.Attribute(ArchiveFormat.NameAttribute);
					ArchiveMember member = members.FirstOrDefault(m => m.Name == stName);
					XElement valueElement = memberElement.Elements().FirstOrDefault();
					if (member == null || valueElement == null)
					{
						continue;
					}
					member.SetValue(result, ReadValue(valueElement, objects));
					read.Add(stName);
				}
				foreach (ArchiveMember member in members)
				{
					if (!read.Contains(member.Name) && member.HasDefaultValue)
					{
						member.SetValue(result, member.DefaultValue);
					}
				}
			}
			else
			{
				throw new XmlException("Unknown element <" + stKind + "> in the archive.");
			}
			return result;
		}

		private static void Register(Dictionary<int, object> objects, int id, object obj)
		{
			if (id != 0)
			{
				objects[id] = obj;
			}
		}

		private static int ReadId(XElement element)
		{
			return int.Parse((string)element.Attribute(ArchiveFormat.IdAttribute), CultureInfo.InvariantCulture);
		}

		private static string TypeAttribute(XElement element)
		{
			string stType = (string)element.Attribute(ArchiveFormat.TypeAttribute);
			if (stType == null)
			{
				throw new XmlException("An element <" + element.Name.LocalName + "> of the archive has no type.");
			}
			return stType;
		}

		private static object NewInstance(Type type)
		{
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, Type.EmptyTypes, null);
			if (ctor != null)
			{
				return ctor.Invoke(null);
			}
			return type.IsValueType ? Activator.CreateInstance(type) : FormatterServices.GetUninitializedObject(type);
		}
	}

	/// <summary>The element names and the value conversions of the archive format.</summary>
	internal static class ArchiveFormat
	{
		internal enum Kind { Bytes, Array, List, Dictionary, Object }

		internal const string Root = "Archive";
		internal const string Null = "Null";
		internal const string Ref = "Ref";
		internal const string Value = "Value";
		internal const string Entry = "Entry";
		internal const string Member = "Member";
		internal const string TypeAttribute = "type";
		internal const string IdAttribute = "id";
		internal const string NameAttribute = "name";
		internal const string Base64Attribute = "base64";

		private static readonly Dictionary<Type, bool> s_converterTypes = new Dictionary<Type, bool>();
		private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		internal static string ElementName(Kind kind)
		{
			return kind.ToString();
		}

		internal static Kind KindOf(Type type)
		{
			if (type == typeof(byte[]))
			{
				return Kind.Bytes;
			}
			if (type.IsArray)
			{
				if (type.GetArrayRank() != 1)
				{
					throw new NotSupportedException("Archives do not store multi-dimensional arrays (" + type + ").");
				}
				return Kind.Array;
			}
			if (ArchiveMember.IsMarked(type) || !IsFrameworkType(type))
			{
				return Kind.Object;
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				return Kind.Dictionary;
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				return Kind.List;
			}
			return Kind.Object;
		}

		internal static bool IsSimple(Type type)
		{
			return (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr))
				|| type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid)
				|| type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)
				|| typeof(Type).IsAssignableFrom(type) || HasStringConverter(type);
		}

		internal static string SimpleToString(object value)
		{
			switch (value)
			{
				case string st:
					return st;
				case Type type:
					return type.AssemblyQualifiedName;
				case float f:
					return f.ToString("R", CultureInfo.InvariantCulture);
				case double d:
					return d.ToString("R", CultureInfo.InvariantCulture);
				case DateTime dt:
					return dt.ToString("o", CultureInfo.InvariantCulture);
				case DateTimeOffset dto:
					return dto.ToString("o", CultureInfo.InvariantCulture);
				case TimeSpan ts:
					return ts.ToString("c", CultureInfo.InvariantCulture);
				case Guid guid:
					return guid.ToString("D");
				case Enum e:
					return e.ToString();
			}
			if (value.GetType().IsPrimitive || value is decimal)
			{
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
		}

		internal static object SimpleFromString(Type type, string stText)
		{
			if (type == typeof(string))
			{
				return stText;
			}
			if (typeof(Type).IsAssignableFrom(type))
			{
				return ResolveType(stText);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, stText);
			}
			if (type == typeof(DateTime))
			{
				return DateTime.Parse(stText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			if (type == typeof(DateTimeOffset))
			{
				return DateTimeOffset.Parse(stText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			if (type == typeof(TimeSpan))
			{
				return TimeSpan.ParseExact(stText, "c", CultureInfo.InvariantCulture);
			}
			if (type == typeof(Guid))
			{
				return new Guid(stText);
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return Convert.ChangeType(stText, type, CultureInfo.InvariantCulture);
			}
			return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(stText);
		}

		internal static bool IsXmlText(string stText)
		{
			try
			{
				XmlConvert.VerifyXmlChars(stText);
				return true;
			}
			catch (XmlException)
			{
				return false;
			}
		}

		internal static string TypeName(Type type)
		{
			return type.AssemblyQualifiedName;
		}

		/// <summary>Resolves an assembly-qualified name against the loaded assemblies first.</summary>
		internal static Type ResolveType(string stTypeName)
		{
			lock (s_types)
			{
				Type type;
				if (!s_types.TryGetValue(stTypeName, out type))
				{
					type = Type.GetType(stTypeName, LoadedAssembly, null, true);
					s_types.Add(stTypeName, type);
				}
				return type;
			}
		}

		private static Assembly LoadedAssembly(AssemblyName name)
		{
			return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name)
				?? Assembly.Load(name);
		}

		private static bool IsFrameworkType(Type type)
		{
			string stNamespace = type.Namespace ?? string.Empty;
			return stNamespace == "System" || stNamespace.StartsWith("System.", StringComparison.Ordinal);
		}

		/// <summary>Framework types whose converter turns them into a string and back (Color, Font, Point ...).</summary>
		private static bool HasStringConverter(Type type)
		{
			if (!IsFrameworkType(type) || type.IsArray)
			{
				return false;
			}
			lock (s_converterTypes)
			{
				bool bHas;
				if (!s_converterTypes.TryGetValue(type, out bHas))
				{
					TypeConverter converter = TypeDescriptor.GetConverter(type);
					bHas = converter.GetType() != typeof(TypeConverter)
						&& !(converter is ReferenceConverter) && !(converter is CollectionConverter)
						&& !(converter is ExpandableObjectConverter) && !(converter is ComponentConverter)
						&& converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string));
					s_converterTypes.Add(type, bHas);
				}
				return bHas;
			}
		}
	}

	/// <summary>A stored field or property of an archived type.</summary>
	internal sealed class ArchiveMember
	{
		private const BindingFlags DECLARED = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Dictionary<Type, ArchiveMember[]> s_members = new Dictionary<Type, ArchiveMember[]>();

		private readonly FieldInfo _field;
		private readonly PropertyInfo _property;

		private ArchiveMember(string stName, FieldInfo field, PropertyInfo property, MemberInfo member, bool bMarked)
		{
			Name = stName;
			Marked = bMarked;
			_field = field;
			_property = property;
			var defaultValue = (StorageDefaultValueAttribute)Attribute.GetCustomAttribute(member, typeof(StorageDefaultValueAttribute));
			HasDefaultValue = defaultValue != null;
			DefaultValue = defaultValue?.Value;
		}

		internal string Name { get; }

		/// <summary>True for a member marked [DefaultSerialization].</summary>
		internal bool Marked { get; }

		internal bool HasDefaultValue { get; }

		internal object DefaultValue { get; }

		internal object GetValue(object obj)
		{
			return _field != null ? _field.GetValue(obj) : _property.GetValue(obj, null);
		}

		internal void SetValue(object obj, object value)
		{
			if (_field != null)
			{
				_field.SetValue(obj, value);
			}
			else if (_property.GetSetMethod(true) != null)
			{
				_property.SetValue(obj, value, null);
			}
		}

		/// <summary>True when the type or a base type has members marked [DefaultSerialization].</summary>
		internal static bool IsMarked(Type type)
		{
			ArchiveMember[] members = Of(type);
			return members.Length > 0 && members[0].Marked;
		}

		/// <summary>
		/// The members marked [DefaultSerialization] of the type and its base types (base types
		/// first); when there are none, all instance fields except [NonSerialized], delegate and
		/// pointer fields.
		/// </summary>
		internal static ArchiveMember[] Of(Type type)
		{
			lock (s_members)
			{
				ArchiveMember[] members;
				if (s_members.TryGetValue(type, out members))
				{
					return members;
				}
				var hierarchy = new List<Type>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					hierarchy.Insert(0, t);
				}
				var marked = new List<ArchiveMember>();
				foreach (Type t in hierarchy)
				{
					foreach (FieldInfo field in t.GetFields(DECLARED))
					{
						var attribute = (DefaultSerializationAttribute)Attribute.GetCustomAttribute(field, typeof(DefaultSerializationAttribute));
						if (attribute != null)
						{
							marked.Add(new ArchiveMember(attribute.Name, field, null, field, true));
						}
					}
					foreach (PropertyInfo property in t.GetProperties(DECLARED))
					{
						var attribute = (DefaultSerializationAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultSerializationAttribute));
						if (attribute != null && property.GetIndexParameters().Length == 0)
						{
							marked.Add(new ArchiveMember(attribute.Name, null, property, property, true));
						}
					}
				}
				if (marked.Count > 0)
				{
					members = marked.ToArray();
				}
				else
				{
					var all = new List<ArchiveMember>();
					foreach (Type t in hierarchy)
					{
						foreach (FieldInfo field in t.GetFields(DECLARED))
						{
							Type fieldType = field.FieldType;
							if (field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(fieldType)
								|| fieldType == typeof(IntPtr) || fieldType == typeof(UIntPtr) || fieldType.IsPointer)
							{
								continue;
							}
							// A base class field hidden by one of the same name is told apart by its class.
							string stName = all.Any(m => m.Name == field.Name) ? t.Name + "." + field.Name : field.Name;
							all.Add(new ArchiveMember(stName, field, null, field, false));
						}
					}
					members = all.ToArray();
				}
				s_members.Add(type, members);
				return members;
			}
		}
	}

	/// <summary>Compares keys by identity, so each object gets one archive id.</summary>
	internal sealed class ReferenceComparer : IEqualityComparer<object>
	{
		internal static readonly ReferenceComparer Instance = new ReferenceComparer();

		bool IEqualityComparer<object>.Equals(object x, object y)
		{
			return ReferenceEquals(x, y);
		}

		int IEqualityComparer<object>.GetHashCode(object obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
	}
}

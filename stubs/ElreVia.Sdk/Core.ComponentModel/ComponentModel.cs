// Stand-in for the host IDE's component model: not the real one. It holds only the members the Trace
// plug-in calls, plus RegisterInstance for the host start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Core.ComponentModel
{
	/// <summary>Implemented by classes that want to know when their injection is done.</summary>
	public interface IDependencyInjectable
	{
		void InjectionComplete();
	}

	/// <summary>
	/// Injects an ISingleInstanceProvider&lt;T&gt;, or with Shared an ISharedSingleInstanceProvider&lt;T&gt;.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class InjectSingleInstanceAttribute : Attribute
	{
		public bool Shared { get; set; }
	}

	/// <summary>Injects an IMultipleInstancesProvider&lt;T&gt;; Optional allows T to have no implementation.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class InjectMultipleInstancesAttribute : Attribute
	{
		public bool Optional { get; set; }
	}

	/// <summary>Injects the IProfileInformation of the active profile.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class InjectActiveProfileAttribute : Attribute
	{
	}

	public interface ISingleInstanceProvider<T>
	{
		/// <summary>A new instance of the implementation of T on each call.</summary>
		T Create();
	}

	public interface ISharedSingleInstanceProvider<T>
	{
		/// <summary>The one instance of T, built on first use and shared by all injections.</summary>
		T Value { get; }
	}

	public interface IMultipleInstancesProvider<T>
	{
		/// <summary>A new instance of each implementation of T.</summary>
		IEnumerable<T> Create();

		/// <summary>A new instance of the first implementation of T; default(T) when there is none.</summary>
		T CreateFirst();
	}

	/// <summary>
	/// Finds components by scanning the loaded assemblies: an implementation of T is a non-abstract
	/// class with a public parameterless constructor that implements T. Instances registered with
	/// RegisterInstance win over the scan.
	/// </summary>
	public sealed class ComponentModel
	{
		public static ComponentModel Singleton { get; } = new ComponentModel();

		private readonly object _lock = new object();
		private readonly Dictionary<Type, List<object>> _registered = new Dictionary<Type, List<object>>();
		private readonly Dictionary<Type, object> _shared = new Dictionary<Type, object>();
		private readonly Dictionary<Type, Type[]> _implementations = new Dictionary<Type, Type[]>();
		private int _nScannedAssemblies = -1;

		private ComponentModel()
		{
		}

		/// <summary>
		/// Hands in a ready instance for T: single and shared providers of T return it (the last one
		/// registered), multiple-instance providers return all registered instances.
		/// </summary>
		public void RegisterInstance<T>(T instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}
			lock (_lock)
			{
				List<object> list;
				if (!_registered.TryGetValue(typeof(T), out list))
				{
					list = new List<object>();
					_registered.Add(typeof(T), list);
				}
				list.Add(instance);
			}
		}

		/// <summary>
		/// Sets every public property of type that carries an Inject attribute (through its setter,
		/// which may be private), then calls InjectionComplete if target is IDependencyInjectable.
		/// </summary>
		public void InjectDependencies(object target, Type type)
		{
			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}
			type = type ?? target.GetType();
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				object value;
				var single = (InjectSingleInstanceAttribute)Attribute.GetCustomAttribute(property, typeof(InjectSingleInstanceAttribute));
				var multiple = (InjectMultipleInstancesAttribute)Attribute.GetCustomAttribute(property, typeof(InjectMultipleInstancesAttribute));
				if (single != null)
				{
					value = CreateProvider(property, single.Shared ? typeof(ISharedSingleInstanceProvider<>) : typeof(ISingleInstanceProvider<>), false);
				}
				else if (multiple != null)
				{
					value = CreateProvider(property, typeof(IMultipleInstancesProvider<>), multiple.Optional);
				}
				else if (Attribute.IsDefined(property, typeof(InjectActiveProfileAttribute)))
				{
					value = ActiveProfile();
				}
				else
				{
					continue;
				}
				// A private setter of a property declared in a base class is only visible from there.
				PropertyInfo declared = property.DeclaringType.GetProperty(property.Name,
					BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) ?? property;
				MethodInfo setter = declared.GetSetMethod(true);
				if (setter == null)
				{
					throw new InvalidOperationException(string.Format(
						"Cannot inject {0}.{1}: the property has no setter.", type.FullName, property.Name));
				}
				setter.Invoke(target, new[] { value });
			}
			(target as IDependencyInjectable)?.InjectionComplete();
		}

		private object CreateProvider(PropertyInfo property, Type expected, bool bOptional)
		{
			Type propertyType = property.PropertyType;
			if (!propertyType.IsGenericType || propertyType.GetGenericTypeDefinition() != expected)
			{
				throw new InvalidOperationException(string.Format(
					"Cannot inject {0}.{1}: its attribute needs a property of type {2}, not {3}.",
					property.DeclaringType.FullName, property.Name, expected.Name, propertyType));
			}
			Type providerDefinition = expected == typeof(ISingleInstanceProvider<>) ? typeof(SingleInstanceProvider<>)
				: expected == typeof(ISharedSingleInstanceProvider<>) ? typeof(SharedSingleInstanceProvider<>)
				: typeof(MultipleInstancesProvider<>);
			Type providerType = providerDefinition.MakeGenericType(propertyType.GetGenericArguments());
			return Activator.CreateInstance(providerType, new object[] { this, bOptional });
		}

		private IProfileInformation ActiveProfile()
		{
			object registered = LastRegistered(typeof(IProfileInformation));
			return registered != null ? (IProfileInformation)registered : new ProfileInformation();
		}

		private object LastRegistered(Type type)
		{
			lock (_lock)
			{
				List<object> list;
				return _registered.TryGetValue(type, out list) ? list[list.Count - 1] : null;
			}
		}

		private object[] AllRegistered(Type type)
		{
			lock (_lock)
			{
				List<object> list;
				return _registered.TryGetValue(type, out list) ? list.ToArray() : new object[0];
			}
		}

		private T CreateSingle<T>()
		{
			object registered = LastRegistered(typeof(T));
			if (registered != null)
			{
				return (T)registered;
			}
			Type[] implementations = FindImplementations(typeof(T));
			if (implementations.Length == 0)
			{
				throw new InvalidOperationException(string.Format(
					"No component implements {0}: no loaded class with a public parameterless constructor implements it, and no instance was registered with ComponentModel.RegisterInstance.",
					typeof(T).FullName));
			}
			if (implementations.Length > 1)
			{
				throw new InvalidOperationException(string.Format(
					"Several components implement {0} ({1}); register the one to use with ComponentModel.RegisterInstance.",
					typeof(T).FullName, string.Join(", ", implementations.Select(t => t.FullName))));
			}
			return (T)Instantiate(implementations[0]);
		}

		/// <summary>
		/// The shared instance of T, as a shared provider gives it; the stand-in's own services use it
		/// to reach each other.
		/// </summary>
		public T GetShared<T>()
		{
			object registered = LastRegistered(typeof(T));
			if (registered != null)
			{
				return (T)registered;
			}
			lock (_lock)
			{
				object value;
				if (!_shared.TryGetValue(typeof(T), out value))
				{
					value = CreateSingle<T>();
					_shared.Add(typeof(T), value);
				}
				return (T)value;
			}
		}

		private List<T> CreateAll<T>(bool bOptional, bool bFirstOnly)
		{
			var result = new List<T>();
			foreach (object registered in AllRegistered(typeof(T)))
			{
				result.Add((T)registered);
			}
			foreach (Type implementation in FindImplementations(typeof(T)))
			{
				if (bFirstOnly && result.Count > 0)
				{
					break;
				}
				result.Add((T)Instantiate(implementation));
			}
			if (result.Count == 0 && !bOptional)
			{
				throw new InvalidOperationException(string.Format(
					"No component implements {0}, and its injection is not optional.", typeof(T).FullName));
			}
			return result;
		}

		private static object Instantiate(Type type)
		{
			try
			{
				return Activator.CreateInstance(type);
			}
			catch (TargetInvocationException ex) when (ex.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}

		private Type[] FindImplementations(Type serviceType)
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			lock (_lock)
			{
				// Assemblies loaded since the last scan may add implementations.
				if (assemblies.Length != _nScannedAssemblies)
				{
					_implementations.Clear();
					_nScannedAssemblies = assemblies.Length;
				}
				Type[] found;
				if (_implementations.TryGetValue(serviceType, out found))
				{
					return found;
				}
				var list = new List<Type>();
				foreach (Assembly assembly in assemblies)
				{
					if (assembly.IsDynamic)
					{
						continue;
					}
					Type[] types;
					try
					{
						types = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException ex)
					{
						types = ex.Types;
					}
					foreach (Type type in types)
					{
						if (type != null && type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
							&& serviceType.IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
						{
							list.Add(type);
						}
					}
				}
				found = list.ToArray();
				_implementations.Add(serviceType, found);
				return found;
			}
		}

		private sealed class SingleInstanceProvider<T> : ISingleInstanceProvider<T>
		{
			private readonly ComponentModel _owner;

			public SingleInstanceProvider(ComponentModel owner, bool bOptional)
			{
				_owner = owner;
			}

			public T Create()
			{
				return _owner.CreateSingle<T>();
			}
		}

		private sealed class SharedSingleInstanceProvider<T> : ISharedSingleInstanceProvider<T>
		{
			private readonly ComponentModel _owner;

			public SharedSingleInstanceProvider(ComponentModel owner, bool bOptional)
			{
				_owner = owner;
			}

			public T Value
			{
				get { return _owner.GetShared<T>(); }
			}
		}

		private sealed class MultipleInstancesProvider<T> : IMultipleInstancesProvider<T>
		{
			private readonly ComponentModel _owner;
			private readonly bool _bOptional;

			public MultipleInstancesProvider(ComponentModel owner, bool bOptional)
			{
				_owner = owner;
				_bOptional = bOptional;
			}

			public IEnumerable<T> Create()
			{
				return _owner.CreateAll<T>(_bOptional, false);
			}

			public T CreateFirst()
			{
				List<T> first = _owner.CreateAll<T>(_bOptional, true);
				return first.Count > 0 ? first[0] : default(T);
			}
		}
	}
}

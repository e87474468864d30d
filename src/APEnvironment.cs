/*
 * Gives the trace code static access to platform services and component factories that are
 * resolved through the component model's dependency injection. DependencyBag declares one
 * attributed provider property per dependency. Its constructor has the component model fill all of
 * them in a single injection call. APEnvironment keeps that bag behind a Lazy, so injection runs
 * on the first access of any APEnvironment member rather than when the type is loaded. Each static
 * member then goes through the bag: most properties read Value on a provider, while the Create
 * methods call Create or CreateFirst on one.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ProjectCompare;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Provides the objects, witch had to be available in the static APEnvironment class.
	/// The lazy initialization assures that these objects are accessible even after a dispose of the APEnvironment class.
	/// </summary>
	internal class DependencyBag : IDependencyInjectable
	{
		/// <summary>
		/// Injection happens in the constructor, so a DependencyBag is fully populated as soon as
		/// new returns. APEnvironment constructs it only through its Lazy.
		/// </summary>
		public DependencyBag()
		{
			// Passing GetType() tells the component model which type's attributed properties to
			// fill on this instance.
			ComponentModel.Singleton.InjectDependencies(this, GetType());
		}

		/// <summary>
		/// Left empty because the bag only stores providers and does no follow-up work once
		/// injection finishes. The providers are read later, on demand, by APEnvironment.
		/// </summary>
		public void InjectionComplete()
		{
		}

		/// <summary>
		/// Properties marked Shared = true hold shared single-instance providers. APEnvironment
		/// exposes each of them as a static property that returns the provider's Value on every
		/// read.
		/// </summary>
		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IMessageServiceWithKeys> MessageServiceProvider { get; private set; }

		/// <summary>
		/// Unlike the other members, the active profile is injected as the information object
		/// itself rather than through a provider. APEnvironment.ProfileName reads its name
		/// directly.
		/// </summary>
		[InjectActiveProfile]
		public IProfileInformation ProfileInformation { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ILanguageModelManager30> LanguageModelMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IEngine9> EngineProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IOptionStorage> OptionStorageProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IOnlineManager2> OnlineMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IObjectManager> ObjectMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ITargetSettingsManager> TargetSettingsMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IMessageStorage> MessageStorageProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ICompilerVersionManager7> CompilerVersionMgrProvider { get; private set; }

		/// <summary>
		/// Attributes without Shared = true hold plain single-instance providers. APEnvironment
		/// reaches these only through Create methods, never through a Value property.
		/// </summary>
		[InjectSingleInstance]
		public ISingleInstanceProvider<IInputAssistantService> InputAssistantServiceProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IVariablesInputAssistantCategory> VariablesInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IInputAssistantCategory2> ParameterInputAssistantCategoryProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ISingleLineIECTextEditor8> SingleLineIECTextEditorProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IIntelliSenseBuilder> IntelliSenseBuilderProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ITraceSettings> TraceSettingsProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ITraceRecord6> TraceRecordProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ITraceVariable2> TraceVariableProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ITraceVariableColorPalette> TraceVariableColorPaletteProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ITargetSettingsProvider> TargetSettingsProviderProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ILanguageModelUtilities2> LanguageModelUtilitiesProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ILibraryLoader6> LibraryLoaderProvider { get; private set; }

		/// <summary>
		/// Optional multiple-instances dependency. APEnvironment hands back the provider's Create
		/// result as an enumerable of requirements.
		/// </summary>
		[InjectMultipleInstances(Optional = true)]
		public IMultipleInstancesProvider<ITracePouCodeGenerationRequirement> TracePouCodeGenerationRequirementsProvider { get; private set; }

		[InjectSingleInstance()]
		public ISingleInstanceProvider<IDiffGenericViewer> GenericDiffViewProvider { get; private set; }

		[InjectSingleInstance()]
		public ISingleInstanceProvider<IDiffGenericModificationsTable> DiffModificationsTableProvider { get; private set; }

		[InjectSingleInstance()]
		public ISingleInstanceProvider<IDiffGenericListModificationAlgorithm> DiffGenericListModificationProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IOnlineUIServices5> OnlineUIMgrProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IDeviceManager> DeviceMgrProvider { get; private set; }

		/// <summary>
		/// This has the same interface type as BinaryArchiveReaderProvider below, and their
		/// attributes are identical, so only the property names tell the two apart.
		/// </summary>
		[InjectSingleInstance]
		public ISingleInstanceProvider<IArchiveReader> XmlArchiveReaderProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IArchiveWriter> XmlArchiveWriterProvider { get; private set; }

		/// <summary>
		/// Qualified with its namespace so that the TraceObject interface is meant among the many
		/// imported namespaces. APEnvironment uses only CreateFirst on this provider.
		/// </summary>
		[InjectMultipleInstances(Optional = true)]
		public IMultipleInstancesProvider<PELTELOR.ElreVia.TraceObject.ISystemTaskCycleTimeProvider> SystemTaskCycleTimeProvidersProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IArchiveWriter> BinaryArchiveWriterProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IArchiveReader> BinaryArchiveReaderProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IParamHelper> ParamHelperProvider { get; private set; }


		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ITraceConfigurationUtilities2> TraceConfigurationUtilitiesProvider { get; private set; }


		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ITypeHelper> TypeHelperProvider { get; private set; }


		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IObjectManagerUtilities3> ObjectMgrUtilitiesProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IAppearanceSettings> AppearanceSettingsProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IDiagramSettings> DiagramSettingsProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IAxisSettings2> AxisSettingsProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IFontDesc2> FontDescProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<ITraceDefaultConfiguration> TraceDefaultConfigurationProvider { get; private set; }

		[InjectSingleInstance]
		public ISingleInstanceProvider<IObjectFactory> DeviceTraceObjectFactoryProvider { get; private set; }

		[InjectMultipleInstances(Optional = true)]
		public IMultipleInstancesProvider<ITraceVariableFilter> TraceVariableFiltersProvider { get; private set; }

		/// <summary>
		/// DeviceTraceManagerFactory is injected as shared, whereas
		/// DeviceTraceObjectFactoryProvider above is not. APEnvironment therefore exposes the first
		/// as a property and the second as a Create method.
		/// </summary>
		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<IDeviceTraceManagerFactory> DeviceTraceManagerFactoryProvider { get; private set; }

		[InjectSingleInstance(Shared = true)]
		public ISharedSingleInstanceProvider<ILMCompileOptions> CompileOptionsProvider { get; private set; }

	}

	/// <summary>
	/// Static facade over a single lazily built DependencyBag. No member caches a result, so each
	/// call goes back to the bag and its provider.
	/// </summary>
	internal static class APEnvironment
	{
		/// <summary>
		/// A Lazy built with only a factory uses the thread-safe ExecutionAndPublication mode, so
		/// concurrent first calls construct exactly one bag. If the DependencyBag constructor
		/// throws, that exception is cached and rethrown on every later access to any member.
		/// </summary>
		static private readonly Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => new DependencyBag());

		/// <summary>
		/// This property, like the other plain properties, reads Value on the shared provider on
		/// each call, leaving it to the provider to hand back its shared instance.
		/// </summary>
		public static IMessageServiceWithKeys MessageService
		{
			get { return s_bag.Value.MessageServiceProvider.Value; }
		}
		/// <summary>
		/// Takes the name from the injected active profile information rather than from a provider.
		/// </summary>
		public static string ProfileName
		{
			get { return s_bag.Value.ProfileInformation.ProfileName; }
		}
		public static ILanguageModelManager30 LanguageModelMgr
		{
			get { return s_bag.Value.LanguageModelMgrProvider.Value; }
		}
		public static IEngine9 Engine
		{
			get { return s_bag.Value.EngineProvider.Value; }
		}
		public static IOptionStorage OptionStorage
		{
			get { return s_bag.Value.OptionStorageProvider.Value; }
		}
		public static IOnlineManager2 OnlineMgr
		{
			get { return s_bag.Value.OnlineMgrProvider.Value; }
		}
		public static IObjectManager ObjectMgr
		{
			get { return s_bag.Value.ObjectMgrProvider.Value; }
		}
		public static ITargetSettingsManager TargetSettingsMgr
		{
			get { return s_bag.Value.TargetSettingsMgrProvider.Value; }
		}
		public static IMessageStorage MessageStorage
		{
			get { return s_bag.Value.MessageStorageProvider.Value; }
		}
		public static ICompilerVersionManager7 CompilerVersionMgr
		{
			get { return s_bag.Value.CompilerVersionMgrProvider.Value; }
		}

		/// <summary>
		/// Create methods like this one delegate straight to the non-shared provider's Create, once
		/// per request. Each caller receives whatever that call produces rather than an object
		/// stored here.
		/// </summary>
		public static IInputAssistantService CreateInputAssistantService()
		{
			return s_bag.Value.InputAssistantServiceProvider.Create();
		}
		public static IVariablesInputAssistantCategory CreateVariablesInputAssistantCategory()
		{
			return s_bag.Value.VariablesInputAssistantCategoryProvider.Create();
		}
		public static IInputAssistantCategory2 CreateParameterInputAssistantCategory()
		{
			return s_bag.Value.ParameterInputAssistantCategoryProvider.Create();
		}
		public static ISingleLineIECTextEditor8 CreateSingleLineIECTextEditor()
		{
			return s_bag.Value.SingleLineIECTextEditorProvider.Create();
		}
		public static IIntelliSenseBuilder CreateIntelliSenseBuilder()
		{
			return s_bag.Value.IntelliSenseBuilderProvider.Create();
		}
		/// <summary>
		/// Trace settings, records and variables are all obtained through Create on their own
		/// providers.
		/// </summary>
		public static ITraceSettings CreateTraceSettings()
		{
			return s_bag.Value.TraceSettingsProvider.Create();
		}
		public static ITraceRecord6 CreateTraceRecord()
		{
			return s_bag.Value.TraceRecordProvider.Create();
		}
		public static ITraceVariable2 CreateTraceVariable()
		{
			return s_bag.Value.TraceVariableProvider.Create();
		}
		/// <summary>
		/// Unlike the trace types just above it, the color palette comes from a shared provider and
		/// is read as a property.
		/// </summary>
		public static ITraceVariableColorPalette TraceVariableColorPalette
		{
			get { return s_bag.Value.TraceVariableColorPaletteProvider.Value; }
		}
		/// <summary>
		/// The property is named after the interface ITargetSettingsProvider. It returns the
		/// instance held by the shared provider, not the provider itself.
		/// </summary>
		public static ITargetSettingsProvider TargetSettingsProvider
		{
			get { return s_bag.Value.TargetSettingsProviderProvider.Value; }
		}
		public static ILanguageModelUtilities2 LanguageModelUtilities
		{
			get { return s_bag.Value.LanguageModelUtilitiesProvider.Value; }
		}
		public static ILibraryLoader6 LibraryLoader
		{
			get { return s_bag.Value.LibraryLoaderProvider.Value; }
		}

		/// <summary>
		/// Returns the enumerable from the optional multiple-instances provider as it comes,
		/// without copying it into a list.
		/// </summary>
		public static IEnumerable<ITracePouCodeGenerationRequirement> CreateTracePouCodeGenerationRequirements()
		{
			return s_bag.Value.TracePouCodeGenerationRequirementsProvider.Create();
		}

		/// <summary>
		/// Each of the three diff members calls Create on its own provider.
		/// </summary>
		public static IDiffGenericViewer CreateGenericDiffView()
		{
			return s_bag.Value.GenericDiffViewProvider.Create();
		}
		public static IDiffGenericModificationsTable CreateDiffModificationsTable()
		{
			return s_bag.Value.DiffModificationsTableProvider.Create();
		}
		public static IDiffGenericListModificationAlgorithm CreateDiffGenericListModification()
		{
			return s_bag.Value.DiffGenericListModificationProvider.Create();
		}
		public static IOnlineUIServices5 OnlineUIMgr
		{
			get { return s_bag.Value.OnlineUIMgrProvider.Value; }
		}
		public static IDeviceManager DeviceMgr
		{
			get { return s_bag.Value.DeviceMgrProvider.Value; }
		}
		/// <summary>
		/// XML and binary archive access use separate providers of the same reader and writer
		/// types, so the method called is what selects the format.
		/// </summary>
		public static IArchiveReader CreateXmlArchiveReader()
		{
			return s_bag.Value.XmlArchiveReaderProvider.Create();
		}
		public static IArchiveWriter CreateXmlArchiveWriter()
		{
			return s_bag.Value.XmlArchiveWriterProvider.Create();
		}

		/// <summary>
		/// Asks the optional multiple-instances provider for its first instance through
		/// CreateFirst, instead of creating all of them.
		/// </summary>
		public static PELTELOR.ElreVia.TraceObject.ISystemTaskCycleTimeProvider TryCreateFirstSystemTaskCycleTimeProvider()
		{
			return s_bag.Value.SystemTaskCycleTimeProvidersProvider.CreateFirst();
		}

		public static IArchiveWriter CreateBinaryArchiveWriter()
		{
			return s_bag.Value.BinaryArchiveWriterProvider.Create();
		}
		public static IArchiveReader CreateBinaryArchiveReader()
		{
			return s_bag.Value.BinaryArchiveReaderProvider.Create();
		}


		/// <summary>
		/// The helper utilities from here to ObjectMgrUtilities are shared providers, read as
		/// properties.
		/// </summary>
		public static IParamHelper ParamHelper
		{
			get { return s_bag.Value.ParamHelperProvider.Value; }
		}
		public static ITraceConfigurationUtilities2 TraceConfigurationUtilities
		{
			get { return s_bag.Value.TraceConfigurationUtilitiesProvider.Value; }
		}
		public static ITypeHelper TypeHelper
		{
			get { return s_bag.Value.TypeHelperProvider.Value; }
		}
		public static IObjectManagerUtilities3 ObjectMgrUtilities
		{
			get { return s_bag.Value.ObjectMgrUtilitiesProvider.Value; }
		}


		/// <summary>
		/// The appearance, diagram, axis, font and default-configuration members call Create on
		/// non-shared providers, one result per call.
		/// </summary>
		public static IAppearanceSettings CreateAppearanceSettings()
		{
			return s_bag.Value.AppearanceSettingsProvider.Create();
		}
		public static IDiagramSettings CreateDiagramSettings()
		{
			return s_bag.Value.DiagramSettingsProvider.Create();
		}
		public static IAxisSettings2 CreateAxisSettings()
		{
			return s_bag.Value.AxisSettingsProvider.Create();
		}
		public static IFontDesc2 CreateFontDesc()
		{
			return s_bag.Value.FontDescProvider.Create();
		}
		public static ITraceDefaultConfiguration CreateTraceDefaultConfiguration()
		{
			return s_bag.Value.TraceDefaultConfigurationProvider.Create();
		}
		/// <summary>
		/// Follows the same pattern as CreateTracePouCodeGenerationRequirements: the optional
		/// filters come back as the provider's enumerable.
		/// </summary>
		public static IEnumerable<ITraceVariableFilter> CreateTraceVariableFilters()
		{
			return s_bag.Value.TraceVariableFiltersProvider.Create();
		}
		public static IObjectFactory CreateDeviceTraceObjectFactory()
		{
			return s_bag.Value.DeviceTraceObjectFactoryProvider.Create();
		}
		public static IDeviceTraceManagerFactory DeviceTraceManagerFactory
		{
			get { return s_bag.Value.DeviceTraceManagerFactoryProvider.Value; }
		}


		/// <summary>
		/// This is the last shared dependency. Reading it, like any other member, first triggers
		/// the bag's injection if no earlier member has done so.
		/// </summary>
		public static ILMCompileOptions CompileOptions
		{
			get { return s_bag.Value.CompileOptionsProvider.Value; }
		}

	}
}

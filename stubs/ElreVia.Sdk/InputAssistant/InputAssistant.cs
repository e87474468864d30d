// Stand-in for the host IDE's input assistant: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>A category (tab) of the input assistant.</summary>
	public interface IInputAssistantCategory { }

	public interface IInputAssistantCategory2 : IInputAssistantCategory
	{
		string Name { get; set; }
	}

	[Flags]
	public enum CategoryFlags
	{
		Grid = 0x1,
		SystemVariables = 0x2
	}

	/// <summary>Category listing the variables of the application.</summary>
	public interface IVariablesInputAssistantCategory : IInputAssistantCategory2
	{
		/// <summary>Filter asked for each variable.</summary>
		AcceptVariableEventHandler CallbackVariable { get; set; }

		/// <summary>Type classes of the variables offered.</summary>
		TypeClass[] typeClasses { get; set; }

		void SetFlag(CategoryFlags flag, bool bValue);
	}

	public interface IInputAssistantItem
	{
		bool Selectable { get; }

		/// <summary>Child items; empty for a leaf.</summary>
		IInputAssistantItem[] GetItems();
	}

	public interface IInputAssistantItem2 : IInputAssistantItem
	{
		Icon Icon { get; }
		string Name { get; }
		string Comment { get; }
	}

	public interface IInputAssistantArgumentsFormatter { }

	public interface IInputAssistantService
	{
		/// <summary>Shows the input assistant; returns the chosen text, or null on cancel.</summary>
		string Invoke(IInputAssistantCategory[] categories, IInputAssistantArgumentsFormatter formatter1,
			IInputAssistantArgumentsFormatter formatter2, IInputAssistantArgumentsFormatter formatter3,
			IInputAssistantArgumentsFormatter formatter4, IInputAssistantArgumentsFormatter formatter5,
			int nProjectHandle, Guid gdApplication, IWin32Window owner);
	}

	/// <summary>Builds IntelliSense items from input assistant categories.</summary>
	public interface IIntelliSenseBuilder
	{
		IInputAssistantCategory[] Categories { get; set; }

		IInputAssistantItem[] GetItems(string stAccessPath, int nProjectHandle, Guid gdApplication);
	}

	/// <summary>Asked by an editor for the IntelliSense entries after stAccessPath.</summary>
	public delegate void IntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts,
		out string[] descriptions, out bool bIncludeKeywordsIfAppropriate);
}

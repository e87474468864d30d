/*
 * Saves and restores a SplitContainer's splitter distance in the project-level option storage.
 * Each value sits under a fixed subkey and then a subkey named by the caller's persistence guid,
 * so each splitter needs its own guid.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	internal static class OptionHelper
	{
		private const string SUB_KEY = "{C1158DCF-A656-4E34-B4E6-5183D1EAE18E}";
		private const string RESTORED_SPLITTER_DISTANCE = "RestoredSplitterDistance";

		internal static void StoreSplitContainerExState(Guid persistenceGuid, SplitContainer splitContainer)
		{
			if (splitContainer != null)
			{
				IOptionKey osc = OptionKeyUserProject.CreateSubKey(persistenceGuid.ToString());
				osc[RESTORED_SPLITTER_DISTANCE] = splitContainer.SplitterDistance;
			}
		}

		/// <summary>
		/// Nothing changes unless the guid's subkey exists and holds an int value under the
		/// distance name.
		/// </summary>
		internal static void RestoreSplitContainerExState(Guid persistenceGuid, SplitContainer splitContainer)
		{
			if (splitContainer != null && OptionKeyUserProject.HasSubKey(persistenceGuid.ToString()))
			{
				IOptionKey osc = OptionKeyUserProject.OpenSubKey(persistenceGuid.ToString());

				if (osc.HasValue(RESTORED_SPLITTER_DISTANCE, typeof(int)))
				{
					int iSplitterDistance = (int)osc[RESTORED_SPLITTER_DISTANCE];
					splitContainer.SplitterDistance = iSplitterDistance;
				}
			}
		}

		/// <summary>
		/// CreateSubKey is called on every access, so the fixed subkey is opened or created each
		/// time.
		/// </summary>
		private static IOptionKey OptionKeyUserProject
		{
			get { return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Project).CreateSubKey(SUB_KEY); }
		}
	}
}

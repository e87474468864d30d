/*
 * Implements IUserProjectOptions by forwarding every call unchanged to the static
 * UserProjectOptions, so code such as SignalPaneTreeTableModel can depend on the interface instead
 * of the static class. Most settings are kept per trace and keyed by its GUID; the StatWindow
 * position and size take no trace key.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

// ReSharper disable once CheckNamespace
namespace PELTELOR.ElreVia.Trace.SignalPane {
	public class UserProjectOptionsWrapper : IUserProjectOptions {
		public bool GetHideDiagrams(Guid gdTrace) {
			return UserProjectOptions.GetHideDiagrams(gdTrace);
		}

		/// <summary>
		/// Flips the stored flag instead of setting a value, so a caller that needs the new state
		/// must read it back with GetHideDiagrams.
		/// </summary>
		public void ToggleHideDiagrams(Guid gdTrace) {
			UserProjectOptions.ToggleHideDiagrams(gdTrace);
		}

		public bool GetHideInstancePaths(Guid gdTrace) {
			return UserProjectOptions.GetHideInstancePaths(gdTrace);
		}

		public void ToggleHideInstancePaths(Guid gdTrace) {
			UserProjectOptions.ToggleHideInstancePaths(gdTrace);
		}

		public int GetSplitterPosition(Guid gdTrace) {
			return UserProjectOptions.GetSplitterPosition(gdTrace);
		}

		public void SetSplitterPosition(Guid gdTrace, int iX) {
			UserProjectOptions.SetSplitterPosition(gdTrace, iX);
		}

		/// <summary>
		/// A width is addressed by column index, total column count and online flag together, so
		/// each combination of these names its own entry.
		/// </summary>
		public int GetColumnWidthOfSet(Guid gdTrace, int iColIndex, int iCountColummns, bool bIsOnline) {
			return UserProjectOptions.GetColumnWidthOfSet(gdTrace, iColIndex, iCountColummns, bIsOnline);
		}

		public void SetColumnWidthOfSet(Guid gdTrace, int iColIndex, int iCountColummns, int iColWidth, bool bIsOnline) {
			UserProjectOptions.SetColumnWidthOfSet(gdTrace, iColIndex, iCountColummns, iColWidth, bIsOnline);
		}

		/// <summary>
		/// The int array is passed through as is, in both directions.
		/// </summary>
		public int[] GetListsOfExpandedNodes(Guid gdTrace) {
			return UserProjectOptions.GetListsOfExpandedNodes(gdTrace);
		}

		public void SetListsOfExpandedNodes(Guid gdTrace, int[] listOfExpandedNodes) {
			UserProjectOptions.SetListsOfExpandedNodes(gdTrace, listOfExpandedNodes);
		}

		public bool NodeExpansionStateSaved(Guid gdTrace) {
			return UserProjectOptions.NodeExpansionStateSaved(gdTrace);
		}

		public Point GetStatWindowPos() {
			return UserProjectOptions.GetStatWindowPos();
		}

		public void SetStatWindowPos(Point p) {
			UserProjectOptions.SetStatWindowPos(p);
		}

		public Size GetStatWindowSize() {
			return UserProjectOptions.GetStatWindowSize();
		}

		public void SetStatWindowSize(Size sz) {
			UserProjectOptions.SetStatWindowSize(sz);
		}

		public bool IsHideInstancePathsKey(IOptionKey key, string stValue) {
			return UserProjectOptions.IsHideInstancePathsKey(key, stValue);
		}
	}
}

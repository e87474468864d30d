/*
 * Per-user view options, mostly keyed by trace Guid: hidden diagrams and instance paths (toggled
 * rather than set), splitter position, column widths and expanded-node lists; the StatWindow
 * position and size take no trace.
 */
namespace PELTELOR.ElreVia.Trace.SignalPane
{
    using System;
    using System.Drawing;

    using PELTELOR.ElreVia.Core.Options;

    public interface IUserProjectOptions
    {
        bool GetHideDiagrams(Guid gdTrace);
        void ToggleHideDiagrams(Guid gdTrace);
        bool GetHideInstancePaths(Guid gdTrace);
        void ToggleHideInstancePaths(Guid gdTrace);
        int GetSplitterPosition(Guid gdTrace);
        void SetSplitterPosition(Guid gdTrace, int iX);
        /// <summary>
        /// A width is looked up by column index, column count and online flag together.
        /// </summary>
        int GetColumnWidthOfSet(Guid gdTrace, int iColIndex, int iCountColummns, bool bIsOnline);
        void SetColumnWidthOfSet(Guid gdTrace, int iColIndex, int iCountColummns, int iColWidth, bool bIsOnline);
        int[] GetListsOfExpandedNodes(Guid gdTrace);
        void SetListsOfExpandedNodes(Guid gdTrace, int[] listOfExpandedNodes);
        bool NodeExpansionStateSaved(Guid gdTrace);

        Point GetStatWindowPos();
        void SetStatWindowPos(Point p);
        Size GetStatWindowSize();
        void SetStatWindowSize(Size sz);

        bool IsHideInstancePathsKey(IOptionKey key, string stValue);
    }
}

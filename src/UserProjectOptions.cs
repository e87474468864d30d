/*
 * Stores per-trace view settings in one subkey of the project option root. These include
 * single/multi-channel mode, expanded tree nodes, splitter and column sizes, and hidden instance
 * paths or diagrams, plus the statistics window's bounds. Per-trace values live in collections
 * keyed by trace Guid. Each setter follows a read-modify-write cycle: fetch the stored collection
 * or a new empty one, change it, then assign it back. On that assignment, entries whose Guid no
 * longer names an object in the primary project are dropped. Legacy multi-channel data is
 * converted the first time SetMultiChannel finds it.
 */
#define CODE_ANALYSIS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace
{
    internal static class UserProjectOptions
    {
        private const string SUB_KEY = "{5E9339A2-520A-43ad-B252-AA43E5EC3C81}";

        private const string MULTICHANNEL = "MultiChannel";
        private const string SINGLECHANNEL = "SingleChannel";
        private const string LISTS_OF_EXPANDED_NODES = "ListsOfExpandedNodes";
        private const string SPLITTERPOS = "SplitterPosition";
        private const string HIDEINSTANCEPATHS = "HideInstancePaths";
        private const string HIDEDIAGRAMS = "HideDiagrams";
        private const string STAT_WINDOW_POS_X = "Stat_Window_Pos_X";
        private const string STAT_WINDOW_POS_Y = "Stat_Window_Pos_Y";
        private const string STAT_WINDOW_SIZE_WIDTH = "Stat_Window_Size_Width";
        private const string STAT_WINDOW_SIZE_HEIGHT = "Stat_Window_Size_Height";
        private const string COL_WIDTH = "ColWidth_{0}_Of_{1}_Columns_Online_{2}";

        private static void ConvertMultiChannelTraces()
        {
            // The old list is cleared before the loop. Each SetMultiChannel call therefore sees an
            // empty list and does not start this conversion again.
            ArrayList aMulti = MultiChannelTraces;
            MultiChannelTraces = new ArrayList();
            foreach (Guid g in TraceGuids())
            {
                // For example, with traces A and B and a legacy list holding A, the single-channel
                // list ends up holding only B.
                SetMultiChannel(g, aMulti.Contains(g));
            }
        }

        private static IEnumerable<Guid> TraceGuids()
        {
            // Only the primary project is searched. Guids are produced lazily as the caller
            // enumerates.
            int nProj = APEnvironment.Engine.Projects.PrimaryProject.Handle;
            foreach (Guid g in APEnvironment.ObjectMgr.GetAllObjects(nProj))
            {
                IMetaObjectStub stub = APEnvironment.ObjectMgr.GetMetaObjectStub(nProj, g);
                if (typeof(ITraceObject).IsAssignableFrom(stub.ObjectType))
                    yield return g;
            }
        }

        /// <summary>
        /// Processes multichannel mode of a trace
        /// </summary>
        /// <remarks>Multichannel mode has been removed from the trace editor, this method has only be kept for compatibility reasons. 
        /// It still processes the options, but has no effect as multichannel mode has been removed</remarks>
        /// <param name="gdTrace">Guid of the trace</param>
        /// <param name="bMulti">true if multichannel else false</param>
        [Obsolete("The functionality of storing multichannel mode in the options is obsolete and only supported for compatibility reasons. Please use the mechanisms of ITraceRecord6.Diagrams instead.")]
        public static void SetMultiChannel(Guid gdTrace, bool bMulti)
        {
            // A non-empty legacy list triggers a one-time conversion into the single-channel list
            // before this change is applied.
            if (MultiChannelTraces.Count != 0)
                ConvertMultiChannelTraces();  // conversion vor V2.4
            ArrayList aSingle = SingleChannelTraces;

            // Only the single-channel list is kept. Multi-channel mode is recorded as absence from
            // it, and adding a Guid twice is avoided.
            if (bMulti && aSingle.Contains(gdTrace))
                aSingle.Remove(gdTrace);
            else if (!bMulti && !aSingle.Contains(gdTrace))
                aSingle.Add(gdTrace);
            SingleChannelTraces = aSingle;
        }

        #region user extensions (properties)
        /// <summary>
        /// Zeitverlaufsmodus für alle Trace-Objekte merken
        /// </summary>
        // Arrayliste mit Guids aller Trace-Knoten, für die der Multichannel-Modus gewählt wurde
        private static ArrayList MultiChannelTraces
        {
            get { return GetValue(MULTICHANNEL, () => new ArrayList()); }
            set
            {
                // Stale Guids are pruned on every write, so stored lists shrink as traces are
                // deleted.
                ArrayList aNew = new ArrayList();
                foreach (Guid gd in value)
                {
                    if (ObjectExists(gd))
                        aNew.Add(gd);
                }
                OptionKey[MULTICHANNEL] = aNew;
            }
        }

        // Arrayliste mit Guids aller Trace-Knoten, für die der Singlechannel-Modus gewählt wurde
        private static ArrayList SingleChannelTraces
        {
            get { return GetValue(SINGLECHANNEL, () => new ArrayList()); }
            set
            {
                ArrayList aNew = new ArrayList();
                foreach (Guid gd in value)
                {
                    if (ObjectExists(gd))
                        aNew.Add(gd);
                }
                OptionKey[SINGLECHANNEL] = aNew;
            }
        }

        /// <summary>
        /// zu expandierende TreeViewNodes für letzten root-Knoten in jedem Trace-Objekt merken
        /// </summary>
        // je Locator eine Liste der zu expandierenden Nodes merken
        private static Hashtable ListsOfExpandedNodes
        {
            get { return GetValue(LISTS_OF_EXPANDED_NODES, () => new Hashtable()); }
            set
            {
                Hashtable htNew = new Hashtable();
                foreach (DictionaryEntry de in value)
                {
                    if (ObjectExists((Guid)de.Key))
                        htNew.Add(de.Key, de.Value);
                }
                OptionKey[LISTS_OF_EXPANDED_NODES] = htNew;
            }
        }

        /// <summary>
        /// Each call to the ListsOfExpandedNodes getter reads the option again. An unknown trace
        /// gets an empty array, not null.
        /// </summary>
        public static int[] GetListsOfExpandedNodes(Guid gdTrace)    // über die Trace-Guid
        {
            if (ListsOfExpandedNodes.ContainsKey(gdTrace))
                return (int[])ListsOfExpandedNodes[gdTrace];
            return Array.Empty<int>();
        }

        public static void SetListsOfExpandedNodes(Guid gdTrace, int[] listOfExpandedNodes)  // über die Trace-Guid
        {
            Hashtable htListOfExpandedNodes = ListsOfExpandedNodes;
            // Replaces any earlier array for this trace. The setter then prunes entries of deleted
            // objects before storing.
            htListOfExpandedNodes[gdTrace] = listOfExpandedNodes;
            ListsOfExpandedNodes = htListOfExpandedNodes;
        }

        internal static bool NodeExpansionStateSaved(Guid gdTrace)
        {
            // Distinguishes "nothing saved" from a saved empty list, which GetListsOfExpandedNodes
            // cannot do.
            return ListsOfExpandedNodes.ContainsKey(gdTrace);
        }

        /// <summary>
        /// Splitter-Position & Spaltenbreiten im Screen Layout für alle Trace-Objekte merken
        /// </summary>
        // Hashtable mit Guid als Key und Splitter-Position als Value
        private static Hashtable SplitterPositions
        {
            get { return GetValue(SPLITTERPOS, () => new Hashtable()); }
            set
            {
                Hashtable htNew = new Hashtable();
                foreach (DictionaryEntry de in value)
                {
                    if (ObjectExists((Guid)de.Key))
                        htNew.Add(de.Key, de.Value);
                }
                OptionKey[SPLITTERPOS] = htNew;
            }
        }

        public static int GetSplitterPosition(Guid gdTrace) // über die Trace-Guid
        {
            if (SplitterPositions.ContainsKey(gdTrace))
                return (int)SplitterPositions[gdTrace];
            // -1 means no position was stored for this trace.
            return -1;
        }

        public static void SetSplitterPosition(Guid gdTrace, int iX) // über die Trace-Guid
        {
            Hashtable htSplitterPositions = SplitterPositions;
            htSplitterPositions[gdTrace] = iX;
            SplitterPositions = htSplitterPositions;
        }

        // Hashtable mit Guid als Key und Spaltenbreiten als Value
        private static string GetColumnWidthOptionKey(int iColIndex, int iCountColummns, bool bIsOnline)
        {
            int online = bIsOnline ? 1 : 0;
            // For example, column 2 of 5 while online gives "ColWidth_2_Of_5_Columns_Online_1".
            // Each layout and online state thus has its own Guid-to-width table.
            return string.Format(COL_WIDTH, iColIndex, iCountColummns, online);
        }

        internal static int GetColumnWidthOfSet(Guid gdTrace, int iColIndex, int iCountColummns, bool bIsOnline)
        {
            Hashtable columnWidths = GetColumnWidths(GetColumnWidthOptionKey(iColIndex, iCountColummns, bIsOnline));
            if (columnWidths.ContainsKey(gdTrace))
                return (int)columnWidths[gdTrace];
            // -1 means no width was stored for this trace in this layout.
            return -1;
        }

        internal static void SetColumnWidthOfSet(Guid gdTrace, int iColIndex, int iCountColummns, int iColWidth, bool bIsOnline)
        {
            string strOptionKey = GetColumnWidthOptionKey(iColIndex, iCountColummns, bIsOnline);
            Hashtable htSetColumnWidths = GetColumnWidths(strOptionKey);
            htSetColumnWidths[gdTrace] = iColWidth;
            SetColumnWidths(strOptionKey, htSetColumnWidths);
        }

        public static bool GetHideInstancePaths(Guid gdTrace)
        {
            // Instanzpfade ausblenden
            return HideInstancePaths.ContainsKey(gdTrace);
        }

        internal static bool GetHideDiagrams(Guid gd)
        {
            return HideDiagrams.ContainsKey(gd);
        }

        internal static void ToggleHideDiagrams(Guid gd)
        {
            Hashtable htHideDiagrams = HideDiagrams;
            // Toggling by presence: an existing entry is removed and a missing one is added with a
            // placeholder value.
            if (htHideDiagrams.ContainsKey(gd))
                htHideDiagrams.Remove(gd);
            else
                htHideDiagrams.Add(gd, true);
            HideDiagrams = htHideDiagrams;
        }

        public static void ToggleHideInstancePaths(Guid gdTrace)
        {
            // Instanzpfade ausblenden umschalten
            Hashtable htHideInstancePaths = HideInstancePaths;
            if (htHideInstancePaths.ContainsKey(gdTrace))
                htHideInstancePaths.Remove(gdTrace);
            else
                htHideInstancePaths.Add(gdTrace, true);
            HideInstancePaths = htHideInstancePaths;
        }

        public static bool IsHideInstancePathsKey(IOptionKey key, string stValue)
        {
            // The test matches by name only. The key's parent must itself have no parent and share
            // the name of this class's root, the key must carry the subkey's name, and the value
            // name must be the hide-instance-paths entry.
            IOptionKey parent = key.ParentKey;
            IOptionKey roottrace = OptionKey;
            return parent != null && parent.ParentKey == null && parent.Name == roottrace.ParentKey.Name
                && key.Name == roottrace.Name && stValue == HIDEINSTANCEPATHS;
        }

        // Hashtable mit Guid als Key und bool (irrelevant) als Value für alle Trace-Objektknoten,
        // für die Instanzpfade ausgeblendet sind
        private static Hashtable HideInstancePaths
        {
            get { return GetValue(HIDEINSTANCEPATHS, () => new Hashtable()); }
            set
            {
                Hashtable htNew = new Hashtable();
                foreach (DictionaryEntry de in value)
                {
                    if (ObjectExists((Guid)de.Key))
                        htNew.Add(de.Key, de.Value);
                }
                OptionKey[HIDEINSTANCEPATHS] = htNew;
            }
        }

        private static Hashtable HideDiagrams
        {
            get { return GetValue(HIDEDIAGRAMS, () => new Hashtable()); }
            set
            {
                Hashtable htNew = new Hashtable();
                foreach (DictionaryEntry de in value)
                {
                    if (ObjectExists((Guid)de.Key))
                        htNew.Add(de.Key, de.Value);
                }
                OptionKey[HIDEDIAGRAMS] = htNew;
            }
        }

        public static Point GetStatWindowPos()
        {
            // Each coordinate defaults to -1 on its own when it is not stored.
            return new Point(GetValue(STAT_WINDOW_POS_X, () => -1),
                                                    GetValue(STAT_WINDOW_POS_Y, () => -1));
        }

        public static void SetStatWindowPos(Point p)
        {

            OptionKey[STAT_WINDOW_POS_X] = p.X;
            OptionKey[STAT_WINDOW_POS_Y] = p.Y;
        }

        public static Size GetStatWindowSize()
        {
            // Width and height default to 0 when not stored.
            return new Size(GetValue(STAT_WINDOW_SIZE_WIDTH, () => 0), GetValue(STAT_WINDOW_SIZE_HEIGHT, () => 0));
        }

        public static void SetStatWindowSize(Size sz)
        {
            OptionKey[STAT_WINDOW_SIZE_WIDTH] = sz.Width;
            OptionKey[STAT_WINDOW_SIZE_HEIGHT] = sz.Height;
        }
        #endregion

        #region Helper
        private static T GetValue<T>(string st, Func<T> def)
        {
            return GetOptionValue(OptionKey, st, def);
        }

        private static T GetOptionValue<T>(IOptionKey key, string st, Func<T> def)
        {
            // A value stored with a different type counts as missing. The default factory runs
            // only in that case, so no empty collection is built when a value exists.
            return key.HasValue(st, typeof(T)) ? (T)key[st] : def();
        }

        private static IOptionKey OptionKey
        {
            // The key is fetched again on every access through CreateSubKey on the project root,
            // rather than being cached.
            get { return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Project).CreateSubKey(SUB_KEY); }
        }

        private static Hashtable GetColumnWidths(string stKey)
        {
            return GetValue(stKey, () => new Hashtable());
        }

        [SuppressMessage("Minor Code Smell", "S3267:Loops should be simplified with \"LINQ\" expressions", Justification = "Loop cannot be simplified, because not supported by Hashtable and Hashtable must be used to store in the user options")]
        private static void SetColumnWidths(string stKey, Hashtable htAlreadyExisting)
        {
            Hashtable htSetColumnWidth = new Hashtable();
            foreach (DictionaryEntry de in htAlreadyExisting)
            {
                // Applies the same stale-Guid pruning as the property setters, here for a table
                // named at run time.
                if (ObjectExists((Guid)de.Key))
                    htSetColumnWidth.Add(de.Key, de.Value);
            }
            OptionKey[stKey] = htSetColumnWidth;
        }

        private static bool ObjectExists(Guid gd)
        {
            IProject prim = APEnvironment.Engine.Projects.PrimaryProject;
            // Without a primary project, every Guid counts as existing, so nothing is pruned.
            return prim == null || APEnvironment.ObjectMgr.ExistsObject(prim.Handle, gd);
        }
        #endregion
    }
}

/*
 * Immutable display data for up to two cursors plus a difference string. When only the second
 * cursor is set, it also fills FirstCursor, so a lone cursor always appears as FirstCursor. A null
 * pair leaves both cursor properties null.
 */
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    class FCursorsDrawInfo
    {
        public FCursorsDrawInfo(Pair<FCursorDrawInfo, FCursorDrawInfo>? cursors, string stDiff)
        {
            if (cursors != null)
            {
                // If first is null, both properties refer to the second cursor's object.
                FirstCursor = cursors.Value.first ?? cursors.Value.second;
                SecondCursor = cursors.Value.second;
            }
            DiffString = stDiff;
        }

        public FCursorDrawInfo FirstCursor { get; }

        public FCursorDrawInfo SecondCursor { get; }

        public string DiffString { get; }
    }

    class FCursorDrawInfo
    {
        public FCursorDrawInfo(string stValue, bool bSelected)
        {
            Value = stValue;
            Selected = bSelected;
        }

        public string Value { get; }

        public bool Selected { get; }
    }
}

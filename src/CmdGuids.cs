/*
 * Holds fixed Guids for the cut, copy, delete and paste edit commands as static readonly fields,
 * so every use compares against the same values.
 */
using System;

namespace PELTELOR.ElreVia.Trace
{
  internal static class CmdGuids
  {
    public static readonly Guid EditCut = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
    public static readonly Guid EditCopy = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
    public static readonly Guid EditDelete = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
    public static readonly Guid EditPaste = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
  }
}

// Stand-in for the host IDE's utility library (parameter locations): not the real one. It holds only
// the members the Trace plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PELTELOR.ElreVia.Utilities
{
	/// <summary>
	/// Location of a device parameter, written as text in the stand-in form
	/// <c>P#&lt;ParameterId&gt;{.&lt;SubElement&gt;}</c>, e.g. "P#1001.Value".
	/// The prefix keeps it apart from IEC variable expressions.
	/// </summary>
	public class ParamLoc
	{
		private const string PREFIX = "P#";
		private readonly string[] m_subElements;

		public ParamLoc(uint uiParameterId, IEnumerable<string> subElements)
		{
			ParameterId = uiParameterId;
			m_subElements = subElements == null ? new string[0] : new List<string>(subElements).ToArray();
		}

		public uint ParameterId { get; }

		/// <summary>Names of the data elements below the parameter, outermost first.</summary>
		public IList<string> SubElements
		{
			get { return Array.AsReadOnly(m_subElements); }
		}

		/// <summary>Parses the text form; gives null for anything that is not a parameter location.</summary>
		public static ParamLoc Parse(string st)
		{
			if (st == null)
			{
				return null;
			}
			st = st.Trim();
			if (!st.StartsWith(PREFIX, StringComparison.Ordinal))
			{
				return null;
			}
			int i = PREFIX.Length;
			int iStart = i;
			while (i < st.Length && char.IsDigit(st[i]))
			{
				i++;
			}
			uint uiId;
			if (i == iStart || !uint.TryParse(st.Substring(iStart, i - iStart), NumberStyles.None, CultureInfo.InvariantCulture, out uiId))
			{
				return null;
			}
			var subs = new List<string>();
			while (i < st.Length && st[i] == '.')
			{
				i++;
				iStart = i;
				while (i < st.Length && (char.IsLetterOrDigit(st[i]) || st[i] == '_'))
				{
					i++;
				}
				if (i == iStart || char.IsDigit(st[iStart]))
				{
					return null;
				}
				subs.Add(st.Substring(iStart, i - iStart));
			}
			if (i != st.Length)
			{
				return null;
			}
			return new ParamLoc(uiId, subs);
		}

		/// <summary>The text form that Parse reads back.</summary>
		public override string ToString()
		{
			var sb = new StringBuilder(PREFIX);
			sb.Append(ParameterId.ToString(CultureInfo.InvariantCulture));
			foreach (string sub in m_subElements)
			{
				sb.Append('.').Append(sub);
			}
			return sb.ToString();
		}
	}
}

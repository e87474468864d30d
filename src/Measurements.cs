using System.Diagnostics;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Measurement information of the trace: timestamps and values
	/// </summary>
	internal class Measurements
	{
		#region Public Fields
		/// <summary>
		/// Nothing in this class keeps both arrays the same length.
		/// </summary>
		public uint[] timestamps;
		public object[] values;
		#endregion
    } //class
}

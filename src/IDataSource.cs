using PELTELOR.ElreVia.TraceObject;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>Return codes of AsyncReadData</summary>
	public enum ReadResult { OK, TraceStopped, TemporaryError, Error };

	/// <summary>
	/// Interface for export functions of 
	/// data source classes used to read trace data from different devices.
	/// </summary>
	internal interface IDataSource : IDisposable
	{
		/// <summary>Register watches to refresh trace</summary>
		void RegisterWatches(ITraceRecord tr);
		/// <summary>Unregister all watches</summary>
		void UnRegisterWatches();
		/// <summary>Reset the recording if it is triggered</summary>
		void ResetTrigger(ITraceRecord tr);
		/// <summary>Read trace data only if watches registered </summary>
		ReadResult PrepareReadData(ITraceRecord tr, out string stErrorMsg);
		/// <summary>Read trace data only if watches registered </summary>
		Task<ReadResultAndMessage> PrepareReadDataAsync(ITraceRecord tr);
		/// <summary>Read trace data of an already evalueted variable</summary>
		bool ReadVariableData(ITraceRecord tr, ITraceVariable tv, out IList<UInt64> ts, out IList<object> ys);
		/// <summary>check whether set watches registered</summary>
		bool WatchesRegistered { get; }

		/// <summary>String as error message and (void as success result) if datasource is ready to send download trace command to device </summary>
		bool Download();
		/// <summary>String as error message and (void as success result) if datasource is ready to send login trace command to device </summary>
		bool Login(ITraceRecord trCur);
		/// <summary>device trace is logged out, indepented of its running state</summary>
		void Logout();
		/// <summary>indication if trace is logged online of device</summary>
		bool IsLoggedIn();
		/// <summary>Device Trace is uptodate when atleast one settings ,buffer Settings or set watches are uptodate</summary>
		bool IsUpToDate(ITraceRecord tr);
		/// <summary>send start command to device, if trace command was not sent it sends setupand start trace</summary>
		bool Start();
		/// <summary>send stop command to device </summary>
		bool Stop();
		/// <summary>returns device trace has started or not</summary>
		bool IsRunning();
	}
}

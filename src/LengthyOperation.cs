/*
 * Scopes an engine lengthy operation: constructing it starts the operation and exposes its
 * progress callback, and disposing it finishes the operation.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Trace;

namespace PELTELOR.ElreVia.Trace
{
	class LengthyOperation : IDisposable
	{
		readonly IProgressCallback m_cb;

		public LengthyOperation()
		{
			m_cb = ((IEngine)APEnvironment.Engine).StartLengthyOperation();
		}

		public IProgressCallback ProgressCallback
		{
			get { return m_cb; }
		}

		public void Dispose()
		{
			m_cb.Finish();
		}
	}
}

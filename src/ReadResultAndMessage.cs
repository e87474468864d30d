namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Result of reading a trace packet from the controller, with the message that explains an
	/// error.
	/// </summary>
	public class ReadResultAndMessage
	{
		public ReadResultAndMessage(ReadResult result, string stMessage)
		{
			Result = result;
			Message = stMessage;
		}

		public ReadResult Result { get; }

		public string Message { get; }
	}
}

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// The input area of the trace configuration that a message refers to. Helper.Pos packs it
	/// into a message position, so every value stays below 100.
	/// </summary>
	public enum InputPosition
	{
		None = 0,
		Start = 1,
		Task = 2,
		Condition = 3,
		Trigger = 4,
		TriggerLevel = 5,
		// the variable settings mark the position of a variable error as Start
		Variable = Start
	}
}

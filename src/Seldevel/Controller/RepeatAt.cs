namespace Seldevel.Controller
{
	/// <summary>
	/// How a scheduled run repeats; the CollectorSettings constructor takes it with the schedule
	/// start time.
	/// </summary>
	public enum RepeatAt
	{
		Never,
		Daily,
		Weekly
	}
}

using Newtonsoft.Json;

namespace ObnoVo
{
	public delegate void dOnlyEvent(KStateQUnit unit);

	public delegate void dEventWithDT(float dt, KStateQUnit unit);

	/// <summary>
	/// One state of a KStateQ: entered once, stepped until IsFinished, then left.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class KStateQUnit
	{
		public dOnlyEvent EnterState;
		public dEventWithDT StateStep;
		public dOnlyEvent LeaveState;

		[JsonProperty] public bool IsFinished;

		/// <summary>
		/// Seconds spent in the state, counting the step in progress.
		/// </summary>
		[JsonProperty] public float keeptime;
	}
}

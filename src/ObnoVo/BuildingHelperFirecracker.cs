using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Fireworks: once lit they go off for Duration seconds.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class BuildingHelperFirecracker : BuildingHelper
	{
		public const float Duration = 30f;

		[JsonProperty]
		public float LeftTime;

		public bool Runing
		{
			get { return LeftTime > 0; }
		}

		public void TurnOn(bool loop)
		{
			LeftTime = Duration;
		}

		public override void Step(float dt)
		{
			if (LeftTime > 0)
			{
				LeftTime -= dt;
			}
		}
	}
}

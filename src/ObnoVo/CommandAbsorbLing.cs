using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Draw ling from a target thing or a grid (targetkey).
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandAbsorbLing : CommandCanSeeBase
	{
		[JsonProperty]
		public int targetkey;
		[JsonProperty]
		public int age;
		[JsonProperty]
		public int TargetID;

		public Thing target
		{
			get { return ThingMgr.Instance.FindThingByID(TargetID); }
		}

		/// <summary>
		/// objs: target thing; or grid key, thing there (may be null), age.
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			if (objs.Length == 0)
			{
				return;
			}
			Thing t;
			if (objs[0] is int)
			{
				targetkey = (int)objs[0];
				t = objs.Length > 1 ? objs[1] as Thing : null;
				age = objs.Length > 2 && objs[2] is int ? (int)objs[2] : 0;
				if (t == null && age > 0)
				{
					// Closed door on open ground: a marker at the place to go to, gone with the command.
					t = ThingMgr.Instance.AddMarkThing(targetkey, World.Instance.map);
				}
			}
			else
			{
				t = objs[0] as Thing;
				targetkey = t == null ? 0 : t.Key;
			}
			TargetID = t == null ? 0 : t.ID;
		}

		protected override void OnFinished(bool did)
		{
			Thing t = target;
			if (t != null && t.ThingType == g_emThingType.None)
			{
				ThingMgr.Instance.RemoveThing(t, false, false);
			}
		}
	}
}

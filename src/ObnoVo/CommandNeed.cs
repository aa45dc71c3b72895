using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// A need's self-command (EatFood, TakeRest, ...): the need keeps it at every level in WorkParam0,
	/// and level 1 means satisfied, so it is found only from level 2.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandNeed : Command
	{
		protected override bool CouldBeFind(Npc npc)
		{
			return WorkParam0 is int && (int)WorkParam0 >= 2 && base.CouldBeFind(npc);
		}
	}
}

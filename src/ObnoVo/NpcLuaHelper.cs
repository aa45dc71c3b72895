using XLua;

namespace ObnoVo
{
	/// <summary>
	/// What a Lua script sees of an npc ("me" in NPC scripts): the npc itself.
	/// </summary>
	[LuaCallCSharp(GenFlag.No)]
	public class NpcLuaHelper
	{
		public Npc npc;

		public NpcLuaHelper(Npc n)
		{
			npc = n;
		}

		public void Destroy()
		{
			npc = null;
		}
	}
}

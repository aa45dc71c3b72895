using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// Treat the owner: found while he has an injury asking for treatment, whose id goes in
	/// WorkParam0, with an elixir drug within the healer's reach in WorkParam1 (or none).
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandTreatHim : Command
	{
		protected override bool CouldBeFind(Npc npc)
		{
			Npc patient = OwnerThing as Npc;
			NpcBodyData.NpcDamage damage = null;
			foreach (NpcBodyData.NpcBodyPart part in patient.PropertyMgr.BodyData.DamageParts)
			{
				foreach (NpcBodyData.NpcDamage d in part.Damages)
				{
					if (damage == null && part.Integrity > 0 && d.TreatDuration <= 0f && d.def.TreatConstant != 0f && d.def.Lable == g_emDamageLable.None)
					{
						damage = d;
					}
				}
			}
			if (damage == null)
			{
				return false;
			}
			WorkParam0 = damage.ID;
			WorkParam1 = npc.map.Things.FindItem(npc, 9999, null, 0, true, null, 0, 9999, (ItemThing it) => it.def.Item.Lable == g_emItemLable.Drug && it.def.Item.Elixir != null);
			return base.CouldBeFind(npc);
		}
	}
}

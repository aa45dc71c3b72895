/*
 * Lua-facing context for a map story, plus the definition and runtime records of secrets.
 * StoryLuaHelper carries the place's school, item caches and the active secret, and its methods
 * resolve the bound thing or NPC by ID through ThingMgr.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using XLua;

namespace ObnoVo
{
	[LuaCallCSharp(GenFlag.No)]
	public class StoryLuaHelper
	{
		public int School;

		public string Place;

		public List<NpcDamagePackUnit> DamageCache;

		public List<DropItemData> ItemCache;

		public List<DropItemData> ItemCache2;

		public List<DropItemData> ItemCache3;

		public List<DropItemData> ItemCache4;

		public List<DropItemData> ItemCache5;

		public List<DropItemData> PlaceProduce;

		public List<DropItemData> PlaceHighProduce;

		public List<int> PlaceSecrets;

		public List<string> PlaceChildren;

		public SecretData Secret;

		/// <summary>
		/// Removes the secret through MapStoryMgr and then clears it, so repeat calls do nothing;
		/// for secret 39 with the NewBee flag set, it also finishes TeachMgr task 16.
		/// </summary>
		public void FinishSecret()
		{
			if (Secret != null)
			{
				MapStoryMgr.Instance.RemoveSecret(Secret);
				if (World.Instance.NewBee && Secret.ID == 39)
				{
					TeachMgr.Instance.FinishTask(16);
				}
				Secret = null;
			}
		}

		/// <summary>
		/// Returns 0 when School is not positive or has no data.
		/// </summary>
		public int GetPlaceSchoolRank()
		{
			if (School > 0)
			{
				SchoolData schoolData = SchoolGlobleMgr.Instance.GetSchoolData(School);
				if (schoolData != null)
				{
					return (int)schoolData.Rank;
				}
			}
			return 0;
		}

		public void RemoveBindItem()
		{
			// A Bind of 0 or less means nothing is bound, and a bound thing that cannot be found
			// is ignored.
			if (Secret == null || Secret.Bind <= 0)
			{
				return;
			}
			Thing thing = ThingMgr.Instance.FindThingByID(Secret.Bind);
			if (thing != null)
			{
				ThingMgr.Instance.RemoveThing(thing, false, false);
			}
		}

		public NpcLuaHelper GetBindNpc()
		{
			if (Secret == null || Secret.Bind <= 0)
			{
				return null;
			}
			Npc npc = ThingMgr.Instance.FindThingByID(Secret.Bind) as Npc;
			if (npc != null)
			{
				return npc.LuaHelper;
			}
			return null;
		}

		public Thing GetBindThing()
		{
			if (Secret != null && Secret.Bind > 0)
			{
				Thing thing = ThingMgr.Instance.FindThingByID(Secret.Bind);
				return thing;
			}
			return null;
		}

		/// <summary>
		/// Same as GetBindNpc but reads DoBind; returns null unless the lookup finds an Npc.
		/// </summary>
		public NpcLuaHelper GetDoingNpc()
		{
			if (Secret == null || Secret.DoBind <= 0)
			{
				return null;
			}
			Npc npc = ThingMgr.Instance.FindThingByID(Secret.DoBind) as Npc;
			if (npc != null)
			{
				return npc.LuaHelper;
			}
			return null;
		}
	}

	public class SecretDef
	{
		public int ID;

		public string Name;

		public string Story;

		public string Place;

		public bool Auto;

		public float Begin;

		public float Duration;

		public float Interval;

		public string Desc;

		public string EndDesc;

		public bool Once;

		public bool Hide;
	}

	public class SecretData
	{
		public string Place;

		public int ID;

		public float End;

		public int Bind;

		public int DoBind;
	}
}

using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// One grid of a zone. In a storage zone it holds one stack kind (LockThingDef); its Lock
	/// counts the room left, which carriers lock. In a plant zone it keeps a Plant command while
	/// its grid lacks the zone's plant, and orders the harvest of the zone's ripe plant.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SpaceThing : Thing
	{
		[JsonProperty]
		public int AreaID;
		[JsonProperty]
		public int StoredCount;
		[JsonProperty]
		private string m_szLockDef;

		private ThingDef m_cLockThingDef;
		private float m_fCheck;

		public SpaceThing()
		{
		}

		public SpaceThing(Map _map, AreaBase area) : base(g_emThingType.Space, _map, g_emThingDir.Down)
		{
			AreaID = area == null ? 0 : area.ID;
		}

		public AreaBase ParentArea
		{
			get { return AreaMgr.Instance.FindAreaByID(AreaID); }
		}

		public ThingDef LockThingDef
		{
			get { return m_cLockThingDef; }
			set
			{
				m_cLockThingDef = value;
				m_szLockDef = value == null ? null : value.Name;
			}
		}

		/// <summary>
		/// The plant on the grid, or in a storage zone the item lying there.
		/// </summary>
		public Thing CurThing
		{
			get
			{
				if (!AtG)
				{
					return null;
				}
				var t = map.Things.GetThingAtGrid(Key, g_emThingType.Plant);
				if (t == null && !(ParentArea is AreaPlant))
				{
					t = map.Things.GetThingAtGrid(Key, g_emThingType.Item);
				}
				return t;
			}
		}

		private int Capacity
		{
			get { return LockThingDef == null ? def.MaxStack : Mathf.Min(def.MaxStack, LockThingDef.MaxStack); }
		}

		public override void OnInit(ThingDef def, bool load = false)
		{
			if (load && !string.IsNullOrEmpty(m_szLockDef))
			{
				m_cLockThingDef = ThingMgr.Instance.GetDef(g_emThingType.Item, m_szLockDef);
			}
			Lock.ChangeTotalCount(Mathf.Max(0, Capacity - StoredCount));
		}

		public void PutInThing(ItemThing item)
		{
			item.SpaceThing = this;
			LockThingDef = item.def;
			StoredCount += item.Count;
			Lock.ChangeTotalCount(Mathf.Max(0, Capacity - StoredCount));
		}

		public void PickOutThing(int count)
		{
			StoredCount = Mathf.Max(0, StoredCount - count);
			if (StoredCount == 0 && Lock.LockCount == 0)
			{
				LockThingDef = null;
			}
			Lock.ChangeTotalCount(Mathf.Max(0, Capacity - StoredCount));
		}

		protected override void OnStep(float dt)
		{
			m_fCheck -= dt;
			if (m_fCheck > 0)
			{
				return;
			}
			m_fCheck = 2;
			var area = ParentArea as AreaPlant;
			if (area == null)
			{
				return;
			}
			var plant = CurThing as PlantThing;
			bool need = !string.IsNullOrEmpty(area.PlantName) && (plant == null || plant.def.Name != area.PlantName || !plant.IsAlive || plant.PlantState > g_emPlantState.Ripe);
			var cmd = CheckCommandSingle("Plant", false) as CommandPlant;
			if (need && (cmd == null || cmd.PlantName != area.PlantName))
			{
				RemoveCommand("Plant");
				AddCommand("Plant", area.PlantName);
			}
			else if (!need && cmd != null)
			{
				RemoveCommand("Plant");
			}
			if (!need && plant != null && plant.def.Name == area.PlantName && plant.PlantState == g_emPlantState.Ripe)
			{
				plant.AddCommandIfNotExist("Harvest");
			}
		}
	}
}

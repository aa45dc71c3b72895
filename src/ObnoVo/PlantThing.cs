using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// A plant, tree or rock node. Living plants grow (GrowProgress 0..100), then ripen their
	/// harvest (HarvestProgress 0..100); rocks and objects only wait to be mined.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class PlantThing : Thing
	{
		[JsonProperty]
		public float GrowProgress;
		[JsonProperty]
		public float HarvestProgress;
		[JsonProperty]
		public g_emPlantState PlantState { get; private set; }
		[JsonProperty]
		public bool GlowPlant;

		public PlantView View { get; private set; }

		public PlantThing()
		{
		}

		public PlantThing(Map _map) : base(g_emThingType.Plant, _map, g_emThingDir.Down)
		{
		}

		/// <summary>
		/// Rocks and objects do not grow.
		/// </summary>
		public bool GrowDisable
		{
			get { return def.Plant.Kind == g_emPlantKind.Mine || def.Plant.Kind == g_emPlantKind.Object; }
		}

		public bool IsAlive
		{
			get { return PlantState < g_emPlantState.Dried; }
		}

		/// <summary>
		/// Plants rest in winter.
		/// </summary>
		public bool IsRest
		{
			get { return world != null && world.Weather.GetSeason() == g_emSeason.Winter; }
		}

		protected override void OnStep(float dt)
		{
			if (!AtG || GrowDisable || !IsAlive || IsRest)
			{
				return;
			}
			if (GrowProgress < 100)
			{
				GrowUp(dt / (Mathf.Max(0.01f, def.Plant.GrowTime) * World.DaySecond) * 100);
			}
			else if (def.Harvest != null && def.Harvest.HarvestItems != null && def.Harvest.HarvestItems.Count > 0 && PlantState < g_emPlantState.Ripe)
			{
				HarvestProgress = Mathf.Min(100, HarvestProgress + dt / (Mathf.Max(0.01f, def.Plant.HarvestTime) * World.DaySecond) * 100);
				PlantState = HarvestProgress >= 100 ? g_emPlantState.Ripe : g_emPlantState.Riping;
			}
		}

		private List<ItemThing> Drop(List<ItemGroup> items, float rate)
		{
			var rs = new List<ItemThing>();
			if (items == null)
			{
				return rs;
			}
			foreach (var g in items)
			{
				int c = Mathf.RoundToInt(g.Count * rate);
				if (c > 0)
				{
					rs.AddRange(map.DropItems(g.Name, null, c, Key));
				}
			}
			return rs;
		}

		/// <summary>
		/// Drops the ripe harvest. A crop is spent by it; a bush grows its harvest again.
		/// </summary>
		public List<ItemThing> DoHarvest(Npc npc = null, bool byhand = true, float rate = 1)
		{
			if (def.Harvest == null)
			{
				return new List<ItemThing>();
			}
			var rs = Drop(def.Harvest.HarvestItems, rate * HarvestProgress / 100f);
			HarvestProgress = 0;
			if (def.Harvest.CheckHarvestTag(g_emHarvestTag.Harvest))
			{
				PlantState = g_emPlantState.HarvestedDie;
			}
			else if (IsAlive)
			{
				PlantState = g_emPlantState.Growing;
			}
			return rs;
		}

		/// <summary>
		/// Drops what cutting or mining gives: all of it for a rock, by growth for a plant.
		/// </summary>
		public List<ItemThing> DoDrop(Npc npc = null, bool byhand = true, float rate = 1)
		{
			if (def.Harvest == null)
			{
				return new List<ItemThing>();
			}
			return Drop(def.Harvest.DropItems, GrowDisable ? rate : rate * GrowProgress / 100f);
		}

		/// <summary>
		/// A felled tree leaves its stump; anything else goes.
		/// </summary>
		public void CutRemove()
		{
			if (def.Plant.Kind == g_emPlantKind.HighPlant && PlantState != g_emPlantState.HarvestedDie)
			{
				PlantState = g_emPlantState.HarvestedDie;
				GrowProgress = 0;
				HarvestProgress = 0;
				UpdateSize();
				return;
			}
			ThingMgr.Instance.RemoveThing(this, false, false);
		}

		protected override void OnDeath(g_emDamageSource source)
		{
			if (source == g_emDamageSource.Fire && IsAlive)
			{
				PlantState = g_emPlantState.FireDie;
				Hp = 1;
				return;
			}
			// Worked down by mining or cutting: the toil drops its items and removes it.
			if (source == g_emDamageSource.Work)
			{
				return;
			}
			base.OnDeath(source);
		}

		/// <summary>
		/// Growth by add percent, from time (OnStep) or a spell.
		/// </summary>
		public void GrowUp(float add)
		{
			if (GrowProgress < 100)
			{
				GrowProgress = Mathf.Min(100, GrowProgress + add);
				PlantState = g_emPlantState.Growing;
				if (GrowProgress >= 100)
				{
					UpdateSize();
				}
			}
		}

		public void UpdateSize(bool anim = true)
		{
			if (View != null)
			{
				View.UpdateSize(GrowDisable ? 1f : Mathf.Lerp(0.3f, 1f, GrowProgress / 100f));
			}
		}

		public void UpdateTex()
		{
			UpdateSize(false);
		}

		public override void OnDraw(bool frist)
		{
			if (frist)
			{
				View = new PlantView(this);
				UpdateSize(false);
			}
		}

		public override void OnClearDraw()
		{
			View = null;
		}
	}
}

using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Draws ling into the worker: from the ground where it sits, or out of a target thing, until
	/// the source is dry, the worker is full or the time is up.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilAbsorbLing : ToilBase
	{
		[JsonProperty]
		private int targetid;
		private Thing target;

		public ToilAbsorbLing()
		{
		}

		public ToilAbsorbLing(Thing t)
		{
			target = t;
			targetid = t.ID;
		}

		public override string ToilAnimation
		{
			get { return target == null || target == npc ? "dazuo" : "chuangong1"; }
		}

		protected override void OnAfterLoad(SL_Toil data)
		{
			if (targetid > 0)
			{
				target = ThingMgr.Instance.FindThingByID(targetid);
			}
		}

		protected override bool OnCheckCondition()
		{
			return targetid == 0 || (target != null && target.IsValid);
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			MagicDef magic = PracticeMgr.Instance.GetMagicDef(Job.CMD.WorkParam3 as string);
			if (magic != null)
			{
				if (npc.LingV < magic.CostLing || (npc.MaxAge - npc.Age) < magic.CostAge)
				{
					unit.IsFinished = true;
					return;
				}
				npc.AddLing(-magic.CostLing);
				npc.PropertyMgr.AddMaxAge(-magic.CostAge);
				npc.PropertyMgr.Practice.AddPenalty(magic.Penalty);
				if (Job.CMD.def.Param == 10)
				{
					// Closed door: the chosen years of life buy years/Param2 seconds, at twice that in essence.
					int age = ((CommandAbsorbLing)Job.CMD).age;
					npc.PropertyMgr.AddMaxAge(-age);
					npc.Needs.AddNeedValue(g_emNeedType.Practice, -age / magic.Param2 * 2f);
				}
			}
			if (npc.view != null && target != null && target != npc)
			{
				npc.view.Face2Pos(target.ViewPos, true);
			}
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			int param = Job.CMD.def.Param;
			// A draw at a thing's place (param 6) lasts much longer than a plain draw.
			float len = param == 6 ? 300f : 60f;
			if (param == 5)
			{
				// Growing a plant: the spell's ling makes it grow up over the draw.
				PlantThing plant = (PlantThing)target;
				plant.GrowUp(100f * dt / len);
				SetProgress(unit.keeptime / len);
				if (plant.GrowProgress >= 100f)
				{
					unit.IsFinished = true;
					m_bDid = true;
				}
				return;
			}
			if (param == 10)
			{
				MagicDef magic = PracticeMgr.Instance.GetMagicDef(Job.CMD.WorkParam3 as string);
				len = ((CommandAbsorbLing)Job.CMD).age / magic.Param2;
			}
			float room = Mathf.Max(0f, npc.MaxLing - npc.LingV);
			float v;
			if (target == null || target == npc || param == 10)
			{
				v = Mathf.Max(0f, npc.map.GetLing(npc.Key)) * 0.02f * npc.GetProperty("LingAbsorbSpeed") * dt;
			}
			else
			{
				v = Mathf.Min(target.LingV, Mathf.Max(1f, target.LingV * 0.1f) * dt);
				target.AddLing(-Mathf.Min(v, room));
			}
			v = Mathf.Min(v, room);
			npc.AddLing(v);
			npc.PropertyMgr.Practice.AddPractice(v * 0.1f);
			SetProgress(unit.keeptime / len);
			bool dry = target != null && target != npc && param != 10 && target.LingV <= 0f;
			if (unit.keeptime >= len || dry || (room <= 0f && param != 10))
			{
				unit.IsFinished = true;
				m_bDid = true;
			}
		}

		public override string GetDesc()
		{
			return TFMgr.Get("吸灵");
		}

		public override string GetToilKey()
		{
			return "practice";
		}
	}
}

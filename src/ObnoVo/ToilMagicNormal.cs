/*
 * Reads the magic from the command's WorkParam3 on entry and after load. On entry it pays ling,
 * life, practice and penalty, or ends at once with nothing paid if any cost can't be met. After a
 * 3-second chant, it creates a fresh magic instance bound to the worker and runs it on the
 * command's keys. It then leaves and destroys the instance in the same step.
 */
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Casts the command's magic: pays its costs, sings, then runs the magic on the chosen grids or things.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ToilMagicNormal : ToilBase
	{
		/// <summary>
		/// Not saved; OnAfterLoad looks it up again.
		/// </summary>
		private MagicDef magic;

		public ToilMagicNormal()
		{
		}

		public override string ToilAnimation
		{
			get { return magic != null && !string.IsNullOrEmpty(magic.Ani) ? magic.Ani : "chuangong1"; }
		}

		protected override void OnAfterLoad(SL_Toil data)
		{
			magic = PracticeMgr.Instance.GetMagicDef(Job.CMD.WorkParam3 as string);
		}

		protected override void OnEnterToil(KStateQUnit unit)
		{
			magic = PracticeMgr.Instance.GetMagicDef(Job.CMD.WorkParam3 as string);
			// Each cost is checked before any is paid, so a failure changes nothing.
			if (magic == null || npc.LingV < magic.CostLing || (npc.MaxAge - npc.Age) < magic.CostAge
				|| npc.PropertyMgr.Practice.StageValue < magic.CostGong)
			{
				unit.IsFinished = true;
				return;
			}
			npc.AddLing(-magic.CostLing);
			npc.PropertyMgr.AddMaxAge(-magic.CostAge);
			npc.PropertyMgr.Practice.AddPractice(-magic.CostGong);
			npc.PropertyMgr.Practice.AddPenalty(magic.Penalty);
		}

		protected override void OnStepToil(float dt, KStateQUnit unit)
		{
			SetProgress(unit.keeptime / 3f);
			if (unit.keeptime < 3f)
			{
				return;
			}
			CommandMagicNormal cmd = Job.CMD as CommandMagicNormal;
			MagicBase cast = PracticeMgr.Instance.NewMagicClass(magic.Name);
			cast.Set("bind", npc);
			cast.MagicEnter(cmd.keys, cmd.isthing);
			cast.MagicLeave(true);
			cast.Destory();
			unit.IsFinished = true;
			m_bDid = true;
		}

		public override string GetDesc()
		{
			return magic == null ? TFMgr.Get("施法") : magic.DisplayName;
		}
	}
}

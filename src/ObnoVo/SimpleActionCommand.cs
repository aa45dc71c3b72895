using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// An npc comes to the owner and does an animation (Ani) for Dt seconds; Flag says what happens
	/// at the end. MaxDid above 0 ends it after that many npcs; each npc does it once unless NotOnce;
	/// a Rank limits it to npcs of that rank.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class SimpleActionCommand : Command
	{
		[JsonProperty]
		public string Flag;
		[JsonProperty]
		public string Ani;
		[JsonProperty]
		public string Dec;
		[JsonProperty]
		public float Dt;
		[JsonProperty]
		public int MaxDid;
		[JsonProperty]
		public float LifeTime;
		[JsonProperty]
		public int FromCMD;
		[JsonProperty]
		public int BindNpc;
		[JsonProperty]
		public bool WorkSpace;
		[JsonProperty]
		public g_emNpcRank Rank;
		[JsonProperty]
		public bool NotOnce;
		[JsonProperty]
		public ExParam P1;
		[JsonProperty]
		public List<int> DidNpcs = new List<int>();

		protected override bool CouldBeFind(Npc npc)
		{
			if (BindNpc > 0 && npc.ID != BindNpc)
			{
				return false;
			}
			if (Rank != g_emNpcRank.None && npc.Rank != Rank)
			{
				return false;
			}
			if (!NotOnce && DidNpcs.Contains(npc.ID))
			{
				return false;
			}
			return base.CouldBeFind(npc);
		}

		/// <summary>
		/// Gone once its life time is over or the command it belongs to is.
		/// </summary>
		protected override bool CheckRemoveAble()
		{
			if (LifeTime > 0 && World.Instance.TolSecond > LifeTime)
			{
				return true;
			}
			if (FromCMD > 0)
			{
				var from = CommandMgr.Instance.FindCommandByID(FromCMD);
				return from == null || !from.m_bValid;
			}
			return false;
		}

		public void NpcDid(Npc npc)
		{
			DidNpcs.Add(npc.ID);
			if (MaxDid > 0 && DidNpcs.Count >= MaxDid)
			{
				FinishCommand();
			}
		}
	}
}

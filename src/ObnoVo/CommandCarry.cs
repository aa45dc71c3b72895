using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// Carry TotalCount units of the owner item to WorkParam1 (a storage space or a building).
	/// The lock counts the units still to carry.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandCarry : Command
	{
		[JsonProperty]
		public int TotalCount;
		[JsonProperty]
		public int Finished;
		[JsonProperty]
		public int TargetID;

		public int FreeCount
		{
			get { return m_cLock.FreeCount; }
		}

		/// <summary>
		/// objs: target thing, count (the owner's count when absent).
		/// </summary>
		protected override void OnInit(params object[] objs)
		{
			Thing target = objs.Length > 0 ? objs[0] as Thing : null;
			if (target != null)
			{
				WorkParam1 = target;
				TargetID = target.ID;
			}
			TotalCount = objs.Length > 1 && objs[1] is int ? (int)objs[1] : OwnerThing.Count;
			m_cLock.ChangeTotalCount(TotalCount);
		}

		public override void OnAfterLoad()
		{
			m_cLock.ChangeTotalCount(Mathf.Max(0, TotalCount - Finished));
		}

		public void FinishCount(int n)
		{
			Finished += n;
			m_cLock.ChangeTotalCount(Mathf.Max(0, TotalCount - Finished));
			if (Finished >= TotalCount)
			{
				FinishCommand();
			}
		}

		public void AddCount(int add)
		{
			TotalCount += add;
			m_cLock.ChangeTotalCount(Mathf.Max(0, TotalCount - Finished));
			if (TotalCount - Finished <= 0)
			{
				FinishCommand(true);
			}
		}
	}
}

using System.Collections.Generic;

namespace ObnoVo
{
	/// <summary>
	/// Counts the slots of a thing or a command that holders have locked, out of a total.
	/// </summary>
	public class LockTool
	{
		public ILockUnit Owner { get; private set; }
		public int TotalCount { get; private set; }
		private Dictionary<ILockUnit, int> m_mapLocks = new Dictionary<ILockUnit, int>();

		public LockTool(int total, ILockUnit owner)
		{
			TotalCount = total;
			Owner = owner;
		}

		public int LockCount
		{
			get
			{
				int c = 0;
				foreach (int v in m_mapLocks.Values)
					c += v;
				return c;
			}
		}

		public int FreeCount
		{
			get { return TotalCount - LockCount; }
		}

		public bool IsLocked
		{
			get { return FreeCount <= 0; }
		}

		public void ChangeTotalCount(int total, bool clearLocks = false)
		{
			TotalCount = total;
			if (clearLocks)
				m_mapLocks.Clear();
		}

		public void Lock(ILockUnit unit, int count = 1)
		{
			if (unit == null || count <= 0)
				return;
			int c;
			m_mapLocks.TryGetValue(unit, out c);
			m_mapLocks[unit] = c + count;
		}

		public void UnLock(ILockUnit unit, int count = 1)
		{
			int c;
			if (unit == null || !m_mapLocks.TryGetValue(unit, out c))
				return;
			if (c - count > 0)
				m_mapLocks[unit] = c - count;
			else
				m_mapLocks.Remove(unit);
		}

		/// <summary>
		/// Frees every slot the holder has; returns how many.
		/// </summary>
		public int UnLockAllByOwner(ILockUnit unit)
		{
			int c;
			if (unit == null || !m_mapLocks.TryGetValue(unit, out c))
				return 0;
			m_mapLocks.Remove(unit);
			return c;
		}

		/// <summary>
		/// Frees the slots of npcs that are no longer doing the job of this name.
		/// </summary>
		public void FixNpcJobLock(string jobName)
		{
			foreach (ILockUnit unit in new List<ILockUnit>(m_mapLocks.Keys))
			{
				Npc npc = unit as Npc;
				if (npc == null)
					continue;
				JobBase job = npc.JobEngine == null ? null : npc.JobEngine.CurJob;
				if (job == null || job.IsFinished || job.jobdef == null || job.jobdef.Name != jobName)
					m_mapLocks.Remove(unit);
			}
		}
	}
}

using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// A queue of states run in order. A state is entered, stepped until it is finished and left
	/// in the same step, and then the next one is entered. Only the position and the units'
	/// progress are saved.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class KStateQ
	{
		[JsonProperty] private List<KStateQUnit> m_lisStates = new List<KStateQUnit>();
		[JsonProperty] private int m_nCur = -1;
		private bool m_bAutoRun;

		[JsonConstructor]
		private KStateQ()
		{
		}

		/// <summary>
		/// With autoRun the first Step runs the queue; otherwise Run starts it.
		/// </summary>
		public KStateQ(List<KStateQUnit> states, bool autoRun)
		{
			m_lisStates = states;
			m_bAutoRun = autoRun;
		}

		/// <summary>
		/// The state being run; once the queue has ended, the last one; null before it runs.
		/// </summary>
		public KStateQUnit CurState
		{
			get
			{
				if (m_nCur < 0 || m_lisStates.Count == 0)
					return null;
				return m_lisStates[m_nCur < m_lisStates.Count ? m_nCur : m_lisStates.Count - 1];
			}
		}

		public bool IsEnd
		{
			get { return m_nCur >= m_lisStates.Count; }
		}

		/// <summary>
		/// Back to before the first state, progress cleared.
		/// </summary>
		public void Restart()
		{
			m_nCur = -1;
			foreach (KStateQUnit u in m_lisStates)
			{
				u.IsFinished = false;
				u.keeptime = 0f;
			}
		}

		/// <summary>
		/// Enters the first state; a queue already running (a loaded one) goes on where it was.
		/// </summary>
		public void Run()
		{
			if (m_nCur >= 0)
				return;
			m_nCur = 0;
			Enter();
		}

		public void Step(float dt)
		{
			if (m_nCur < 0)
			{
				if (!m_bAutoRun)
					return;
				Run();
			}
			if (IsEnd)
				return;
			KStateQUnit u = m_lisStates[m_nCur];
			if (!u.IsFinished)
			{
				u.keeptime += dt;
				if (u.StateStep != null)
					u.StateStep(dt, u);
			}
			Advance();
		}

		/// <summary>
		/// Finishes and leaves the current state and ends the queue without entering the rest.
		/// </summary>
		public void Jump2End()
		{
			if (m_nCur < 0)
			{
				m_nCur = m_lisStates.Count;
				return;
			}
			if (IsEnd)
				return;
			KStateQUnit u = m_lisStates[m_nCur];
			u.IsFinished = true;
			m_nCur = m_lisStates.Count;
			if (u.LeaveState != null)
				u.LeaveState(u);
		}

		/// <summary>
		/// Takes the position and the units' progress of a saved queue.
		/// </summary>
		public void LoadFrom(KStateQ saved)
		{
			if (saved == null)
				return;
			m_nCur = saved.m_nCur;
			for (int i = 0; i < m_lisStates.Count && i < saved.m_lisStates.Count; i++)
			{
				m_lisStates[i].IsFinished = saved.m_lisStates[i].IsFinished;
				m_lisStates[i].keeptime = saved.m_lisStates[i].keeptime;
			}
		}

		private void Enter()
		{
			if (IsEnd)
				return;
			KStateQUnit u = m_lisStates[m_nCur];
			u.IsFinished = false;
			u.keeptime = 0f;
			if (u.EnterState != null)
				u.EnterState(u);
			Advance();
		}

		private void Advance()
		{
			while (!IsEnd && m_nCur >= 0 && m_lisStates[m_nCur].IsFinished)
			{
				KStateQUnit u = m_lisStates[m_nCur];
				m_nCur++;
				if (u.LeaveState != null)
					u.LeaveState(u);
				if (!IsEnd)
				{
					KStateQUnit next = m_lisStates[m_nCur];
					next.IsFinished = false;
					next.keeptime = 0f;
					if (next.EnterState != null)
						next.EnterState(next);
				}
			}
		}
	}
}

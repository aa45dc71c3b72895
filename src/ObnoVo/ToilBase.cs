/*
 * Runs one step of an NPC's job as a one-unit KStateQ state machine whose enter, step and leave
 * callbacks are EnterToil, StepToil and LeaveToil; subclasses customise it through the On* hooks.
 * State becomes Runing on enter. On leave it becomes Succeeded or Interrupt, chosen by m_bDid, and
 * FinishEvent is raised. Each step first checks that the NPC and any required job command are
 * still valid. Loading restores the state machine and keeps the data until AfterLoad passes it to
 * OnAfterLoad, where subclasses resolve saved IDs.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class ToilBase: SLClassDataAddion<SL_Toil>
    {
		/// <summary>
		/// Set by subclasses or FinishToil; LeaveToil turns true into Succeeded and false into
		/// Interrupt.
		/// </summary>
		[JsonProperty]
		protected bool m_bDid;
		protected KStateQ state;
		public Action<ToilBase, g_emJobToilState> FinishEvent;
		protected SL_Toil TempLoadData;
        [JsonProperty]
		public g_emJobToilState State { get; private set; }
		[JsonProperty]
		public string Flag { get; private set ; }
		[JsonProperty]
		public float NpcStoryP { get; private set; }//npc剧情
		public float Progress { get; private set; }
		public bool IsFinished
        {
			get
            {
				return State == g_emJobToilState.Succeeded || State == g_emJobToilState.Interrupt;
            }
        }
		public Npc npc { get ; set ; }
		public JobBase Job { get ; set ; }
		public virtual bool AlwaysSave { get => false; }
		public virtual string ToilAnimation { get => null; }
		public Npc GetActor()
		{
			return npc;
        }
		public ToilBase()
        {
			// There is only one state unit, so Jump2End or finishing that unit ends the whole
			// toil.
			this.state = new KStateQ(new List<KStateQUnit>
			{
				new KStateQUnit
				{
					EnterState = new dOnlyEvent(this.EnterToil),
					StateStep = new dEventWithDT(this.StepToil),
					LeaveState = new dOnlyEvent(this.LeaveToil)
				}
			}, true);
		}

		public ToilBase SetFlag(string name)
		{
			Flag = name;
			return this;
		}

		/// <summary>
		/// Exceptions from the subclass hook are logged, and the partly filled SL_Toil is still
		/// returned.
		/// </summary>
		public override SL_Toil GetSaveData()
		{
			var t = new SL_Toil();
			t.State = state;
			try
			{
				OnGetSaveData(t);
			}
			catch (Exception e)
			{
				KLog.Err(e.ToString());
			}
			return t;
		}

		public void SetProgress(float p)
        {
			Progress = Mathf.Clamp(p, 0, 1);
			// Compares the unclamped p. For example, with NpcStoryP 0.4 and p 0.45 the story fires
			// once and the threshold drops to zero.
			if (NpcStoryP > 0 && p>= NpcStoryP)
            {
				NpcStoryP = 0;
				OnNpcStoryTrigger();
			}
        }
		public override void LoadSaveData(SL_Toil data)
		{
			this.TempLoadData = data;
			state.LoadFrom(data.State);
			OnLoadSaveData(data);
		}
		/// <summary>
		/// Must follow LoadSaveData; TempLoadData is cleared after use, so a second call passes
		/// null to OnAfterLoad.
		/// </summary>
		public void AfterLoad()
        {
			OnAfterLoad(TempLoadData);
			TempLoadData = null;
        }
		protected virtual void OnAfterLoad(SL_Toil data)
		{
		}
		protected virtual void OnGetSaveData(SL_Toil data)
        {
        }
        protected virtual void OnLoadSaveData(SL_Toil data)
        {
        }

        public virtual void OnAdd2Job()
        {
        }

        public void Step(float dt)
        {
            this.state.Step(dt);
        }
        bool CheckCondition()
        {
			try
			{
				bool isValid=true;
				// Fails when the NPC is invalid, or when the job needs a command that exists and
				// is invalid; any exception also counts as failure.
				if(!npc.IsValid)
                {
					isValid = false;
                }
				if (Job.CMD != null && Job.NeedCMD && !Job.CMD.IsValid())
				{
					isValid = false;
				}
				if(!isValid)
				{
					return false;
				}
				isValid =  OnCheckCondition();
				return isValid;
			}
            catch (Exception e)
            {
				KLog.Err(e.ToString());
				return false;
            }
			
		}

        protected virtual bool OnCheckCondition(){
			return true;
		}

        protected virtual void OnEnterToil(KStateQUnit unit)
        {
        }
        /// <summary>
        /// The default finishes on the first step and counts as success.
        /// </summary>
        protected virtual void OnStepToil(float dt, KStateQUnit unit)
        {
            unit.IsFinished = true;
            this.m_bDid = true;
        }
        protected virtual void OnLeaveToil(KStateQUnit unit)
        {
        }
		protected virtual void OnNpcStoryTrigger()
        {
			NpcMgr.Instance.TriggerNpcStory("Normal", this.npc, null, null, false, false);
		}

        void EnterToil(KStateQUnit unit)
        {
			// A toil already marked Runing, for example one restored from a save, skips setup and
			// does not reroll NpcStoryP.
			if(State == g_emJobToilState.Runing)
            {
				return;
            }
			npc.IsSleeping = false;
			if (!string.IsNullOrEmpty(ToilAnimation))
			{
				npc.PlayAnimation(ToilAnimation, true);
			}
			State = g_emJobToilState.Runing;
			NpcStoryP = World.RandomRange(0.1f, 0.9f);
			OnEnterToil(unit);
		}

        void StepToil(float dt, KStateQUnit unit)
        {
			// A failed check ends the toil as Interrupt.
			if (!CheckCondition())
			{
				unit.IsFinished = true;
				m_bDid = false;
				return;
			}
			try
			{
				OnStepToil(dt, unit);
			}
			catch (Exception e)
            {
				// Leaves directly so State and FinishEvent settle before the rethrow; the Runing
				// guard in LeaveToil makes any later leave call do nothing.
				LeaveToil(unit);
				unit.IsFinished = true;
				m_bDid = false;
				throw new ArgumentException("StepToil", e);
            }
        }

		public void InterruptToil()
        {
			// Unlike FinishToil, this keeps whatever m_bDid already holds.
			state.Jump2End();
		}

		public void FinishToil(bool did=true)
        {
			m_bDid = did;
			state.Jump2End();
		}
        void LeaveToil(KStateQUnit unit)
		{
			if(State != g_emJobToilState.Runing)
            {
				return;
            }
			OnLeaveToil(unit);
			State = m_bDid ? g_emJobToilState.Succeeded : g_emJobToilState.Interrupt;

			if(FinishEvent != null) FinishEvent(this, State);
			if (!string.IsNullOrEmpty(ToilAnimation))
			{
				npc.PlayAnimation("Idle", true);
			}
		}

		public virtual string GetDesc()
		{
			return ToString();
		}

		public virtual string GetToilKey()
        {
			return "toil";
        }
	}
}

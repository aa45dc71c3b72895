/*
 * Defines a unit of work attached to an owner thing, which npcs look for, lock and work on. It is
 * serialized by Newtonsoft with opt-in JsonProperty members. The lifecycle is: InitParam sets def;
 * Init creates a lock with capacity 1, marks the command valid, sets the owner and creation time,
 * and calls OnInit; npcs test CheckCouldBeFind, take locks through Lock (mirrored into a non-npc
 * owner's CMDLock) and register with AddWorkOn. FinishCommand ends it once, removes its icon and
 * raises OnFinished and EventOnFinished. Subclasses such as CommandAlarmbell override OnInit,
 * CouldBeFind, CheckRemoveAble and OnFinished.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo 
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Command: SLClassDataAddion<SL_CMD>, ILockUnit
    {
        [JsonProperty]public int ID { get; set; }

        [JsonProperty] public float CreateTime { get; private set; }
        /// <summary>
        /// Any finish clears m_bValid; m_bFinished becomes true only when FinishCommand is called
        /// with del false.
        /// </summary>
        [JsonProperty] public bool m_bFinished;
        [JsonProperty] public bool m_bValid;
        [JsonProperty] public bool m_bDebugRemove;

        [JsonProperty]
        public CommandTypeDef def { get; private set; }
        [JsonProperty]
        public LockTool m_cLock;
        /// <summary>
        /// IDs of things working on this command; a non-empty list makes IsValid skip
        /// CheckRemoveAble.
        /// </summary>
        [JsonProperty] public List<int> m_lisWorkOn = new List<int>();


        /// <summary>
        /// Saved owner ID, resolved lazily into _OwnerThing by OwnerThing.
        /// </summary>
        [JsonProperty]
        public int m_nOwnerID;

        /// <summary>
        /// Grid key cached by SetIcon. GridKey prefers it, so the icon cell stays fixed once set.
        /// </summary>
        [JsonProperty]
        public int m_cKey;
        [JsonProperty]
        public string CommandType { get; set; }
        /// <summary>
        /// When true, CheckCouldBeFind rejects the command. BuildingProduce sets it on material
        /// requests until their task reaches the head.
        /// </summary>
        [JsonProperty]
        public bool ActDisable { get; set; } = false;
        [JsonProperty]
        public bool DisCheckAct { get; set; }
        [JsonProperty]
        public int Priority { get; set; }

        [JsonProperty] protected string _icon = null;
        [JsonProperty]
        public ExParam _WP;
        [JsonProperty]
        public ExParam _WP0;
        [JsonProperty]
        public ExParam _WP1;
        [JsonProperty]
        public ExParam _WP2;
        [JsonProperty]
        public ExParam _WP3;

        
        /// <summary>
        /// Each of the five WorkParam slots creates its ExParam on the first set and reads as null
        /// until then.
        /// </summary>
        public object WorkParam
		{
			get { return _WP == null ? null : _WP.Get(); }
			set { if (_WP == null) _WP = new ExParam(); _WP.Set(value); }
		}
		public object WorkParam0
		{
			get { return _WP0 == null ? null : _WP0.Get(); }
			set { if (_WP0 == null) _WP0 = new ExParam(); _WP0.Set(value); }
		}
		public object WorkParam1
		{
			get { return _WP1 == null ? null : _WP1.Get(); }
			set { if (_WP1 == null) _WP1 = new ExParam(); _WP1.Set(value); }
		}
		public object WorkParam2
		{
			get { return _WP2 == null ? null : _WP2.Get(); }
			set { if (_WP2 == null) _WP2 = new ExParam(); _WP2.Set(value); }
		}
		public object WorkParam3
		{
			get { return _WP3 == null ? null : _WP3.Get(); }
			set { if (_WP3 == null) _WP3 = new ExParam(); _WP3.Set(value); }
		}
		/// <summary>
		/// Falls back to def.Icon when no own icon is set, so def must be assigned by InitParam
		/// before reading.
		/// </summary>
		public string Icon
        { 
            get
            {
                if (!String.IsNullOrEmpty(_icon)) return _icon;
                return def.Icon;
            }
            set { _icon = value; }
        }
        /// <summary>
        /// m_cLock is created in Init or restored from save, and these properties need it present.
        /// </summary>
        public bool IsLocked => m_cLock.IsLocked;
        public bool HaveLocked => m_cLock.LockCount > 0;

        public bool OnlyWorkOn => m_lisWorkOn.Count > 0;
        /// <summary>
        /// Looks up the thing only while the cache is empty and the ID is positive. Setting null
        /// clears both the cache and the ID.
        /// </summary>
        public Thing OwnerThing
        {
            get
            {
                if (_OwnerThing == null && m_nOwnerID > 0)
                {
                    _OwnerThing = ThingMgr.Instance.FindThingByID(m_nOwnerID);
                }
                return _OwnerThing;
            }
            set
            {
                if (value == null)
                {
                    m_nOwnerID = 0;
                    _OwnerThing= null;
                    return;
                }
                m_nOwnerID = value.ID;
                _OwnerThing = value;
            }
        }

        public Vector3 Pos => GridMgr.Inst.Grid2Postion(GridKey);
        /// <summary>
        /// Not serialized, so listeners are not restored by loading.
        /// </summary>
        [JsonIgnore]
        public Action<bool> EventOnFinished;//1-删除 0-完成
        public virtual void OnAfterLoad()
        {

        }
        public virtual void OnAfterLoad2()
        {
            SetIcon();
        }


        private Thing _OwnerThing;

        /// <summary>
        /// Order is m_cKey, then the owner's key, then 0 when there is neither.
        /// </summary>
        public virtual int GridKey
        {
            get
            {
                if (m_cKey != 0)
                {
                    return m_cKey;
                }
                if (OwnerThing != null)
                {
                    return OwnerThing.Key;
                }
                return 0;
            }
        }
        public Command()
        {

        }

        public Command(string classname = null)
        {
            CommandType = classname;
        }
        /// <summary>
        /// Npc and item owners show the icon on their own view; other owners, or no owner, get a
        /// RenderPool icon at IconGridKey scaled by def.IconScale. The key is then cached into
        /// m_cKey, so GridKey stays on that cell.
        /// </summary>
        public void SetIcon()
        {
            if (!String.IsNullOrEmpty(Icon))
            {
                if (OwnerThing != null)
                {
                    if (OwnerThing.ThingType == g_emThingType.Npc)
                    {
                        if ((OwnerThing as Npc).view != null )
                        {
                            (OwnerThing as Npc).view.SetCMDIcon(Icon);
                        }
                    }
                    else if (OwnerThing.ThingType == g_emThingType.Item)
                    {
                        if ((OwnerThing as ItemThing).View != null)
                        {
                            (OwnerThing as ItemThing).View.SetIcon(Icon);
                        }
                    }
                    else
                    {
                        RenderPool.Instance.AddCMDIcon(IconGridKey,Icon,def.IconScale);
                    }
                }
                else
                {
                    RenderPool.Instance.AddCMDIcon(IconGridKey,Icon,def.IconScale);
                }
                m_cKey = IconGridKey;
            }
        }
        public void RemoveIcon()
        {
        }
        /// <summary>
        /// CreateTime becomes the world's total seconds plus add; for example, add 10 places it 10
        /// seconds later.
        /// </summary>
        public void RefushCreateTime(float add = 0)
        {
            CreateTime = World.Instance.TolSecond + add;
        }
        public void ClearCreateTime()
        {
            CreateTime = 0;
        }
        //使用不在owner里面的锁格子时
        public virtual int IconGridKey
        {
            get
            {
                return GridKey;
            }
        }
        /// <summary>
        /// The base returns an empty SL_CMD; under OptIn, the JsonProperty members are what
        /// Newtonsoft serializes.
        /// </summary>
        public override SL_CMD GetSaveData()
        {
            SL_CMD ret = new SL_CMD();
            return ret;
        }
        public override void LoadSaveData(SL_CMD data)
        {
        }
        /// <summary>
        /// t must be non-null, since its world supplies CreateTime. OnInit runs last, so overrides
        /// already see the lock, the owner and a valid state.
        /// </summary>
        public void Init(Thing t,params object[] objs)
        {
            this.m_cLock = new LockTool(1, this);
            this.m_bFinished = false;
            m_bValid = true;
            OwnerThing = t;
            CreateTime = t.world.TolSecond;
            OnInit(objs);
        }

        /// <summary>
        /// Invalid once finished or deleted, or when the owner is missing, invalid, hidden, or has
        /// count 0 with no locks on it. For example, count 0 with one lock still counts as valid.
        /// Being worked on bypasses CheckRemoveAble.
        /// </summary>
        public bool IsValid()
        {
            if (!m_bValid || m_bFinished) return false;
            if (OwnerThing == null || !OwnerThing.IsValid || OwnerThing.IsHide || (OwnerThing.Count == 0 && OwnerThing.Lock.LockCount == 0))
            {
                return false;
            }
            if (OnlyWorkOn) return true;
            if (CheckRemoveAble())
                return false;
            
            return true;
        }
        protected virtual bool CheckRemoveAble()
        {
            return false;
        }
        /// <summary>
        /// Only the first call acts, but m_bDebugRemove is overwritten on every call. With del
        /// true, m_bFinished stays false, so OnFinished receives false and EventOnFinished receives
        /// true.
        /// </summary>
        public void FinishCommand(bool del = false, bool debug = false)
        {
            m_bDebugRemove = debug;
            if (!m_bValid)
            {
                return;
            }
            m_bValid = false;
            if (!del)
            {
                m_bFinished = true;
                
            }
            if (!String.IsNullOrEmpty(Icon))
            {
                if (OwnerThing!=null)
                {
                    if (OwnerThing.ThingType == g_emThingType.Npc && (OwnerThing as Npc).view != null)
                    {
                        (OwnerThing as Npc).view.RemoveCMDIcon();
                    }
                    else if (OwnerThing.ThingType == g_emThingType.Item)
                    {
                        var t = OwnerThing as ItemThing;
                        if (t.View != null)
                        {
                            t.View.RemoveIcon();
                            // After its command icon is removed, an item that is not Actable gets
                            // the ban icon.
                            if (!t.Actable)
                            {
                                t.View.SetIcon("res/Sprs/ui/icon_ban");
                            }
                        }
                    }
                    else
                    {
                        RenderPool.Instance.RemoveCMDIcon(IconGridKey,Icon);
                    }
                }
                else
                {
                    RenderPool.Instance.RemoveCMDIcon(IconGridKey,Icon);
                }

            }
            OnFinished(m_bFinished);
            if (EventOnFinished!=null)
            {
                EventOnFinished(del);
            }

        }

        protected virtual void OnFinished(bool did)
        {

        }
        //工作中触发
        public void AddWorkOn(Thing t)
        {
            m_lisWorkOn.Add(t.ID);
        }
        public void RemoveWorkOn(Thing t)
        {
            m_lisWorkOn.Remove(t.ID);
        }
        /// <summary>
        /// Interrupts only npcs whose current job's CMD is this command; IDs that resolve to no npc
        /// are skipped.
        /// </summary>
        public void StopAllLinkJob()
        {
            for (int i = 0; i < m_lisWorkOn.Count; i++)
            {
                var h = ThingMgr.Instance.FindThingByID(m_lisWorkOn[i]) as Npc;
                if (h != null)
                {
                    if (h.JobEngine.CurJob != null && h.JobEngine.CurJob.CMD == this)
                    {
                        h.JobEngine.InterruptJob("Cmd StopAllLinkJob", true);
                    }
                }
            }
        }
        /// <summary>
        /// Locks this command's own LockTool and mirrors the count into a non-npc owner's CMDLock,
        /// whose FreeCount CheckCouldBeFind reads. UnLock reverses both.
        /// </summary>
        public virtual void Lock(Thing t, int count = 1)
        {
            m_cLock.Lock(t, count);
            if (OwnerThing != null)
            {
                if (OwnerThing.ThingType != g_emThingType.Npc)
                {
                    OwnerThing.CMDLock.Lock(t, count);
                }
            }
        }
        public virtual void UnLock(Thing t, int count = 1)
        {
            m_cLock.UnLock(t, count);
            if (OwnerThing != null)
            {
                if (OwnerThing.ThingType != g_emThingType.Npc)
                {
                    OwnerThing.CMDLock.UnLock(t, count);
                }
            }
        }
        public void UnLockAllByOwner(Thing t)
        {
            // UnLock finds nothing left in m_cLock, so it only drops the same count from the mirror.
            UnLock(t, m_cLock.UnLockAllByOwner(t));
        }
        //debug!
        public void DebugFix(ILockUnit owener)
        {
            // Clears the owner's work-on entry and all its locks in m_cLock, but not the mirror in
            // the owner's CMDLock.
            m_lisWorkOn.Remove(owener.ID);
            m_cLock.UnLockAllByOwner(owener);
        }
        protected virtual void OnInit(params object[] objs)
        {
        }

        /// <summary>
        /// The base asserts with G_Assert(false) and then returns true.
        /// </summary>
        public virtual bool CheckPreCondition(Npc npc)
        {
            GException.G_Assert(false, "Passive Command didnot have PreCondition!");
            return true;
        }

        /// <summary>
        /// Checks run cheapest first: state, ActDisable, own lock, owner, then the owner's CMDLock
        /// free count, then the subclass test. Any exception is logged and treated as not findable.
        /// </summary>
        public bool CheckCouldBeFind(Npc npc)
        {
            try
            {
                if (!m_bValid || m_bFinished) return false;
                if (ActDisable) return false;
                if (IsLocked) return false;
                if (OwnerThing == null || OwnerThing.IsHide) return false;
                if (OwnerThing.ThingType != g_emThingType.Npc)
                {
                    if (OwnerThing.CMDLock.FreeCount == 0)
                    {
                        return false;
                    }
                }
                return CouldBeFind(npc);
            }
            catch (Exception ex)
            {
                KLog.Err(ex.ToString());
                return false;
            }
          
        }

        protected virtual bool CouldBeFind(Npc npc)
        {
            return true;
        }
        /// <summary>
        /// def is assigned before OnInitParam and is needed later by Icon, SetIcon's scale and
        /// GetDebugLog.
        /// </summary>
        public void InitParam(CommandTypeDef def)
        {
            this.def = def;
            OnInitParam(def);
        }
        public virtual void OnInitParam(CommandTypeDef def)
        {
        }
        public string GetDebugLog()
        {
            return string.Format("[{0}]{1} Vaild:{2} t:{3}", ID, def.Name, IsValid(), OwnerThing.GetDebugLog());
        }
    }
    /// <summary>
    /// Alarm bell command: its owner is cast to BuildingThing, and npcs can find it only when the
    /// building has a walkable touch grid from the npc's key.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CommandAlarmbell : Command
    {
        public CommandAlarmbell()
        {
        }

        protected override bool CouldBeFind(Npc npc)
        {
            // A touch grid of 0 means none was found, so the npc cannot reach the bell.
            if ((OwnerThing as BuildingThing).GetWalkAbleTouchGrid(npc.Key, false, true, true) == 0)
            {
                return false;
            }
            return base.CouldBeFind(npc);
        }

        protected override void OnInit(params object[] objs)
        {
            base.OnInit(objs);
        }
    }

}

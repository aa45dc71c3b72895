/*
 * Moves an npc across the grid map toward one of three kinds of target: a fixed position, a thing
 * looked up by ID, or a free grid found near a start key. GetTargetPosition turns the target into
 * a world position and FindPath turns that into a list of grid keys. OnStepToil then walks the npc
 * along that list once per frame. It re-paths when findpathflag is set, when the next grid is
 * blocked, or when a followed thing changes grid. Flying npcs switch to straight-line movement and
 * are steered to a door or landed so they do not fly into rooms. A MoveLock map effect can be held
 * on the destination grid through lockkey and is released before a new lock is taken and in
 * OnLeaveToil.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// Only fields marked [JsonProperty] are saved, so path, lockkey, doorkey and the timers start
    /// empty after a load, and OnAfterLoad rebuilds path for a running toil.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilGoto : ToilBase
    {
        /// <summary>
        /// When set, being within minDis counts as arrival only if the npc is flying or
        /// GameDefine.CanSee passes between the actor's grid and the target's grid.
        /// </summary>
        [JsonProperty]
        public bool MustSee = false;
        /// <summary>
        /// Passed to every CheckPath, walkability check and PathFind call; OnAdd2Job forces it on
        /// for player-owned npcs.
        /// </summary>
        [JsonProperty]
        public bool FogFind = false;
        /// <summary>
        /// OnPos and Immediately use the raw target position with no end-mode adjustment.
        /// Immediately also skips the per-step re-path check and snaps the npc onto targetPos when
        /// the path is used up.
        /// </summary>
        [JsonProperty]
        g_emPathEndMode Mode = g_emPathEndMode.OnPos;
        /// <summary>
        /// For building targets, this grid is used whenever CheckPath reports it reachable (a
        /// non-zero result); 0 skips it.
        /// </summary>
        [JsonProperty]
        int WorkKey;

        /// <summary>
        /// Vector3.zero means no position target, and GetTargetPosition moves on to targetThing and
        /// then beginkey.
        /// </summary>
        [JsonProperty]
        public Vector3 targetPos;
        /// <summary>
        /// 0 means no thing target; the Thing itself is fetched from ThingMgr each time targetThing
        /// is read.
        /// </summary>
        [JsonProperty]
        int targetThingID = 0;

        /// <summary>
        /// Zero or less disables the distance check; above zero, the toil ends as soon as the
        /// straight-line distance to the target is at most this value.
        /// </summary>
        [JsonProperty]
        public float minDis = 0;

        /// <summary>
        /// Index into path of the grid currently being walked to. GetNextPathGrid clamps it to the
        /// last entry, and the step ends once it passes the end.
        /// </summary>
        [JsonProperty]
        int pathIndex = 0;

        /// <summary>
        /// Any value above 0 makes GetTargetPosition search for a free grid starting here; the
        /// default -1 disables the search.
        /// </summary>
        [JsonProperty]
        int beginkey = -1;
        /// <summary>
        /// When set, OnStepToil re-paths whenever targetThing's grid differs from lastkey.
        /// </summary>
        [JsonProperty]
        bool follow;
        [JsonProperty]
        string desc = null;

        /// <summary>
        /// Consumed at the start of the next OnStepToil to force one FindPath. It is set by
        /// FindPathFlag and whenever the npc takes off or lands here.
        /// </summary>
        [JsonProperty]
        bool findpathflag = false;
        /// <summary>
        /// Set by FindPath when no walking path exists but flying is allowed. It makes OnStepToil
        /// try to take off no matter how far away the target is.
        /// </summary>
        [JsonProperty]
        public bool justfly;
        /// <summary>
        /// Seconds left of a slip pause; movement stops until it counts down to 0.
        /// </summary>
        [JsonProperty]
        public float jidao;

        /// <summary>
        /// Grid keys from the current position to the destination; it is not serialized.
        /// </summary>
        IList<int> path;


        public ToilGoto()
        {

        }
        //任意空地
        public ToilGoto(int begin,string des = null):base()
        {
            beginkey = begin;
            targetPos = Vector3.zero;
            Mode = g_emPathEndMode.OnPos;
            desc = des;
        }
        public ToilGoto(int key, g_emPathEndMode mode, string des = null):base()
        {
            // The grid key is converted to a position right away, so the position branch of
            // GetTargetPosition handles this target.
            targetPos = WorldMgr.Instance.curWorld.Key2Position(key);
            Mode = mode;
            desc = des;
        }
        public ToilGoto(Vector3 pos, g_emPathEndMode mode, string des = null):base()
        {
            targetPos = pos;
            Mode = mode;
            desc = des;
        }
        /// <summary>
        /// targetPos stays zero here, so the target position is always resolved from the thing.
        /// </summary>
        public ToilGoto(Thing thing, g_emPathEndMode mode, int workkey, bool f = false, string des = null):base()
        {
            WorkKey = workkey;
            targetThing = thing;
            Mode = mode;
            follow = f;
            desc = des;
        }
        public static ToilGoto GotoGrid(int gridkey, g_emPathEndMode peMode = g_emPathEndMode.OnPos, string des = null)
        {
            ToilGoto toil = new ToilGoto(gridkey, peMode, des);
            return toil;
        }
        public static ToilGoto GotoPosition(Vector3 pos, g_emPathEndMode peMode, string des = null)
        {
            ToilGoto toil = new ToilGoto(pos, peMode, des);
            return toil;
        }
        public static ToilGoto GotoThing(Thing thing, g_emPathEndMode peMode = g_emPathEndMode.Touch, int workkey = 0, bool follow = false, string des = null)
        {
            ToilGoto toil = new ToilGoto(thing, peMode, workkey, follow, des);
            return toil;
        }
        public static ToilGoto GotoAndSeeThing(Thing thing, float mindis = 0)
        {
            ToilGoto toil = new ToilGoto(thing, g_emPathEndMode.Touch, 0, true);
            // The sight distance is shortened by 1.5 and clamped at 0. For example, mindis 4 gives
            // minDis 2.5, while mindis 1 gives 0, which turns off distance arrival. follow is on
            // so the path tracks the moving thing.
            toil.minDis = Mathf.Max(mindis - 1.5f, 0);
            toil.MustSee = true;
            return toil;
        }
        public static ToilGoto GotoAndSee(int key, float mindis = 0)
        {
            ToilGoto toil = new ToilGoto(key, g_emPathEndMode.OnPos);
            toil.minDis = mindis;
            toil.MustSee = true;
            return toil;
        }
        public static ToilGoto GotoFreeGrid(int begin, string des = null)
        {
            ToilGoto toil = new ToilGoto(begin, des);
            return toil;
        }

        /// <summary>
        /// Records that this toil made the npc fly, so OnLeaveToil lands it.
        /// </summary>
        [JsonProperty]
        private bool didfly = false;
        /// <summary>
        /// When set, FindPath puts a MoveLock effect on the destination grid and remembers that
        /// grid in lockkey.
        /// </summary>
        [JsonProperty]
        bool movelock;
        /// <summary>
        /// Grid holding this toil's MoveLock, or 0. Before the value is replaced or cleared, it
        /// gets the three-argument AddEffect call.
        /// </summary>
        int lockkey;
        /// <summary>
        /// The getter looks the thing up by ID on every read, so it returns null once ThingMgr no
        /// longer finds it. Assigning null stores ID 0.
        /// </summary>
        public Thing targetThing
        {
            get { return targetThingID == 0 ? null : ThingMgr.Instance.FindThingByID(targetThingID); }
            set
            {
                if (value == null)
                {
                    targetThingID = 0;
                    return;
                }
                targetThingID = value.ID;
            }
        }
        public override string ToilAnimation
        {
            get
            {
                return "Run";
            }
        }
        /// <summary>
        /// path is not saved, so a toil that was running when saved has to rebuild it; npc is null
        /// when the toil has not been bound to an actor yet.
        /// </summary>
        protected override void OnAfterLoad(SaveLoad.SL_Toil data)
        {
            if (npc == null)
                return;
            if ((State == g_emJobToilState.Runing))
            {
                FindPath(false);
            }
        }
        public ToilGoto SetMinDis(float dis)
        {
            minDis = dis;
            return this;
        }
        public ToilGoto SetFogFind(bool b)
        {
            FogFind = b;
            return this;
        }
        public ToilGoto SetMoveLock(bool b = true)
        {
            movelock = b;
            return this;
        }
        public override void OnAdd2Job()
        {
            if(npc.IsPlayerThing)
            {
                FogFind = true;
            }
        }
        /// <summary>
        /// Order of checks: a non-zero targetPos first, then targetThing, then beginkey, and
        /// otherwise the actor's own position, which FindPath turns into a one-grid path. A
        /// returned Vector3.zero tells FindPath there is no reachable target.
        /// </summary>
        Vector3 GetTargetPosition()
        {
            if (targetPos != Vector3.zero)
            {
                // Flying or exact-position modes go straight to the point. Other modes let
                // CheckPath swap the grid for one that fits the end mode.
                if (Mode == g_emPathEndMode.OnPos || Mode == g_emPathEndMode.Immediately || npc.IsFlying)
                {
                    return targetPos;
                }
                int targetPosKey = npc.world.Position2GridKey(targetPos);
                targetPosKey = npc.map.CheckPath(npc, targetPosKey, Mode, true, FogFind);
                return npc.world.Key2Position(targetPosKey);
            }
            else if (targetThing != null)
            {
                if (Mode == g_emPathEndMode.OnPos || Mode == g_emPathEndMode.Immediately|| npc.IsFlying)
                {
                    return targetThing.Pos;
                }
                if (targetThing.ThingType == g_emThingType.Building)
                {                    
                    // A reachable work grid takes priority over any touch grid around the
                    // building.
                    if(WorkKey != 0)
                    {
                        if(npc.map.CheckPath(npc, WorkKey, g_emPathEndMode.OnPos, FogFind: FogFind) != 0)
                        {
                            return npc.world.Key2Position(WorkKey);
                        }
                    }
                    BuildingThing buidling = targetThing as BuildingThing;
                    // Buildings with NoPass colliders are reached through a walkable grid touching
                    // them. A result of 0 becomes Vector3.zero, which fails the path.
                    int touchable = buidling.GetWalkAbleTouchGrid(npc.Key, buidling.def.ColliderKind == g_emColliderKind.NoPass, true, FogFind);
                    if(touchable == 0)
                        return Vector3.zero;
                    return npc.world.Key2Position(touchable);
                }
                else
                {
                    int targetThingPosKey = npc.map.CheckPath(npc, targetThing.Key, Mode, true, FogFind);
                    return npc.world.Key2Position(targetThingPosKey);
                }                
            }
            else if (beginkey > 0)
            {
                // The free grid found is written into targetPos, so later calls take the position
                // branch and the target stays fixed. If none is found, targetPos stays zero and
                // the call returns zero.
                int target = GetActor().map.GetFreeKey(beginkey, 50, false);
                if (target > 0)
                    targetPos = WorldMgr.Instance.curWorld.Key2Position(target);
                return targetPos;
            }
            return GetActor().Pos;
        }
        /// <summary>
        /// Returns false when there is no target position or when there is no walking path and
        /// flying is not allowed. On success, path holds at least one grid.
        /// </summary>
        bool FindPath(bool load = false)
        {
            Vector3 pos = GetTargetPosition();
            if (pos == Vector3.zero)
                return false;
            if (npc == null)
                return false;

            int key = GetActor().map.World.Position2GridKey(pos);
            // The previous lock is released first so that only the current destination grid holds
            // a lock.
            if(lockkey != 0)
            {
                npc.map.Effect.AddEffect(lockkey, g_emMapEffectKind.MoveLock, 1);
                lockkey = 0;
            }
            // When already at the target grid, using Immediately mode or flying, a one-grid path
            // is used and the npc moves in a straight line.
            if (key == GetActor().Key || Mode == g_emPathEndMode.Immediately || npc.IsFlying)
            {
                path = new List<int>() { key };
                if (movelock)
                {
                    lockkey = key;
                    npc.map.Effect.AddEffect(lockkey, g_emMapEffectKind.MoveLock, 1, 0, false);
                }
                return true;
            }
            // Path cost is considered only for Wisdom-race npcs and never while the world is
            // loading.
            path = GetActor().map.PathFind(GetActor(), key, fogfind: FogFind, havecost: !WorldMgr.Instance.IsLoading && GetActor().Race.RaceType == g_emNpcRaceType.Wisdom);
            if (path == null || path.Count == 0)
            {
                if(npc.CanFly)
                {
                    // Without a walking path, a flying npc may go straight to the target only when
                    // it is outside any room or fighting; justfly then makes the step try to take
                    // off.
                    if (npc.AtRoom == null || npc.FightBody.IsFighting)
                    {
                        justfly = true;
                        path = new List<int>() { key };
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
                
            }
            // Every call in this document passes load as false, so each new path is walked from
            // its first grid.
            if (!load)
                pathIndex = 0;
            if (movelock)
            {
                lockkey = key;
                npc.map.Effect.AddEffect(lockkey, g_emMapEffectKind.MoveLock, 1, 0, false);
            }
            return true;
        }


        /// <summary>
        /// IsMoving stays set until OnLeaveToil. A failed FindPath ends the toil as not done unless
        /// the npc can fly and is outside a room.
        /// </summary>
        protected override void OnEnterToil(KStateQUnit unit)
        {
            npc.IsMoving = true;
            if (!FindPath())
            {
                if(!npc.CanFly || npc.AtRoom != null)
                {
                    m_bDid = false;
                    unit.IsFinished = true;
                    return;
                }
            }
            //判断是否已经到达
            Vector3 pos = GetTargetPosition();
            int key = npc.map.World.Position2GridKey(pos);
            // Standing on the target grid already counts as success, except in Immediately mode,
            // which still steps so it can snap to targetPos.
            if (key == npc.Key && Mode != g_emPathEndMode.Immediately)
            {
                m_bDid = true;
                unit.IsFinished = true;
                return;
            }
        }
        /// <summary>
        /// Returns 0 when there is no path, and OnStepToil treats 0 as failure. An index past the
        /// end keeps returning the last grid.
        /// </summary>
        int GetNextPathGrid()
        {
            if (path == null)
                return 0;
            return path[Mathf.Min(pathIndex, path.Count - 1)];
        }
        /// <summary>
        /// Returns a new list of the grids not yet reached, from pathIndex on; it is empty once
        /// pathIndex is past the end.
        /// </summary>
        public List<int> GetCurPath()
        {
            if (path == null)
                return null;
            List<int> ret = new List<int>();
            for(int i= 0; i< path.Count; i++)
            {
                if(pathIndex <= i)
                {
                    ret.Add(path[i]);
                }
            }
            return ret;
        }
        public void FindPathFlag()
        {
            findpathflag = true;
        }
        /// <summary>
        /// Filter for the door search. A door grid passes only if at least one of its two sides,
        /// along the door's axis, is outside any Room area. Any other grid passes only if it is not
        /// in a Room.
        /// </summary>
        bool FlyTargetAble(int key)
        {
            BuildingThing thing = npc.map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
            if(thing != null && thing.def.Building.IsDoor > 0)
            {
                int grid1;
                int grid2;
                if(thing.Dir == g_emThingDir.Down || thing.Dir == g_emThingDir.Up)
                {
                    grid1 = GridMgr.Inst.GetGrid(thing.Key, g_emGridDir.Up);
                    grid2 = GridMgr.Inst.GetGrid(thing.Key, g_emGridDir.Down);
                }
                else
                {
                    grid1 = GridMgr.Inst.GetGrid(thing.Key, g_emGridDir.Left);
                    grid2 = GridMgr.Inst.GetGrid(thing.Key, g_emGridDir.Right);
                }
                AreaRoom room1 = AreaMgr.Instance.CheckArea(grid1, "Room") as AreaRoom;
                AreaRoom room2 = AreaMgr.Instance.CheckArea(grid2, "Room") as AreaRoom;
                if (room1 == null || room2 == null)
                    return true;
                return false;
            }
            else
            {
                if(AreaMgr.Instance.CheckArea(key, "Room") != null)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Cached door grid for a flying npc heading into a connected room; it is found at most
        /// once while it stays non-zero.
        /// </summary>
        int doorkey = 0;
        /// <summary>
        /// targetThing's grid as last sampled, compared each step to detect that a followed thing
        /// has moved.
        /// </summary>
        int lastkey = 0;
        /// <summary>
        /// World time of the last take-off or landing; take-off attempts are at least 10 seconds
        /// apart.
        /// </summary>
        float lastfly;
        float lastfollow;
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            if(findpathflag)
            {
                findpathflag = false;
                FindPath();
            }
            int next = GetNextPathGrid();
            // Any health flag other than Demon fails the walk. For example, Normal with Demon set
            // keeps going, while any other added flag stops it.
            if (path == null || next == 0 || (npc.HealthState & ~g_emNpcHealthState.Demon) != g_emNpcHealthState.Normal)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }            
            if(Mode != g_emPathEndMode.Immediately)
            {
                // Immediately mode never re-paths here. Other modes re-path when a followed thing
                // has left lastkey or the next grid stopped being walkable, and fail if no new
                // path is found.
                if ((follow && targetThing != null && targetThing.Key != lastkey) || npc.world.map.CheckGridWalkAble(next, FogFind) == false)
                {
                    if (FindPath() == false)
                    {
                        m_bDid = false;
                        unit.IsFinished = true;
                        return;
                    }
                }
            }
            //如果是追随
            if (follow && targetThing != null && npc.world.TolSecond - lastfollow > 0.1f)
            {
                lastkey = targetThing.Key;
                lastfollow = npc.world.TolSecond;
            }
            next = GetNextPathGrid();

            Npc actor = GetActor();
            Vector3 pos = GetTargetPosition();
            // Distance is measured to the final target, not to the next grid, so minDis can end
            // the walk before the path is finished.
            float distance = Vector3.Distance(actor.Pos, pos);
            if (minDis > 0 && distance <= minDis)       //如果已经到达目的地
            {
                if(!MustSee || npc.IsFlying || GameDefine.CanSee(actor.Key, GridMgr.Inst.Postion2Key(pos)))
                {
                    m_bDid = true;
                    unit.IsFinished = true;
                    return;
                }
            }
            int targetkey = GridMgr.Inst.Postion2Key(pos, true);
            // A walking npc that can fly takes off when justfly is set or the target is more than
            // 15 units away. The actor's grid and a point 5 units toward the target must both be
            // outside rooms, the actor must not be on a door, and 10 seconds must have passed
            // since lastfly. findpathflag then swaps the path for a straight one.
            if (actor.CanFly && !actor.IsFlying)
            {
                if(justfly || Vector3.Distance(actor.Pos,pos) > 15)
                {
                    if (AreaMgr.Instance.CheckArea(actor.Key, "Room") == null)
                    {
                        int gridkey = GridMgr.Inst.Postion2Key(actor.Pos + (pos - actor.Pos).normalized * 5f, true);
                        if(AreaMgr.Instance.CheckArea(gridkey, "Room") == null)
                        {
                            Thing thing = actor.map.Things.GetThingAtGrid(actor.Key, g_emThingType.Building);
                            if(thing == null || thing.def.Building.IsDoor <= 0)
                            {
                                //检查是否可飞
                                //每10秒尝试飞一次
                                if (npc.world.TolSecond - lastfly > 10)
                                {
                                    findpathflag = true;
                                    didfly = true;
                                    lastfly = npc.world.TolSecond;
                                    actor.EnterFlying();
                                }
                            }
                        }                        
                    }
                }
            }
            // True while flight is redirected to the door grid. This suppresses both arrival
            // checks and the end-of-path success.
            bool redofly = false;
            //如果在飞行中，确保不会飞到屋里
            if (actor.IsFlying && !actor.FightBody.IsFighting && !actor.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_FLYGAWALY))
            {
                AreaRoom room = AreaMgr.Instance.CheckArea(targetkey, "Room") as AreaRoom;
                if (room != null && room.IsConnected)//找到门的位置
                {
                    if (doorkey == 0)
                    {
                        // Searches from the target grid back toward the actor through grids that
                        // pass FlyTargetAble, and takes the last grid of the result as the door to
                        // fly to.
                        List<int> doorpath = npc.map.PathFind(targetkey, actor.Key, false, false, 
                            delegate(int x, int y)
                        {
                            int key = GridMgr.Inst.P2Key(x, y);
                            return FlyTargetAble(key);
                        }
                        , false, false);
                        if(doorpath != null && doorpath.Count > 0)
                        {
                            doorkey = doorpath[doorpath.Count - 1];
                        }
                    }
                    if (doorkey > 0)
                    {
                        // Until the door is reached, movement aims at it instead of the path. On
                        // the door, the npc lands, re-paths on foot and restarts the run
                        // animation.
                        if(actor.Key != doorkey)
                        {
                            redofly = true;
                            next = doorkey;
                            pos = GridMgr.Inst.Grid2Postion(doorkey);
                        }
                        else
                        {
                            findpathflag = true;
                            didfly = false;
                            lastfly = npc.world.TolSecond;
                            actor.LeaveFlying();
                            actor.PlayAnimation(ToilAnimation, true);
                        }
                    }
                }
                // If the actor is over a walkable grid and a point 5 units ahead is inside the
                // target's room, the npc lands there and re-paths. This needs the target to be in
                // a room.
                if (!redofly && actor.map.CheckGridWalkAble(actor.Key, false))//判断位置是否可以走，不能走，飞到门处
                {
                    int gridkey = GridMgr.Inst.Postion2Key(actor.Pos + (pos - actor.Pos).normalized * 5f, false);
                    if(room != null && AreaMgr.Instance.CheckArea(gridkey, "Room") == room)
                    {
                        findpathflag = true;
                        didfly = false;
                        lastfly = npc.world.TolSecond;
                        actor.LeaveFlying();
                        actor.PlayAnimation(ToilAnimation, true);
                    }
                }
            }
            Vector3 nextpos = npc.world.Key2Position(next);
            //如果立刻到达，直接设置坐标
            if(Mode == g_emPathEndMode.Immediately)
            {
                // On the last path entry in Immediately mode, the exact targetPos is used instead
                // of the grid position.
                if(targetPos != Vector3.zero)
                {
                    if(pathIndex == path.Count - 1)
                    {
                        nextpos = targetPos;
                    }
                }
            }
            float speed = actor.GetSpeed();
            float carryslow = 0;
            if (npc.ItemInHand != null)
            {
                // Each held item past the first adds one WeightCarryLossSpeedRate. For example, a
                // rate of 0.1 with a stack of 5 gives 0.4, so speed drops to 60%.
                carryslow = npc.GetProperty("WeightCarryLossSpeedRate") * (npc.ItemInHand.Count - 1);
            }
            if(npc.NpcInHand != null)
            {
                // Carrying an npc replaces the item value with speed × rate × 30.
                carryslow = speed * npc.GetProperty("WeightCarryLossSpeedRate") * 30;
            }
            // The cap of 0.8 keeps speed at no less than 20% of normal.
            carryslow = Mathf.Min(carryslow, 0.8f);
            speed = speed - speed * carryslow;
            actor.view.SetMoveSpeed(speed/3f);
            actor.view.Face2Pos(nextpos);

            // During a slip the countdown runs and the method returns before moving. When it
            // reaches 0, the run animation restarts and movement resumes on the same step.
            if (jidao > 0)
            {
                jidao -= dt;
                if(jidao <= 0)
                {
                    actor.PlayAnimation(ToilAnimation, true);
                }
                else
                {
                    return;
                }
            }
            else if (World.RandomRate(0.001f) && actor.IsFlying == false && actor.IsDisciple == false && actor.map.Snow.GetSnow(actor.Key) >= 200 && actor.map.Terrain.GetTerrain(actor.Key).IsWater)
            {
                NpcBodyData.NpcDamage dam = actor.PropertyMgr.BodyData.RandomDamage(0.1f, "Bruise1", g_emBodyPartKind.Flesh);
                if(dam != null)
                {
                    dam.From = TFMgr.Get("摔倒");
                }
                actor.PlayAnimation("kshuadao");
                jidao = 1.3f;
            }
            // Moves at most speed × dt toward the next grid, so the npc never overshoots it.
            actor.SetPostion(Vector3.MoveTowards(actor.Pos, nextpos, speed * dt));
            distance = Vector3.Distance(actor.Pos, pos);
            if (!redofly)
            {
                if (minDis > 0 && distance <= minDis)       //如果已经到达目的地
                {
                    if (!MustSee || npc.IsFlying || GameDefine.CanSee(actor.Key, GridMgr.Inst.Postion2Key(pos)))
                    {
                        m_bDid = true;
                        unit.IsFinished = true;
                        return;
                    }
                }
            }
            
            float nextdis = Vector3.Distance(actor.Pos, nextpos);
            //我的位置是目标位置，或者我已经在目前进度了。
            if (actor.Pos == nextpos || nextdis < speed * dt)
            {
                ++pathIndex;
                if (!redofly && pathIndex >= path.Count)        //目前进度是路上一小段，走完后，后续没有路，认为到达目的地
                {
                    if (targetThing != null)
                    {
                        actor.view.Face2Pos(targetThing.ViewPos);
                    }
                    else
                        actor.view.Face2Pos(targetPos);
                    if(Mode == g_emPathEndMode.Immediately)
                        actor.SetPostion(targetPos);
                    else
                        actor.SetPostion(nextpos);
                    m_bDid = true;
                    unit.IsFinished = true;
                }
            }
        }

        /// <summary>
        /// Fails only when there is a thing target that is no longer valid. If the ID lookup
        /// returns null, the check passes.
        /// </summary>
        protected override bool OnCheckCondition()
        {
            if(targetThing != null && !targetThing.IsValid)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases the move lock, lands the npc if this toil made it fly and clears IsMoving,
        /// whether the walk ended in success or failure.
        /// </summary>
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if (lockkey != 0)
            {
                npc.map.Effect.AddEffect(lockkey, g_emMapEffectKind.MoveLock, 1);
                lockkey = 0;
            }
            if (didfly)
            {
                npc.LeaveFlying();
            }
            npc.IsMoving = false;
        }
        public override string GetToilKey()
        {
            if (npc.ItemInHand == null)
            {
                return "run";
            }
            else
            {
                return "carry";
            }
        }
        public override string GetDesc()
        {
            if (string.IsNullOrEmpty(desc))
            {
                if (targetThing != null)
                {
                    return string.Format(TFMgr.Get("前往:{0}"), targetThing.GetName());
                }
                else
                {
                    return string.Format(TFMgr.Get("前往:目标点"));
                }
            }
            return desc;
        }
    }
}

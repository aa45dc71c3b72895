/*
 * Runs one flying combat artifact that draws its energy ("Ling") from its source item and is
 * advanced once per frame by Step. Init must run first. It wires the state handlers in StateActs
 * and creates the view, or, in Jie mode, a cloud that hovers over the owner and strikes. Each
 * frame Step picks a target through FindTarget and SetTarget, and runs the handler for the current
 * State. It then turns Ang toward TargetAng and moves Pos forward. Hits go through HitTarget,
 * FB_BeHit and KnockBack, which change Ling and State. KillSelf only marks the artifact invalid;
 * Destroy releases the view object and the target lock.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;

namespace ObnoVo.Fight
{
	/// <summary>
	/// Implements IFaBaoTarget so other artifacts can pick this one as a target; its FB_ members
	/// expose Pos, Height, Ang and the lock count.
	/// </summary>
	public class FabaoBase : IFaBaoTarget
    {
        //公共属性
        public int ID { get; private set; }

        /// <summary>
        /// Heading that the state handlers set and that Step turns Ang toward at RotSpeed. Headings
        /// are computed as atan2 angle minus 90 because movement rotates Vector2.up by Ang. For
        /// example, a target straight to the right gives atan2 = 0, so TargetAng = -90, and
        /// rotating up by -90 yields (1,0).
        /// </summary>
        private float TargetAng;
        /// <summary>
        /// Assigned elsewhere. In cloud mode each strike drains CloudDamage*0.001 Ling, and a cloud
        /// hitting another artifact drains CloudDamage*0.02 from it; with 1000 these are 1 and 20.
        /// </summary>
        public float CloudDamage;
        /// <summary>
        /// Eased toward TargetHeight at 10 units per second in Step. Once within 0.1 of it, there
        /// is a 30% chance per frame to pick a new TargetHeight between 1 and 5. Idle and Back set
        /// TargetHeight to 0, and Atk copies the target's height.
        /// </summary>
        public float Height;
        public float TargetHeight;
        /// <summary>
        /// True while the artifact is out of Ling and recharging from its owner. While set,
        /// FB_IsVaild is false, targeting is skipped, Step runs IdleStep and the line view is
        /// hidden.
        /// </summary>
        public bool NeedLing;

        /// <summary>
        /// Set true by Init and false by KillSelf; it is one of the conditions of FB_IsVaild.
        /// </summary>
        public bool IsVaild { get; private set; }

        public Thing Owner { get; private set; }
        public Npc OwnerNpc { get; private set; }

        public IFaBaoTarget Target { get; private set; }

        public g_emFaBaoState State { get; set; }

        public float MoveSpeed { get; private set; }
        public float RotSpeed { get; private set; }

        public Vector3 Pos { get; private set; }
        public float Ang { get; private set; }
        public float AngOffset { get; private set; }
        public g_emFightCamp Camp { get; private set; }

        /// <summary>
        /// Source item; it stores the Ling value (LingV) and supplies every base property through
        /// Fabao.GetProperty.
        /// </summary>
        public ItemThing FromItem;
        public float CloudP { get; private set; }
        /// <summary>
        /// Ling lives on the item, so the setter turns an assignment into a delta. Setting Ling to
        /// 30 while it is 50 calls FromItem.AddLing(-20).
        /// </summary>
        public float Ling
        {
            get
            {
                return FromItem.LingV;
            }
            set
            {
                var add = value - Ling;
                FromItem.AddLing(add);
            }
        }

        /// <summary>
        /// Attack cooldown in seconds, set by HitTarget and counted down in Step. WaitAtkStep only
        /// switches to Atk once it is at or below zero.
        /// </summary>
        private float waitcd ;
        /// <summary>
        /// Set by WaitAtkStep when the artifact is too close to its target. The next Step then
        /// skips target-driven steering and runs the current handler once, which lets it fly
        /// straight on to open distance. Step clears it again.
        /// </summary>
        private bool atkleave;

        /// <summary>
        /// Knockback destination and spin, filled by KnockBack. knocktime is a lerp rate per
        /// second, not a duration.
        /// </summary>
        private Vector3 knocktarget;
        private float knockrot;
        private float knocktime;
        /// <summary>
        /// Seconds spent in AtkStep since the last hit. Past 2 seconds the turn rate is multiplied
        /// by 1.7^(atkkeep-2), so 4 seconds of chasing gives 1.7^2 = 2.89 times the base rate.
        /// </summary>
        private float atkkeep;

        private GameObject obj;
        /// <summary>
        /// Makes the first cloud Step snap the cloud above its owner.
        /// </summary>
        private bool nopos = true;
        /// <summary>
        /// Seconds until the next cloud strike; it starts at 1 and is re-rolled between 0.2 and 1
        /// after each strike.
        /// </summary>
        private float StrikeT = 1f;
        /// <summary>
        /// Multiplier on attack speed that AtkStep lowers when the squared distance to the target
        /// falls below 10. It is lerp(0.4, 1, sqrDist/10), so sqrDist 5 gives 0.7.
        /// </summary>
        private float speedfix = 1f;

        private FabaoHelper fabaohelper;
        private JieCloudView cloudview;

        public g_emFaBaoMode Mode { get; private set; }
        public bool IsJieCloud { get { return Mode == g_emFaBaoMode.Jie; } }
        public bool IsPractice { get { return Mode == g_emFaBaoMode.Practice; } }
        /// <summary>
        /// Set by BeginJieCloud. Before that, the cloud accepts progress updates and checks its
        /// owner each frame; afterwards it strikes.
        /// </summary>
        private bool JieRuning;

        /// <summary>
        /// Handler per state, filled only in non-cloud Init. The return value tells Step whether to
        /// apply the standard turn-and-advance movement afterwards. None maps to null, and callers
        /// treat a null handler as true through ?? true.
        /// </summary>
        private Dictionary<g_emFaBaoState, Func<float,bool>> StateActs = new Dictionary<g_emFaBaoState, Func<float, bool>>();

        //IFaBaoTarget 定义
        public Vector3 FB_TargetPos { get { return Pos; } }
        public int FB_ID { get { return ID; } }
        /// <summary>
        /// Grid key of the current position, used by the grid-based target interface.
        /// </summary>
        public int FB_Key { get { return GridMgr.Inst.Postion2Key(Pos); } }
        public g_emFaBaoTargetType FB_Type { get { return g_emFaBaoTargetType.FaBao; } }

        public float MaxLing
        {
            get
            {
                // The item's MaxLing scaled by the owner's bonus; for example, 100 with a bonus of
                // 0.2 gives 120. Owners that are not Npcs add nothing.
                return FromItem.Fabao.GetProperty(g_emFaBaoP.MaxLing) * (1f + GetOwnerProperty("NpcFight_FabaoMaxLingAddP"));
            }
        }
        /// <summary>
        /// Count of non-Zhen artifacts currently aiming at this one, kept by SetTarget. FindTarget
        /// skips targets with more than 2 locks and lowers the score by 10000 per lock, which
        /// spreads attackers out.
        /// </summary>
        public int FB_LockCount { get; set; }
        /// <summary>
        /// Both parameters are ignored here. The artifact counts as a target only while it is out
        /// of Idle, not recharging, not killed and holding positive Ling.
        /// </summary>
        public bool FB_IsVaild(Npc from, bool checkmod = true)
        {
            return State != g_emFaBaoState.Idle && !NeedLing && IsVaild && Ling > 0;
        }
        public float FB_TargetHeight { get { return Height; } }
        public float FB_TargetAng { get { return Ang; } }
        /// <summary>
        /// With now set, the artifact is marked dead at once. Otherwise an empty Zhen artifact
        /// destroys its item on the spot with an effect, and every other case switches to Back,
        /// whose handler flies home and then kills it.
        /// </summary>
        public void Recall(bool now = false) {
            if (now)
            {
                KillSelf();
            }
            else
            {
                if (Mode == g_emFaBaoMode.Zhen && Ling <= 0)
                {
                    KillSelf();
                    ThingMgr.Instance.RemoveThing(FromItem);
                    EffectPool.Instance.GetEffect(51, Pos);
                }
                else
                {
                    State = g_emFaBaoState.Back;
                }
                
            }

        }

        /// <summary>
        /// Returns 0 for owners that are not Npcs, so every (1 + bonus) factor becomes 1.
        /// </summary>
        private float GetOwnerProperty(string name)
        {
            if (OwnerNpc == null)
            {
                return 0;
            }
            return OwnerNpc.GetProperty(name);
        }

        /// <summary>
        /// With GameMain's GodFabao flag set, losses are ignored and gains still apply. Cloud
        /// artifacts only change Ling. For the others, a first drop to zero or below either
        /// switches to Idle to recharge (owner has Ling) or recalls the artifact (owner has none).
        /// Reaching MaxLing ends recharging and resumes WaitAtk when the current target is still
        /// valid.
        /// </summary>
        public void AddLing(float v)
        {
            if (GameMain.Instance.GodFabao)
            {
                if (v < 0)
                {
                    return;
                }
            }
            Ling += v;
            if (!IsJieCloud)
            {
                if (!NeedLing && Ling <= 0)
                {
                    if (Owner.LingV > 0)
                    {
                        NeedLing = true;
                        State = g_emFaBaoState.Idle;
                    }
                    else
                    {
                        Recall();
                    }
                }
                else if (Ling >= MaxLing)
                {
                    NeedLing = false;
                    if (Target != null)
                    {
                        // The second argument is true unless the target's ID equals the owner
                        // Npc's KillNpc; an owner without an Npc compares against 0. Every
                        // validity check in this class uses the same expression.
                        if (Target.FB_IsVaild(OwnerNpc, Target.FB_ID != (OwnerNpc == null ? 0 : OwnerNpc.KillNpc)))
                        {
                            State = g_emFaBaoState.WaitAtk;
                        }
                    }
                }
                   
            }
                
            
        }

        /// <summary>
        /// Only has an effect on a cloud that has not begun yet; it forwards the value to the view
        /// and keeps it in CloudP.
        /// </summary>
        public void SetJieCloudProgress(float p)
        {
            if (cloudview != null && !JieRuning)
            {
              cloudview .SetP(p);
                CloudP = p;
            }
        }

        /// <summary>
        /// Needs the cloud view created by a Jie-mode Init; on any other artifact cloudview is null
        /// and this throws.
        /// </summary>
        public void BeginJieCloud()
        {
            cloudview.Begin();
            JieRuning = true;
        }

        /// <summary>
        /// Must run before Step or SetPos. It marks the item as fighting. Cloud mode loads and
        /// tints the cloud prefab and fills neither StateActs nor fabaohelper nor Camp, so the
        /// later non-cloud code paths cannot be used by it.
        /// </summary>
        public void Init(int id, ItemThing item, Thing _Owner, g_emFaBaoMode mode = g_emFaBaoMode.None)
        {
            Mode = mode;
            FromItem = item;
            MoveSpeed = 0f;
            Owner = _Owner;
            OwnerNpc = Owner as Npc;

            ID = id;
            IsVaild = true;
            // 法宝对象
            FromItem.Fabao.IsFighting = true;
            if (IsJieCloud)
            {
                obj = Resources.Load("JieCloud") as GameObject;
                obj = GameObject.Instantiate(obj) as GameObject;

                cloudview = obj.GetComponent<JieCloudView>();
                cloudview.SetColor(GameDefine.GetElementColor(FromItem.ElementKind));
            }
            else
            {
                // Speed
                RotSpeed = FromItem.Fabao.GetProperty(g_emFaBaoP.RotSpeed);

                // 阵营
                Camp = Owner.Camp;
                
                // 法宝的状态用法
                StateActs.Add(g_emFaBaoState.Idle, IdleStep);
                StateActs.Add(g_emFaBaoState.Move2Center, MoveCenterStep);
                StateActs.Add(g_emFaBaoState.WaitAtk, WaitAtkStep);
                StateActs.Add(g_emFaBaoState.Atk, AtkStep);
                StateActs.Add(g_emFaBaoState.KnockBack, KnockBackStep);
                StateActs.Add(g_emFaBaoState.Back, BackStep);
                StateActs.Add(g_emFaBaoState.None, null);

                // View
                obj = ResourceLoader.Inst.NewGameObject("Item/ItemFabao");
                fabaohelper = obj.GetComponent<FabaoHelper>();
                fabaohelper.fabao = this;
                fabaohelper.Init(item);
            }

            // Pos is still zero on a fresh instance, so a new artifact starts at its owner's
            // position.
            if (Pos == Vector3.zero)
                SetPos(_Owner.Pos);

            if (!IsJieCloud)
            {
                // The trail setting is the length divided by the current fly speed; a length of 20
                // at speed 10 gives 2.
                var speed = FromItem.Fabao.GetProperty(g_emFaBaoP.FlySpeed) * (1f + GetOwnerProperty("NpcFight_FabaoFlySpeedAddP"));
                fabaohelper.SetTrailLength(FromItem.Fabao.GetProperty(g_emFaBaoP.TailLenght) * (1f + GetOwnerProperty("NpcFight_FabaoTrailingLengthAddP")) / speed);

                //默认情况下法宝需要灵力才能工作
                if (Ling <= 0 && Mode == g_emFaBaoMode.None)
                {
                    NeedLing = true;
                }

                fabaohelper.SetTrailIndex(FromItem.Fabao.TrailID);
                fabaohelper.SetScale(FromItem.def.TexScale * FromItem.Fabao.GetProperty(g_emFaBaoP.Scale));
            }else{
                // A cloud aims at its owner's own fight body. SetTarget changes lock counts only
                // for artifact targets, so no count moves here.
                SetTarget(Owner.FightBody);
            }
        }

        /// <summary>
        /// Moves both the logical position and the view object; obj must already exist.
        /// </summary>
        public void SetPos(Vector3 p)
        {
            Pos = p;
            obj.transform.position = Pos;
        }

        /// <summary>
        /// Attack power scaled by the owner's bonus; FB_BeHit drains this from the artifact that is
        /// struck.
        /// </summary>
        public float GetPower()
        {
           return FromItem.Fabao.GetProperty(g_emFaBaoP.AttackPower) * (1f + GetOwnerProperty("NpcFight_FabaoPowerAddP"));
        }

        /// <summary>
        /// Ignores re-setting the same target and aiming at itself. Lock counts change only when
        /// the aiming artifact is not Zhen and the target is a default-mode artifact. Release and
        /// acquire use the same test, and Mode is only set in Init, so the increments and
        /// decrements pair up.
        /// </summary>
        public void SetTarget(IFaBaoTarget target)
        {
            if (target == Target)
                return;
            if (target == this)
            {
                return;
            }
            if (Target != null)
            {
                if (Mode != g_emFaBaoMode.Zhen)
                {
                    // FB_Type FaBao is taken to mean the target is a FabaoBase, and the cast
                    // result is used without a null check.
                    if (Target.FB_Type == g_emFaBaoTargetType.FaBao && (Target as FabaoBase).Mode == g_emFaBaoMode.None)
                    {
                        Target.FB_LockCount--;
                    }
                }
            }
            Target = target;
            if (target != null)
            {
                if (Mode != g_emFaBaoMode.Zhen)
                {
                    if (target.FB_Type == g_emFaBaoTargetType.FaBao && (target as FabaoBase).Mode == g_emFaBaoMode.None)
                    {
                        target.FB_LockCount++;
                    }
                }
            }
        }

        /// <summary>
        /// An owner that is not an Npc treats every Npc as an enemy.
        /// </summary>
        private bool CheckEnemyVaild(Npc nt)
        {
            if (OwnerNpc == null)
            {
                return true;
            }
            return OwnerNpc.CheckEnemyVaild(nt);
        }

        /// <summary>
        /// Returns null in Practice mode. Otherwise it scans the opposing camp: Player and Friend
        /// face the NPC camp, and every other camp faces the Player camp. Enemy artifacts are
        /// preferred, and fight bodies are only scanned when justfb is false and no artifact
        /// qualified.
        /// </summary>
        private IFaBaoTarget FindTarget(bool justfb = false)
        {
            IFaBaoTarget opttarget = null;
            // 测试不会自动寻找目标
            if (IsPractice)
            {
                return opttarget;
            }
            var fabaos = FightMgr.Instance.FabaoMgr.GetFabaosByCamp(Camp == g_emFightCamp.Player || Camp == g_emFightCamp.Friend ? g_emFightCamp.NPC : g_emFightCamp.Player);
            if (fabaos != null)
            {
                var val = float.MinValue;
                foreach (var fi in fabaos)
                {
                    var item = FightMgr.Instance.FabaoMgr.GetFaBao(fi);
                    // Skips missing, recharging, empty, heavily locked artifacts and itself.
                    if (item == null || item.NeedLing || item.Ling == 0 || item.FB_LockCount > 2 || item == this)
                        continue;
                    // A cloud in the list is returned at once only when it shares this artifact's
                    // owner and is running; otherwise clouds are never picked.
                    if (item.IsJieCloud)
                    {
                        if (item.Owner == Owner && item.JieRuning)
                        {
                            return item;
                        }
                        continue;
                    }
                    if (item.State == g_emFaBaoState.Idle ||item.State == g_emFaBaoState.None)
                        continue;


                    // The score is the negative squared distance, so nearer is better. An artifact
                    // busy attacking a non-artifact target gains 100000 so it gets intercepted.
                    // For example, one 100 units away that is attacking a body scores -10000 +
                    // 100000 = 90000. That beats one 10 units away with one lock, which scores
                    // -100 - 10000 = -10100.
                    var v = item.Pos - Pos;
                    float score = -v.sqrMagnitude;
                    if (item.Target != null && item.Target.FB_Type != g_emFaBaoTargetType.FaBao)
                    {
                        score += 100000;
                    }
                    score -= item.FB_LockCount * 10000;
                    if (score > val)
                    {
                        val = score;
                        opttarget = item;
                    }
                }
            }

            // When justfb is set, Step already holds a valid fight body and only wants an artifact
            // to switch to, so bodies are not scanned.
            if (justfb || opttarget != null)
            {
                return opttarget;
            }

            var fightbodys = FightMgr.Instance.GetFightBodys(Camp == g_emFightCamp.Player || Camp == g_emFightCamp.Friend ? g_emFightCamp.NPC : g_emFightCamp.Player);
            if (fightbodys != null)
            {
                var val = float.MinValue;
                foreach (var fb in fightbodys)
                {
                    // Skips missing bodies, and Npcs that are unhealthy or hidden. It also skips
                    // dead or invalid bound things and bodies with more than 2 locks.
                    if (fb == null || (fb.BodyType == g_emFightBodyType.Npc && (fb.Npc.HealthState != g_emNpcHealthState.Normal || fb.Npc.CheckSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE) > 0)) || fb.BindThing.IsDeath || !fb.BindThing.IsValid || ((IFaBaoTarget)fb).FB_LockCount > 2)
                        continue;
                    if (fb.BodyType == g_emFightBodyType.Npc)
                    {
                        // Npc bodies also need to be enemies of the owner and not passive animals.
                        // In Zhen mode they must be disciples currently fighting.
                        if (!CheckEnemyVaild(fb.Npc) || (fb.Npc.Race.RaceType == g_emNpcRaceType.Animal && !fb.Npc.FightBody.IsAttacker) || (Mode == g_emFaBaoMode.Zhen && (!fb.Npc.IsDisciple || !fb.Npc.FightBody.IsFighting)))
                        {
                            continue;
                        }
                    }

                    // Distance score as above; an Npc that is casting gains 100000. A building
                    // must be working and loses 100000, so it is chosen only when nothing better
                    // exists.
                    float score = -(fb.BindThing.Pos - Pos).sqrMagnitude;
                    if (fb.BodyType == g_emFightBodyType.Npc)
                    {
                        if(fb.Npc.HasSpecialFlag(g_emNpcSpecailFlag.SkillSing))
                        score += 100000;
                    }

                    score -= ((IFaBaoTarget)fb).FB_LockCount * 10000;
                    if (fb.BodyType == g_emFightBodyType.Building)
                    {
                        if (!fb.BindThing.CheckWorkingAfterPutdown())
                        {
                            continue;
                        }
                        score -= 100000f; 
                    }
                    if (score > val)
                    {
                        val = score;
                        opttarget = fb;
                    }
                }
            }
            return opttarget;
        }

		/// <summary>
		/// Called once per frame with the elapsed seconds. Clouds take their own branch and return
		/// early; the rest of the method drives the flying artifacts.
		/// </summary>
		public void Step(float dt)
        {
            if (IsJieCloud)
            {
                if (!JieRuning)
                {
                    // Before it starts, a cloud removes itself and its item once its owner is
                    // gone, dead or a corpse. The same happens when the owner leaves the map,
                    // stops being a disciple or no longer has a cloud. The cloud branch reads
                    // OwnerNpc without a null check.
                    if (Owner == null || !Owner.IsValid || !Owner.AtG || Owner.IsDeath || OwnerNpc.IsCorpse || !OwnerNpc.IsDisciple || !OwnerNpc.PropertyMgr.Practice.HaveCloud())
                    {
                        CloudKillSelf();
                        return;
                    }
                }
                var candoaction = OwnerNpc.CanDoAction;
                

                if (StrikeT > 0 && JieRuning)
                {
                    StrikeT -= dt;
                    if (StrikeT <= 0)
                    {
                        // Ling drained per strike; every strike below also calls AddLing with the
                        // same amount, so a cloud's life is CloudDamage-based.
                        var c = CloudDamage * 0.001f;
                        if (candoaction)
                        {
                            // The loop condition calls World.RandomRange on every pass, so the
                            // number of strikes varies from frame to frame.
                            for(var i = 0; i< World.RandomRange(1, 3); i++)
                            {
                                Owner.map.StrikePoint(Owner.Key, c, World.RandomRange(0.1f, 0.5f), Pos + new Vector3(World.RandomRange(-3f, 3f), World.RandomRange(-2f, 1f)));
                                AddLing(-c);
                            }

                            if (World.RandomRate(0.3f))
                            {
                                Owner.map.StrikePoint(Owner.map.Terrain.RandomTerrain(Owner.Key, null,fabaohelper) , c, 0.2f, Pos + new Vector3(World.RandomRange(-3f, 3f), World.RandomRange(-2f, 1f)));
                                AddLing(-c);
                            }

                            if (World.RandomRate(0.3f))
                            {
                                // This draws a strike effect toward the owner's own artifact when
                                // one is active; the ID is looked up without a null check on the
                                // result.
                                if(Owner.FightBody.FabaoID != 0)
                                {
                                    var fb = FightMgr.Instance.FabaoMgr.GetFaBao(Owner.FightBody.FabaoID);
                                    MapRender.Instance.Strike(Pos + new Vector3(World.RandomRange(-3f, 3f), World.RandomRange(-2f, 1f)), fb.Pos,1,0.5f);
                                }
                            }
                        }
                        else
                        {
                            // While the owner cannot act, the strikes land on random terrain and
                            // each costs a flat 100 Ling.
                            for(var i = 0; i < World.RandomRange(2,4); i++)
                            {
                                Owner.map.StrikePoint(Owner.map.Terrain.RandomTerrain(Owner.Key, null, fabaohelper), 0.6f, 0.2f, Pos + new Vector3(World.RandomRange(-3f, 3f), World.RandomRange(-2f, 1f)));
                                AddLing(-100);
                            }
                        }
                        
                        // An exhausted cloud removes its view, its registration and its item.
                        if (Ling <= 0)
                        {
                            cloudview.Kill();
                            KillSelf();
                            ThingMgr.Instance.RemoveThing(FromItem);
                            return;
                        }
                        else
                        {
                            StrikeT = World.RandomRange(0.2f, 1f);
                        }
                    }
                }
                // The cloud follows 10 units above the owner while the owner can act or before it
                // begins; during a running strike with the owner unable to act, it stays put.
                if (nopos || candoaction || !JieRuning)
                {
                    nopos = false;
                    SetPos(Owner.Pos + new Vector3(0f, 10f));
                }
                return;
            }

            ItemThing unequipfabao;
            // When the owner is gone, dead, off the map or unable to use magic, a non-god Npc
            // owner drops the artifact at its current cell. The dropped item is marked unusable,
            // and the artifact dies.
            if (Owner == null || !Owner.AtG || !Owner.IsValid || Owner.IsDeath || (OwnerNpc != null && !OwnerNpc.CanDoMagic()))
            {
                if (OwnerNpc != null && !OwnerNpc.IsGod)
                {
                    //不是神级角色，那么法宝需要卸载,掉落在地上
                    unequipfabao = OwnerNpc.Equip.UnEquipItem(g_emEquipType.AtkFabao, true,GridMgr.Inst.Postion2Key(Pos));
                    if (unequipfabao != null)
                    {
                        //不允许再佩戴
                        unequipfabao.SetActable(false);
                    }
                }
                KillSelf();
                return;
            }
            // Position at the start of the frame, used below to aim the trail along this frame's
            // motion.
            var curPos = Pos ; 
            // During cooldown the WaitAtk handler runs every frame, unless the artifact is
            // returning, so it keeps aiming while it waits.
            if (waitcd > 0f)
            {
                waitcd -= dt;
                if (State != g_emFaBaoState.Back)
                {
                    StateActs[g_emFaBaoState.WaitAtk](dt);
                }
            }

            // Speed is capped at 200; in Atk it is scaled by speedfix but never drops below 10.
            var maxspeed = Mathf.Min(200, FromItem.Fabao.GetProperty(g_emFaBaoP.FlySpeed) * (1f + GetOwnerProperty("NpcFight_FabaoFlySpeedAddP")));
            if (State == g_emFaBaoState.Atk)
            {
                maxspeed = Mathf.Max(maxspeed * speedfix, 10);
            }

            // Eases speed with a factor of dt; from 0 toward 100 at dt 0.02 it gains 2 in the
            // first frame. FB_BeHit zeroes MoveSpeed, so a struck artifact re-accelerates this
            // way.
            MoveSpeed = Mathf.Lerp(MoveSpeed, maxspeed, 1f * dt);
            
            // Recomputed every frame so changes to the owner's turn bonus take effect at once.
            RotSpeed = FromItem.Fabao.GetProperty(g_emFaBaoP.RotSpeed) * (1f + GetOwnerProperty("NpcFight_FabaoTurnSpeedAddP"));

            //更换目标的时机
            bool atkfightbody;
            IFaBaoTarget newtarget;
            // Retargets only when it is not returning and is charged, and only when the target is
            // missing, invalid, or a fight body outside an attack run.
            if (State != g_emFaBaoState.Back && !NeedLing)
            {
                
                if (Target == null ||
                   !Target.FB_IsVaild(OwnerNpc, Target.FB_ID != (OwnerNpc == null ? 0 : OwnerNpc.KillNpc)) || (State != g_emFaBaoState.Atk && Target.FB_Type == g_emFaBaoTargetType.FightBody))
                {
                    // If a valid fight body is already held, FindTarget looks only for artifacts,
                    // and the body is kept when none is found. Enemy artifacts therefore take
                    // priority over bodies.
                    atkfightbody = Target != null && Target.FB_IsVaild(OwnerNpc, Target.FB_ID != (OwnerNpc == null ? 0 : OwnerNpc.KillNpc)) && Target.FB_Type == g_emFaBaoTargetType.FightBody;

                    newtarget = FindTarget(atkfightbody);
                    if (newtarget != null || !atkfightbody)
                    {
                        //没有选到目标,如果有合适的目标那么一直就目标
                        SetTarget(newtarget);
                    }

                    // Retargeting always resets the state: Idle without a target, WaitAtk with
                    // one.
                    if (Target == null)
                    {
                        State = g_emFaBaoState.Idle;
                    }
                    else
                    {
                        State = g_emFaBaoState.WaitAtk;
                    }
                }
            }

            // Cleared every frame; handlers may set a small random offset for this frame.
            AngOffset = 0;
            bool resetpos = true;
            // Knockback, returning and the post-too-close frame bypass steering and run their
            // handler directly in the else branch.
            if (State != g_emFaBaoState.KnockBack && State != g_emFaBaoState.Back && !atkleave)
            {
                bool movecenter = false;
                // In an artifact-versus-artifact fight, a non-Zhen artifact more than 50 units
                // from the midpoint between its owner and the target first flies toward that
                // midpoint.
                if (!NeedLing && Target != null && State != g_emFaBaoState.WaitAtk)
                {
                    //自动计算编队阵型
                    if (Target.FB_IsVaild(OwnerNpc, Target.FB_ID != (OwnerNpc == null ? 0 : OwnerNpc.KillNpc)) && Target.FB_Type == g_emFaBaoTargetType.FaBao)
                    {
                        var team_center = (Owner.Pos + Target.FB_TargetPos) / 2;
                        var tmp = Pos - team_center;
                        if (tmp.sqrMagnitude > 50 * 50 && Mode != g_emFaBaoMode.Zhen)
                        {
                            resetpos = StateActs[g_emFaBaoState.Move2Center](dt);
                            if (waitcd <= 0 && State == g_emFaBaoState.WaitAtk)
                            {
                                //立刻进入攻击
                                StateActs[g_emFaBaoState.WaitAtk](dt);
                            }
                            movecenter = true;
                        }
                    }
                }
                if (!movecenter)
                {
                    if (NeedLing)
                    {
                        resetpos = StateActs[g_emFaBaoState.Idle](dt);
                    }
                    else
                    {
                        // Zhen artifacts and those waiting to attack run their own handler. Others
                        // more than 50 units from the owner run the Idle handler, which steers
                        // them back and may send them home.
                        if (Mode == g_emFaBaoMode.Zhen || State == g_emFaBaoState.WaitAtk)
                        {
                            resetpos = StateActs[State]?.Invoke(dt) ?? true;
                        }
                        else
                        {
                            var t6 = Pos - Owner.Pos;
                            if (t6.sqrMagnitude > 50 * 50)
                            {
                                resetpos = StateActs[g_emFaBaoState.Idle](dt);
                            }
                            else
                            {
                                resetpos = StateActs[State]?.Invoke(dt) ?? true;
                            }
                        }
                    }

                }
            }
            else
            {
                // Clears the flag set by WaitAtkStep after one direct handler run.
                atkleave = false;
                resetpos = StateActs[State]?.Invoke(dt) ?? true;
            }

            //SetAngle
            obj.transform.SetPositionAndRotation(Pos, Quaternion.Euler(0, 0, Ang));

            Height = Mathf.MoveTowards(Height, TargetHeight, 10f * dt);
            fabaohelper.SetHeight(Height);

            // Handlers that return false (Idle near the owner, KnockBack) have moved the artifact
            // themselves. The turn rate grows after 2 seconds of attacking and triples while
            // returning; for example, RotSpeed 180 with atkkeep 3 gives 306 degrees per second.
            // AngOffset is added after the limited turn, so the jitter is not rate-limited.
            if (resetpos)
            {
                var oldang = Ang;
                Ang = Mathf.MoveTowardsAngle(Ang, TargetAng, RotSpeed * (atkkeep <= 2 ? 1 : Mathf.Pow(1.7f, atkkeep-2)) * (State != g_emFaBaoState.Back ? 1f: 3) * dt) + AngOffset;
                var h = 1f;
                if (TargetHeight != 0)
                {
                    // Speeds up while the height gap is large; a gap of 6 gives 1 + 6/15 = 1.4.
                    h = 1 + Mathf.Abs(Height - TargetHeight)/15;
                }
                Pos += Quaternion.Euler(0, 0, Ang) * Vector2.up * MoveSpeed * h * dt;

            }
            if (Mathf.Abs(Height - TargetHeight) < 0.1f && World.RandomRate(0.3f))
            {
                TargetHeight = World.RandomRange(1f, 5f);
            }
            //Trail
            if (State != g_emFaBaoState.KnockBack)
            {
                var deta = (Pos - curPos).normalized;
                fabaohelper.SetTarget(curPos + deta * 10);
            }

            if (NeedLing)
            {
                fabaohelper.SetLineEnable(false);
            }
            else
            {
                fabaohelper.SetLineEnable(true);
            }

            // Low default-mode artifacts have a 0.5% chance per frame to hit a tall plant or mine
            // under them for 299 damage. If that leaves 10 Hp or less, the plant is harvested,
            // drops its yield and is removed; tall plants play the cut animation and use
            // CutRemove.
            if (Mode == g_emFaBaoMode.None)//只有默认的飞剑类型才会吸收植物
            {
                //吸收
                if (Height < 2f && World.RandomRate(0.005f))
                {
                    var key = GridMgr.Inst.Postion2Key(Pos);
                    if (GridMgr.Inst.KeyVaild(key))
                    {
                        var tobj = World.Instance.map.Things.GetThingAtGrid(GridMgr.Inst.Postion2Key(Pos), g_emThingType.Plant);
                        if (tobj != null && tobj is PlantThing plant)
                        {
                            if (plant.def.Plant.Kind == g_emPlantKind.HighPlant || plant.def.Plant.Kind == g_emPlantKind.Mine)
                            {
                                EffectPool.Instance.GetEffect(10000, Pos, 2f);
                                plant.ReduceDamage(299, OwnerNpc,FromItem.ElementKind);
                                if (plant.Hp <= 10)
                                {
                                    if (plant.def.Plant.Kind == g_emPlantKind.HighPlant)
                                    {
                                        if (plant.View != null)
                                        {
                                            plant.View.CutEnd();
                                        }
                                    }
                                    plant.DoHarvest();
                                    plant.DoDrop();

                                    if (plant.def.Plant.Kind == g_emPlantKind.HighPlant)
                                        plant.CutRemove();
                                    else
                                    {
                                        ThingMgr.Instance.RemoveThing(plant);
                                    }
                                }
                            }
                        }
                    }                   
                }
            }

        }

        /// <summary>
        /// Returns true when the owner is 10 or more units away (sqrDist ≥ 100), so Step steers
        /// home with the normal movement. Close to the owner it moves slowly by itself and
        /// recharges, returning false.
        /// </summary>
        private bool IdleStep(float dt)
        {
            // A default-mode artifact goes home once its owner is not fighting, unless the owner
            // has the BrokenNeck flag; Practice artifacts always go home from Idle.
            if (Mode == g_emFaBaoMode.None)
            {
                if (OwnerNpc == null || (!OwnerNpc.FightBody.IsFighting && !OwnerNpc.HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck)))
                {
                    State = g_emFaBaoState.Back;
                    return true;
                }
            }
            else if (Mode == g_emFaBaoMode.Practice)
            {
                State = g_emFaBaoState.Back;
                return true;
            }

            TargetHeight = 0;

            var v = Owner.ViewPos - Pos;
            var dir = v.normalized;
            var sqrDist = (Pos - Owner.ViewPos).sqrMagnitude;
            if (sqrDist >= 100)
            {
                TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;

                // A Zhen artifact away from its owner resumes attacking when it has Ling and a
                // valid target, and is recalled when empty.
                if (Mode == g_emFaBaoMode.Zhen)
                {
                    if (Ling > 0)
                    {
                        if (Target != null)
                        {
                            if (Target.FB_IsVaild(OwnerNpc, Target.FB_ID != (OwnerNpc == null ? 0 : OwnerNpc.KillNpc)))
                            {
                                NeedLing = false;
                                State = g_emFaBaoState.WaitAtk;
                            }
                        }
                    }
                    else
                    {
                        Recall();
                    }
                }

            }
            else
            {
                TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
                Ang = Mathf.LerpAngle(Ang, TargetAng, 4f * dt);
                Pos += Quaternion.Euler(0, 0, Ang) * Vector2.up * (10) * dt;
                // Recovery builds up in addl and moves from owner to artifact in chunks of at
                // least 0.1. For example, LingRecover 2 per second at dt 0.02 adds 0.04 per frame,
                // so every third frame 0.12 moves across. A transfer needs the owner to hold more
                // than the chunk and the artifact to be below MaxLing.
                var addlingv = FromItem.Fabao.GetProperty(g_emFaBaoP.LingRecover) * (1f + GetOwnerProperty("NpcFight_FabaoLingRecoverAddP")) * dt;
                addl += addlingv;
                if (addl >= 0.1f && Owner.LingV > addl && Ling < MaxLing)
                {
                    AddLing(addl);
                    Owner.AddLing(-addl);
                    addl = 0;
                }
                else
                {
                    // Any frame without a transfer clears NeedLing. The artifact then resumes
                    // WaitAtk if it has Ling and a valid target, or is recalled if it has none.
                    if (NeedLing)
                    {
                        NeedLing = false;
                        if(Ling > 0)
                        {
                            if (Target != null)
                            {
                                if (Target.FB_IsVaild(OwnerNpc, Target.FB_ID != (OwnerNpc == null ? 0 : OwnerNpc.KillNpc)))
                                {
                                    State = g_emFaBaoState.WaitAtk;
                                }
                            }
                        }
                        else
                        {
                            Recall();
                        }

                    }
                }

                return false;
            }
            return true;
        }

        private float addl;
        private float backt;
        /// <summary>
        /// Flies toward the owner's view position at the current depth. It kills itself within 1
        /// unit or after 5 accumulated seconds of returning.
        /// </summary>
        private bool BackStep(float dt)
        {
            backt += dt;
            TargetHeight = 0;
            var tartpos = Owner.ViewPos;
            tartpos.z = Pos.z;
            var v = tartpos - Pos;
            var dir = v.normalized;
            TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
            var sqrDist = (Pos - tartpos).sqrMagnitude;
            if (sqrDist<= 1 || backt > 5)
            {
                KillSelf();
            }
            return true;
        }

        /// <summary>
        /// Steers toward the midpoint of the owner's view position and the target with ±5 degrees
        /// of jitter. Step's distance test uses Owner.Pos instead.
        /// </summary>
        private bool MoveCenterStep(float dt)
        {
            var team_center = (Owner.ViewPos + Target.FB_TargetPos) / 2;
            var dir = (team_center - Pos).normalized;
            TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
            AngOffset = World.RandomRange(-5f, 5f);
            return true;
        }
        /// <summary>
        /// Without knockback data it falls back to WaitAtk; the return converts the helper through
        /// Unity's object-to-bool check. Otherwise it returns false because it moves the artifact
        /// itself. Each frame it covers knocktime*dt of the remaining gap (7 at dt 0.02 is 14%),
        /// and it spins by a decaying knockrot.
        /// </summary>
        private bool KnockBackStep(float dt)
        {
            if (knocktarget == Vector3.zero || knocktime == 0f)
            {
                State = g_emFaBaoState.WaitAtk;
                return fabaohelper;
            }

            var rscale = Vector3.one ;
            var newpos = Vector3.Lerp(Pos, knocktarget, knocktime * dt);
            newpos.z = 0f;
            Pos = newpos;

            float v = 0f;
            knockrot = Mathf.SmoothDampAngle(knockrot, 0f, ref v, 0.3f);
            Ang += knockrot * dt;
            // Knockback ends once within 1 unit of the destination.
            if ((Pos - knocktarget).sqrMagnitude <= 1)
            {
                State = g_emFaBaoState.WaitAtk;
            }
            return false;
        }

        /// <summary>
        /// Acts as a wind-up phase. Too close to the target, it sets atkleave and jitters so the
        /// artifact flies past to gain room. Far enough, it aims at the target and starts Atk once
        /// the cooldown ends.
        /// </summary>
        private bool WaitAtkStep(float dt)
        {
            if (Target == null || !Target.FB_IsVaild(OwnerNpc, Target.FB_ID != (OwnerNpc == null ? 0 : OwnerNpc.KillNpc)))
            {
                // Target is cleared through SetTarget, so the lock count on the old target is
                // decremented.
                SetTarget(null);
                return true;
            }

            //判断TargetPos
            var v = Pos - Target.FB_TargetPos;
            float sqrDist = v.sqrMagnitude;
            // Roughly the distance flown during a half turn. For example, RotSpeed 180 and
            // FlySpeed 20 give 180/180*20 = 20 units, compared against the squared distance 400.
            var minwaitdist = 180f / RotSpeed * FromItem.Fabao.GetProperty(g_emFaBaoP.FlySpeed);
            if (sqrDist >= minwaitdist * minwaitdist)
            {
                //蓄力状态
                var dir = (Target.FB_TargetPos - Pos).normalized;
                TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
                if (waitcd <= 0)
                {
                    State = g_emFaBaoState.Atk;
                }
            }
            else
            {
                atkleave = true;
                AngOffset = World.RandomRange(-8f,8f);
            }

            return true;
        }

        /// <summary>
        /// Re-aims at the target's current position every frame with ±1 degree of jitter, and
        /// copies its height. The target is used without a null check, because Step only enters Atk
        /// with a target set.
        /// </summary>
        private bool AtkStep(float dt)
        {
            atkkeep += dt;
            TargetHeight = Target.FB_TargetHeight ; 
            Vector3 pos = Target.FB_TargetPos;
            FabaoBase tfb = null;
            if (Target.FB_Type == g_emFaBaoTargetType.FaBao)
            {
                tfb = Target as FabaoBase;
            }
            //修正对准
            var dir = (pos - Pos).normalized;
            TargetAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;
            AngOffset = World.RandomRange(-1f, 1f);
            //计算向量差
            pos.z = Pos.z;
            var sqrDist = (Pos - pos).sqrMagnitude;

            //警告持续伤害性的目标，防止目标跑路
            if (OwnerNpc != null)
            {
                // Within 10 units of an enemy Npc body, the Npc is made to fight the owner if it
                // is idle and can use magic. WillFightBodyBeHit fires once for each new Npc in a
                // row, tracked by LastWarning.
                if (Target.FB_Type == g_emFaBaoTargetType.FightBody && sqrDist <= (10f) * (10f))
                {
                    var fb = Target as FightBody;
                    if (fb.Npc != null)
                    {
                        if (!fb.IsFighting && fb.Npc.Camp != OwnerNpc.Camp && fb.Npc.CanDoMagic())
                        {
                            fb.Npc.FightWith(OwnerNpc);
                        }
                        if (LastWarning != fb.Npc.ID)
                        {
                            LastWarning = fb.Npc.ID;
                            EventMgr.Instance.EventTrigger(g_emEvent.WillFightBodyBeHit, fb.Npc, false, Vector3.zero, OwnerNpc);
                        }
                    }
                }
            }


            // Compares the squared distance against a plain distance. With MoveSpeed 50 at dt 0.02
            // the threshold is 1, so a hit needs to be within 1 unit.
            if (sqrDist <= Mathf.Max(1, MoveSpeed * dt))
            {
                //对准之后,撞击
                HitTarget();
                atkkeep = 0;
            }
            else
            {
                // Slows the final approach so the artifact does not overshoot the target.
                if (sqrDist < 10)
                {
                    speedfix = Mathf.Lerp(0.4f, 1f, sqrDist/10f);
                }
            }

            return true;
        }

        /// <summary>
        /// ID of the Npc last warned by AtkStep; it stops the warning event from repeating every
        /// frame.
        /// </summary>
        int LastWarning = 0;

        /// <summary>
        /// The cooldown is a random factor of 0.8 to 1.2 times AttackRate, scaled by the owner
        /// bonus; AttackRate 2 gives 1.6 to 2.4 seconds. Practice hits stop after setting the
        /// cooldown.
        /// </summary>
        private void HitTarget()
        {
            //命中目标了
            waitcd = World.RandomRange(0.8f, 1.2f) * FromItem.Fabao.GetProperty(g_emFaBaoP.AttackRate) * (1f + GetOwnerProperty("NpcFight_FabaoCoolDownAddP"));
            if (IsPractice)
            {
                return;//训练就是这样的了，对方不会反打
            }
            // The target handles its own damage. For an artifact target, FB_BeHit below is also
            // applied to this one, so both lose Ling and are knocked apart. For a body, the
            // returned flag picks a short 2-unit push or a 5-unit push with spin.
            var dditem = Target.FB_BeHit(this);
            var effectid = 10000;
            if (Target.FB_Type == g_emFaBaoTargetType.FaBao)
            {
                //对撞类型,双方都会有偏移地击退
                var eff = EffectPool.Instance.GetEffect(effectid, Pos, 2f);
                var tfb = Target as FabaoBase;
                FB_BeHit(tfb);
            }
            else
            {
                //打到了目标,击退对方目标
                var dir = (Target.FB_TargetPos - Pos).normalized;
                if (dditem)
                {
                    KnockBack(dir, 2f, 0, 5);
                }
                else
                {
                    dir = Quaternion.Euler(0, 0, World.RandomRange(-5f, 5f)) * dir;
                    KnockBack(dir, 5, 500, 7);
                }

            }
        }

        /// <summary>
        /// Cloud teardown: removes the view effect, unregisters the cloud and deletes its item.
        /// </summary>
        public void CloudKillSelf()
        {
            cloudview.Kill();
            KillSelf();
            ThingMgr.Instance.RemoveThing(FromItem);
        }

        /// <summary>
        /// Only marks the artifact unusable and unregisters it from the owner's fight body; Destroy
        /// frees the view object and the target lock.
        /// </summary>
        public void KillSelf()
        {
            FromItem.Fabao.IsFighting = false;
            IsVaild = false;
            if (Owner != null && Owner.FightBody != null)
            {
                Owner.FightBody.RemoveFabaoID(ID);
            }
        }

        public void Destroy()
        {
            if (obj != null)
            {
                ResourceLoader.Destroy(obj);
                obj = null;
            }
            // Goes through SetTarget so the old target's lock count is released.
            SetTarget(null);
        }

        /// <summary>
        /// Switches to KnockBack; the fields it sets are consumed by KnockBackStep.
        /// </summary>
        private void KnockBack(Vector3 dir, float dis, float r = 1000, float t = 0.1f)
        {
            knocktarget = Pos + dir * dis;
            knockrot = r;
            knocktime = t;
            State = g_emFaBaoState.KnockBack;
        }

        /// <summary>
        /// 返回是否要击飞
        /// </summary>
        /// <param name="fabao"></param>
        /// <returns></returns>
        public bool FB_BeHit(FabaoBase fabao)
        {
            MoveSpeed = 0f;

            float kbf = 1f;
            GameWatch.Instance.PlaySound(Pos, "Sound/Fight/fabao" +World.RandomRange(1,4));
            var dir = (Pos - fabao.FB_TargetPos).normalized;
            dir = Quaternion.Euler(0, 0, World.RandomRange(-10f, 10f)) * dir;
            var forcedis = Mathf.Max(1f + fabao.FromItem.Fabao.GetProperty(g_emFaBaoP.KnockBackAddition) + fabao.GetOwnerProperty("NpcFight_FabaoRepelDistanceAddV") - FromItem.Fabao.GetProperty(g_emFaBaoP.KnockBackResistance) - GetOwnerProperty("NpcFight_FabaoRepelResistanceAddV"), 0f);
            if (forcedis > 0)
            {
                forcedis = Mathf.Min(forcedis, 3f);
                KnockBack(dir, 5 * kbf * forcedis, 2000 * forcedis * kbf, 7 * kbf * forcedis);
            }
            // An attacker in Atk drains its full power and pulls this artifact's attention onto
            // itself when it had no target or a body. Any other contact drains half power, or 2%
            // of CloudDamage for a cloud.
            if (fabao.State == g_emFaBaoState.Atk)
            {
                //是攻击才扣除灵力
                AddLing(-fabao.GetPower());

                //攻击才更换目标
                if (Target == null || Target.FB_Type == g_emFaBaoTargetType.FightBody)
                {
                    SetTarget(fabao);
                }
            }
            else
            {
                kbf = 0.5f;
                if (fabao.IsJieCloud)
                {
                    AddLing(-fabao.CloudDamage * 0.02f);
                }
                else
                {
                    AddLing(-fabao.GetPower() * 0.5f);
                }
            }

            return true;
        }
    }

}

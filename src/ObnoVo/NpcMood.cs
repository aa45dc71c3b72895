/*
 * Tracks an NPC's temporary moods and turns them into a mood score that drifts over time. AddMood
 * and RemoveMood keep two indexes in step: MoodList groups live moods by group or definition name,
 * and m_mapId2Mood finds them by ID. Each add or remove shifts the hidden sum m_fMoodValue through
 * ApplyMood and UnApplyMood. CurMoodValue mixes that sum with NPC properties, and Step moves
 * RealMoodValue toward it each tick, expires timed moods and raises low-mood effects. GetSaveData
 * and AfterLoad save and restore both indexes with the ID counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    public class NpcMoodMgr
    {
        /// <summary>
        /// Next ID to hand out. It is saved and restored so that loaded moods and new ones do not
        /// reuse an ID.
        /// </summary>
        private int MID = 1;

        public NpcMoodMgr(NpcPropertyMgr mgr)
        {
            this.Mgr = mgr;
            // Starts at 60 with the raw sum at 60 - 40 = 20. RemoveAllMood resets to the same
            // pair.
            RealMoodValue = 60;
            m_fMoodValue = RealMoodValue - 40;
            MoodList = new Dictionary<string, List<NpcMood>>();
        }

        public float RealMoodValue { get; private set; }

        /// <summary>
        /// Target mood, computed at most once per frame and cached by frame number, because Step
        /// and other callers may read it many times in one frame.
        /// </summary>
        public float CurMoodValue
        {
            get
            {
                int curF = World.Instance.FrameCount;
                if (GetMoodLastF == curF)
                    return LastRMood;
                // Base emotion scaled by the current driver's BaseMood, plus the mood sum times
                // the NPC's amplification factor. For example, a base of 40, BaseMood 0.5, sum 20
                // and factor 1 give 40 * 1.5 + 20 = 80.
                LastRMood = Mgr.GetProperty("BaseEmotionAddV") * (1 + GameEventMgr.Instance.GetCurDriver().BaseMood) + m_fMoodValue * Mgr.me.GetProperty("EmotionAmplificationFactor");
                GetMoodLastF = curF;
                return LastRMood;
            }
        }

        public Dictionary<string, List<NpcMood>> MoodList { get; private set; }

        public void GetSaveData(SL_NpcPropertyMgr data)
        {
            SL_NpcMoodData moodData = new SL_NpcMoodData();
            moodData.MID = MID;
            data.MoodData = moodData;
            moodData.RValue = RealMoodValue;
            moodData.CValue = m_fMoodValue;
            // Groups are flattened into one list. AfterLoad rebuilds the groups from each mood's
            // Group field.
            foreach (var group in MoodList)
            {
                foreach (var item in group.Value)
                {
                    moodData.Moods.Add(item);
                }
            }

            moodData.MoodValueTol = MoodValueTol;
        }

        public void Reborn()
        {
            List<NpcMood> moods = new List<NpcMood>();
            // Moods are copied out first, because RemoveMood changes m_mapId2Mood and the
            // dictionary cannot change while it is being enumerated.
            foreach (var item in m_mapId2Mood)
            {
                moods.Add(item.Value);
            }
            foreach (var mood in moods)
            {
                RemoveMood(mood);
            }
        }

        public void AfterLoad(SL_NpcPropertyMgr data)
        {
            SL_NpcMoodData moodData = data.MoodData;
            if (moodData != null)
                MoodValueTol = moodData.MoodValueTol;
            // Leaves MoodValueTol non-null even when there is no save data or the save holds none,
            // since ApplyMood indexes it directly.
            if (MoodValueTol == null)
            {
                MoodValueTol = new Dictionary<string, float>();
            }
            if (moodData != null)
                MID = moodData.MID;
            if (moodData == null)
                return;
            RealMoodValue = moodData.RValue;
            m_fMoodValue = moodData.CValue;
            // Restored moods are put back into both indexes without ApplyMood, because the saved
            // CValue already includes their effect.
            foreach (var item in moodData.Moods)
            {
                if (!MoodList.ContainsKey(item.Group))
                {
                    MoodList[item.Group] = new List<NpcMood>();
                }
                MoodList[item.Group].Add(item);
                m_mapId2Mood[item.ID] = item;
            }
        }

        /// <summary>
        /// Returns the new mood, the refreshed existing mood when a group is at its stack limit, or
        /// null when the mood is blocked or a plain mood is already at MaxStack.
        /// </summary>
        public NpcMood AddMood(string name, string ex = null)
        {
            if (Mgr.me.PropertyMgr.Practice.GodCount > 0)
                return null;
            // A feature may map this mood name to another one. The call recurses with the new
            // name, so branches can chain.
            foreach (var feature in Mgr.FeatureList)
            {
                if (feature.MoodBranch != null)
                {
                    var val = feature.MoodBranch.Find(d => d.Old == name);
                    if (val != null)
                        return AddMood(val.New, ex);
                }
            }
            var def = NpcMgr.Instance.GetMoodDef(name);
            if (def.MutexFeatures != null && def.MutexFeatures.Count > 0 && Mgr.me.PropertyMgr.FeatureList.Exists(deff => def.MutexFeatures.Contains(deff.Name)))
                return null;
            string gn = def.Name;
            bool isgroup = false;
            // A definition with a Group shares one list with the others in that group. Without a
            // Group, it stacks under its own name.
            if (!string.IsNullOrEmpty(def.Group))
            {
                isgroup = true;
                gn = def.Group;
            }
            List<NpcMood> lis = null;
            if (!MoodList.TryGetValue(gn, out lis))
            {
                lis = new List<NpcMood>();
                MoodList[gn] = lis;
            }
            // A plain mood at its limit only restarts the timer of its oldest entry and returns
            // null.
            if (!isgroup && lis.Count >= def.MaxStack)
            {
                lis[0].KeepTime = 0;
                return null;
            }
            if (isgroup && lis.Count > 0)
            {
                // Another definition in the group replaces every current member. A same-definition
                // group at its limit instead restarts the oldest entry and returns it.
                if (lis[0].def != def)
                {
                    for (int i = lis.Count - 1; i >= 0; i--)
                    {
                        RemoveMood(lis[i]);
                    }
                    lis.Clear();
                }
                else
                {
                    if (lis.Count >= def.MaxStack)
                    {
                        lis[0].KeepTime = 0;
                        return lis[0];
                    }
                }
            }

            NpcMood mood = new NpcMood();
            if (def.Deepen > 0)
                mood.LastDeepen = World.Instance.TolSecond;
            mood.def = def;
            mood.Group = gn;
            mood.ExDesc = ex;
            mood.ID = MID++;
            lis.Add(mood);
            m_mapId2Mood[mood.ID] = mood;

            // Called only after lis.Add, so the stack count that ApplyMood reads already includes
            // this mood.
            ApplyMood(def, gn);
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierMood, Mgr.me);
            return mood;
        }

        /// <summary>
        /// Adds one stack's value to the mood sum. A normal add is scaled by StackRatio^(count-1).
        /// For example, Value 10 and ratio 0.5 give 10, 5, then 2.5 for the third stack. A deepen
        /// (Deepon) adds the full Value and does not read the group, so null is passed for it.
        /// </summary>
        private void ApplyMood(NpcMoodDef def, string group, bool Deepon = false)
        {
            float p = def.Value;
            if (!Deepon)
            {
                int num = MoodList[group].Count - 1;
                p = def.Value * Mathf.Pow(def.StackRatio, (float)num);
            }
            else
            {
                if (Mgr.me.IsPlayerThing)
                    if (MessageMgr.UseOldMessage)
                    {
                        MsgMgr.Instance.AddMsg(47, Mgr.me, def.DisplayName);
                    }
                    else {
                        MessageMgr.Instance.AddMessage(g_emNpcMessage.MoodMessg, new List<Thing>() { Mgr.me }, def.DisplayName);
                    }
            }
            m_fMoodValue += p;
            // Only negative contributions are totalled per definition name in MoodValueTol.
            if (p < 0)
            {
                if (!MoodValueTol.ContainsKey(def.Name))
                {
                    MoodValueTol[def.Name] = p;
                }
                else
                {
                    MoodValueTol[def.Name] += p;
                }
            }
        }

        /// <summary>
        /// Reverses ApplyMood after the mood has been taken out of its list. With one stack, the
        /// remaining count n gives Value*ratio^n. Removing one of three leaves n = 2, so 10*0.25 =
        /// 2.5 comes off, the same as the third add. A deepened mood subtracts Value*Stack, which
        /// matches one base add plus Stack-1 deepen adds.
        /// </summary>
        private void UnApplyMood(NpcMoodDef def, string group, int DeepStack = 0)
        {
            float p = def.Value * DeepStack;
            if (DeepStack <= 1)
            {
                int num = MoodList[group].Count;
                p = def.Value * Mathf.Pow(def.StackRatio, (float)num);
            }
            m_fMoodValue -= p;
            if (p < 0)
            {
                if (MoodValueTol.ContainsKey(def.Name))
                {
                    MoodValueTol[def.Name] -= p;
                }
            }
        }

        public void RemoveMoodByGroup(string name)
        {
            List<NpcMood> lis = null;
            if (!MoodList.TryGetValue(name, out lis))
                return;
            // A reusable buffer is used because RemoveMood removes items from lis itself.
            lisRemoveMood.AddRange(lis);
            for (int i = 0; i < lisRemoveMood.Count; i++)
            {
                RemoveMood(lisRemoveMood[i]);
            }
            lisRemoveMood.Clear();
        }

        /// <summary>
        /// t selects the kind: 0 is any, 1 is positive only, 2 is negative only. It starts at a
        /// random entry, then walks Count entries and wraps to the start, so each mood is checked
        /// once. It returns null when nothing matches.
        /// </summary>
        public NpcMoodDef GetRandomMood(int t = 0)
        {
            Dictionary<int, NpcMood>.Enumerator enm = m_mapId2Mood.GetEnumerator();
            // Advancing num times from 1..Count leaves Current on the num-th entry.
            int num = World.RandomRange(1, m_mapId2Mood.Count + 1);
            for (int i = 0; i < num; i++)
            {
                enm.MoveNext();
            }
            for (int i = 0; i < m_mapId2Mood.Count; i++)
            {
                var def = enm.Current.Value.def;
                if (t == 0)
                    return def;
                else if (t == 1 && def.Value > 0)
                    return def;
                else if (t == 2 && def.Value < 0)
                    return def;
                if (!enm.MoveNext())
                {
                    enm = m_mapId2Mood.GetEnumerator();
                    enm.MoveNext();
                }
            }
            return null;
        }

        /// <summary>
        /// Restarts the expiry timer of a live mood. Returns false for an unknown ID.
        /// </summary>
        public bool UpdateMood(int id)
        {
            if (m_mapId2Mood.ContainsKey(id))
            {
                m_mapId2Mood[id].KeepTime = 0;
                return true;
            }
            return false;
        }

        public void RemoveMood(int id)
        {
            if (m_mapId2Mood.ContainsKey(id))
                RemoveMood(m_mapId2Mood[id]);
        }

        /// <summary>
        /// Removes only timed moods (Duration &gt; 0). Permanent ones are kept.
        /// </summary>
        public void RemoveTimeMood()
        {
            List<NpcMood> moods = new List<NpcMood>();
            foreach (var item in m_mapId2Mood)
            {
                if (item.Value.def.Duration > 0)
                {
                    moods.Add(item.Value);
                }
            }
            foreach (var mood in moods)
            {
                RemoveMood(mood);
            }
        }

        public void RemoveAllMood()
        {
            List<NpcMood> moods = new List<NpcMood>();
            foreach (var item in m_mapId2Mood)
            {
                moods.Add(item.Value);
            }
            foreach (var mood in moods)
            {
                RemoveMood(mood);
            }
            RealMoodValue = 60;
            m_fMoodValue = RealMoodValue - 40;
        }

        /// <summary>
        /// IsVaild guards against removing the same mood twice. The order matters: remove from the
        /// lists first, then unapply, so UnApplyMood sees the reduced count.
        /// </summary>
        public void RemoveMood(NpcMood mood)
        {
            if (!mood.IsVaild)
                return;
            GException.G_Assert(MoodList.ContainsKey(mood.Group), mood.Group);
            GException.G_Assert(MoodList[mood.Group].Contains(mood), mood.ID.ToString());
            MoodList[mood.Group].Remove(mood);
            m_mapId2Mood.Remove(mood.ID);
            mood.IsVaild = false;
            UnApplyMood(mood.def, mood.Group, mood.Stack);
            EventMgr.Instance.EventTrigger(g_emEvent.ModifierMood, Mgr.me);
        }

        /// <summary>
        /// One live mood instance. KeepTime counts elapsed seconds toward expiry, and Stack grows
        /// through deepening in Step.
        /// </summary>
        public class NpcMood
        {
            public int ID;
            public string Group;
            public NpcMoodDef def;
            public float KeepTime;
            public float LastDeepen;
            public string ExDesc;
            public bool IsVaild = true;
            public int Stack = 1;
        }

        private NpcPropertyMgr Mgr;

        private Dictionary<int, NpcMood> m_mapId2Mood = new Dictionary<int, NpcMood>();

        /// <summary>
        /// Running total of negative mood contributions per definition name, filled by ApplyMood
        /// and reduced by UnApplyMood.
        /// </summary>
        public Dictionary<string, float> MoodValueTol = new Dictionary<string, float>();

        private List<NpcMood> lisRemoveMood = new List<NpcMood>();
        private List<NpcMood> lisRemove = new List<NpcMood>();
        private int GetMoodLastF;
        private float LastRMood;
        private float m_fMoodValue;
        private float randomtime;

        /// <summary>
        /// 模拟
        /// </summary>
        /// <param name="dt">时间(秒)</param>
        public void Step(float dt)
        {
            if (GameMain.Instance.TeachMode)
                return;
            // Every 60 accumulated seconds, a healthy NPC tries to gain a random mood from NpcMgr.
            randomtime += dt;
            if (randomtime >= 60 && Mgr.me.HealthState == g_emNpcHealthState.Normal)
            {
                randomtime = 0;
                var moodDef = NpcMgr.Instance.GetRandomMood();
                if (moodDef != null)
                    AddMood(moodDef.Name);
            }
            float curTol= World.Instance.TolSecond;
            bool needApply = false;
            foreach (var item in MoodList)
            {
                List<NpcMood> lis = item.Value;
                for (int i = 0; i < lis.Count; i++)
                {
                    NpcMood mood = lis[i];
                    // Deepening applies only to a permanent, non-stacking mood below DeeponMax,
                    // once at least Deepen seconds have passed since its last deepen. Each deepen
                    // raises Stack and adds the full Value once more.
                    if (mood.def.Duration <= 0 && mood.def.Deepen > 0 && mood.Stack < mood.def.DeeponMax && mood.def.MaxStack <= 1 && curTol - mood.LastDeepen >= mood.def.Deepen)
                    {
                        mood.LastDeepen = curTol;
                        ++mood.Stack;
                        ApplyMood(mood.def, null, true);
                        needApply = true;
                    }
                    if (mood.def.Duration <= 0)
                        continue;
                    mood.KeepTime += dt;
                    // Duration is scaled by 600, so a Duration of 1 expires after 600 seconds of
                    // KeepTime.
                    if (mood.KeepTime >= mood.def.Duration * 600f)
                    {
                        lisRemove.Add(mood);
                        continue;
                    }
                }
            }
            // Expired moods are removed after the scan, because RemoveMood changes the lists being
            // iterated.
            for (int i = 0; i < lisRemove.Count; i++)
            {
                var mood = lisRemove[i];
                RemoveMood(mood);
            }
            if (needApply)
                EventMgr.Instance.EventTrigger(g_emEvent.ModifierMood, Mgr.me);
            lisRemove.Clear();

            float oldrMood = RealMoodValue;
            // The target is clamped to 0..200. The step rate is 6% of the gap per second, with a
            // floor of 0.1. For example, 60 moving to 110 gives 3 per second, and 1.5 when
            // sleeping or below 40.
            float newValue = Mathf.Clamp(CurMoodValue, 0, 200);
            float del = Mathf.Max(Mathf.Abs(newValue - RealMoodValue) * 0.06f, 0.1f);
            if(Mgr.me.IsSleeping || RealMoodValue < 40)
            {
                del /= 2;
            }
            // A sleeping player NPC that is not a visitor can only rise. Everyone else moves in
            // either direction unless FLAG_NOMOOD freezes the value.
            if (!Mgr.me.IsSleeping || Mgr.me.IsVistor || !Mgr.me.IsPlayerThing || newValue>RealMoodValue)
            {
                if(!Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOMOOD))
                    RealMoodValue = Mathf.MoveTowards(RealMoodValue, newValue, del * dt);
            }
            if (Mgr.me.IsPlayerThing && !Mgr.me.IsDeath && !Mgr.me.IsCorpse && Mgr.me.Rank != g_emNpcRank.Disciple)
            {
                // The low-mood message fires only on the tick that crosses below 40.
                if (RealMoodValue < 40 && oldrMood >= 40)
                {
                    if (MessageMgr.UseOldMessage)
                    {
                        MsgMgr.Instance.AddMsg(15, Mgr.me);
                    }
                    else {
                        MessageMgr.Instance.AddMessage(g_emNpcMessage.Low_Mood, new List<Thing>() { Mgr.me });
                    }
                    UILogicMgr.Instance.ShowMiniHelp(20, true);
                }
                if (RealMoodValue > 40 && oldrMood < RealMoodValue)
                {
                    MessageMgr.Instance.RemoveMessage(g_emNpcMessage.Low_Mood, new List<Thing>() { Mgr.me });
                }
                // Below 30, the NegativeTime modifier is added and the current job is interrupted.
                // It is lifted only at 45 or above, so the state does not flicker between 30 and
                // 45.
                if (RealMoodValue < 30 && !Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NEGATIVETIME) && !Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOTNEGATIVE) && !Mgr.me.IsVistor)
                {
                    Mgr.me.AddModifier("NegativeTime");
                    Mgr.me.JobEngine.InterruptJob(TFMgr.Get("怠工"));
                    UILogicMgr.Instance.ShowMiniHelp(21, true);
                    if (MessageMgr.UseOldMessage)
                    {
                        MsgMgr.Instance.AddMsg(16, Mgr.me);
                    }
                    else {
                        MessageMgr.Instance.AddMessage(g_emNpcMessage.NegativeTimes_Add, new List<Thing>() { Mgr.me });
                    }
                }
                if (RealMoodValue >= 45 && Mgr.me.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NEGATIVETIME))
                {
                    Mgr.me.RemoveModifier("NegativeTime");
                    MessageMgr.Instance.RemoveMessage(g_emNpcMessage.NegativeTimes_Add, new List<Thing>() { Mgr.me });
                    if (MessageMgr.UseOldMessage)
                    {
                        MsgMgr.Instance.AddMsg(17, Mgr.me);
                    }
                    else {
                        MessageMgr.Instance.AddMessage(g_emNpcMessage.NegativeTimes_Removed, new List<Thing>() { Mgr.me });
                    }
                }
            }
        }
    }
    /// <summary>
    /// A plain set of value fields with no behaviour.
    /// </summary>
    public class PropertyExData
    {
        public float addv;
        public float addp;
        public float basev;
        public float basep;
        public float? ow = null;
    }

}

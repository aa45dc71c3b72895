/*
 * Tracks world-map places and NPC exploration trips. Init loads and merges the XML place
 * definitions. Per-place runtime state (unlock flag, owning school, forecast, arrival count) lives
 * in Places, and active trips live in MapExplors. AddNpcMapExplore starts a trip, and Step moves
 * it through the outbound, at-place and return stages, firing stories through TriggerStory,
 * unlocking children through TryUnlock, and finally calling the NPC's LeaveMapExplore. Most
 * methods go through GetPlaceDef, which resolves definition inheritance lazily, so a place name
 * must exist in the loaded definitions before it reaches them. SchoolCache mirrors the positive
 * school IDs found in Places and is filled by AddPlaceData and Load.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Modifier;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
[XLua.LuaCallCSharp(XLua.GenFlag.No)]
public class PlacesMgr : IManagerModule
{
    /// <summary>
    /// Set in Init and cleared in Destroy.
    /// </summary>
    public static PlacesMgr Instance;
    /// <summary>
    /// Definitions keyed by Name, filled only in Init, where a later XML entry with the same Name
    /// replaces the earlier one.
    /// </summary>
    Dictionary<string, PlaceDef> m_mapPlaces = new Dictionary<string, PlaceDef>();
    /// <summary>
    /// Runtime state keyed by place name; a definition without a Location never gets an entry here.
    /// </summary>
    public Dictionary<string, PlaceData> Places = new Dictionary<string, PlaceData>();
    public List<MapExploreData> MapExplors = new List<MapExploreData>();
    /// <summary>
    /// Distinct positive school IDs that own a place; RandomPlaceSchool draws only from this list.
    /// </summary>
    List<int> SchoolCache = new List<int>();

    public override void Init()
    {
        KLog.Log(KLogLevel.Log, "Load PlaceDef");
        Instance = this;
        m_mapPlaces.Clear();
        Places.Clear();
        MapExplors.Clear();
        SchoolCache.Clear();
        // The callback ignores its flag argument and merges every loaded definition into
        // m_mapPlaces by Name.
        ModsMgr.Instance.LoadXmlDefs<PlaceDefs>("Settings/World/Places", (PlaceDefs Places,int flag)=>
        {
            //合并
            foreach (var item in Places.Places)
            {
                if (!m_mapPlaces.ContainsKey(item.Name))
                {
                    m_mapPlaces.Add(item.Name, item);
                }
                else
                {
                    m_mapPlaces[item.Name] = item;
                }
            }
        }, "*.xml");
        // Runs after all files are merged, so the language pass sees the final definition for each
        // name.
        ModsMgr.Instance.DoXmlDefsLanguage<PlaceDef>("Settings/World/Places", this.m_mapPlaces);
        KLog.Log(KLogLevel.Log, "Load PlaceDef Count:" + m_mapPlaces.Count);
    }

    /// <summary>
    /// Picks a random starting entry, then walks all entries in dictionary order with wrap-around.
    /// A t of 0 returns the starting key, 1 returns the first unlocked place and 2 the first locked
    /// one. It returns null when nothing matches or Places is empty.
    /// </summary>
    public string RandomPlaceUnOrLock(int t)
    {
        var enumerator = Places.GetEnumerator();
        // Moving index times lands on the index-th entry, counting from one.
        int index = World.RandomRange(1, Places.Count+1);
        for (int i = 0; i < index; i++)
        {
            enumerator.MoveNext();
        }
        for (int i = 0; i < Places.Count; i++)
        {
            var place = enumerator.Current.Value;
            if (t == 0) {  
                return enumerator.Current.Key; }
            if (t == 1 && place.UnLock)
            {
                return enumerator.Current.Key;
            }
            if (t == 2 && !place.UnLock)
            {
                return enumerator.Current.Key;
            }
            // Wraps by restarting the enumerator, so Count iterations check each entry at most
            // once.
            if (!enumerator.MoveNext())
            {
                enumerator = Places.GetEnumerator();
                enumerator.MoveNext();
            }
        }
        return null;
    }
    /// <summary>
    /// Builds fresh PlaceData for every definition, replacing any existing state; AddPlaceData
    /// skips definitions without a Location.
    /// </summary>
    public void MakeRandomPlaces()
    {
        foreach (var item in m_mapPlaces)
        {
            AddPlaceData(GetPlaceDef(item.Key));
        }
    }

    /// <summary>
    /// The first pass unlocks initially-unlocked definitions together with their children, and the
    /// second pass unlocks everything else, so afterwards every place with a Location is unlocked.
    /// A place whose data is created here with UnLocked above zero already starts unlocked, so
    /// UnLockPlace returns early for it and fires no school stat or PlaceUpdate.
    /// </summary>
    public void UnlockAll()
    {
        foreach (var item in m_mapPlaces)
        {
            if (item.Value.UnLocked > 0)
            {
                UnLockPlace(item.Key);
                if(item.Value.Children != null)
                {
                    foreach (var item2 in item.Value.Children)
                    {
                        UnLockPlace(item2);
                    }
                }
            }
        }
        foreach (var x in m_mapPlaces)
        {
            UnLockPlace(x.Key);
        }
    }

    /// <summary>
    /// A place with no children counts as fully unlocked. A child without PlaceData counts as
    /// locked.
    /// </summary>
    public bool CheckChildAllUnlock(string name)
    {
        // GetPlaceDef asserts that the name is a known definition.
        PlaceDef p = GetPlaceDef(name);
        if (p.Children == null || p.Children.Count == 0) { return true; }
        foreach (var item in p.Children)
        {
            PlaceData child = GetPlaceData(item);
            if (child == null || !child.UnLock)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Uses the same random start and wrap-around walk as RandomPlaceUnOrLock. A negative level
    /// returns the starting key; otherwise it returns the first place whose definition Level equals
    /// level, or null.
    /// </summary>
    public string RandomPlace(int level = -1)
    {
        var enumerator = Places.GetEnumerator();
        int index = World.RandomRange(1,Places.Count);
        for (int i = 0; i < index; i++)
        {
            enumerator.MoveNext();
        }
        if(level < 0)
        {
            return enumerator.Current.Key;
        }
        for (int i = 0; i < Places.Count; i++)
        {
            var p = enumerator.Current;
            PlaceDef d = GetPlaceDef(p.Key);
            if (d.Level == level){ return p.Key; }
            if (!enumerator.MoveNext())
            {
                enumerator = Places.GetEnumerator();
                enumerator.MoveNext();
            }
        }
        return null;
    }

    /// <summary>
    /// The place must be in Places, because the indexer throws otherwise. The event is chosen by
    /// uniform index, ignoring Rate, and is stored as Forecast only for unlocked places;
    /// TriggerStory later consumes that forecast.
    /// </summary>
    public g_emExploreKind RandomPlaceForecast(string place)
    {
        PlaceData data = Places[place];
        PlaceDef def = GetPlaceDef(place);
        if(def.Events == null) { return g_emExploreKind.None; }
        PlaceDef.PlaceEventTag kind = def.Events[World.RandomRange(0, def.Events.Count)];
        if (data.UnLock) { data.Forecast = kind.Name; }
        return kind.Name;
    }

    /// <summary>
    /// Keeps cached schools whose rank lies in rankmin..rankmax inclusive and returns one at
    /// random, or 0 when none qualify. With the defaults, a school of rank 5 is dropped.
    /// </summary>
    public int RandomPlaceSchool(int rankmin = -4,int rankmax = 4)
    {
        List<int> cache = new List<int>();
        for (int i = 0; i < SchoolCache.Count; i++)
        {
            int school = SchoolCache[i];
            var sd = SchoolGlobleMgr.Instance.GetSchoolData(school);
            if ((int)sd.Rank < rankmin) { continue; }
            if ((int)sd.Rank > rankmax) { continue; }
            cache.Add(sd.ID);
        }
        if(cache.Count > 0)
        {
            return cache[World.RandomRange(0, cache.Count)];
        }
        return 0;
    }

    /// <summary>
    /// Always builds a new PlaceData, so calling it for an existing place resets its unlock flag,
    /// forecast and arrival count.
    /// </summary>
    public PlaceData AddPlaceData(PlaceDef def)
    {
        if (def.Location == null){ return null; }

        PlaceData data = new PlaceData();
        Places[def.Name] = data;
        data.School = def.School;
        // A definition school of 0 means a random school is assigned; negative values are kept as
        // they are and never cached.
        if (data.School == 0)
        {
            data.School = SchoolGlobleMgr.Instance.RandomSchool();
        }
        if(data.School > 0 && !SchoolCache.Contains(data.School))
        {
            SchoolCache.Add(data.School);
        }
        data.UnLock = def.UnLocked > 0;
        return data;
    }

    /// <summary>
    /// An empty name counts as unlocked, a name missing from Places as locked, and a stored null
    /// entry as unlocked.
    /// </summary>
    public bool IsLocked(string name)
    {
        if (string.IsNullOrEmpty(name)) { return false; }
        if (!Places.ContainsKey(name)) { return true; }
        PlaceData data = GetPlaceData(name);
        if (data == null) { return false; }
        return !data.UnLock;
    }

    public string GetSchoolPlace(int school)
    {
        if(school <= 0) { return null; }
        foreach (var item in Places)
        {
            if (item.Value.School == school)
            {
                return item.Key;
            }
        }
        return null;
    }

    /// <summary>
    /// Collects the children that IsLocked reports as locked and returns one at random, or null
    /// when all are open. The definition's Children list must not be null.
    /// </summary>
    public string GetRandomUnLockPlace(string name)
    {
        List<string> list = new List<string>();

        PlaceDef def = GetPlaceDef(name);
        foreach (var item in def.Children)
        {
            if (IsLocked(item))
            {
                list.Add(item);
            }
        }
        if(list.Count > 0)
        {
            return list[World.RandomRange(0, list.Count)];
        }
        return null;
    }

    /// <summary>
    /// Creates the place's data on demand when a definition exists. It returns the data only when
    /// this call turns the place from locked to unlocked. It returns null for empty or unknown
    /// names, for definitions without a Location and for places already unlocked, and in those
    /// cases no stat, relation, message or PlaceUpdate event happens.
    /// </summary>
    public PlaceData UnLockPlace(string name,int school = 0,bool msg = false)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        if (!Places.ContainsKey(name))
        {
            if (m_mapPlaces.ContainsKey(name))
            {
                AddPlaceData(GetPlaceDef(name));
            }
            else
            {
                return null;
            }
        }
        PlaceData data = GetPlaceData(name);
        if (data == null || data.UnLock) { return null; }
        // Each new unlock records a found-place school stat, and a place owned by a school also
        // adds a relation to that school.
        SchoolMgr.Instance.AddSchoolData(g_emSchoolData.FoundPlace);
        if (data.School > 0)
        {
            SchoolMgr.Instance.AddSchoolRelation(data.School, 0);
        }
        data.UnLock = true;
        if (msg)
        {
            var def = GetPlaceDef(name);
            // DisplayName fills the localized format string.
            Wnd_Message.Show(string.Format(TFMgr.Get("一个新的地点被发现：{0}"), def.DisplayName), Freeze: false);
        }
        EventMgr.Instance.EventTrigger(g_emEvent.PlaceUpdate);
        return data;
    }

    public PlaceData GetPlaceData(string name)
    {
        // Returns null for unknown names instead of throwing.
        PlaceData d = null;
        Places.TryGetValue(name, out d);
        return d;
    }

    /// <summary>
    /// Resolves inheritance on first use. The definition is merged over its Parent, which is
    /// resolved recursively through this method, or over PlaceDef._Base when Parent is empty, and
    /// the merged result is flagged _Init. For example, a definition with Parent A merges over the
    /// resolved A, which itself merged over _Base.
    /// </summary>
    public PlaceDef GetPlaceDef(string name)
    {
        GException.G_Assert(m_mapPlaces.ContainsKey(name),name);

        PlaceDef d = m_mapPlaces[name];
        if (!d._Init)
        {
            PlaceDef pdef = PlaceDef._Base;
            if (!string.IsNullOrEmpty(d.Parent))
            {
                pdef = GetPlaceDef(d.Parent);
            }
            d = GameUlt.InheritClass(d, pdef);
            d._Init = true;
        }
        return d;
    }

    public float GetLingCost(string place)
    {
        return 0;
    }

    public float GetDistance(string place)
    {
        PlaceDef def = GetPlaceDef(place);
        // Straight-line distance from the place's Location to World.Instance.OurPlace; the
        // definition must have a Location.
        float x = Vector2.Distance(new Vector2(def.Location.X,def.Location.Y), World.Instance.OurPlace);
        return x;
    }

    /// <summary>
    /// Returns the travel time for one leg: distance times 3, divided by the NPC's fly speed scaled
    /// by its percentage bonus and by the current driver's exploring bonus. For example, distance
    /// 100, speed 10, bonus 0.5 and driver bonus 0 give 300 / 15 = 20.
    /// </summary>
    public float GetCoat(Npc npc, string place)
    {
        float i = GetDistance(place) * 3; //路程 1点就是3像素
        return i / (npc.GetProperty("WorldMapFlySpeed") * (1 + npc.GetProperty("WorldMapFlySpeedAddP")) * (1 + GameEventMgr.Instance.GetCurDriver().MapExploringAddp));
    }

    /// <summary>
    /// Adds a trip without consulting CheckNpcExplore, so the caller decides whether the NPC is
    /// already exploring.
    /// </summary>
    public void AddNpcMapExplore(Npc npc, string place,bool isstay = false)
    {
        MapExploreData data = new MapExploreData { NpcID =npc.ID,Place = place };
        // The first on-the-way story fires after 600 to 4800 time units.
        data.Story = World.RandomRange(1f, 8f) * 600;
        // NeedTime covers one leg only, which is why Step divides progress by twice NeedTime.
        data.NeedTime = GetCoat(npc, place);
        data.IsStay = isstay;
        MapExplors.Add(data);
        float cost = GetLingCost(place);
        npc.AddLing(-cost);
        GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Explore_Count, 1);
        SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Explore);
        GameWatch.Instance.BuryingPoint(BuryingPointType.Explore, 1);
    }

    /// <summary>
    /// Unlocks children in proportion to arrivals. The target is floor(ArrivedCount / ExploreNum *
    /// child count), clamped to the child count; children already unlocked are subtracted, and one
    /// sys_openplace story fires per remaining unlock. For example, 3 arrivals, ExploreNum 4 and 5
    /// children give floor(3.75) = 3, and with one child already open, two stories fire.
    /// </summary>
    public void TryUnlock(PlaceData data, PlaceDef def ,int npcid)
    {

        if(def.Children == null || def.Children.Count == 0 || def.ExploreNum <=0)
        { return; }
        float percent = data.ArrivedCount * 1f / def.ExploreNum;
        //向下取整
        int count = Mathf.FloorToInt(percent * def.Children.Count);
        //取值
        count = Mathf.Clamp(count, 0, def.Children.Count);

        if(count == 0) { return; }
        foreach (var item in def.Children)
        {
            if (!IsLocked(item))
            {
                count--;
                if(count <= 0)
                {
                    return;
                }
            }
        }
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                MapStoryMgr.Instance.TriggerStorySelection("sys_openplace", ThingMgr.Instance.FindThingByID(npcid) as Npc, def.Name);
            }
            GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.FindPlace_Count, count);
        }
    }

    /// <summary>
    /// True when any active trip belongs to this NPC.
    /// </summary>
    public bool CheckNpcExplore(Npc npc)
    {
        return MapExplors.Find(data => data.NpcID == npc.ID) != null;
    }

    /// <summary>
    /// Reused on each Step to collect finished trips, because removing items from MapExplors inside
    /// its foreach would throw.
    /// </summary>
    List<MapExploreData> lisremove = new List<MapExploreData>();
    /// <summary>
    /// Advances every trip by dt. Stage 0 travels out, stage 1 is at the place and stage 2 travels
    /// back. StageP is the time spent in the current stage and resets at each change. Each trip's
    /// NPC must resolve, because it is dereferenced without a check.
    /// </summary>
    public override void Step(float dt)
    {
        if (WorldMgr.Instance.IsLoading)
        {
            return;
        }
        lisremove.Clear();
        foreach (var data in MapExplors)
        {
            data.StageP += dt;
            Npc npc = (ThingMgr.Instance.FindThingByID(data.NpcID)) as Npc;
            switch (data.Stage)
            {
                case 0:

                    ChekStoryOnTheWay(data, dt);
                    ToilBase tl = npc.JobEngine.CurJob == null ? null : npc.JobEngine.CurJob.GetCurToil();
                    // The outbound leg fills the first half of the job progress bar; the 0.01
                    // keeps the divisor above zero when NeedTime is 0.
                    if (tl != null) { tl.SetProgress(data.StageP / (data.NeedTime * 2 + 0.01f)); }

                    if (data.StageP >= data.NeedTime)
                    {
                        data.Stage = 1;
                        data.StageP = 0;

                        PlaceData pdata = GetPlaceData(data.Place);
                        PlaceDef def = GetPlaceDef(data.Place);
                        if (def.ExploreNum > 0)
                        {
                            // The bonus is truncated after adding 1, so a bonus of 0.7 still adds
                            // one arrival and a bonus of 1.5 adds two.
                            pdata.ArrivedCount += (int)(1 + npc.GetProperty("ExperienceFindSpeedAddV"));
                        }
                        TryUnlock(pdata, def, data.NpcID);

                        // The count stays 0 only when nothing was added (ExploreNum not positive,
                        // or 1 plus the bonus truncating to 0). The first arrival then counts as
                        // 1, and if any linked place is still locked, the link-opening story
                        // fires.
                        if (pdata.ArrivedCount == 0)
                        {
                            pdata.ArrivedCount = 1;
                            if (def.Links != null && def.Links.Count > 0)
                            {
                                bool hasLocked = false;
                                foreach (var link in def.Links)
                                {
                                    if (IsLocked(link))
                                    {
                                        hasLocked = true;
                                        break;
                                    }
                                }
                                if (hasLocked)
                                {
                                    Npc explorer = ThingMgr.Instance.FindThingByID(data.NpcID) as Npc;
                                    MapStoryMgr.Instance.TriggerStorySelection("sys_openplacelink", explorer, data.Place);
                                }
                            }
                        }
                        if (data.IsStay)
                        {
                            // A small positive value makes the place story fire on the first
                            // step of the stay.
                            data.Story = 0.01f;
                        }
                    }
                    break;

                case 1:

                    // A staying NPC is flagged and its progress bar is held at 0. Place stories
                    // fire on their own countdown and repeat every 1200 to 2400 units until StageP
                    // reaches 0.5, when the trip turns back.
                    if (data.IsStay)
                    {
                        ToilBase t = npc.JobEngine.CurJob == null ? null : npc.JobEngine.CurJob.GetCurToil();
                        if (!npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_EXPLORESTAY))
                        {
                            npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_EXPLORESTAY);
                        }
                        if (t != null) { t.SetProgress(0); }
                        data.Story -= dt;
                        if (data.Story <= 0)
                        {
                            TriggerStory(data.Place, data.NpcID);
                            data.Story = World.RandomRange(2f, 4f) * 600;
                        }
                        if (data.StageP >= 0.5f)
                        {
                            data.StageP = 0;
                            data.Stage = 2;
                            GameEventMgr.Instance.TriggerEvent(EventType.JIAOSE_EXPLORE_STAY, npc);
                        }
                    }
                    else
                    {
                        // A non-staying NPC fires one place story on the next step and then turns
                        // back.
                        ToilBase tl2 = npc.JobEngine.CurJob == null ? null : npc.JobEngine.CurJob.GetCurToil();
                        if (tl2 != null)
                        {
                            tl2.SetProgress((data.StageP + data.NeedTime) / (data.NeedTime * 2 + 0.01f));
                        }
                        if (data.StageP >= 0.01f)
                        {
                            TriggerStory(data.Place, data.NpcID);
                            data.StageP = 0;
                            data.Stage = 2;
                        }
                    }
                    break;
                case 2:
                    // The stay flag is removed on every return step, so it is also cleared when
                    // CallBackNpc jumped the trip straight to stage 2.
                    if (data.IsStay)
                    {
                        npc.RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_EXPLORESTAY);
                    }
                    ToilBase tm = npc.JobEngine.CurJob == null ? null : npc.JobEngine.CurJob.GetCurToil();
                    // The return leg fills the second half of the progress bar.
                    if (tm != null) { tm.SetProgress((data.StageP + data.NeedTime + 0.01f) / (data.NeedTime * 2 + 0.01f)); }
                    ChekStoryOnTheWay(data, dt);
                    if (data.StageP >= data.NeedTime)
                    {
                        LeaveNpcMapExplore(data);
                        lisremove.Add(data);
                    }
                    break;

                default:
                    break;
            }

            // Runs on every step for each exploring NPC, whatever its stage: a disciple's positive
            // StoryBroken is reset to 0 and its current neck's story is triggered.
            if(npc.Rank == g_emNpcRank.Disciple && npc.PropertyMgr.Practice.StoryBroken > 0)
            {
                npc.PropertyMgr.Practice.StoryBroken = 0;
                if (npc.PropertyMgr.Practice.StoryBroken <= 0)
                {
                    MapStoryMgr.Instance.TriggerStorySelection(npc.PropertyMgr.Practice.CurNeck.Story, npc);
                }
            }
        }

        foreach (var item in lisremove)
        {

            MapExplors.Remove(item);
        }
    }

    /// <summary>
    /// Counts data.Story down only while it is positive. When it reaches zero, it schedules the
    /// next story 3000 to 6000 units later and plays one from the "_OnTheWay" definition, which
    /// must exist for GetPlaceDef.
    /// </summary>
    void ChekStoryOnTheWay(MapExploreData data,float dt)
    {
        if(data.Story > 0)
        {
            data.Story -= dt;
            if(data.Story <= 0)
            {
                data.Story = World.RandomRange(5f, 10f) * 600;
                TriggerStory("_OnTheWay", data.NpcID);
            }
        }
    }

    void TriggerStory(string placename,int npcid,bool nosecret = false)
    {
        Npc npc = ThingMgr.Instance.FindThingByID(npcid) as Npc;
        PlaceDef def = GetPlaceDef(placename);
        SecretData schoolSecret = MapStoryMgr.Instance.GetSecretByPlace(placename);
        string storyid = string.Empty;
        bool issecret = false;
        if (!nosecret && schoolSecret != null)
        {
            SecretDef defin = MapStoryMgr.Instance.GetSecretDef(schoolSecret.ID);
            storyid = defin.Story;
            issecret = true;
        }
        else
        {
            PlaceData placeData = GetPlaceData(placename);

            g_emExploreKind kind = g_emExploreKind.None;
            if(placeData != null && placeData.Forecast != g_emExploreKind.None)
            {
                kind = placeData.Forecast;
            }
            else
            {
                kind = RandomPlaceEvent(def);
            }
            if (kind == g_emExploreKind.None) { return; }
            storyid = MapStoryMgr.Instance.RandomStory(kind);
            // The forecast is cleared only when a story was obtained, so an unused forecast
            // carries over to the next visit.
            if(placeData != null && !string.IsNullOrEmpty(storyid))
            {
                placeData.Forecast = g_emExploreKind.None;
            }
        }

        if (!string.IsNullOrEmpty(storyid))
        {
            MapStoryMgr.Instance.TriggerStorySelection(storyid,npc,placename,schoolSecret, (jump) =>
            {
                if (jump) { return; }
                if (issecret)
                {
                    TriggerStory(placename, npcid,true);
                }
            });
        }
    }

    /// <summary>
    /// Weighted pick by Rate: rd falls in 0..sum, and the first event whose running total reaches
    /// rd wins. For example, rates 1 and 3 give a sum of 4, and rd 2.5 passes the first event
    /// (total 1) and selects the second (total 4).
    /// </summary>
    g_emExploreKind RandomPlaceEvent(PlaceDef place)
    {
        if (place.Events == null || place.Events.Count == 0) { return g_emExploreKind.None; }

        float sum = 0;
        foreach (var item in place.Events)
        {
            sum += item.Rate;
        }
        float rd = World.RandomRange(0, sum);
        float d = 0;
        foreach (var item in place.Events)
        {
            d += item.Rate;
            if(d >= rd)
            {
                return item.Name;
            }
        }
        // Reached only when float rounding leaves the running total below rd.
        return g_emExploreKind.None;
    }


    /// <summary>
    /// The NPC must exist; Step removes the trip from MapExplors after this returns.
    /// </summary>
    void LeaveNpcMapExplore(MapExploreData data)
    {
        Npc npc = ThingMgr.Instance.FindThingByID(data.NpcID) as Npc;
        npc.LeaveMapExplore();
    }

    /// <summary>
    /// Returns false when the NPC has no active trip.
    /// </summary>
    public bool CallBackNpc(Npc npc)
    {
        MapExploreData data = MapExplors.Find(x => x.NpcID == npc.ID);
        return data != null ? CallBackNpc(data) : false;
    }

    /// <summary>
    /// Turns a trip back. An outbound trip returns over the distance already flown, a trip at the
    /// place starts a full return leg, and a trip already returning gives false. For example,
    /// NeedTime 20 with 5 units flown out sets StageP to 15, so 5 more units finish the return.
    /// </summary>
    public bool CallBackNpc(MapExploreData data)
    {
        if (data.Stage == 0)
        {
            data.Stage = 2;
            data.StageP = data.NeedTime - data.StageP;
            return true;
        }
        if (data.Stage == 1)
        {
            data.Stage = 2;
            // A stay longer than 3000 units adds a modifier whose Duration equals the time stayed.
            if(data.IsStay && data.StageP > 3000)
            {
                Npc npc = ThingMgr.Instance.FindThingByID(data.NpcID) as Npc;
                if (npc != null)
                {
                    ModifierBase modifier = npc.AddModifier("Modifier_Sys_CanNotExperience");
                    modifier.Duration = data.StageP;
                }
            }

            data.StageP = 0;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Serialized with short JSON keys, so the saved data depends on those keys rather than on the
    /// field names.
    /// </summary>
    public class PlaceData
    {
        [JsonProperty("S")]
        public int School;
        [JsonProperty("U")]
        public bool UnLock;
        [JsonProperty("F")]
        public g_emExploreKind Forecast;
        [JsonProperty("A")]
        public bool Arrived;
        [JsonProperty("AC")]
        public int ArrivedCount;
    }
    /// <summary>
    /// Stage is 0 outbound, 1 at the place and 2 returning; StageP is the time in the current
    /// stage, Story counts down to the next story, and NeedTime is the travel time of one leg.
    /// </summary>
    public class MapExploreData
    {
        public int NpcID;
        public string Place;
        public int Stage;
        public float NeedTime;
        public float StageP;
        public float Story;
        public bool IsStay;
    }
    /// <summary>
    /// Hands the live Places and MapExplors collections to the save object.
    /// </summary>
    public override void Save(SL_GAME data)
    {
        data.Place = new SL_PlACE();
        data.Place.Founded = Places;
        data.Place.MapExplors = MapExplors;
    }

    /// <summary>
    /// Replaces both collections with the loaded ones and adds their positive schools to
    /// SchoolCache. The cache is not cleared here, so this relies on Init having cleared it. The
    /// iterator finishes on its first step.
    /// </summary>
    public override System.Collections.IEnumerator Load(SL_GAME data)
    {
        Places = data.Place.Founded;
        MapExplors = data.Place.MapExplors;
        foreach (var item in Places)
        {
            PlaceData pd = item.Value;
            if(pd.School > 0 && !SchoolCache.Contains(pd.School))
            {
                SchoolCache.Add(pd.School);
            }
        }
        yield break;
    }
    public override void Destroy()
    {
        Instance = null;
    }
}
}

/*
 * Loads and holds the game's NPC definitions, and drives the random choices built on them. Init
 * fills name-keyed maps of race, body, damage, mood, relation, favour and story defs from XML
 * files, and ID-keyed backstory and reincarnation records from text tables. The Get...Def
 * accessors resolve each def against its parent the first time it is asked for. The class also
 * builds names and titles from cached text tables, picks random backstories, moods, relations and
 * reincarnation records, and plays weighted NPC story events. A per-NPC hot value is saved with
 * the game and ranked at most once per frame; a high rank opens story events limited to hot NPCs.
 * Init must run before any lookup, because it fills every map and sets the static Instance.
 */
namespace ObnoVo
{

using Fight;
using SaveLoad;
using System ;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine ;
using XLua;
[LuaCallCSharp(GenFlag.No)]
public class NpcMgr : IManagerModule
{
    /// <summary>
    /// Set by Init and cleared by Destroy, so it is null before Init and after Destroy.
    /// </summary>
    public static NpcMgr Instance {get; private set; }
    public NpcFeatureMgr FeatureMgr {get; private set; }
    public NpcExperienceMgr ExperienceMgr { get; private set; }
#region RaceMgr
    ///RaceManage

    private Dictionary<string, RaceDef>         m_mapRaceDefs = new Dictionary<string, RaceDef>();
    private Dictionary<string, BodyDef>         m_mapBodyDefs = new Dictionary<string, BodyDef>();
    /// <summary>
    /// Holds every backstory loaded by ID, including those with a negative BeginYear that are kept
    /// out of the random pools in m_mapBackstories.
    /// </summary>
    private Dictionary<int, NpcBackstoryData> m_mapID2Story = new Dictionary<int, NpcBackstoryData>();
    /// <summary>
    /// Backstories grouped by race name, then by grade. Each list is a pool for GetRandomStory and
    /// holds only stories with BeginYear of zero or more.
    /// </summary>
    private Dictionary<string, Dictionary<g_emBackstoryGrades, List<NpcBackstoryData>>> m_mapBackstories
        = new Dictionary<string, Dictionary<g_emBackstoryGrades, List<NpcBackstoryData>>>();
    
    private Dictionary<string, NpcDamageDef>    m_mapDamageDefs = new Dictionary<string, NpcDamageDef>();

    public Dictionary<string, NpcRelationDef>    m_mapRelationDefs = new Dictionary<string, NpcRelationDef>();

    public Dictionary<string, NpcFavourDef>     m_mapFavourDefs = new Dictionary<string, NpcFavourDef>();

    public NpcAnimations AniData = new NpcAnimations();

    private Dictionary<string, NpcMoodDef>      m_mapMoodDefs = new Dictionary<string, NpcMoodDef>();
    /// <summary>
    /// Moods that can happen by chance, meaning HappenChance above zero, kept in load order.
    /// GetRandomMood rolls against them in this order.
    /// </summary>
    private List<NpcMoodDef>                    m_lisRandomMoods = new List<NpcMoodDef>();

    private Dictionary<string, NpcStoryDef> m_mapNpcStoryDefs = new Dictionary<string, NpcStoryDef>();

    public NpcMgr()
    {


    }

    /// <summary>
    /// Instance is set before anything else, and the ThingMgr reference is cached for AddNpc and
    /// AddNpcTest. The tables then load one after another, and the feature and experience managers
    /// are created only after all of them are loaded.
    /// </summary>
    public override void Init()
    {
        Instance = this ;

        thingmgr = MainManager.GetManager<ThingMgr>() ;
        npcEvent = new NpcEvent() ;
        AniData.Init() ;
        InitDamages();
        InitRaceDefs();
        InitBodyDefs();
        InitBackstories();
        InitMoodDefs();
        InitRelationDefs();
        InitFavourDefs();
        InitNpcStoryDefs();

        
        InitReincarnateData();
        FeatureMgr = new NpcFeatureMgr();
        ExperienceMgr = new NpcExperienceMgr();
       
    }

    /// <summary>
    /// Saves each hot entry as a pair of ID and accumulated hot value. The cached rank in slot 1 is
    /// not saved, because it is rebuilt from the values.
    /// </summary>
    public override void Save(SL_GAME data)
    {
        data.HotNpc = new List<int[]>();
        foreach (KeyValuePair<int, int[]> o in HotNpc)
        {
            data.HotNpc.Add(new int[] { o.Key, o.Value[0] });
        }
    }
    /// <summary>
    /// Restored entries get the unranked placeholder 999 until the next GetNpcHotRank call ranks
    /// them again.
    /// </summary>
    public override IEnumerator Load(SL_GAME data)
    {
        if (data.HotNpc == null)
        {
            HotNpc = new Dictionary<int, int[]>();
        }
        else
        {
            foreach (int[] p in data.HotNpc)
            {
                HotNpc.Add(p[0], new int[] { p[1], 999 });
            }
        }
        yield break;
    }
#endregion

#region Name
    private Dictionary<string, KTabObject> m_mapNameNamePool = new Dictionary<string, KTabObject>();
    private Dictionary<int, ReincarnateData> Reincarnates = new Dictionary<int, ReincarnateData>();
    private Dictionary<string, KTabObject> m_mapNpcTitles = new Dictionary<string, KTabObject>();
    /// <summary>
    /// Opens each title table from Settings/Display/NpcTitle at most once per name, and caches
    /// whatever the open call returned for later calls.
    /// </summary>
    private KTabObject GetTitleCache(string name)
    {
        KTabObject tab = null;
        if (m_mapNpcTitles.TryGetValue(name, out tab))
            return tab;
        tab = ModsMgr.Instance.OpenTableLanguageOveride(string.Format("Settings/Display/NpcTitle/{0}.txt", name), Encoding.UTF8);
        m_mapNpcTitles.Add(name, tab);
        return tab;
    }

    /// <summary>
    /// Builds a title as prefix plus suffix. tp chooses the suffix category: 0 is the weakest
    /// skill, 1 the cultivation stage, 2 sex and school prestige, and any other value the normal
    /// suffix. The default -1 means pick one at random, and it also allows a suffix from the attack
    /// Fabao.
    /// </summary>
    public string RandomTitle(Npc npc,int tp = -1)
    {
        string prefix = string.Empty;
        string suffix = string.Empty;
        //set prefix
        if (World.RandomRate(0.4f)|| npc.PropertyMgr.Practice.Gong == null)
        {
            KTabObject normaltable = GetTitleCache("NormalPrefix");
            // Each cell holds a comma list. Picking with RandomRange from 1 skips the first
            // element, so a cell "a,b,c" gives "b" or "c".
            var prefixs = normaltable.GetValue<string>(1, 1, null).Split(',');
            prefix = prefixs[World.RandomRange(1, prefixs.Length)];
        }
        else    //Gong
        {
            KTabObject elementtable = GetTitleCache("ElementPrefix");
            // The row is the Gong's ElementKind plus one, because the table's rows start at 1.
            var prefixs = elementtable.GetValue<string>((int)npc.PropertyMgr.Practice.Gong.ElementKind + 1, 1, null).Split(',');
            prefix = prefixs[World.RandomRange(1, prefixs.Length)];
        }

        //set suffix
        if (World.RandomRate(0.3f)&&tp == -1&& npc.GetEquip(g_emEquipType.AtkFabao)!=null && npc.GetEquip(g_emEquipType.AtkFabao).Fabao.OitemDef!=null)
        {
            // The Fabao suffix list is picked from index 0, unlike the table lists, which skip
            // their first element.
            var suffixs = npc.GetEquip(g_emEquipType.AtkFabao).Fabao.OitemDef.Item.FabaoSuffix.Split(',');
            suffix = suffixs[World.RandomRange(0, suffixs.Length)];
        }
        else
        {
            //select catergory
            if (tp == -1)
                tp = World.RandomRange(0, 5);
            string[] ends = null;
            // Cases 3, 4 and any unlisted value fall to default and use the NormalSuffix table.
            switch (tp)
            {
                //Fabao Fight Barrier Medic Manual
                case 0:
                    // Pairs of skill-table row and the NPC's level, one pair for each of the five
                    // skill types.
                    List<int[]> levels = new List<int[]>() {
                                new int[]{ 1,npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Fabao ) },
                                new int[]{ 2,npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.FightSkill ) },
                                new int[]{ 3,npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Barrier ) },
                                new int[]{ 4,npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Medicine ) },
                                new int[]{ 5,npc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.Manual ) } };
                    // Sorts by level in ascending order, so levels[0] is the NPC's weakest skill.
                    // Its row picks the skill suffix.
                    levels.Sort((int[] a, int[] b) => a[1].CompareTo(b[1]));
                    // The skill suffix is used only when every listed skill is at least level 10.
                    // Otherwise the whole title is rebuilt with a category from 1 to 4. That call
                    // gets a new prefix and, since tp is no longer -1, cannot take the Fabao
                    // suffix.
                    if (levels[0][1] < 10)
                    {
                        return RandomTitle(npc, World.RandomRange(1, 5));
                    }
                    else
                    {
                        KTabObject skilltable = GetTitleCache("SkillPrefix");
                        ends = skilltable.GetValue<string>(levels[0][0], 1, null).Split(',');
                    }
                    break;

                case 1:
                    KTabObject gongtable = GetTitleCache("GongStageSuffix");
                    ends = gongtable.GetValue<string>((int)npc.PropertyMgr.Practice.GongStateLevel + 1, 1, null).Split(',');
                    break;
                case 2:
                    // The row starts at 1 for male NPCs and 5 for others. In 80% of cases the
                    // school prestige rank adds 2 (rank above 1), 3 (rank below -1) or 1
                    // (otherwise). A female NPC in a school ranked -3 reads row 8, and a male NPC
                    // whose roll fails reads row 1.
                    int rem = npc.Sex == g_emNpcSex.Male ?1:5;
                    if (World.RandomRate(0.8f))
                    {
                        int rank= (int)SchoolGlobleMgr.Instance.GetSchoolPrestigeRank(npc.GetSchoolID());
                        if (rank > 1)
                            rem += 2;
                        else if (rank < -1)
                            rem += 3;
                        else
                            rem +=1;

                    }
                    KTabObject sextable = GetTitleCache("SexPrefix");
                    ends = sextable.GetValue<string>(rem, 1, null).Split(',');
                    break;
                default:
                    KTabObject suffixtable = GetTitleCache("NormalSuffix");
                    ends = suffixtable.GetValue<string>(1, 1, null).Split(',');
                    break;
            }

            // A one-element list gives an empty suffix, because element 0 is never picked.
            if (ends != null && ends.Length > 1)
                suffix = ends[World.RandomRange(1, ends.Length)];

        }
        return prefix + suffix;
    }

   /// <summary>
   /// Maps NPC ID to a two-slot array: slot 0 is the accumulated hot value and slot 1 the cached
   /// rank, where 0 is the hottest and 999 means not yet ranked.
   /// </summary>
   Dictionary<int, int[]> HotNpc = new Dictionary<int, int[]>();
    /// <summary>
    /// Adds v to the NPC's hot value, creating an unranked entry if needed. The debug log calls
    /// GetNpcHotRank, which re-ranks all entries if this frame has not been ranked yet.
    /// </summary>
    public void AddNpcHotPoint(int id,int v)
    {
            if(HotNpc.ContainsKey(id))
            {
            HotNpc[id][0] += v;
        }
        else
        {
            HotNpc.Add(id, new int[] { v ,999 });
        }
        HotTol += v;
            KLog.Dbg("HotValue:{0}={1}", id, GetNpcHotRank(id));
    }

    /// <summary>
    /// Running sum of every hot point added through AddNpcHotPoint.
    /// </summary>
    float HotTol = 0f;
    /// <summary>
    /// Frame count of the last ranking pass. It limits re-sorting to once per frame.
    /// </summary>
    int lastrank = 0;
    /// <summary>
    /// Ranks all NPCs by hot value, highest first, the first time it is called in a frame, and
    /// stores each rank in slot 1. For values {5:10, 7:30, 9:20} the ranks become 7→0, 9→1, 5→2.
    /// Changes made later in the same frame are not ranked until the next frame. IDs without an
    /// entry return 999.
    /// </summary>
    public int GetNpcHotRank(int id)
    {
        if(lastrank!= World.Instance.FrameCount)
        {
            ranktemp.Clear();
            foreach (KeyValuePair<int, int[]> i in HotNpc)
            {
                ranktemp.Add(new int[] { i.Key, i.Value[0] });
            }
            ranktemp.Sort((int[] i1, int[] i2) => i2[1].CompareTo(i1[1]));
            for (int i = 0; i < ranktemp.Count; i++)
            {
                HotNpc[ranktemp[i][0]][1] = i;
            }
            lastrank = World.Instance.FrameCount;
        }
        int[] v = null;
        if (HotNpc.TryGetValue(id,out v))
                    return v[1];
        else
            return 999;
    }
    

    /// <summary>
    /// Scratch list reused by GetNpcHotRank, so ranking does not allocate a new list each frame.
    /// </summary>
    List<int[]> ranktemp = new List<int[]>();
    /// <summary>
    /// Matches the full name as LastName followed by FristName, with no separator, together with
    /// sex. Records with IsHide of 2 or more are never found here. The first match in dictionary
    /// order wins.
    /// </summary>
    public ReincarnateData GetReincarnateDataByName(string name,g_emNpcSex sex)
    {
        foreach (KeyValuePair<int, ReincarnateData> i in Reincarnates)
        {
            if (i.Value.LastName + i.Value.FristName == name && i.Value.Sex== sex && i.Value.IsHide <2)
                return i.Value;
        }
        return null;
    }
    public ReincarnateData GetReincarnateDataByID(int id)
    {
        ReincarnateData data = null;
        Reincarnates.TryGetValue(id, out data);
        return data;
    }
    /// <summary>
    /// Starts at a random entry and walks the whole map once, wrapping around at the end. It
    /// returns the first record with IsHide of zero or less that, when nosee is set, the world has
    /// not marked as seen. It returns null when no record qualifies.
    /// </summary>
    public ReincarnateData RandomReincarnateData(bool nosee = false)
    {
        var t = Reincarnates.GetEnumerator() ;
        // Advancing 1 to Count steps from a fresh enumerator leaves Current on a random entry
        // between the first and the last.
        int max = World.RandomRange(1, Reincarnates.Count+1);
        for(int i=0;i<max;i++)
        {
            t.MoveNext();
        }
        // Runs exactly Count times, so every record is checked once before giving up.
        for (int i = 0; i < Reincarnates.Count; i++)
        {
            var r = t.Current;
            if (!nosee || !World.Instance.CheckReincarnateSee(r.Key))
            {
                if (r.Value.IsHide <=0)
                    return r.Value;
            }
            if (!t.MoveNext())
            {
                t = Reincarnates.GetEnumerator();
                t.MoveNext();
            }
        }
        return null;
    }
    /// <summary>
    /// Rebuilds the reincarnation records from every matching text table. A later row with the same
    /// ID replaces an earlier one.
    /// </summary>
    void InitReincarnateData()
    {
        Reincarnates.Clear();
        ModsMgr.Instance.LoadTableLanguageOveride("Settings/Npc/Reincarnate", (KTabObject tab, int flag, string filepath) =>
        {
            // Data rows start at row 3, so the first two rows are skipped.
            for (int i = 3; i <= tab.Row; i++)
            {
                try
                {
                    ReincarnateData rdata = new ReincarnateData();
                    rdata.ID = tab.GetValue<int>(i, "ID", 0);
                    // Rows with no ID, or an ID of 0, are skipped.
                    if (rdata.ID == 0) continue;
                    rdata.Age = tab.GetValue<int>(i, "Age", 0);
                    rdata.BackStory1 = tab.GetValue<int>(i, "BackStory1", 0);
                    rdata.BackStory2 = tab.GetValue<int>(i, "BackStory2", 0);
                    rdata.BackStory3 = tab.GetValue<int>(i, "BackStory3", 0);
                    rdata.ClothesStuff = tab.GetValue<string>(i, "ClothesStuff", null);
                    rdata.Desc = tab.GetValue<string>(i, "Desc", null);
                    rdata.BodyType = tab.GetValue<g_emNpcBodyType>(i, "BodyType", g_emNpcBodyType.None);
                    rdata.FristName = tab.GetValue<string>(i, "FristName", null);
                    rdata.Hair = tab.GetValue<int>(i, "Hair", 0);
                    rdata.Beard = tab.GetValue<int>(i, "Beard", 0);
                    rdata.IsHide = tab.GetValue<int>(i, "IsHide", 0);
                    
                    rdata.BodyColor = tab.GetValue<int>(i, "BodyColor", -1);
                    rdata.LastName = tab.GetValue<string>(i, "LastName", null);
                    rdata.Sex = tab.GetValue<g_emNpcSex>(i, "Sex", g_emNpcSex.None);
                    int index = 1;
                    rdata.Features = new List<string>();
                    // Reads the numbered columns Feature1, Feature2 and so on until the next
                    // number has no column. Empty cells are skipped, so gaps do not stop the scan.
                    while (tab.GetColumnNumber("Feature" + index) > 0)
                    {
                        string s = tab.GetValue<string>(i, "Feature" + index, null);
                        if(!string.IsNullOrEmpty(s))
                            rdata.Features.Add(s);
                        index++;
                    }
                    index = 1;
                    rdata.Experiences  = new List<string>();
                    while (tab.GetColumnNumber("Experience" + index) > 0)
                    {
                        string s = tab.GetValue<string>(i, "Experience" + index, null);
                        if (!string.IsNullOrEmpty(s))
                            rdata.Experiences.Add(s);
                        index++;
                    }
                    index = 1;
                    rdata.Relations = new Dictionary<int, string>();
                    while (tab.GetColumnNumber("Relation" + index) > 0)
                    {
                        string s = tab.GetValue<string>(i, "Relation" + index, null);
                        if (!string.IsNullOrEmpty(s))
                        {
                            // A relation cell has the form "npcid|relation". "12|X" maps NPC 12 to
                            // "X". A missing '|', a non-numeric ID or a repeated NPC ID throws,
                            // which drops the whole row.
                            string[] stu =s.Split('|');
                            int npcid = int.Parse(stu[0]);
                            rdata.Relations.Add(npcid, stu[1]);
                        }
                        index++;
                    }
                    Reincarnates[rdata.ID] = rdata;
                }
                catch (System.Exception e)
                {
                    // A failing row is logged with its file and row number and left out. The rest
                    // of the file keeps loading.
                    KLog.Err(filepath + "\nROW:" + i + "\n" + e.ToString());
                }
            }

        }, "*.txt");

        KLog.Dbg("Load Reincarnates Count:" + Reincarnates.Count);
    }

    /// <summary>
    /// Loads race defs from every XML file, with later files replacing races of the same name. The
    /// language pass runs only after all files are in the map.
    /// </summary>
    void InitRaceDefs()
    {
        ModsMgr.Instance.LoadXmlDefs<RaceDefs>("Settings/Npc/Race", ( defs, flag) =>
        {
            foreach (RaceDef _rt in defs.Defs)
            {
                _rt.BaseProperties = new Dictionary<string, string>();
                // Turns the BaseP list into a name-to-value map, where a repeated property name
                // keeps its last value. BaseP is then cleared.
                foreach (RacePropertyData rpg in _rt.BaseP)
                {
                    _rt.BaseProperties[rpg.Name] = rpg.Value;
                }
                _rt.BaseP = null;
                m_mapRaceDefs[_rt.Name]= _rt;
            }
        }, "*.xml");
        ModsMgr.Instance.DoXmlDefsLanguage<RaceDef>("Settings/Npc/Race", m_mapRaceDefs);
    }

    void InitBodyDefs()
    {
        ModsMgr.Instance.LoadXmlDefs<BodyDefs>("Settings/Npc/Body", (races, flag) =>
        {
            foreach (BodyDef _rt in races.Defs)
            {

                m_mapBodyDefs[_rt.Name] = _rt;
            }
        }, "*.xml");

        ModsMgr.Instance.DoXmlDefsLanguage<BodyDef>("Settings/Npc/Body", m_mapBodyDefs);

    }

    /// <summary>
    /// Clears and reloads backstories. Each row goes into the ID map and, when BeginYear is zero or
    /// more, into its race and grade pool. A second pass over the language tables then overwrites
    /// names and descriptions.
    /// </summary>
    void InitBackstories()
    {
        m_mapBackstories.Clear();
        m_mapID2Story.Clear();
        
        ModsMgr.Instance.LoadTable("Settings/Npc/Backstories", (tab, file_flag, filepath) =>
        {

            for (int i = 3; i <= tab.Row; i++)
            {
                try
                {
                    NpcBackstoryData npcs = new NpcBackstoryData();
                    npcs.ID = tab.GetValue<int>(i, "ID", 0);
                    if (npcs.ID == 0) continue;
                    npcs.Race = tab.GetValue<string>(i, "Race", null);
                    npcs.Grades = tab.GetValue<g_emBackstoryGrades>(i, "Grades", g_emBackstoryGrades.Childhood);
                    npcs.Sex = tab.GetValue<g_emNpcSex>(i, "Sex", g_emNpcSex.None);
                    npcs.Name = tab.GetValue<string>(i, "Name", null);
                    npcs.Desc = tab.GetValue<string>(i, "Desc", null);
                    npcs.BeginYear = tab.GetValue<int>(i, "BeginYear", 0);
                    npcs.NotJoinGameStart = tab.GetValue<int>(i, "NotJoinGameStart", 0)>0;
                    for (int bp=0;bp< (int)g_emNpcBasePropertyType.Count;bp++)
                    {
                        npcs.BaseProperty[bp] = tab.GetValue<int>(i, ((g_emNpcBasePropertyType)bp).ToString(), 0);
                    }
                    // Skill columns are named after the skill enum, from value 1 up to but not
                    // including Count. A cell "3,2" sets level 3 and love 2. ",5" sets only love
                    // 5, and "4" sets only level 4.
                    for (int skill = 1; skill < (int)g_emNpcSkillType.Count;skill++)
                    {
                        string skill_love= tab.GetValue<string>(i, ((g_emNpcSkillType)skill).ToString(), null);
                        if (string.IsNullOrEmpty(skill_love))
                            continue;
                        string[] dinfo = skill_love.Split(',');
                        if(!string.IsNullOrEmpty(dinfo[0]))
                            npcs.SkillLevel[skill] = int.Parse(dinfo[0]);
                        if (dinfo.Length > 1)
                            npcs.SkillLove[skill] = int.Parse(dinfo[1]);
                    }

                    for(int f=0;f< 6; f++)
                    {
                        npcs.Features[f] = tab.GetValue<string>(i, "F"+ (f+1), null);
                    }
                    Dictionary<g_emBackstoryGrades, List<NpcBackstoryData>> stories ;
                    if(!m_mapBackstories.TryGetValue(npcs.Race, out stories))
                    {
                        stories = new Dictionary<g_emBackstoryGrades, List<NpcBackstoryData>>();
                        m_mapBackstories[npcs.Race] = stories;
                    }
                    List<NpcBackstoryData> datas = null;
                    if(!stories.TryGetValue(npcs.Grades,out datas))
                    {
                        datas = new List<NpcBackstoryData>();
                        stories[npcs.Grades] = datas;
                    }
                    // Stories with a negative BeginYear stay reachable through GetStory but are
                    // never picked at random.
                    if(npcs.BeginYear >=0)
                        datas.Add(npcs);
                    m_mapID2Story[npcs.ID] = npcs;
                }
                catch(System.Exception e)
                {
                    KLog.Err( filepath +"\nROW:"+i+ "\n" + e.ToString());
                }
            }

        }, "*.txt");
        // Updates only the Name and Desc of IDs already loaded. Rows whose ID is unknown or 0 are
        // ignored.
        ModsMgr.Instance.LoadTableLanguage("Settings/Npc/Backstories", (tab, index, file) =>
        {
            for (int i = 3; i <= tab.Row; i++)
            {
                
                int id= tab.GetValue<int>(i, "ID", 0);
                if (id == 0) continue;
                NpcBackstoryData npcs = null;
                if (m_mapID2Story.TryGetValue(id,out npcs))
                {
                    npcs.Name = tab.GetValue<string>(i, "Name", null);
                    npcs.Desc = tab.GetValue<string>(i, "Desc", null);
                }
            }
        }, "*.txt");
        KLog.Dbg("Load Backstoriy Count:" + m_mapID2Story.Count);
    }

    void InitDamages()
    {
        m_mapDamageDefs.Clear();
        // Later files replace damage defs of the same name, since both branches below store the
        // newest def under its name.
        ModsMgr.Instance.LoadXmlDefs<NpcDamageDefs>("Settings/Npc/Damages", (damages, flag) =>
        {
            foreach (NpcDamageDef _rt in damages.Defs)
            {
                if (!m_mapDamageDefs.ContainsKey(_rt.Name))
                {
                    m_mapDamageDefs.Add(_rt.Name, _rt);
                }
                else
                {
                    m_mapDamageDefs[_rt.Name] = _rt;
                }
            }
        }, "*.xml");

        ModsMgr.Instance.DoXmlDefsLanguage<NpcDamageDef>("Settings/Npc/Damages", m_mapDamageDefs);


        KLog.Dbg("Load Damage Count:" + m_mapDamageDefs.Count);

    }

    /// <summary>
    /// Loads mood defs and keeps m_lisRandomMoods in step with the map, so that only the current
    /// def for each name can be picked at random.
    /// </summary>
    void InitMoodDefs()
    {
        ModsMgr.Instance.LoadXmlDefs<NpcMoodDefs>("Settings/Npc/Moods", (moods, flag) =>
        {
            foreach (NpcMoodDef _rt in moods.Defs)
            {
                if (!m_mapMoodDefs.ContainsKey(_rt.Name))
                {
                    m_mapMoodDefs.Add(_rt.Name, _rt);
                }
                else
                {
                    // The replaced def is removed from the random list first, so an overriding def
                    // with HappenChance 0 takes its name out of random picks, and a positive one
                    // is not listed twice.
                    m_lisRandomMoods.Remove(m_mapMoodDefs[_rt.Name]);
                    m_mapMoodDefs[_rt.Name] = _rt;
                }
                if (_rt.HappenChance > 0)
                {
                    m_lisRandomMoods.Add(_rt);
                }
            }
        }, "*.xml");
        ModsMgr.Instance.DoXmlDefsLanguage<NpcMoodDef>("Settings/Npc/Moods", m_mapMoodDefs);
        KLog.Dbg("Load Mood Count:" + m_mapMoodDefs.Count);
    }

    void InitRelationDefs()
    {
        ModsMgr.Instance.LoadXmlDefs<NpcRelationDefs>("Settings/Npc/Relation", (defs, flag) =>
        {
            foreach (NpcRelationDef _rt in defs.Defs)
            {
                m_mapRelationDefs[_rt.Name] = _rt;
            }
        }, "*.xml");
        ModsMgr.Instance.DoXmlDefsLanguage<NpcRelationDef>("Settings/Npc/Relation", m_mapRelationDefs);
    }

    void InitFavourDefs()
    {
        ModsMgr.Instance.LoadXmlDefs<NpcFavourDefs>("Settings/Npc/Favour", (defs, flag) =>
        {
            foreach (NpcFavourDef _rt in defs.Defs)
            {
                m_mapFavourDefs[_rt.Name] = _rt;
            }
        }, "*.xml");
        ModsMgr.Instance.DoXmlDefsLanguage<NpcFavourDef>("Settings/Npc/Favour", m_mapFavourDefs);
    }
    
    /// <summary>
    /// Rebuilds an NPC in place from a newly generated NPC with the same seed. The job is
    /// interrupted and equipment removed first. The temporary NPC is removed from ThingMgr
    /// afterwards. The NPC ends as a Worker that has begun an idle job.
    /// </summary>
    public void RebornNpc(Npc npc,bool memery = false)
    {

        npc.JobEngine.InterruptJob();
    
        npc.Equip.UnEquipAll(true);
        Npc rand;
        // An NPC that has been reincarnated keeps its race, sex, name prefix and suffix, and
        // ComeNpc. Any other NPC gets only its race back, with sex left to the generator.
        if(npc.Reaincarnate>0)
            rand = NpcRandomMechine.RandomNpc(npc.Race.Name, npc.Sex, npc.Seed, null, npc.PropertyMgr.PrefixName, npc.PropertyMgr.SuffixName, npc.ComeNpc);
        else
            rand = NpcRandomMechine.RandomNpc(npc.Race.Name, g_emNpcSex.None, npc.Seed);
        // These flags are read before Reborn, so the steps after it act on the state the NPC had
        // before rebirth.
        bool island = npc.IsPlayerThing && (!npc.IsVistor);
        bool vistor = npc.IsVistor;
        bool disciple = npc.IsDisciple;
        
        npc.Reborn(rand, memery);
        ThingMgr.Instance.RemoveThing(rand, false);
        // Both branches set the Worker rank. The else branch also gives a visitor
        // SysVistorModifier with a duration of 60.
        if (island && npc.Race.RaceType == g_emNpcRaceType.Wisdom)
        {
            npc.ChangeRank(g_emNpcRank.Worker);
        }
        else
        {
            if (vistor)//访客
            {
                npc.AddModifier("SysVistorModifier",1,false,1).Duration = 60;
            }
            npc.ChangeRank(g_emNpcRank.Worker);
        }
        if (npc.view != null)
            npc.view.needUpdateMod = true;
        // Only disciples on the player's side are removed from the school. The school count is
        // refreshed in every case.
        if (disciple)
        {
            if (island)
            {
                SchoolMgr.Instance.UpdateNpcRemove(npc);
            }
        }
        SchoolMgr.Instance.UpdateCount();

        if (MessageMgr.UseOldMessage)
        {
            MsgMgr.Instance.RemoveMsgByThing(npc);
        }
        else
        {
            npc.InvokeMessageRemoveEven();
        }
        
        // Starts an idle job right away with a length of 5 and the "dazuo" animation.
        npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobIdle", null, 5f, "dazuo", TFMgr.Get("重生")));
    }

    void InitNpcStoryDefs()
    {
        ModsMgr.Instance.LoadXmlDefs<NpcStoryDefs>("Settings/NpcStories", (defs, flag) =>
        {
            foreach (NpcStoryDef _rt in defs.Defs)
            {
                m_mapNpcStoryDefs[_rt.Name] = _rt;
            }
        }, "*.xml");
        ModsMgr.Instance.DoXmlDefsLanguage<NpcStoryDef>("Settings/NpcStories", m_mapNpcStoryDefs);
    }
#endregion
    /// <summary>
    /// Returns the cached name table for a race: the prefix table when prefix is true, otherwise
    /// the suffix table for the given sex. Sex None reads the male suffix file. It returns null
    /// when the race names no file for the requested part.
    /// </summary>
    KTabObject GetNpcNameTabObject(string race, g_emNpcSex sex, bool prefix = true)
    {

        RaceDef def = GetRaceDef(race);
        if (sex == g_emNpcSex.Male || sex == g_emNpcSex.None)
        {
            if (!prefix && string.IsNullOrEmpty(def.NameGeneratorMaleSuffix))
                return null;
        }
        if (sex == g_emNpcSex.Female)
        {

            if (!prefix && string.IsNullOrEmpty(def.NameGeneratorFemaleSuffix))
                return null;
        }

        if (prefix && string.IsNullOrEmpty(def.NameGeneratorPrefix))
            return null;


        // Prefixes are cached once per race, as "Human_P". Suffixes are cached per race and sex,
        // as "HumanMale_S", so Male and None cache the same male file under separate keys.
        string key = string.Empty;
        if (prefix)
            key = def.Name + "_P";
        else
            key = def.Name + sex.ToString() + "_S";

        KTabObject names;
        if(!m_mapNameNamePool.TryGetValue(key, out names))
        {
            string file = string.Empty;
            if (prefix)
                file = def.NameGeneratorPrefix;
            else
                file = sex == g_emNpcSex.Female ? def.NameGeneratorFemaleSuffix : def.NameGeneratorMaleSuffix;
            names = ModsMgr.Instance.OpenTableLanguageOveride(string.Format("Settings/Display/NpcName/{0}", file),Encoding.UTF8);
            m_mapNameNamePool[key] = names;
        }

        return names;
        
    }

    public string GetRandomPrefixName(string race,g_emNpcSex sex)
    {
        var tab = GetNpcNameTabObject(race, sex);
        if (tab == null) return string.Empty;
        // Picks a random row from 1 to Row inclusive and returns its first column. It returns an
        // empty string when the race has no prefix table.
        return tab.GetValue<string>(World.RandomRange(1, tab.Row + 1), 1, null);
    }
    public string GetRandomSuffixName(string race, g_emNpcSex sex)
    {
        var tab = GetNpcNameTabObject(race, sex,false);
        if (tab == null) return string.Empty;
        return tab.GetValue<string>(World.RandomRange(1, tab.Row + 1), 1, null);
    }

    /// <summary>
    /// Each listed mood gets its own roll against its HappenChance, in list order, and the first
    /// success is returned. Earlier moods therefore win more often than their chance alone. The
    /// method returns null when every roll fails.
    /// </summary>
    public NpcMoodDef GetRandomMood()
    {
        for (int i = 0; i < m_lisRandomMoods.Count; ++i)
        {
            if (World.RandomRange(0f, 1f) <= m_lisRandomMoods[i].HappenChance)
            {
                return m_lisRandomMoods[i];
            }
        }
        return null;
    }

    public NpcBackstoryData GetStory(int id)
    {
        NpcBackstoryData data;
        m_mapID2Story.TryGetValue(id, out data);
        return data;
    }

    /// <summary>
    /// Scratch list that GetRandomStory clears and refills on each call.
    /// </summary>
    List<NpcBackstoryData> datas = new List<NpcBackstoryData>();
    /// <summary>
    /// Returns a uniformly random story from the race and grade pool, after dropping stories marked
    /// NotJoinGameStart when gamestart is set and stories tied to the other sex. A story with sex
    /// None fits either sex. It returns null when the race or grade is missing or nothing is left.
    /// </summary>
    public NpcBackstoryData GetRandomStory(g_emBackstoryGrades grades, g_emNpcSex sex,string race, bool gamestart= false)
    {
        Dictionary<g_emBackstoryGrades, List<NpcBackstoryData>> gradeData;
        if (!m_mapBackstories.TryGetValue(race, out gradeData))
            return null;
        List<NpcBackstoryData> stories;
        if (!gradeData.TryGetValue(grades, out stories) || stories.Count == 0)
            return null;
        datas.Clear();
        foreach(NpcBackstoryData i in stories)
        {
            if (gamestart && i.NotJoinGameStart)
                continue;
            if (i.Sex != g_emNpcSex.None && sex!= i.Sex)
                continue;
            datas.Add(i);
        }
        if(datas.Count >0)
            return datas[World.RandomRange(0,datas.Count)];
        return null;

    }

    /// <summary>
    /// The name must exist, or the assert fires. On first use the def is resolved against its
    /// parent, where a named parent is resolved first by recursion and otherwise the type's _Base
    /// is used. The result is marked _Init so later calls skip the step.
    /// </summary>
    public BodyDef GetBodyDef(string name)
    {
        GException.G_Assert(m_mapBodyDefs.ContainsKey(name), name);

        BodyDef race_def = m_mapBodyDefs[name];
        if (!race_def._Init)
        {

            BodyDef parent = BodyDef._Base;
            if (!string.IsNullOrEmpty(race_def.Parent))
            {
                parent = GetBodyDef(race_def.Parent);
            }
            race_def = GameUlt.InheritClass(race_def, parent) as BodyDef;
            race_def._Init = true;
        }

        return race_def;
    }

    /// <summary>
    /// Resolves relation defs the same way as GetBodyDef: an asserted name, then lazy inheritance
    /// from the parent or _Base.
    /// </summary>
    public NpcRelationDef GetRelationDef(string name)
    {
        GException.G_Assert(m_mapRelationDefs.ContainsKey(name), name);
        NpcRelationDef relation_def = m_mapRelationDefs[name];
        if (!relation_def._Init)
        {

            NpcRelationDef parent = NpcRelationDef._Base;
            if (!string.IsNullOrEmpty(relation_def.Parent))
            {
                parent = GetRelationDef(relation_def.Parent);
            }
            relation_def = GameUlt.InheritClass(relation_def, parent) as NpcRelationDef;
            relation_def._Init = true;
        }

        return relation_def;
    }



    /// <summary>
    /// Same lazy parent resolution as GetBodyDef, applied to damage defs.
    /// </summary>
    public NpcDamageDef GetDamageDef(string name)
    {
        GException.G_Assert(m_mapDamageDefs.ContainsKey(name), name);



        NpcDamageDef race_def = m_mapDamageDefs[name];
        if (!race_def._Init)
        {

            NpcDamageDef parent = NpcDamageDef._Base;
            if (!string.IsNullOrEmpty(race_def.Parent))
            {
                parent = GetDamageDef(race_def.Parent);
            }
            race_def = GameUlt.InheritClass(race_def, parent) as NpcDamageDef;
            race_def._Init = true;
        }

        return race_def;


    }

    /// <summary>
    /// Same lazy parent resolution as GetBodyDef, applied to race defs. GetNpcNameTabObject relies
    /// on it, so an unknown race asserts there too.
    /// </summary>
    public RaceDef GetRaceDef(string name)
    {
        GException.G_Assert(m_mapRaceDefs.ContainsKey(name),name);

        RaceDef race_def = m_mapRaceDefs[name];
        if (!race_def._Init)
        {

            RaceDef parent = RaceDef._Base;
            if (!string.IsNullOrEmpty(race_def.Parent))
            {
                parent = GetRaceDef(race_def.Parent);
            }
            race_def = GameUlt.InheritClass(race_def, parent) as RaceDef;
            race_def._Init = true;
        }

        return race_def;


    }

    /// <summary>
    /// Same lazy parent resolution as GetBodyDef, applied to mood defs.
    /// </summary>
    public NpcMoodDef GetMoodDef(string name)
    {
        GException.G_Assert(m_mapMoodDefs.ContainsKey(name),name);

        NpcMoodDef race_def = m_mapMoodDefs[name];
        if (!race_def._Init)
        {

            NpcMoodDef parent = NpcMoodDef._Base;
            if (!string.IsNullOrEmpty(race_def.Parent))
            {
                parent = GetMoodDef(race_def.Parent);
            }
            race_def = GameUlt.InheritClass(race_def, parent) as NpcMoodDef;
            race_def._Init = true;
        }

        return race_def;


    }

    /// <summary>
    /// Same lazy parent resolution as GetBodyDef, applied to favour defs.
    /// </summary>
    public NpcFavourDef GetFavourDef(string name)
    {
        GException.G_Assert(m_mapFavourDefs.ContainsKey(name),name);
        NpcFavourDef race_def = m_mapFavourDefs[name];
        if (!race_def._Init)
        {

            NpcFavourDef parent = NpcFavourDef._Base;
            if (!string.IsNullOrEmpty(race_def.Parent))
            {
                parent = GetFavourDef(race_def.Parent);
            }
            race_def = GameUlt.InheritClass(race_def, parent) as NpcFavourDef;
            race_def._Init = true;
        }

        return race_def;


    }

    /// <summary>
    /// Unlike the other def accessors, an unknown name logs a warning and returns null instead of
    /// asserting. TriggerNpcStory treats that null as "no story".
    /// </summary>
    public NpcStoryDef GetNpcStoryDef(string name)
    {
        NpcStoryDef race_def = null;
        if (!m_mapNpcStoryDefs.TryGetValue(name, out race_def))
        {
            KLog.Warn("CantFind NpcStory :" + name);
            return race_def;
        }


        if (!race_def._Init)
        {

            NpcStoryDef parent = NpcStoryDef._Base;
            if (!string.IsNullOrEmpty(race_def.Parent))
            {
                parent = GetNpcStoryDef(race_def.Parent);
            }
            race_def = GameUlt.InheritClass(race_def, parent) as NpcStoryDef;
            race_def._Init = true;
        }

        return race_def;


    }

    /// <summary>
    /// Returns the first relation def, in dictionary order, that passes every filter for npc toward
    /// npc2 and then a final roll against rate. With the default rate of 1 the first passing def is
    /// always returned. It returns null when none passes.
    /// </summary>
    public NpcRelationDef RandomRelation(Npc npc,Npc npc2, float rate = 1f)
    {
        foreach (KeyValuePair<string, NpcRelationDef> i in m_mapRelationDefs)
        {
            NpcRelationDef rdef = GetRelationDef(i.Key);
            if (rdef.AutoGentrate == 0)
                continue;
            // npc2 must be at least AgeMin, and the age gap npc2.Age minus npc.Age must lie within
            // [AgeOffsetMin, AgeOffsetMax]. For npc aged 30 and offsets 16..40, npc2 must be
            // between 46 and 70.
            if (npc2.Age < rdef.AgeMin || npc2.Age < npc.Age + rdef.AgeOffsetMin || npc2.Age > npc.Age + rdef.AgeOffsetMax)    //年龄之前要合法
                continue;
            if (rdef.OppositeSex > 0 && npc.Sex == npc2.Sex)    //需要有异性
                continue;
            if (npc.Reaincarnate > 0 && rdef.Name == "Parent")
                continue;
            if (npc2.Reaincarnate > 0 && rdef.Name == "Child")
                continue;
            bool satisified = false;
            // The def is skipped when npc2 already has anyone in any of the banned relations.
            if (rdef.BanRelation != null)
            {
                foreach (string rn in rdef.BanRelation)
                {
                    if (npc2.PropertyMgr.RelationData.HasRelationShipNpcs(rn))
                    {
                        //already has a spercial relation       
                        satisified = true;
                        break;
                    }

                }
                
            }//还是保留 对已经拥有的关系不再处理吧
            if (satisified)
                continue;
            // Combines the relations held in both directions between the pair. When both sides
            // have some, npc's list is extended with npc2's entries.
            List<string> reln = npc.PropertyMgr.RelationData.GetRelationShip(npc2);
            List<string> reln2 = npc2.PropertyMgr.RelationData.GetRelationShip(npc);
            if (reln == null) reln = reln2;
            else if (reln2 != null) reln.AddRange(reln2);

            // FitRelation only restricts pairs that already share a relation. When they share one,
            // at least one listed name must be among them. Pairs with no relation pass.
            if (rdef.FitRelation != null && rdef.FitRelation.Count > 0 && reln != null && reln.Count > 0)
            {
                // A FitRelation of just "None" means the def applies only to pairs with no
                // relation yet, so it is skipped here.
                if (rdef.FitRelation.Count == 1 && rdef.FitRelation[0] == "None")
                {
                    satisified = true;
                    continue;
                }
                for (int rc = 0; rc < rdef.FitRelation.Count; rc++)
                {
                    if (reln.Contains(rdef.FitRelation[rc]))
                    {
                        satisified = true;
                        break;

                    }
                }
                if (!satisified)
                    continue;
            }
            // Only allows a single relation of this kind for npc. SexOnly allows up to two, one of
            // each sex: it is skipped at two, or at one of npc2's sex.
            if(rdef.SingleType != NpcRelationDef.em_RelationSingleType.None)
            {
                var others = npc.PropertyMgr.RelationData.GetRelationShipNpcs(rdef.Name);
                if(others!=null)
                {
                    if (rdef.SingleType == NpcRelationDef.em_RelationSingleType.Only )
                    {
                        if (others.Count > 0)
                            continue;

                    }
                    else if(rdef.SingleType == NpcRelationDef.em_RelationSingleType.SexOnly)
                    {
                        if (others.Count == 2)
                            continue;
                        if (others.Count == 1 && others[0].Sex == npc2.Sex)
                            continue;
                    }
                }
            }

            if (World.RandomRange(0f, 1f) > rate)
                continue;
            return rdef;
        }
        return null;
    }

    /// <summary>
    /// Runs the work-cover scan at most once per Step, however many times CheckWorkFree was called
    /// since the last one.
    /// </summary>
    public override void Step(float dt)
    {
        if(NeedUpdateWorkFree)
        {

            NeedUpdateWorkFree = false;
            DoCheckWorkFree();
        }
    }

    /// <summary>
    /// Plays every story def in test mode without talk effects. Each def is passed its own name
    /// plus "-OBJ" as the object.
    /// </summary>
    public void TestNpcStory(Npc me,Npc other)
    {
        foreach (KeyValuePair<string, NpcStoryDef> i in m_mapNpcStoryDefs)
        {
            KLog.Dbg("Begin Test:"+ i.Key);
            TriggerNpcStory(i.Key, me, other, i.Key + "-OBJ",true ,true);
        }
    }
    /// <summary>
    /// Rank 0 is always hot. Other ranks must be in the top quarter by integer division, so with
    /// fewer than 8 entries only rank 0 can pass. They are then hot by chance (1 - rank/count) *
    /// 0.4. With 20 entries, rank 2 passes 36% of the time.
    /// </summary>
    public bool IsHotNpc(int id)
    {
        int r = GetNpcHotRank(id);
        if (r == 0)
            return true;
        return r < HotNpc.Count / 4
            && World.RandomRate((1f - (float)r / (float)HotNpc.Count)*0.4f);
    }
    /// <summary>
    /// Plays one event from the named story for me. After the guards and the story's own Rate roll,
    /// it picks one event, weighted by rate, among those fitting me's rank and hot state. Test mode
    /// skips the rolls and runs every event in order.
    /// </summary>
    public void TriggerNpcStory(string name ,Npc me, Npc other = null,string obj = null ,bool noeffect = false ,bool test =false)
    {

        if (GameMain.Instance.TeachMode)
        {
            return;
        }

        // NPCs with a GodCount above zero, demons and NPCs whose race is not Wisdom never get
        // story events.
        if (me.PropertyMgr.Practice.GodCount>0 || me.HealthState == g_emNpcHealthState.Demon)
            return;
        if (me.Race.RaceType != g_emNpcRaceType.Wisdom)
            return;
        NpcStoryDef def = GetNpcStoryDef(name);
        if (def == null)
            return;
        if (!test && !World.RandomRate(def.Rate))
            return;
        if (def.Events == null || def.Events.Count == 0)
            return;
        try
        {
            // The hot state is rolled once per trigger, so both passes below see the same value.
            bool hot = IsHotNpc(me.ID);
            float total = 0f;
            foreach(NpcStoryDef.StoryData j in def.Events)
            {
                if (j.JustHot > 0 && !hot)
                    continue;
                if (j.Rank == g_emNpcRank.None || me.Rank == j.Rank)
                {
                    total += j.Rate;
                }
            }
         
            // The second pass adds up the same rates and takes the first event whose running sum
            // reaches rand. With rates 1, 3, 6 and rand 2.5 the sums are 1 then 4, so the second
            // event plays.
            float rand = World.RandomRange(0, total);

            float tj = 0f;
            int tc = 0;
            foreach (NpcStoryDef.StoryData j in def.Events)
            {
                if (!test && j.Rank != g_emNpcRank.None && me.Rank != j.Rank)
                {
                    continue;
                }
                if (!test && j.JustHot > 0 && !hot)
                    continue;
                tj += j.Rate;
                if (test || tj >= rand)
                {
                    if (!noeffect)
                    {
                        if (me.view != null)
                            me.view.AddTalk(true);

                    }
                    // The map story runs only when the NPC is a player thing.
                    if (!string.IsNullOrEmpty(j.MapStory) && me.IsPlayerThing)
                    {
                        if (test)
                            MapStoryMgr.Instance.TestStory(j.MapStory, me, "_InNpcStory");
                        else
                            MapStoryMgr.Instance.TriggerStorySelection(j.MapStory,me,"_InNpcStory");


                    }
                    if (!string.IsNullOrEmpty(j.Story))
                    {

                        string memery = GMyUBB.inst.ParseStory(j.Story,me,other,obj);
                        // When the parsed text is empty, the "Normal" story is tried in its place,
                        // unless this already is "Normal". The method then returns, which also
                        // ends a test run early.
                        if (string.IsNullOrEmpty(memery))
                        {
                            if (name != "Normal")
                                TriggerNpcStory("Normal", me, other, obj, noeffect, test);
                            return;
                        }
                        // The memory is linked to other's ID, or to 0 when there is no other NPC.
                        me.AddMemery(memery, other == null ? 0 : other.ID);
                       if (test)
                        {
                            KLog.Dbg(tc + ":" + memery);
                        }
                    }

                    tc++;
                    if (!test)
                        break;
                }
            }

        }
        catch (System.Exception e)
        {
            KLog.Err(e.ToString());
        }
        
    }

    /// <summary>
    /// NPCs created through AddNpc and AddNpcTest, in creation order.
    /// </summary>
    List<Npc> m_lisNpc = new List<Npc>();
    ThingMgr thingmgr;
    NpcEvent npcEvent;
    /// <summary>
    /// Creates an empty "NpcBase" thing at the given key and sets it up as a Human. The map
    /// argument is not used.
    /// </summary>
    public Npc AddNpcTest(int key, Map map)
    {

        Npc npc = thingmgr.AddEmptyNpcThing("NpcBase");
        npc.SetPostion(key);
        npc.InitNpc(GetRaceDef("Human"));
        m_lisNpc.Add(npc);
        return npc;
    }

    
    /// <summary>
    /// The NPC is registered with ThingMgr at the key before its camp is set and InitNpcReal runs,
    /// and is then added to m_lisNpc.
    /// </summary>
    public Npc AddNpc(Npc npc, int key, Map map,g_emFightCamp camp= g_emFightCamp.None)
    {
        thingmgr.AddNpcThing(npc, key, map);
        npc.SetCamp(camp);
        npc.InitNpcReal();
        m_lisNpc.Add(npc);

        return npc;
    }
    
    /// <summary>
    /// Destroys the event helper created in Init and clears the static Instance.
    /// </summary>
    public override void Destroy()
    {
        if (npcEvent != null)
        {
            npcEvent.Destroy();
        }
        Instance = null ;
    }

    /// <summary>
    /// Set by CheckWorkFree and cleared by Step just before the scan.
    /// </summary>
    bool NeedUpdateWorkFree = false;
    /// <summary>
    /// Only raises the flag. The scan runs on the next Step.
    /// </summary>
    public void CheckWorkFree()
    {
        NeedUpdateWorkFree = true;
    }
    /// <summary>
    /// Collects the work kinds that at least one player worker can do, leaving out visitors, NPCs
    /// without AtG and NPCs that cannot act. It then lists each kind nobody can cover in the main
    /// button message. An empty message is set when every kind is covered.
    /// </summary>
    void DoCheckWorkFree()
    {
        var npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
        List<g_emBehaviourWorkKind> works = new List<g_emBehaviourWorkKind>();
        for (int i = 0; i < npcs.Count; i++)
        {
            var npc = npcs[i];
            if (!npc.AtG || npc.Rank != g_emNpcRank.Worker || npc.IsVistor)
                continue;
            if (!npc.CanDoAction)
                continue;
            // Walks the enum from OutFire up to Count, leaving out Xiulian and Rest. A kind counts
            // as covered when it is enabled and not banned for the worker.
            for (g_emBehaviourWorkKind j = g_emBehaviourWorkKind.OutFire; j < g_emBehaviourWorkKind.Count;j++ )
            {
                if (j == g_emBehaviourWorkKind.Xiulian || j == g_emBehaviourWorkKind.Rest)
                    continue;
                if (works.Contains(j))
                    continue;
                if (!npc.JobEngine.CheckBehaviourEnable(j) || npc.JobEngine.CheckBehaviourBan(j))
                    continue;
                works.Add(j);
            }
        }
        string msg = string.Empty;
        // Clean is left out of the report, as are Xiulian and Rest, even when nobody covers it.
        for (g_emBehaviourWorkKind j = g_emBehaviourWorkKind.OutFire; j < g_emBehaviourWorkKind.Count; j++)
        {
            if (j == g_emBehaviourWorkKind.Xiulian || j == g_emBehaviourWorkKind.Rest || j == g_emBehaviourWorkKind.Clean )
                continue;
            if (!works.Contains(j))
            {
                msg += string.Format(TFMgr.Get("[{0}]缺少人手\n"),GameDefine.GetWorkName(j));
            }
        }
        Wnd_GameMain.Instance.SetMainBntMsg(0, msg);
    }
}
}

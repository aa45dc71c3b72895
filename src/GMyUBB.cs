/*
 * Fills story templates written with bracketed UBB-style tags, swapping each tag for text taken
 * from game state about a subject NPC, an optional second NPC and an optional object string.
 * ParseStory stores that context in instance fields, runs the base parser, which calls back into
 * the handlers registered in the constructor, and then clears the context again. Most tags go
 * through onTag_Lable, which maps the tag name to a case number and builds text, often picked at
 * random and wrapped in a font tag with a color placeholder. A handler that cannot produce text
 * sets the failed flag, and the whole ParseStory call then returns null instead of partial text.
 * Some tags depend on earlier ones in the same text: get reads what set stored, and the phe tags
 * read the NPC chosen by obj_npc or obj_friend.
 */
using System;
using System.Collections.Generic;
using FairyGUI.Utils;
using UnityEngine;
using ObnoVo;

/// <summary>
/// One instance holds the context of only one parse at a time, in its fields, so a parse started
/// from inside another parse needs a separate instance (see OtherHelp).
/// </summary>
public class GMyUBB : UBBParserOld
{
    /// <summary>
    /// Subject NPC of the current parse. Most labels read it without a null check, so a null here
    /// throws inside onTag_Lable, and the catch turns that into a failed parse.
    /// </summary>
    private Npc me;
    /// <summary>
    /// Second NPC for hename, his and he. It may be null, in which case those tags use fallback
    /// text instead of failing.
    /// </summary>
    private Npc other;
    /// <summary>
    /// NPC picked by obj_npc or obj_friend during the current parse and read by phename, phis and
    /// phe. ParseStory resets it to null both before and after each parse.
    /// </summary>
    private Npc pother;
    /// <summary>
    /// Object text inserted by [obj]. It is also handed on to every nested parse started by set.
    /// </summary>
    private string extxt;

    /// <summary>
    /// Second parser used only by the set tag. It is created on first use and then kept for later
    /// set tags.
    /// </summary>
    private GMyUBB OtherHelp;

    /// <summary>
    /// Slots filled by set and read by get, keyed by the integer slot number. It is cleared at the
    /// start and end of every ParseStory, so slots never carry over from one call to the next.
    /// </summary>
    private Dictionary<int, string> cache = new Dictionary<int, string>();

    /// <summary>
    /// Shared instance. Because the parse context lives in fields, a ParseStory call on it made
    /// while another parse on it is still running would overwrite the first parse's context.
    /// </summary>
    public static GMyUBB inst = new GMyUBB();

    /// <summary>
    /// Each name here is registered to onTag_Lable and must also have an entry in tagCaseNumbers below. A name
    /// that is registered but has no tagCaseNumbers entry triggers the assert and fails the parse.
    /// </summary>
    private List<string> NormalLable = new List<string>
    {
        "name",
        "it",
        "its",
        "hename",
        "he",
        "his",
        "phename",
        "phe",
        "phis",
        "set",
        "get",
        "obj",
        "other",
        "desc_action",
        "desc_time",
        "desc_place",
        "desc_weather",
        "desc_goodmood",
        "desc_badmood",
        "obj_weather",
        "obj_action",
        "obj_goodmood",
        "obj_badmood",
        "obj_relation",
        "obj_fabao",
        "obj_dan",
        "obj_food",
        "obj_friend",
        "obj_npc",
        "obj_place",
        "obj_nearthing",
        "obj_equip",
        "obj_gong",
        "obj_esoterica",
        "obj_neck",
        "obj_damage",
        "obj_secret",
        "obj_unlockmapplace",
        "obj_lockmapplace",
        "obj_goodschool",
        "obj_badschool"
    };


    /// <summary>
    /// The handlers must be registered before any parse, so that the base parser knows which tag
    /// names to pass to which handler.
    /// </summary>
    public GMyUBB()
    {
        // These two tags have their own handlers and are not in NormalLable, so they need no
        // tagCaseNumbers entry.
        base.RegisterHandler("rand_lable", new TagHandler(onTag_RandLable));
        base.RegisterHandler("rand_string", new TagHandler(onTag_RandString));

        foreach (var lable in NormalLable)
        {
            base.RegisterHandler(lable, new TagHandler(onTag_Lable));
        }
    }

    /// <summary>
    /// Parses each label on its own and logs the result. Labels that need an attribute, such as set
    /// and get, get none here, so they fail, and the log shows nothing after the colon.
    /// </summary>
    public void Test(Npc _me, Npc _other = null, String obj = null)
    {
        foreach (var lable in NormalLable)
        {
            Debug.Log(lable + ":" + ParseStory("[" + lable + "]", _me, _other, obj));
        }
    }

    /// <summary>
    /// Loads the context into fields, parses, and turns any failure into a null result. The order
    /// matters: the fields must be set before base.Parse, because the tag handlers read them during
    /// the parse.
    /// </summary>
    public string ParseStory(String txt, Npc _me, Npc _other = null, string obj = null)
    {
        me = _me;
        other = _other;
        extxt = obj;
        pother = null;
        // The flag is reset before parsing because onTag_Lable stops producing text once it is
        // set, and a leftover true value would make the new parse fail at once.
        failed = false;
        cache.Clear();
        var ret = base.Parse(txt);
        // Text already produced is discarded, so callers get either a complete story or null.
        if (failed)
        {
            ret = null;
            failed = false;
        }

        // Clearing again after the parse leaves no NPC references or slots in the instance until
        // the next call sets them.
        cache.Clear();
        me = null;
        other = null;
        pother = null;
        extxt = null;
        return ret;
    }

    /// <summary>
    /// On the opening tag, picks one comma-separated item from attr at random; the closing tag adds
    /// nothing. For example, "a,b,c" splits into 3 items, and Range(0, 3) gives index 0, 1 or 2.
    /// </summary>
    protected string onTag_RandString(string tagName, bool end, string attr)
    {
        if (!end)
        {
            var values = attr.Split(',');
            if (values.Length == 0)
            {
                failed = true;
                return null;
            }

            // The integer overload of Random.Range excludes the upper bound, so the index always
            // stays inside the array.
            var index = UnityEngine.Random.Range(0, values.Length);
            return values[index];
        }

        return null;
    }

    /// <summary>
    /// Same random pick as onTag_RandString, but the chosen name is returned wrapped in brackets.
    /// For example, "he,phe" yields "[he]" or "[phe]".
    /// </summary>
    protected string onTag_RandLable(string tagName, bool end, string attr)
    {
        if (!end)
        {
            var values = attr.Split(',');
            if (values.Length == 0)
            {
                failed = true;
                return null;
            }

            var index = UnityEngine.Random.Range(0, values.Length);
            return "[" + values[index] + "]";
        }

        return null;
    }

    /// <summary>
    /// Built on the first onTag_Lable call and then shared by every instance, including OtherHelp.
    /// The numbers only select a case in the switch below, so they do not follow the order of
    /// NormalLable.
    /// </summary>
    private static Dictionary<string, int> tagCaseNumbers;

    /// <summary>
    /// Produces the text for one label tag from the current context, or sets failed and returns
    /// null.
    /// </summary>
    protected string onTag_Lable(string tagName, bool end, string attr)
    {
        // Once the parse has failed, the remaining labels do no work, since ParseStory discards
        // the result anyway.
        if (failed)
        {
            return null;
        }

        int caseNumber;
        // Labels are single tags, so any closing form adds no text.
        if (end)
        {
            return null;
        }

        try
        {
            int sexFilter;
            if (tagName == null)
            {
                GException.G_Assert(false, tagName);
                failed = true;
                return null;
            }

            if (tagCaseNumbers == null)
            {
                // The capacity of 41 matches the entries for case numbers 0 to 40.
                var dictionary = new Dictionary<string, int>(41);
                dictionary.Add("set", 0);
                dictionary.Add("get", 1);
                dictionary.Add("name", 2);
                dictionary.Add("its", 3);
                dictionary.Add("it", 4);
                dictionary.Add("hename", 5);
                dictionary.Add("his", 6);
                dictionary.Add("he", 7);
                dictionary.Add("phename", 8);
                dictionary.Add("phis", 9);
                dictionary.Add("phe", 10);
                dictionary.Add("obj", 11);
                dictionary.Add("desc_time", 12);
                dictionary.Add("desc_place", 13);
                dictionary.Add("desc_weather", 14);
                dictionary.Add("desc_badmood", 15);
                dictionary.Add("desc_goodmood", 16);
                dictionary.Add("obj_weather", 17);
                dictionary.Add("obj_goodmood", 18);
                dictionary.Add("obj_badmood", 19);
                dictionary.Add("obj_relation", 20);
                dictionary.Add("obj_fabao", 21);
                dictionary.Add("obj_dan", 22);
                dictionary.Add("obj_food", 23);
                dictionary.Add("obj_place", 24);
                dictionary.Add("obj_npc", 25);
                dictionary.Add("obj_friend", 26);
                dictionary.Add("obj_equip", 27);
                dictionary.Add("obj_gong", 28);
                dictionary.Add("obj_esoterica", 29);
                dictionary.Add("obj_neck", 30);
                dictionary.Add("obj_damage", 31);
                dictionary.Add("obj_secret", 32);
                dictionary.Add("obj_unlockmapplace", 33);
                dictionary.Add("obj_lockmapplace", 34);
                dictionary.Add("obj_goodschool", 35);
                dictionary.Add("obj_badschool", 36);
                dictionary.Add("other", 37);
                dictionary.Add("obj_nearthing", 38);
                dictionary.Add("desc_action", 39);
                dictionary.Add("obj_action", 40);

                tagCaseNumbers = dictionary;
            }

            // A name with no entry skips the switch and reaches the assert below.
            if (tagCaseNumbers.TryGetValue(tagName, out caseNumber))
            {
                switch (caseNumber)
                {
                    // set takes "slot,label". For example, "1,obj_food" parses "[obj_food]" in a
                    // separate parser and stores the result in slot 1. The tag itself adds no
                    // text, so the stored value appears only where a later get names that slot.
                    case 0:
                    {
                        if (string.IsNullOrEmpty(attr))
                        {
                            failed = true;
                            return null;
                        }

                        var strArray = attr.Split(',');
                        if (strArray.Length < 2)
                        {
                            failed = true;
                            return null;
                        }

                        // A slot that is not a number makes int.Parse throw, and the catch below
                        // marks the parse as failed. Any items after the second one are ignored.
                        var x = int.Parse(strArray[0]);
                        // A separate instance is needed because calling ParseStory on this
                        // instance would overwrite me, other and extxt, and clear cache and
                        // failed, in the middle of the current parse.
                        if (OtherHelp == null)
                        {
                            OtherHelp = new GMyUBB();
                        }

                        // The nested parse gets the same me, other and extxt, but it has its own
                        // pother. An NPC picked inside it is therefore not seen by phe tags in the
                        // outer text.
                        var txt = OtherHelp.ParseStory("[" + strArray[1] + "]", me, other, extxt);
                        if (string.IsNullOrEmpty(txt))
                        {
                            failed = true;
                            return null;
                        }

                        // Reusing a slot overwrites it, so the latest set before a get decides
                        // what that get shows.
                        if (cache.ContainsKey(x))
                        {
                            cache[x] = txt;
                        }
                        else
                        {
                            cache.Add(x, txt);
                        }

                        return null;
                    }
                    // attr is the slot number. A get must come after a set for the same slot in
                    // the text, or the parse fails. The stored text may already carry its own font
                    // tag (obj_food output does), so the font tags end up nested.
                    case 1:
                    {
                        if (string.IsNullOrEmpty(attr))
                        {
                            failed = true;
                            return null;
                        }

                        var y = int.Parse(attr);
                        string txt2 = null;
                        if (cache.TryGetValue(y, out txt2))
                        {
                            return "<font color=OBJCOLOR>" + txt2 + "</font>";
                        }
                        else
                        {
                            failed = true;
                            return null;
                        }
                    }
                    // attr 1 gives the prefix name, and attr 2 gives the suffix name only when it
                    // is at least 2 characters long. No attr, or any other value, gives GetName.
                    // For example, attr 2 with a 1-character suffix falls back to GetName.
                    case 2:
                    {
                        var aa = 0;
                        if (!string.IsNullOrEmpty(attr))
                        {
                            aa = int.Parse(attr);
                        }

                        string txt3 = string.Empty;
                        if (aa == 1)
                        {
                            txt3 = me.PropertyMgr.PrefixName;
                        }
                        else if (aa == 2 && me.PropertyMgr.SuffixName.Length >= 2)
                        {
                            txt3 = me.PropertyMgr.SuffixName;
                        }
                        else
                        {
                            txt3 = me.GetName();
                        }

                        return "<font color=MYCOLOR>" + txt3 + "</font>";
                    }


                    // Chooses the female form when me is female and the other form for any other
                    // sex value, with the text looked up through TFMgr.Get.
                    case 3:
                    {
                        if (me.Sex == g_emNpcSex.Female)
                        {
                            return TFMgr.Get("她的");
                        }

                        return TFMgr.Get("他的");
                    }
                    case 4:
                    {
                        if (me.Sex == g_emNpcSex.Female)
                        {
                            return TFMgr.Get("她");
                        }

                        return TFMgr.Get("他");
                    }
                    // Same name choice as the name tag, but for other. attr is only parsed when
                    // other exists; with no other, a fallback name from TFMgr.Get is shown in the
                    // same color.
                    case 5:
                    {
                        var ab = this.other;


                        string txt3 = string.Empty;
                        if (ab != null)
                        {
                            var aa = 0;
                            if (string.IsNullOrEmpty(attr) == false)
                            {
                                aa = int.Parse(attr);
                            }
                            if (aa == 1)
                            {
                                txt3 = ab.PropertyMgr.PrefixName;
                            }
                            else if (aa == 2 && ab.PropertyMgr.SuffixName.Length >= 2)
                            {
                                txt3 = ab.PropertyMgr.SuffixName;
                            }
                            else
                            {
                                txt3 = ab.GetName();
                            }
                        }
                        else
                        {
                            txt3 = TFMgr.Get("神秘人");
                        }

                        return "<font color=HECOLOR>" + txt3 + "</font>";
                    }
                    // Same sex-based choice as its, but for other, with a third form used when
                    // other is null.
                    case 6:
                    {
                        var ab = this.other;
                        if (ab != null)
                        {
                            if (ab.Sex == g_emNpcSex.Female)
                            {
                                return TFMgr.Get("她的");
                            }

                            return TFMgr.Get("他的");
                        }

                        return TFMgr.Get("它的");
                    }
                    // Non-possessive counterpart of his, with the same null fallback.
                    case 7:
                    {
                        var ab = this.other;
                        if (ab != null)
                        {
                            if (ab.Sex == g_emNpcSex.Female)
                            {
                                return TFMgr.Get("她");
                            }

                            return TFMgr.Get("他");
                        }

                        return TFMgr.Get("它");
                    }
                    // Reads pother, which only an earlier obj_npc or obj_friend in the same text
                    // fills. Placed before them, it shows the fallback name.
                    case 8:
                    {
                        var ab = this.pother;


                        string txt3 = string.Empty;
                        if (ab != null)
                        {
                            var aa = 0;
                            if (string.IsNullOrEmpty(attr) == false)
                            {
                                aa = int.Parse(attr);
                            }
                            if (aa == 1)
                            {
                                txt3 = ab.PropertyMgr.PrefixName;
                            }
                            else if (aa == 2 && ab.PropertyMgr.SuffixName.Length >= 2)
                            {
                                txt3 = ab.PropertyMgr.SuffixName;
                            }
                            else
                            {
                                txt3 = ab.GetName();
                            }
                        }
                        else
                        {
                            txt3 = TFMgr.Get("神秘人");
                        }


                        return "<font color=HECOLOR>" + txt3 + "</font>";
                    }
                    // Same choice as his, but driven by pother.
                    case 9:
                    {
                        var ab = this.pother;
                        if (ab != null)
                        {
                            if (ab.Sex == g_emNpcSex.Female)
                            {
                                return TFMgr.Get("她的");
                            }

                            return TFMgr.Get("他的");
                        }

                        return TFMgr.Get("它的");
                    }
                    // Same choice as he, but driven by pother.
                    case 10:
                    {
                        var ab = this.pother;
                        if (ab != null)
                        {
                            if (ab.Sex == g_emNpcSex.Female)
                            {
                                return TFMgr.Get("她");
                            }

                            return TFMgr.Get("他");
                        }

                        return TFMgr.Get("它");
                    }
                    // A null extxt adds nothing to the concatenation, leaving an empty font
                    // element.
                    case 11:
                    {
                        return "<font color=OBJCOLOR>" + extxt + "</font>";
                    }
                    case 12:
                    {
                        return NpcStoryDefine.GetTimeDesc();
                    }
                    // With no terrain at me's cell the parse fails. An empty StoryDesc gives the
                    // terrain name, and otherwise one comma-separated StoryDesc item is picked.
                    // Unlike obj_place, the result is not wrapped in a font tag.
                    case 13:
                    {
                        var td = me.map.Terrain.GetTerrain(me.Key);
                        if (td == null)
                        {
                            failed = true;
                            return null;
                        }

                        if (string.IsNullOrEmpty(td.StoryDesc))
                        {
                            return me.map.Terrain.GetTerrainName(me.Key, false);
                        }

                        return RandomDesc(td.StoryDesc, td.DisplayName);
                    }
                    // An empty weather list, or a null picked entry, falls back to the "SunnyDay"
                    // definition. Otherwise one of the current weathers is chosen at random, and
                    // one of its story descriptions is chosen in turn.
                    case 14:
                    {
                        var aa = me.world.Weather.Weathers;
                        var desc = string.Empty;
                        if (aa.Count == 0)
                        {
                            var wea = GameEventMgr.Instance.GeWeatherDef("SunnyDay");
                            return RandomDesc(wea.StoryDesc, wea.DisplayName);
                        }

                        var wede = aa[UnityEngine.Random.Range(0, aa.Count)];
                        if (wede == null)
                        {
                            var wea = GameEventMgr.Instance.GeWeatherDef("SunnyDay");
                            return RandomDesc(wea.StoryDesc, wea.DisplayName);
                        }

                        var ww = GameEventMgr.Instance.GeWeatherDef(wede.Name);
                        return RandomDesc(ww.StoryDesc, ww.DisplayName);
                    }
                    // Argument 2 is used for the bad-mood tags and 1 for the good-mood tags, here
                    // and in cases 18 and 19. No mood of that kind fails the parse.
                    case 15:
                    {
                        var aa = me.PropertyMgr.MoodData.GetRandomMood(2);
                        if (aa != null)
                        {
                            return RandomDesc(aa.StoryDesc, aa.DisplayName);
                        }
                        else
                        {
                            failed = true;
                            return null;
                        }
                    }
                    case 16:
                    {
                        var aa = me.PropertyMgr.MoodData.GetRandomMood(1);
                        if (aa != null)
                        {
                            return RandomDesc(aa.StoryDesc, aa.DisplayName);
                        }
                        else
                        {
                            failed = true;
                            return null;
                        }
                    }
                    // Unlike desc_weather, this shows only the display name, and the fallback is
                    // fixed text from TFMgr.Get rather than a weather definition.
                    case 17:
                    {
                        var aa = me.world.Weather.Weathers;
                        var desc = TFMgr.Get("晴天");

                        if (aa.Count == 0)
                        {
                            return "<font color=OBJCOLOR>" + desc + "</font>";
                        }

                        var wede = aa[UnityEngine.Random.Range(0, aa.Count)];
                        if (wede == null)
                        {
                            return "<font color=OBJCOLOR>" + desc + "</font>";
                        }

                        var ww = GameEventMgr.Instance.GeWeatherDef(wede.Name);
                        return "<font color=OBJCOLOR>" + ww.DisplayName + "</font>";
                    }
                    // Display name of a random good mood. No such mood fails the parse.
                    case 18:
                    {
                        var aa = me.PropertyMgr.MoodData.GetRandomMood(1);
                        if (aa != null)
                        {
                            return "<font color=OBJCOLOR>" + aa.DisplayName + "</font>";
                        }
                        else
                        {
                            failed = true;
                            return null;
                        }
                    }
                    case 19:
                    {
                        var aa = me.PropertyMgr.MoodData.GetRandomMood(2);
                        if (aa != null)
                        {
                            return "<font color=OBJCOLOR>" + aa.DisplayName + "</font>";
                        }
                        else
                        {
                            failed = true;
                            return null;
                        }
                    }
                    // An empty or null relation name fails the parse.
                    case 20:
                    {
                        var desc = me.PropertyMgr.RelationData.GetRandomRelationName();
                        if (string.IsNullOrEmpty(desc))
                        {
                            failed = true;
                            return null;
                        }

                        return "<font color=OBJCOLOR>" + desc + "</font>";
                    }
                    // Picks a random item carrying the given tag on me's map, here and in the next
                    // two cases. No match fails the parse.
                    case 21:
                    {
                        var ti1 = me.map.Things.RandomItemFromTag("_FaBao");
                        if (ti1 == null)
                        {
                            failed = true;
                            return null;
                        }

                        return "<font color=OBJCOLOR>" + ti1.GetName() + "</font>";
                    }
                    case 22:
                    {
                        var ti1 = me.map.Things.RandomItemFromTag("_LableDan");
                        if (ti1 == null)
                        {
                            failed = true;
                            return null;
                        }

                        return "<font color=OBJCOLOR>" + ti1.GetName() + "</font>";
                    }
                    case 23:
                    {
                        var f = me.map.Things.RandomItemFromTag("Food");
                        if (f == null)
                        {
                            failed = true;
                            return null;
                        }

                        return "<font color=OBJCOLOR>" + f.GetName() + "</font>";
                    }
                    // A missing terrain gives plain fallback text, with no color and no failure,
                    // unlike desc_place.
                    case 24:
                    {
                        var td = me.map.Terrain.GetTerrain(me.Key);
                        if (td == null)
                        {
                            return TFMgr.Get("空地");
                        }

                        return "<font color=OBJCOLOR>" + me.map.Terrain.GetTerrainName(me.Key, false) + "</font>";
                    }
                    // attr is a sex filter: 0 or none means any sex, 1 means the sex differs from
                    // me, and 2 means the same sex as me.
                    case 25:
                    {
                        sexFilter = 0;
                        if (!string.IsNullOrEmpty(attr))
                        {
                            sexFilter = int.Parse(attr);
                        }

                        // Tracing the lambda for a wise NPC other than me: with filter 1 and a
                        // different sex, the inner test is false, so it returns true. With filter
                        // 1 and the same sex, it returns false. With filter 2, it returns true
                        // only for the same sex. Any other value, such as 3, returns false for
                        // everyone, so the parse fails.
                        var npc = me.map.Things.RandomNpc(n =>
                        {
                            if (n != me && n.Race.RaceType == g_emNpcRaceType.Wisdom)
                            {
                                if (sexFilter != 0)
                                {
                                    if (sexFilter != 1 || n.Sex == me.Sex)
                                    {
                                        return sexFilter == 2 && n.Sex == me.Sex;
                                    }
                                }

                                return true;
                            }

                            return false;
                        });
                        if (npc == null)
                        {
                            failed = true;
                            return null;
                        }

                        // Storing the pick lets phename, phis and phe later in the same text refer
                        // to this NPC.
                        pother = npc;
                        return "<font color=OBJCOLOR>" + npc.GetName() + "</font>";
                    }
                    // Same filter as obj_npc, with the extra requirement that the NPC is a player
                    // thing. The pick is stored in pother in the same way.
                    case 26:
                    {
                        sexFilter = 0;
                        if (!string.IsNullOrEmpty(attr))
                        {
                            sexFilter = int.Parse(attr);
                        }

                        var npc = me.map.Things.RandomNpc(n =>
                        {
                            if (n != me && n.Race.RaceType == g_emNpcRaceType.Wisdom && n.IsPlayerThing)
                            {
                                if (sexFilter != 0)
                                {
                                    if (sexFilter != 1 || n.Sex == me.Sex)
                                    {
                                        return sexFilter == 2 && n.Sex == me.Sex;
                                    }
                                }

                                return true;
                            }

                            return false;
                        });
                        if (npc == null)
                        {
                            failed = true;
                            return null;
                        }

                        pother = npc;
                        return "<font color=OBJCOLOR>" + npc.GetName() + "</font>";
                    }
                    // A random equipped item. No equipment fails the parse.
                    case 27:
                    {
                        var equip = me.Equip.GetRandomEqupt();
                        if (equip == null)
                        {
                            failed = true;
                            return null;
                        }

                        return "<font color=OBJCOLOR>" + equip.GetName() + "</font>";
                    }
                    // The current practice method is shown inside 《》 title marks. None fails the
                    // parse.
                    case 28:
                    {
                        if (me.PropertyMgr.Practice.Gong == null)
                        {
                            failed = true;
                            return null;
                        }

                        return "<font color=OBJCOLOR>《" + me.PropertyMgr.Practice.Gong.DisplayName + "》</font>";
                    }
                    // A random learned esoterica id is looked up by id to get its display name.
                    case 29:
                    {
                        var esotericaId = me.PropertyMgr.Practice.GetRandomLearnedEsoterica();
                        if (string.IsNullOrEmpty(esotericaId))
                        {
                            failed = true;
                            return null;
                        }

                        var see = EsotericaMgr.Instance.GetEsoterica(esotericaId);
                        return "<font color=OBJCOLOR>《" + see.DisplayName + "》</font>";
                    }
                    // No current neck stage fails the parse.
                    case 30:
                    {
                        var gongStageNeck = me.PropertyMgr.Practice.CurNeck;
                        if (gongStageNeck != null)
                        {
                            return "<font color=OBJCOLOR>" + gongStageNeck.DisplayName + "</font>";
                        }
                        else
                        {
                            failed = true;
                            return null;
                        }
                    }
                    // Joins the body part name, a linking word from TFMgr.Get, and the damage name
                    // inside one colored element.
                    case 31:
                    {
                        var npcDamage = me.PropertyMgr.BodyData.GetRandomDamage();
                        if (npcDamage != null)
                        {
                            return "<font color=OBJCOLOR>"
                                   + npcDamage.Part.def.DisplayName + TFMgr.Get("上的")
                                   + npcDamage.def.DisplayName + "</font>";
                        }
                        else
                        {
                            failed = true;
                            return null;
                        }
                    }
                    // Name of a random existing secret. None fails the parse.
                    case 32:
                    {
                        var see = MapStoryMgr.Instance.GetRandomSecretExist();
                        if (see != null)
                        {
                            return "<font color=OBJCOLOR>" + see.Name + "</font>";
                        }
                        else
                        {
                            failed = true;
                            return null;
                        }
                    }
                    // Argument 1 is used for the unlocked-place tag and 2 for the locked-place
                    // tag. An empty path means no place was found.
                    case 33:
                    {
                        var path = PlacesMgr.Instance.RandomPlaceUnOrLock(1);
                        if (string.IsNullOrEmpty(path))
                        {
                            failed = true;
                            return null;
                        }

                        var pd = PlacesMgr.Instance.GetPlaceDef(path);
                        return "<font color=OBJCOLOR>" + pd.DisplayName + "</font>";
                    }
                    case 34:
                    {
                        var path = PlacesMgr.Instance.RandomPlaceUnOrLock(2);
                        if (string.IsNullOrEmpty(path))
                        {
                            failed = true;
                            return null;
                        }

                        var pd = PlacesMgr.Instance.GetPlaceDef(path);
                        return "<font color=OBJCOLOR>" + pd.DisplayName + "</font>";
                    }
                    // Argument 1 is used for the good-school tag and 2 for the bad-school tag. A
                    // result of zero or below means no school was found and fails the parse.
                    case 35:
                    {
                        var school = SchoolMgr.Instance.RandomSchoolRelationExist(1);
                        if (school <= 0)
                        {
                            failed = true;
                            return null;
                        }

                        return "<font color=OBJCOLOR>" + SchoolGlobleMgr.Instance.GetSchoolData(school).Name +
                               "</font>";
                    }
                    case 36:
                    {
                        var school = SchoolMgr.Instance.RandomSchoolRelationExist(2);
                        if (school <= 0)
                        {
                            failed = true;
                            return null;
                        }

                        return "<font color=OBJCOLOR>" + SchoolGlobleMgr.Instance.GetSchoolData(school).Name +
                               "</font>";
                    }
                    // attr is passed as the key to look up. An empty result fails the parse.
                    case 37:
                    {
                        var otherName = NpcStoryDefine.GetNpcStoryOther(attr);
                        if (string.IsNullOrEmpty(otherName))
                        {
                            failed = true;
                            return null;
                        }

                        return "<font color=OBJCOLOR>" + otherName + "</font>";
                    }
                    // Gathers the things on the cells around me's cell (the call uses radius 6),
                    // skips the CMD, Null and Space types, and names one of the gathered things at
                    // random. Finding none fails the parse.
                    case 38:
                    {
                        var nearThings = new List<Thing>();
                        GridMgr.Inst.DoAroundKey(me.Key, 6, (index, node) =>
                        {
                            var thingsAtGrid = me.map.Things.GetThingsAtGrid(node);
                            if (thingsAtGrid != null)
                            {
                                foreach (var thing in thingsAtGrid)
                                {
                                    if (thing.ThingType == g_emThingType.CMD ||
                                        thing.ThingType == g_emThingType.Null || thing.ThingType == g_emThingType.Space)
                                    {
                                        continue;
                                    }

                                    nearThings.Add(thing);
                                }
                            }

                            // The callback returns true for every cell.
                            return true;
                        });
        
                        if (nearThings.Count == 0)
                        {
                            failed = true;
                            return null;
                        }

                        return "<font color=OBJCOLOR>" + nearThings[UnityEngine.Random.Range(0, nearThings.Count)].GetName() +
                               "</font>";
                    }
                    // Maps the key of the current toil of me's current job to a description. A
                    // missing job, toil or description fails the parse. The text is returned
                    // without a font tag.
                    case 39:
                    {
                        var curJob = me.JobEngine.CurJob;
                        if (curJob != null)
                        {
                            var af = curJob.GetCurToil();
                            if (af != null)
                            {
                                var name = NpcStoryDefine.GetDescAction(af.GetToilKey());
                                if (string.IsNullOrEmpty(name) == false)
                                {
                                    return name;
                                }
                            }
                        }

                        failed = true;
                        return null;
                    }
                    // Same lookup chain as desc_action, but through the obj mapping, and the name
                    // is wrapped in a colored element.
                    case 40:
                    {
                        var curJob = me.JobEngine.CurJob;
                        if (curJob != null)
                        {
                            var af = curJob.GetCurToil();
                            if (af != null)
                            {
                                var name = NpcStoryDefine.GetObjAction(af.GetToilKey());
                                if (string.IsNullOrEmpty(name) == false)
                                {
                                    return "<font color=OBJCOLOR>" + name + "</font>";
                                }
                            }
                        }

                        failed = true;
                        return null;
                    }
                }
            }
            // Reached only for a registered tag that has no tagCaseNumbers entry or no case.
            GException.G_Assert(false, tagName);
            failed = true;
            return null;
        }
        catch (Exception e)
        {
            KLog.Err(e.ToString());
            failed = true;
            return null;
        }
    }

    /// <summary>
    /// Returns defult when txt is null or empty. Otherwise it picks one comma-separated piece at
    /// random; for example, "rain,storm" gives either piece. defult is only used when txt is empty,
    /// and it is null when the caller passes none.
    /// </summary>
    private string RandomDesc(string txt, string defult = null)
    {
        if (string.IsNullOrEmpty(txt))
        {
            return defult;
        }

        var aa = txt.Split(',');
        return aa[UnityEngine.Random.Range(0, aa.Length)];
    }
}

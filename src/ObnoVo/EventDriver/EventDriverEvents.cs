/*
 * Defines event behaviours. Each EventBase subclass reads its inputs from a GameEventMgr.EventData
 * record (sParam1/sParam2 strings, fParam1/fParam2 numbers) and acts on the world in Enter,
 * returning whether the event took effect. Check defaults to true and lets a subclass refuse
 * before Enter; only the weather and secret events override it with an actual condition. The
 * optional save record supplies a stored param1 to attacks and visitors, and is read as 0 when
 * null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ObnoVo.EventDriver
{
    //事件基类
    public abstract class EventBase
    {
        /// <summary>
        /// Returns false when the event could not be carried out, for example when no enemy was
        /// placed or no item was rolled.
        /// </summary>
        public abstract bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save);

        public virtual bool Check(GameEventMgr.EventData data)
        {
            return true;
        }
    }

    //测试事件
    public class EventTest : EventBase
    {
        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            KLog.Dbg("EventTest Enter:" + data.fParam1 + "," + data.sParam1);
            return true;
        }
    }

    //触发XML
    public class EventMsg : EventBase
    {
        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            Wnd_Message.Show(string.Format("{0}\n{1}", data.Name, data.Desc), 1, null, false, TFMgr.Get(@"信鸽信息"));
            return true;
        }
    }

    //天气
    public class EventWeather : EventBase
    {
        public override bool Check(GameEventMgr.EventData data)
        {
            // sParam1 names the weather that is both checked and begun.
            return World.Instance.Weather.CheckWeatherHappen(data.sParam1);
        }

        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            return World.Instance.Weather.BeginWeather(data.sParam1, false);
        }
    }

    //攻击
    public class EventAttack: EventBase
    {
        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            // The base level is looked up from the school score and offset by fParam1 truncated to
            // int; for example, a mapped 3 with fParam1 2.9 gives 5.
            int level = (int)GameDefine.GetValueByMap(GameDefine.SchoolScore2EnemeyLevel, SchoolMgr.Instance.Score) + (int)data.fParam1;
            if (!SchoolMgr.Instance.Created)
            {
                //宗门还没建立，把敌人等级限制到1
                level = Mathf.Min(1, level);
            }

            // sParam2 picks what spawns, defaulting to "Human". sParam1 must name a
            // g_emNpcRichLable member or Enum.Parse throws, and an fParam2 of zero or less is
            // replaced by 100.
            bool ret = World.Instance.map.AddEnemyAtSide(string.IsNullOrEmpty(data.sParam2) ? "Human" : data.sParam2, (g_emThingDir)World.RandomRange(1, (int)g_emThingDir.Max),
                level, (g_emNpcRichLable)System.Enum.Parse(typeof(g_emNpcRichLable), data.sParam1), 60, data.fParam2 <= 0 ? 100:data.fParam2, 0, save == null ? 0 : save.param1);
            // The battle music and help hint follow only a successful spawn.
            if (ret)
            {
                GameWatch.Instance.PlayBGM("bgmF");
                UILogicMgr.Instance.ShowMiniHelp(27);
            }
            return ret;
        }
    }

    //加入
    public class EventJoin : EventBase
    {
        public override bool Check(GameEventMgr.EventData data)
        {
            return true;
        }

        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            int rnd = World.RandomRange(1, 20);
            // fParam1 is raised to at least 1, and the random value drawn above is passed along
            // with the event ID.
            World.Instance.map.AddJoiner("Human", Mathf.Max(1, (int)data.fParam1), rnd, data.ID, null);
            return true;
        }
    }

    //神兽
    public class EventMonster : EventBase
    {
        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            var arrS = data.sParam1;
            var level = data.fParam1;
            // The sParam1 string and the untruncated float level go straight to AddGodAnimal.
            return World.Instance.map.AddGodAnimal(arrS, level);
        }
    }

    //随机物品
    public class EventItemDrop : EventBase
    {
        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            ItemThing item = null;
            // With sParam2 empty, sParam1 must be a g_emItemLable name, and fParam1, fParam2 and a
            // random 0..1 value feed the roll. Otherwise sParam2 is a '|' list of item names and
            // one is picked, e.g. one of three for "A|B|C".
            if (string.IsNullOrEmpty(data.sParam2))
                item = ItemRandomMachine.RandomItem((g_emItemLable)System.Enum.Parse(typeof(g_emItemLable), data.sParam1),
                                                    (int)data.fParam1, (int)data.fParam2, World.RandomRange(0f, 1f));
            else
            {
                var names = data.sParam2.Split('|');
                var name = names[World.RandomRange(0, names.Length)];
                item = ItemRandomMachine.RandomItem(name, null);
            }
            // A failed roll returns false with no drop and no message.
            if (item == null)
                return false;
            // The item lands on a randomly chosen grid index.
            World.Instance.map.DropItem(item, World.RandomRange(1, GridMgr.Inst.GridCount), false);
            // The message goes through whichever messaging system is enabled.
            if (MessageMgr.UseOldMessage)
            {
                MsgMgr.Instance.AddMsg(45, item);
            }
            else
            {
                MessageMgr.Instance.AddMessage(13, new List<Thing>() { item });
            }
            return true;
        }
    }

    //角色心情或修正
    public class EventNpc : EventBase
    {
        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            // Without a mood or modifier name in sParam1 nothing is applied and the event reports
            // failure.
            if (string.IsNullOrEmpty(data.sParam1))
                return false;
            List<Npc> npcs = null;
            // An fParam2 of exactly 1 targets all active npcs; any other value targets only the
            // player's npcs.
            if (data.fParam2 == 1)
                npcs = World.Instance.map.Things.GetActiveNpcs();
            else
                npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
            foreach (var npc in npcs)
            {
                // fParam1 0 adds a mood, tagged with the event name, and 1 adds a modifier; any
                // other value changes nothing but still returns true.
                if (data.fParam1 == 0)
                    npc.AddMood(data.sParam1, data.Name);
                else if (data.fParam1 == 1)
                    npc.AddModifier(data.sParam1, 1f, false, 1);
            }
            return true;
        }
    }

    //访客
    public class EventVisitor : EventBase
    {
        public override bool Check(GameEventMgr.EventData data)
        {
            return true;
        }

        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            int num = (int)data.fParam1;
            // When fParam1 is 11, the lower bound of the random value rises from 3 to 5.
            World.Instance.map.AddWalker("Human", 1, null, num, data.ID, data.sParam2, World.RandomRange(num == 11 ? 5 : 3, 10), save == null ? 0 : save.param1);
            return true;
        }
    }

    //路人
    public class EventWalker : EventBase
    {
        public override bool Check(GameEventMgr.EventData data)
        {
            return true;
        }

        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            int num = 1;
            // The count defaults to 1; a positive fParam2 overrides it after truncation, so 2.7
            // gives 2.
            if (data.fParam2 > 0)
                num = (int)data.fParam2;
            World.Instance.map.AddWalker("Human", Mathf.Max(1,(int)data.fParam1), data.sParam1, num, data.ID, data.sParam2, 0, 0);
            return true;
        }
    }

    //秘境
    public class EventSecret : EventBase
    {
        public override bool Check(GameEventMgr.EventData data)
        {
            // Requiring sParam1 here keeps Enter from splitting an empty or null list.
            return !string.IsNullOrEmpty(data.sParam1);
        }

        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            // sParam1 is a '|' list of integer ids, and every picked entry must parse. A picked id
            // of 0 makes Enter fail without adding a secret.
            var aStr = data.sParam1.Split('|');
            int id = int.Parse(aStr[World.RandomRange(0, aStr.Length)]);
            if (id == 0)
                return false;
            MapStoryMgr.Instance.AddSecret(id);
            return true;
        }
    }

    //加权
    public class EventWeight : EventBase
    {
        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            List<int> eventIds = new List<int>();
            // Every entry must parse as an int; the ids and both float params are handed to
            // SetWeightModifier.
            var aStr = data.sParam1.Split('|');
            foreach (var s in aStr)
            {
                eventIds.Add(int.Parse(s));
            }
            GameEventMgr.Instance.SetWeightModifier(eventIds, data.fParam1, data.fParam2);
            return true;
        }
    }

    //强者来袭
    public class EventAnimalAttack : EventBase
    {
        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            // sParam1 names what spawns, the level and rich label are fixed, and fParam1 and
            // fParam2 bound the random value passed last but one.
            bool ret = World.Instance.map.AddEnemyAtSide(data.sParam1, (g_emThingDir)World.RandomRange(1, (int)g_emThingDir.Max), 
                0, g_emNpcRichLable.Normal, 60, 300, World.RandomRange((int)data.fParam1,(int)data.fParam2+1), 0);
            return ret;
        }
    }

    //随机波次灵化植物
    public class EventLingUpWave : EventBase
    {
        public override bool Enter(GameEventMgr.EventData data, GameEventMgr.EventSaveData save)
        {
            var plants = ThingMgr.Instance.GetThingList(g_emThingType.Plant);
            var en = plants.GetEnumerator();
            // The enumerator is advanced a random number of steps so the scan starts at a random
            // plant.
            int skip = World.RandomRange(1, plants.Count + 1);
            for (int i = 0; i < skip; i++)
            {
                en.MoveNext();
            }
            // As the branches below use them, LowPlantMax is the budget for HighPlant kinds and
            // HighPlantMax the budget for LowPlant kinds.
            int LowPlantMax = World.RandomRange(5, 16);
            int HighPlantMax = World.RandomRange(10, 31);
            // The loop runs Count steps and wraps at the end, so each plant is visited once; with
            // 5 plants and skip 3 the order is 3, 4, 5, 1, 2.
            for (int i = 0; i < plants.Count; i++)
            {
                var plant = en.Current as PlantThing;
                if (plant != null&&plant.AtG && !plant.IsHide && plant.PlantState < g_emPlantState.Dead)
                {
                    //仅限未死亡的
                    if (!plant.GlowPlant && !string.IsNullOrEmpty(plant.def.Plant.GlowTexPath))
                    {
                        //是发光植物，且还没发光(要求需有发光贴图)
                        if (plant.def.Plant.Kind == g_emPlantKind.HighPlant && LowPlantMax > 0)
                        {
                            //是高大植物
                            if (World.RandomRate(0.1f))
                            {
                                //是大植物，且系统就给投掷到了，增加随机感
                                LowPlantMax--;
                                // GlowPlant is set even when no View exists, so the flag holds
                                // without a visual.
                                plant.GlowPlant = true;
                                if (plant.View != null)
                                {
                                    plant.View.ShowGlow();
                                }
                            }
                        }
                        if (plant.def.Plant.Kind == g_emPlantKind.LowPlant && HighPlantMax > 0)
                        {
                            //是小植物，且可以继续投掷
                            if (World.RandomRate(0.1f))
                            {
                                //是小植物，且系统就给投掷到了，增加随机感
                                HighPlantMax--;
                                plant.GlowPlant = true;
                                if (plant.View != null)
                                {
                                    plant.View.ShowGlow();
                                }
                            }
                        }
                        // Scanning stops early once both budgets are spent.
                        if (LowPlantMax <= 0 && HighPlantMax <= 0)
                            break;
                    }
                }
                // Reaching the end restarts from the first plant to complete the wrap-around.
                if (!en.MoveNext())
                {
                    en = plants.GetEnumerator();
                    en.MoveNext();
                }
            }
            return true;
        }
    }
}

/*
 * Produces short, randomized Chinese flavor text for NPC story lines: a phrase for the current
 * in-game hour, a random topic or feeling word, and either a fixed label or a random sentence for
 * an activity id. All text sits in three static tables filled once by the static constructor, with
 * every literal first passed through TFMgr.Get. The four public lookups only read those tables and
 * choose entries with UnityEngine.Random.Range, so callers need no particular order of calls. The
 * two activity lookups share one layout rule: slot 0 of each list is the label and later slots are
 * sentences, with the "toil" list as the fallback for unknown ids.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
namespace ObnoVo
{
	/// <summary>
	/// Holds no state besides the three tables. Nothing here resets or refills them after type
	/// initialization, so repeated calls only vary through the random picks.
	/// </summary>
	public static class NpcStoryDefine
	{
        /// <summary>
        /// Exactly 24 entries, one per whole hour 0..23, and GetTimeDesc uses the hour as a direct
        /// index. Each entry is one string of alternatives joined by ASCII commas. Most two-hour
        /// periods appear twice in a row, so both hours of a period draw from the same pool. The 子
        /// entry sits at both index 0 and index 23 because that period wraps around midnight.
        /// Inserting or removing a row shifts every later hour.
        /// </summary>
        private static readonly List<string> TIME_DESC;
        /// <summary>
        /// Word pools keyed by category name, "obj" for topics and "feeling" for moods, read only
        /// by GetNpcStoryOther. Unlike ToilDesc, these lists have no label slot: every element is a
        /// possible answer.
        /// </summary>
        private static readonly Dictionary<string, List<string>> NpcStoryOther;
        /// <summary>
        /// Activity text keyed by activity id. Both activity lookups rely on one layout: index 0 is
        /// the short label that GetObjAction returns, and indices 1 and up are the sentences
        /// GetDescAction picks from, so every list needs at least two elements. The "toil" entry
        /// doubles as the fallback for unknown ids, so it must stay in the table.
        /// </summary>
        private static readonly Dictionary<string, List<string>> ToilDesc;

        /// <summary>
        /// Runs once, before the first access to any member, and that is when every TFMgr.Get call
        /// below happens. The returned strings are stored at that moment, so later changes in what
        /// TFMgr.Get returns are not seen here. If anything in this constructor throws, for example
        /// a repeated key in a dictionary initializer (Add rejects duplicates), the type fails to
        /// initialize. Every later call into NpcStoryDefine then throws
        /// TypeInitializationException.
        /// </summary>
        static NpcStoryDefine()
        {
            // The ASCII commas inside each literal are the separators that GetTimeDesc splits on
            // after translation, so a translated string must keep them for the alternatives to
            // stay apart. Without any comma, the whole entry comes back as one phrase. Row order
            // matters: the position in this list is the hour.
            TIME_DESC = new List<string>
            {
                TFMgr.Get("子时,子夜时分,三更时分,夜半时分,夜深之时,万籁俱静"),
                TFMgr.Get("丑时,鸡鸣时分,四更时分,星垂夜阔,西月微斜"),
                TFMgr.Get("丑时,鸡鸣时分,四更时分,星垂夜阔,西月微斜"),
                TFMgr.Get("寅时,黎明时分,平旦之时,五更时分,月沉西落,东方渐白"),
                TFMgr.Get("寅时,黎明时分,平旦之时,五更时分,月沉西落,东方渐白"),
                TFMgr.Get("卯时,日出时分,破晓时分,日始时分,清晨初雾,晨光初露"),
                TFMgr.Get("卯时,日出时分,破晓时分,日始时分,清晨初雾,晨光初露"),
                TFMgr.Get("辰时,早食之刻,日初之时,生气苏始"),
                TFMgr.Get("辰时,早食之刻,日初之时,生气苏始"),
                TFMgr.Get("巳时,日禺之时,隅中时分"),
                TFMgr.Get("巳时,日禺之时,隅中时分"),
                TFMgr.Get("午时,日中之时,正午之时,响午时分"),
                TFMgr.Get("午时,日中之时,正午之时,响午时分"),
                TFMgr.Get("未时,日央之刻,日昳时分,日斜心慵"),
                TFMgr.Get("未时,日央之刻,日昳时分,日斜心慵"),
                TFMgr.Get("申时,夕食之刻,日闲之时,响午之后"),
                TFMgr.Get("申时,夕食之刻,日闲之时,响午之后"),
                TFMgr.Get("酉时,日落时分,日沉之刻,傍晚时分,暮色怅晚,鸟倦云舒"),
                TFMgr.Get("酉时,日落时分,日沉之刻,傍晚时分,暮色怅晚,鸟倦云舒"),
                TFMgr.Get("戌时,黄昏时分,日夕之刻,日暮时分,起更之时,华灯初上"),
                TFMgr.Get("戌时,黄昏时分,日夕之刻,日暮时分,起更之时,华灯初上"),
                TFMgr.Get("亥时,人定之时,二更时分,夜深人静,月上柳梢,夜幕深沉"),
                TFMgr.Get("亥时,人定之时,二更时分,夜深人静,月上柳梢,夜幕深沉"),
                TFMgr.Get("子时,子夜时分,三更时分,夜半时分,夜深之时,万籁俱静"),
            };

            // The "obj" pool holds 24 topic words and "feeling" holds 2. GetNpcStoryOther picks
            // uniformly, so a given topic comes up with probability 1/24 and a given feeling with
            // probability 1/2.
            NpcStoryOther = new Dictionary<string, List<string>>
            {
                { "obj", new List<string>
                    {
                        TFMgr.Get("食物"), TFMgr.Get("男人"), TFMgr.Get("女人"), TFMgr.Get("修炼"),
                        TFMgr.Get("过往"), TFMgr.Get("美景"), TFMgr.Get("动物"), TFMgr.Get("功法"),
                        TFMgr.Get("战斗"), TFMgr.Get("气感"), TFMgr.Get("厨艺"), TFMgr.Get("农事"),
                        TFMgr.Get("玄学"), TFMgr.Get("邪教"), TFMgr.Get("正派"), TFMgr.Get("秘密"),
                        TFMgr.Get("天气"), TFMgr.Get("门派"), TFMgr.Get("阵法"), TFMgr.Get("昨天"),
                        TFMgr.Get("爱好"), TFMgr.Get("猫"), TFMgr.Get("狗"), TFMgr.Get("早饭"),
                    }
                },
                { "feeling", new List<string>
                    {
                        TFMgr.Get("舒服"), TFMgr.Get("开心"),
                    }
                },
            };

            // Keys use the default case-sensitive, ordinal string comparer, so ids must match
            // exactly as written here, for example "practiceskill1" and not "PracticeSkill1". A
            // mismatch does not fail: it silently yields "toil" text. The "absorbgong" and "sleep"
            // lists hold only a label plus string.Empty, so GetDescAction returns string.Empty for
            // those two ids.
            ToilDesc = new Dictionary<string, List<string>>
            {
                { "toil", new List<string>
                    {
                        TFMgr.Get("工作"),
                        TFMgr.Get("在工作之时，正感觉有点无聊"),
                        TFMgr.Get("在工作之时，突然心有所感"),
                        TFMgr.Get("在工作间余，刚小憩片刻"),
                        TFMgr.Get("在工作之时，突觉莫名伤心"),
                        TFMgr.Get("在工作之时，正累的气喘吁吁"),
                        TFMgr.Get("在工作时，突然走神"),
                        TFMgr.Get("在工作时略有所得，正喜上眉梢"),
                        TFMgr.Get("工作不顺，觉得有点灰心"),
                        TFMgr.Get("正专心工作"),
                        TFMgr.Get("无心工作，正想偷懒"),
                        TFMgr.Get("刚在工作时走了走神"),
                        TFMgr.Get("工作时仿佛犯冲，正感觉有点生气"),
                        TFMgr.Get("正在乐呵呵的工作中"),
                    }
                },
                { "absorbgong", new List<string>
                    {
                        TFMgr.Get("施展神通"),
                        string.Empty,
                    }
                },
                { "basepractice", new List<string>
                    {
                        TFMgr.Get("练功"),
                        TFMgr.Get("意兴阑珊的准备开始今天的筑基功课"),
                        TFMgr.Get("热身结束，刚准备开始筑基"),
                        TFMgr.Get("在筑基之时，正感觉有点无聊"),
                        TFMgr.Get("在筑基之时，突然心有所感"),
                        TFMgr.Get("在筑基间余，刚小憩片刻"),
                        TFMgr.Get("在筑基之时，突觉莫名伤心"),
                        TFMgr.Get("在筑基时突然走神"),
                        TFMgr.Get("在筑基时略有所得，喜上眉梢"),
                        TFMgr.Get("筑基不顺，觉得有点灰心"),
                        TFMgr.Get("正专心筑基"),
                        TFMgr.Get("无心筑基，正想偷懒"),
                        TFMgr.Get("筑基时处处受挫，正感觉有点生气"),
                        TFMgr.Get("正懒懒散散的筑基中"),
                        TFMgr.Get("觉得筑基艰难，正有点灰心"),
                        TFMgr.Get("正在为筑基困扰"),
                        TFMgr.Get("筑基时走岔了气，正准备休息一下"),
                        TFMgr.Get("正在筑基"),
                        TFMgr.Get("练功筑基许久，正累的气喘吁吁"),
                        TFMgr.Get("结束今天的筑基功课，刚准备擦擦汗"),
                        TFMgr.Get("刚结束今天的筑基功课"),
                        TFMgr.Get("刚完成筑基，正觉得有点意犹未尽"),
                    }
                },
                { "brokenneck", new List<string>
                    {
                        TFMgr.Get("突破"),
                        TFMgr.Get("准备突破瓶颈"),
                        TFMgr.Get("突破瓶颈前，正觉得有点心神不宁"),
                        TFMgr.Get("信心满满，正准备突破瓶颈"),
                        TFMgr.Get("突破结束，正感慨大道难测"),
                    }
                },
                { "practice", new List<string>
                    {
                        TFMgr.Get("打坐修行"),
                        TFMgr.Get("刚准备开始修行"),
                        TFMgr.Get("平心静气，准备修行"),
                        TFMgr.Get("打坐修行许久，正准备休息一下"),
                        TFMgr.Get("此次修行大有所获，正感欣喜"),
                        TFMgr.Get("修行时总觉得心神不宁，正打算缓缓"),
                        TFMgr.Get("修炼时无法静心，刚走了会神"),
                        TFMgr.Get("在修行之时，正感觉杂念丛生"),
                        TFMgr.Get("被突然的悲伤打断了修行"),
                        TFMgr.Get("在修行时略有所得，正略感欣喜"),
                        TFMgr.Get("修行不顺，觉得有点灰心"),
                        TFMgr.Get("正专心修行"),
                        TFMgr.Get("无心修行，正想偷懒"),
                        TFMgr.Get("刚在修行时走了走神"),
                        TFMgr.Get("修行时杂念频起，正感觉有点生气"),
                        TFMgr.Get("刚完成今天的修行"),
                        TFMgr.Get("今天的修行结束，正感觉神完气足"),
                    }
                },
                { "practiceskill1", new List<string>
                    {
                        TFMgr.Get("练习术法"),
                        TFMgr.Get("闲来无事，准备练习秘法"),
                        TFMgr.Get("准备好仪轨符具，准备练习秘法"),
                        TFMgr.Get("掐不准咒诀，正在恼火"),
                        TFMgr.Get("练习秘法时，正乐在其中"),
                        TFMgr.Get("在练习秘法之时，正觉得心烦意乱"),
                        TFMgr.Get("在练习秘法间余，刚小憩片刻"),
                        TFMgr.Get("在练习秘法时，突然走神"),
                        TFMgr.Get("在练习秘法时略有所得，刚准备收工"),
                        TFMgr.Get("练习秘法不顺，觉得有点灰心"),
                        TFMgr.Get("正专心练习秘法"),
                        TFMgr.Get("无心练习秘法，正想偷懒"),
                        TFMgr.Get("练习秘法完毕，正感觉十分疲惫"),
                    }
                },
                { "practiceskill2", new List<string>
                    {
                        TFMgr.Get("练习护体"),
                        TFMgr.Get("整理好心情，准备开始练习护体"),
                        TFMgr.Get("想到又要练习护体，正觉得忧郁"),
                        TFMgr.Get("在练习护体之时，正觉得十分痛苦"),
                        TFMgr.Get("正咬牙坚持练习护体"),
                        TFMgr.Get("在练习护体间余，刚小憩片刻"),
                        TFMgr.Get("在练习护体之时，正觉得生无可恋"),
                        TFMgr.Get("在练习护体时突然走神"),
                        TFMgr.Get("终于完成了此次护体练习，喜上眉梢"),
                        TFMgr.Get("正专心练习护体"),
                        TFMgr.Get("无心练习护体，正想偷懒"),
                        TFMgr.Get("正懒懒散散的练习护体中"),
                        TFMgr.Get("觉得练习护体好难，正有点灰心"),
                        TFMgr.Get("正在为要不要练习护体而困扰"),
                        TFMgr.Get("练习护体时走岔了气，正准备休息一下"),
                        TFMgr.Get("正在练习护体"),
                        TFMgr.Get("练习护体许久，正累的气喘吁吁"),
                        TFMgr.Get("结束今天的练习护体功课，正疼的直咧嘴"),
                        TFMgr.Get("刚结束今天的练习护体功课"),
                        TFMgr.Get("刚练完护体，正觉得有点意犹未尽"),
                    }
                },
                { "practiceskill3", new List<string>
                    {
                        TFMgr.Get("练习御物"),
                        TFMgr.Get("凝神聚气，准备开始御剑练习"),
                        TFMgr.Get("准备开始练习御剑术"),
                        TFMgr.Get("在练习御剑之时，正因法宝太快而苦恼"),
                        TFMgr.Get("正沉醉在御剑练习中"),
                        TFMgr.Get("在练习御剑间余，刚小憩片刻"),
                        TFMgr.Get("在练习御剑时突然走神"),
                        TFMgr.Get("无心练习御剑术，正想偷懒"),
                        TFMgr.Get("正心不在焉的练习御剑中"),
                        TFMgr.Get("觉得自己不是练剑的料，正有点灰心"),
                        TFMgr.Get("正在犹豫要不要练剑"),
                        TFMgr.Get("练习御剑术时走岔了气，正调整内息"),
                        TFMgr.Get("正在练习御剑术"),
                        TFMgr.Get("练习御剑完毕，正觉得畅快淋漓"),
                        TFMgr.Get("结束今天的御剑功课，正准备收工"),
                        TFMgr.Get("刚结束今天的御剑功课"),
                    }
                },
                { "refining", new List<string>
                    {
                        TFMgr.Get("炼宝"),
                        TFMgr.Get("焚香祈愿，准备开始炼制法宝"),
                        TFMgr.Get("心事重重的准备开始炼制法宝"),
                        TFMgr.Get("炼制法宝结束，正感叹炼器之道博大精深"),
                    }
                },
                { "build", new List<string>
                    {
                        TFMgr.Get("建造"),
                        TFMgr.Get("在建筑工作之时，正感觉有点无聊"),
                        TFMgr.Get("在建筑工作之时，突然被思念袭击"),
                        TFMgr.Get("在建筑工作间余，刚小憩片刻"),
                        TFMgr.Get("在建筑工作之时，正在胡思乱想"),
                        TFMgr.Get("在建筑工作时，正累的气喘吁吁"),
                        TFMgr.Get("在建筑工作时，正忍不住神游天外"),
                        TFMgr.Get("在建筑工作时，正快乐的哼着小调"),
                        TFMgr.Get("建筑工作不顺，觉得有点消沉"),
                        TFMgr.Get("正专心建筑工作"),
                        TFMgr.Get("无心建筑工作，正想偷懒"),
                        TFMgr.Get("建筑工作时连续失误，差点弄伤自己，正感觉有点生气"),
                        TFMgr.Get("正在乐呵呵的建筑工作中"),
                        TFMgr.Get("刚完成一个建筑，准备休息一下"),
                        TFMgr.Get("刚完成建筑工作，准备洗洗手收工"),
                        TFMgr.Get("正在准备工具，去执行建筑工作"),
                    }
                },
                { "cutoff", new List<string>
                    {
                        TFMgr.Get("移除"),
                        TFMgr.Get("在移除工作之时，正感觉有点无聊"),
                        TFMgr.Get("在移除工作之时，突然心烦意乱"),
                        TFMgr.Get("在移除工作间余，刚小憩片刻"),
                        TFMgr.Get("在移除工作之时，正在胡思乱想"),
                        TFMgr.Get("在移除工作时，正累的气喘吁吁"),
                        TFMgr.Get("在移除工作时，正忍不住神游天外"),
                        TFMgr.Get("在移除工作时，正快乐的哼着小调"),
                        TFMgr.Get("移除工作不顺，觉得有点消沉"),
                        TFMgr.Get("正专心移除工作"),
                        TFMgr.Get("无心移除工作，正想偷懒"),
                        TFMgr.Get("正在乐呵呵的移除工作中"),
                    }
                },
                { "dismantle", new List<string>
                    {
                        TFMgr.Get("拆除"),
                        TFMgr.Get("在拆迁建筑之时，正觉得很爽快"),
                        TFMgr.Get("在拆迁建筑之时，突然想起了故乡"),
                        TFMgr.Get("在拆迁建筑间余，刚小憩片刻"),
                        TFMgr.Get("在拆迁建筑之时，正在胡思乱想"),
                        TFMgr.Get("在拆迁建筑时，正累的气喘吁吁"),
                        TFMgr.Get("在拆迁建筑时，正忍不住神游天外"),
                        TFMgr.Get("在拆迁建筑时，正快乐的哼着小调"),
                        TFMgr.Get("拆迁建筑不顺，觉得有点消沉"),
                        TFMgr.Get("正专心拆迁建筑"),
                        TFMgr.Get("无心拆迁建筑，正想偷懒"),
                        TFMgr.Get("拆迁建筑时连续失误，差点弄伤自己，正感觉有点生气"),
                        TFMgr.Get("正在乐呵呵的拆迁建筑中"),
                        TFMgr.Get("刚拆完成一个建筑，正觉得有点可惜"),
                        TFMgr.Get("正在准备工具，去执行拆迁工作"),
                    }
                },
                { "eat", new List<string>
                    {
                        TFMgr.Get("进食"),
                        TFMgr.Get("正觉得很饿，准备吃点东西"),
                        TFMgr.Get("正大口朵颐"),
                        TFMgr.Get("吃东西中噎了自己一下，正慌忙的喝水"),
                        TFMgr.Get("正一脸不痛快的吃饭"),
                        TFMgr.Get("快乐的享受着进食的乐趣"),
                        TFMgr.Get("吃东西呛了自己一口，正大声咳嗽"),
                        TFMgr.Get("吃东西时好像在思考什么，一脸凝重"),
                        TFMgr.Get("刚刚吃饱喝足，正满意的拍肚子"),
                    }
                },
                { "drink", new List<string>
                    {
                        TFMgr.Get("畅饮"),
                        TFMgr.Get("正觉得很渴，准备喝点东西"),
                        TFMgr.Get("正大痛饮"),
                        TFMgr.Get("喝东西时呛了自己一下，正不住咳嗽"),
                        TFMgr.Get("正一脸不痛快的喝着什么"),
                        TFMgr.Get("喝东西时好像在思考什么，一脸凝重"),
                        TFMgr.Get("刚刚吃饱喝足，正满意的拍肚子"),
                    }
                },
                { "feed", new List<string>
                    {
                        TFMgr.Get("照顾"),
                        TFMgr.Get("正在专心的照顾他人"),
                        TFMgr.Get("照顾别人，正觉得有点无聊"),
                        TFMgr.Get("在照顾别人之时，正感觉有点无聊"),
                        TFMgr.Get("在照顾别人之时，突然心烦意乱"),
                        TFMgr.Get("在照顾别人的间余，刚小憩片刻"),
                        TFMgr.Get("在照顾别人之时，正在胡思乱想"),
                        TFMgr.Get("在照顾别人时，正快乐的哼着小调"),
                        TFMgr.Get("不太想照顾这个人，正准备偷懒"),
                        TFMgr.Get("正在享受照顾别人的幸福中"),
                    }
                },
                { "fixbuilding", new List<string>
                    {
                        TFMgr.Get("修理"),
                        TFMgr.Get("在修理建筑之时，正感觉有点无聊"),
                        TFMgr.Get("在修理建筑间余，刚小憩片刻"),
                        TFMgr.Get("在修理建筑之时，正在胡思乱想"),
                        TFMgr.Get("在修理建筑时，正累的气喘吁吁"),
                        TFMgr.Get("在修理建筑时，正忍不住神游天外"),
                        TFMgr.Get("在修理建筑时，正快乐的哼着小调"),
                        TFMgr.Get("修理建筑不顺，觉得有点消沉"),
                        TFMgr.Get("正专心修理建筑"),
                        TFMgr.Get("无心修理建筑，正想偷懒"),
                        TFMgr.Get("修理建筑时连续失误，差点弄伤自己，正感觉有点生气"),
                        TFMgr.Get("正在乐呵呵的修理建筑中"),
                        TFMgr.Get("刚完成一个建筑，准备休息一下"),
                        TFMgr.Get("刚完成修理建筑，准备洗洗手收工"),
                        TFMgr.Get("正在准备工具，去执行修理建筑"),
                    }
                },
                { "getfun", new List<string>
                    {
                        TFMgr.Get("娱乐"),
                        TFMgr.Get("正准备娱乐一下放松放松"),
                        TFMgr.Get("正惬意的享受自己的娱乐时间"),
                        TFMgr.Get("刚刚玩了个痛快，正准备收收心"),
                        TFMgr.Get("正无所事事的消磨着时光"),
                    }
                },
                { "run", new List<string>
                    {
                        TFMgr.Get("走路"),
                        TFMgr.Get("正匆匆赶路"),
                        TFMgr.Get("正兴高采烈的赶路"),
                        TFMgr.Get("正面无表情的赶路"),
                        TFMgr.Get("正慢悠悠的走路"),
                        TFMgr.Get("赶路时略感疲惫，正准备歇一歇脚"),
                    }
                },
                { "carry", new List<string>
                    {
                        TFMgr.Get("搬运"),
                        TFMgr.Get("在搬运之时，正感觉有点无聊"),
                        TFMgr.Get("在搬运间余，刚小憩片刻"),
                        TFMgr.Get("在搬运之时，正在胡思乱想"),
                        TFMgr.Get("在搬运时，正累的气喘吁吁"),
                        TFMgr.Get("正哼着小调搬运什么东西"),
                        TFMgr.Get("正专心搬运"),
                        TFMgr.Get("无心搬运这些东西，正一脸不开心"),
                        TFMgr.Get("搬运时连续手滑，差点弄伤自己，正感觉有点生气"),
                        TFMgr.Get("刚搬完一堆货物，准备休息一下"),
                        TFMgr.Get("刚完成搬运工作，准备洗洗手收工"),
                    }
                },
                { "harvest", new List<string>
                    {
                        TFMgr.Get("收获"),
                        TFMgr.Get("在收获之时，正感觉有点无聊"),
                        TFMgr.Get("在收获间余，刚小憩片刻"),
                        TFMgr.Get("在收获时，正累的气喘吁吁"),
                        TFMgr.Get("在收获时，正忍不住神游天外"),
                        TFMgr.Get("在收获时，正快乐的哼着小调"),
                        TFMgr.Get("正专心收获"),
                        TFMgr.Get("收获时心不在焉，正想找个机会偷懒"),
                        TFMgr.Get("正在乐呵呵的收获中"),
                        TFMgr.Get("刚完成收获，准备洗洗手收工"),
                        TFMgr.Get("正在准备工具，去收获作物"),
                    }
                },
                { "idle", new List<string>
                    {
                        TFMgr.Get("发呆"),
                        TFMgr.Get("正在发呆"),
                        TFMgr.Get("不知道在想什么，一脸呆滞"),
                    }
                },
                { "cooking", new List<string>
                    {
                        TFMgr.Get("烹饪"),
                        TFMgr.Get("正在发愁今天做什么东西吃"),
                        TFMgr.Get("正在享受烹饪的快乐"),
                        TFMgr.Get("正在一脸不情愿的做饭"),
                        TFMgr.Get("刚做完饭，准备休息一下"),
                        TFMgr.Get("正心无旁骛的做饭中"),
                    }
                },
                { "smithing", new List<string>
                    {
                        TFMgr.Get("锻造"),
                        TFMgr.Get("在锻造之时，正感觉有点无聊"),
                        TFMgr.Get("在锻造间余，刚小憩片刻"),
                        TFMgr.Get("在锻造之时，刚刚险些砸了自己的脚"),
                        TFMgr.Get("在锻造时，正累的气喘吁吁"),
                        TFMgr.Get("在锻造时，正在走神"),
                        TFMgr.Get("在锻造时，正快乐的哼着小调"),
                        TFMgr.Get("锻造时，被叮叮当当的声音弄得有点烦"),
                        TFMgr.Get("正专心锻造"),
                        TFMgr.Get("无心锻造，正想找个机会划划水"),
                        TFMgr.Get("刚完成一件锻造作品，准备休息一下"),
                        TFMgr.Get("刚完成锻造，准备熄灭炉火收工"),
                        TFMgr.Get("正在准备工具，去执行锻造"),
                    }
                },
                { "handwork", new List<string>
                    {
                        TFMgr.Get("制作"),
                        TFMgr.Get("在手工作业时，正感觉有点无聊"),
                        TFMgr.Get("在手工作业间余，正小憩片刻"),
                        TFMgr.Get("正心不在焉的手工作业中"),
                        TFMgr.Get("在手工时，正快乐的哼着小调"),
                        TFMgr.Get("正心无旁骛的手工作业中"),
                        TFMgr.Get("正在乐呵呵的手工中"),
                        TFMgr.Get("刚完成手工作业，准备收拾手工桌"),
                        TFMgr.Get("正在准备工具，去执行手工作业"),
                    }
                },
                { "sew", new List<string>
                    {
                        TFMgr.Get("缝制"),
                        TFMgr.Get("在缝纫作业时，正感觉有点无聊"),
                        TFMgr.Get("在缝纫作业间余，正小憩片刻"),
                        TFMgr.Get("正心不在焉的缝纫作业中"),
                        TFMgr.Get("在缝纫时，正快乐的哼着小调"),
                        TFMgr.Get("正心无旁骛的缝纫作业中"),
                        TFMgr.Get("正在乐呵呵的缝纫中"),
                        TFMgr.Get("刚完成缝纫作业，准备收拾缝纫桌"),
                        TFMgr.Get("正在准备工具，去执行缝纫作业"),
                        TFMgr.Get("在缝纫时，差点被扎伤自己，正一脸后怕"),
                    }
                },
                { "stonework", new List<string>
                    {
                        TFMgr.Get("打磨"),
                        TFMgr.Get("在切石作业时，正感觉有点无聊"),
                        TFMgr.Get("在切石作业间余，正小憩片刻"),
                        TFMgr.Get("正心不在焉的切石作业中"),
                        TFMgr.Get("在切石时，正快乐的哼着小调"),
                        TFMgr.Get("正心无旁骛的切石作业中"),
                        TFMgr.Get("正在乐呵呵的切石中"),
                        TFMgr.Get("刚完成切石作业，正拍落衣服上的石屑灰尘"),
                        TFMgr.Get("正在准备工具，去执行切石作业"),
                    }
                },
                { "drugproduct", new List<string>
                    {
                        TFMgr.Get("制药"),
                        TFMgr.Get("在制药作业时，正感觉有点无聊"),
                        TFMgr.Get("在制药作业间余，正小憩片刻"),
                        TFMgr.Get("正心不在焉的制药作业中"),
                        TFMgr.Get("在制药时，正快乐的哼着小调"),
                        TFMgr.Get("正心无旁骛的制药作业中"),
                        TFMgr.Get("正在乐呵呵的制药中"),
                        TFMgr.Get("刚完成制药作业，准备收拾制药桌"),
                        TFMgr.Get("配药时好像放错了一味药，正一脸思索"),
                    }
                },
                { "cutwood", new List<string>
                    {
                        TFMgr.Get("砍柴"),
                        TFMgr.Get("在砍柴时，正感觉有点无聊"),
                        TFMgr.Get("在砍柴间余，正小憩片刻"),
                        TFMgr.Get("正心不在焉的砍柴中"),
                        TFMgr.Get("在砍柴时，正快乐的哼着小调"),
                        TFMgr.Get("正心无旁骛的砍柴中"),
                        TFMgr.Get("正在乐呵呵的砍柴中"),
                        TFMgr.Get("刚砍完柴，正在擦汗"),
                    }
                },
                { "refiningdan", new List<string>
                    {
                        TFMgr.Get("炼丹"),
                        TFMgr.Get("焚香祈愿，准备开始炼制丹药"),
                        TFMgr.Get("庄重的开启丹炉，准备炼丹"),
                        TFMgr.Get("炼丹结束，正面无表情的熄灭丹炉"),
                    }
                },
                { "mine", new List<string>
                    {
                        TFMgr.Get("开采"),
                        TFMgr.Get("在挖矿时，正感觉有点无聊"),
                        TFMgr.Get("正在一脸期待的挖矿中"),
                        TFMgr.Get("在挖矿间余，正想小憩片刻"),
                        TFMgr.Get("正心不在焉的挖矿中"),
                        TFMgr.Get("在挖矿时，正快乐的哼着小调"),
                        TFMgr.Get("正心无旁骛的挖矿中"),
                        TFMgr.Get("正在乐呵呵的挖矿中"),
                        TFMgr.Get("刚从矿坑里出来，正在擦汗"),
                    }
                },
                { "plant", new List<string>
                    {
                        TFMgr.Get("种植"),
                        TFMgr.Get("在种植作物时，正感觉有点无聊"),
                        TFMgr.Get("正在一脸期待的种植作物中"),
                        TFMgr.Get("在种植作物间余，小憩片刻"),
                        TFMgr.Get("正心不在焉的种植中"),
                        TFMgr.Get("在种植时，正快乐的哼着小调"),
                        TFMgr.Get("正心无旁骛的种植中"),
                        TFMgr.Get("正在乐呵呵的种植中"),
                        TFMgr.Get("擦了擦汗，正满意的看着刚种完的田地"),
                    }
                },
                { "removefloor", new List<string>
                    {
                        TFMgr.Get("移除地板"),
                        TFMgr.Get("在拆地板之时，正觉得很爽快"),
                        TFMgr.Get("在拆地板间余，刚小憩片刻"),
                        TFMgr.Get("在拆地板之时，正在胡思乱想"),
                        TFMgr.Get("在拆地板时，正累的气喘吁吁"),
                        TFMgr.Get("在拆地板时，正忍不住神游天外"),
                        TFMgr.Get("在拆地板时，正快乐的哼着小调"),
                        TFMgr.Get("正专心拆地板"),
                        TFMgr.Get("正在乐呵呵的拆地板中"),
                    }
                },
                { "seach", new List<string>
                    {
                        TFMgr.Get("调查"),
                        TFMgr.Get("正一脸好奇的查看什么东西"),
                    }
                },
                { "setupbuilding", new List<string>
                    {
                        TFMgr.Get("安装建筑"),
                        TFMgr.Get("正满意的看着自己刚刚安装的建筑"),
                        TFMgr.Get("正辛苦的安装建筑"),
                    }
                },
                { "slaughter", new List<string>
                    {
                        TFMgr.Get("屠宰"),
                        TFMgr.Get("正掩着口鼻屠宰牲畜"),
                        TFMgr.Get("正不情不愿的屠宰牲畜"),
                    }
                },
                { "sleep", new List<string>
                    {
                        TFMgr.Get("睡觉"),
                        string.Empty,
                    }
                },
                { "treat", new List<string>
                    {
                        TFMgr.Get("治疗"),
                        TFMgr.Get("正专心的给伤员治疗"),
                        TFMgr.Get("正在一脸怜悯的给伤员治疗"),
                        TFMgr.Get("正在一脸埋怨的给伤员治疗"),
                        TFMgr.Get("刚刚完成一次治疗，松了松疲惫肩膀"),
                    }
                },
            };
        }

		/// <summary>
		/// Returns one phrase for the current in-game hour. It indexes TIME_DESC with the hour read
		/// from World.Instance at call time, then chooses uniformly among that entry's
		/// comma-separated alternatives. Two calls in the same hour can return different phrases.
		/// </summary>
		public static string GetTimeDesc()
		{
			// If DayHour is fractional, the cast truncates toward zero, so any hour from 13.0 up
			// to just below 14.0 maps to index 13. The table covers only indices 0..23, so the
			// value must land in that range or the list indexer throws
			// ArgumentOutOfRangeException.
			int index = (int)World.Instance.DayHour;
			// Split runs on the translated text with an ASCII comma. A string with no comma gives
			// a one-element array, and the pick below still works on it.
			string[] desc = TIME_DESC[index].Split(',');
			// The integer overload of Random.Range excludes its upper bound, so the result is
			// always a valid index from 0 to Length-1. Worked example: at hour 13 the entry has
			// four alternatives, so Range(0, 4) returns 0, 1, 2 or 3, and the method returns that
			// phrase.
			return desc[UnityEngine.Random.Range(0,desc.Length)];
		}

		/// <summary>
		/// Returns a random word from the named NpcStoryOther pool. It returns null when the key is
		/// null or empty, or when the key is not a pool name. Callers must handle null here, unlike
		/// the activity lookups, which always fall back to "toil".
		/// </summary>
		public static string GetNpcStoryOther(string key)
		{
			// This guard has to come before TryGetValue, which throws ArgumentNullException on a
			// null key. An empty key is also turned away here instead of being looked up.
			if(string.IsNullOrEmpty(key)) return null;
			List<string> oterlist = null;
			// Any name other than the exact "obj" or "feeling" ends here with null; "Obj" fails
			// too, because keys are case-sensitive.
			if (false == NpcStoryOther.TryGetValue(key, out oterlist)) return null;
			// Picks uniformly over the whole list, including index 0, because these pools have no
			// label slot. For "feeling", Range(0, 2) gives 0 or 1. A pool must be non-empty for
			// the chosen index to exist.
			return oterlist[UnityEngine.Random.Range(0, oterlist.Count)];
		}

		/// <summary>
		/// Returns the short action label in slot 0 for an activity id. Ids not in ToilDesc get the
		/// "toil" label, so the result is always some label as long as the table keeps its layout.
		/// The id must not be null: this method does not check it, and TryGetValue throws
		/// ArgumentNullException on a null key.
		/// </summary>
		public static string GetObjAction(string key)
		{
			List<string> list = null;
			// Takes the label from the first element of a found list. No randomness is involved,
			// so the same id always returns the same text.
			if (ToilDesc.TryGetValue(key, out list))
				return list[0];
			// Fallback for unrecognized ids: for example, GetObjAction("fishing") returns the
			// "toil" label, the same value as GetObjAction("toil"). This indexer would throw
			// KeyNotFoundException only if "toil" were removed from the table.
			return ToilDesc["toil"][0];
		}

        /// <summary>
        /// Returns a random descriptive sentence for an activity id, skipping the slot-0 label that
        /// GetObjAction uses. Unknown ids draw from the "toil" sentences. Like GetObjAction, it
        /// needs a non-null id, because TryGetValue throws on null.
        /// </summary>
        public static string GetDescAction(string key)
        {
            List<string> list = null;
            // The fallback keeps the result a usable sentence instead of null, but the caller
            // cannot tell a fallback from a real match. For example, an unknown id uses the
            // 14-element "toil" list, so Range(1, 14) returns one of its 13 sentences.
            if (false == ToilDesc.TryGetValue(key, out list))
                list = ToilDesc["toil"];
            // Starting the range at 1 keeps the label out of the result, and the exclusive upper
            // bound makes the top index Count-1. Worked example: "run" has 6 elements, so Range(1,
            // 6) returns 1 to 5, one of five sentences. For "absorbgong" or "sleep" (2 elements),
            // Range(1, 2) always returns 1, the string.Empty slot. A list holding only a label
            // would give Range(1, 1), which returns 1 and indexes past the end. So every list must
            // keep at least one slot after the label.
            return list[ UnityEngine.Random.Range(1, list.Count) ];
        }
    }
}

// Stand-in for the platform SDK (rail): the platform is not rebuilt, but it answers as present on this machine.
// RailCallBackHelper keeps the callbacks registered with it; a player's achievement request completes at once and
// calls the achievement-received callback; the player's achievement info is kept locally; the dirty-words filter
// checks the words against RailUtils.DirtyWords, a list the stand-in holds (empty unless a test sets it).
using System.Collections.Generic;

namespace rail
{
    public enum RAILEventID
    {
        kRailEventAchievementPlayerAchievementReceived,
        kRailEventSystemStateChanged,
    }

    public enum RailResult
    {
        kSuccess,
        kFailure,
    }

    public enum EnumRailDirtyWordsType
    {
        kEnumRailDirtyWordsTypeNormalAllowWords,
        kEnumRailDirtyWordsTypeEvil,
    }

    public class EventBase
    {
    }

    public class RailID
    {
        public ulong id_;

        public RailID(ulong id)
        {
            id_ = id;
        }
    }

    public class RailDirtyWordsCheckResult
    {
        public EnumRailDirtyWordsType dirty_type = EnumRailDirtyWordsType.kEnumRailDirtyWordsTypeEvil;
    }

    public interface IRailPlayerAchievement
    {
        RailResult AsyncRequestAchievement(string user_data);
        RailResult GetAchievementInfo(string name, ref string achievement_info);
    }

    public interface IRailAchievementHelper
    {
        IRailPlayerAchievement CreatePlayerAchievement(RailID player);
    }

    public interface IRailUtils
    {
        RailResult DirtyWordsFilter(string words, bool replace_sensitive, RailDirtyWordsCheckResult check_result);
    }

    public interface IRailFactory
    {
        IRailAchievementHelper RailAchievementHelper();
        IRailUtils RailUtils();
    }

    public delegate void RailEventCallBackHandler(RAILEventID event_id, EventBase data);

    public class RailCallBackHelper
    {
        public static readonly RailCallBackHelper Instance = new RailCallBackHelper();

        readonly Dictionary<RAILEventID, RailEventCallBackHandler> handlers = new Dictionary<RAILEventID, RailEventCallBackHandler>();

        public void RegisterCallback(RAILEventID event_id, RailEventCallBackHandler handler)
        {
            handlers.TryGetValue(event_id, out RailEventCallBackHandler h);
            handlers[event_id] = h + handler;
        }

        /// <summary>Calls the callbacks registered for the event, as the platform does when it happens.</summary>
        internal void Raise(RAILEventID event_id, EventBase data)
        {
            if (handlers.TryGetValue(event_id, out RailEventCallBackHandler h))
                h(event_id, data);
        }
    }

    /// <summary>The player's achievements, kept on this machine: name to info.</summary>
    public class RailPlayerAchievement : IRailPlayerAchievement
    {
        public readonly Dictionary<string, string> Infos = new Dictionary<string, string>();

        public RailResult AsyncRequestAchievement(string user_data)
        {
            RailCallBackHelper.Instance.Raise(RAILEventID.kRailEventAchievementPlayerAchievementReceived, new EventBase());
            return RailResult.kSuccess;
        }

        public RailResult GetAchievementInfo(string name, ref string achievement_info)
        {
            if (!Infos.TryGetValue(name, out string info))
                return RailResult.kFailure;
            achievement_info = info;
            return RailResult.kSuccess;
        }
    }

    public class RailAchievementHelper : IRailAchievementHelper
    {
        public IRailPlayerAchievement CreatePlayerAchievement(RailID player)
        {
            return new RailPlayerAchievement();
        }
    }

    public class RailUtils : IRailUtils
    {
        /// <summary>The words the filter refuses.</summary>
        public static readonly List<string> DirtyWords = new List<string>();

        public RailResult DirtyWordsFilter(string words, bool replace_sensitive, RailDirtyWordsCheckResult check_result)
        {
            check_result.dirty_type = DirtyWords.Exists(w => words.Contains(w)) ? EnumRailDirtyWordsType.kEnumRailDirtyWordsTypeEvil : EnumRailDirtyWordsType.kEnumRailDirtyWordsTypeNormalAllowWords;
            return RailResult.kSuccess;
        }
    }

    public class RailFactory : IRailFactory
    {
        public static readonly RailFactory Instance = new RailFactory();

        readonly RailAchievementHelper achievements = new RailAchievementHelper();
        readonly RailUtils utils = new RailUtils();

        public IRailAchievementHelper RailAchievementHelper()
        {
            return achievements;
        }

        public IRailUtils RailUtils()
        {
            return utils;
        }
    }

    public static class RailManager
    {
        public static bool Initialized
        {
            get { return true; }
        }
    }

    public static class rail_api
    {
        public static IRailFactory RailFactory()
        {
            return rail.RailFactory.Instance;
        }
    }
}

// Stand-in for the platform SDK (rail): the platform is absent, so RailManager.Initialized is false
// and the factory gives no helpers.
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

        public void RegisterCallback(RAILEventID event_id, RailEventCallBackHandler handler)
        {
        }
    }

    public static class RailManager
    {
        public static bool Initialized
        {
            get { return false; }
        }
    }

    public static class rail_api
    {
        public static IRailFactory RailFactory()
        {
            return null;
        }
    }
}

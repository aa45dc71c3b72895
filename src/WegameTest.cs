/*
 * Exercises the Rail SDK from Unity. Start registers two event callbacks and creates the player
 * achievement object, but only when the SDK reports it is initialized. The OnGUI buttons request
 * achievement data and run a dirty-word check. The achievement-received callback reads and logs
 * info for achievement "2". The first button uses achievement, so it depends on Start having
 * created it.
 */
using rail;
using UnityEngine;

public class WegameTest : MonoBehaviour
{
    private IRailPlayerAchievement achievement;
    RailID player = new RailID(0);
    // Use this for initialization
    void Start()
    {
        if (RailManager.Initialized)
        {
            RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventAchievementPlayerAchievementReceived, OnPlayerAchievementReceived);
            RailCallBackHelper.Instance.RegisterCallback(RAILEventID.kRailEventSystemStateChanged, OnSystemStateChanged);
            achievement = rail_api.RailFactory().RailAchievementHelper().CreatePlayerAchievement(player);
        }
    }

    void OnGUI()
    {
        if (GUILayout.Button("111"))
        {
            string level = string.Empty;
            achievement.AsyncRequestAchievement(level);
        }
        if (GUILayout.Button("222"))
        {
            UnityEngine.Debug.Log(WordCheck("123"));
        }
    }
    public void OnSystemStateChanged(RAILEventID event_id, EventBase data)
    {
        KLog.Dbg(event_id.ToString());
    }
    public static bool WordCheck(string s)
    {
        RailDirtyWordsCheckResult result = new RailDirtyWordsCheckResult();
        RailResult retVal = rail_api.RailFactory().RailUtils().DirtyWordsFilter(s, true, result);
        // The returned RailResult is not inspected; only a dirty_type of the normal-allowed kind
        // yields true.
        if (result.dirty_type != EnumRailDirtyWordsType.kEnumRailDirtyWordsTypeNormalAllowWords)
        {
            return false;
        }
        return true;
    }
    public void OnPlayerAchievementReceived(RAILEventID event_id, EventBase data)
    {
        KLog.Dbg(event_id.ToString());
        string log = string.Empty;
        // Info is read here, after the SDK signals that achievement data arrived.
        achievement.GetAchievementInfo("2", ref log);
        KLog.Dbg(log);
    }

    // Update is called once per frame
    void Update()
    {

    }
}

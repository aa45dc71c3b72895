using System.Collections.Generic;
using System.IO;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// The main menu: new game, or the list of saves to load; while a game is being made it shows the
/// loading tips. The update notice of Settings/Update.txt shows once per version.
/// </summary>
public class Wnd_MainMenu : Window
{
    private const string UpdateFile = "Settings/Update.txt";
    private static readonly int UpdateVersion = UnityEngine.Mathf.RoundToInt(MainManager.Version * 10000f);

    private UI_Wnd_MainMenu UIInfo;

    public static Wnd_MainMenu Instance { get { return UILogicMgr.GetWindow<Wnd_MainMenu>(); } }

    public static void Show()
    {
        Instance.Show(new object[0]);
    }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_MainMenu.CreateInstance();
        contentPane = UIInfo;
        UIInfo.m_newgame.onClick.Add(delegate ()
        {
            SetPage(2);
            GameWatch.Instance.LoadVersion = 0f;
            // A new game is the story mode, with the world's events (Build is the event-less base mode).
            GameWatch.Instance.Mode = g_emGameMode.HardCore;
            GameWatch.Instance.NewbeeMode = false;
            GameWatch.Instance.Challenge = 0;
            GameWatch.Instance.StartGame();
        });
        // The beginner's game (fixed characters, teaching tasks) and the two feng-shui challenges.
        UIInfo.m_teach.onClick.Add(delegate () { StartTeach(true, 0); });
        UIInfo.m_challenge1.onClick.Add(delegate () { StartTeach(false, 1); });
        UIInfo.m_challenge2.onClick.Add(delegate () { StartTeach(false, 2); });
        UIInfo.m_loadgame.onClick.Add(delegate ()
        {
            UpdateSaves();
            SetPage(1);
        });
        UIInfo.m_back.onClick.Add(delegate ()
        {
            SetPage(0);
        });
        UIInfo.m_bug.onClick.Add(delegate () { Wnd_Bug.Instance.Show(new object[0]); });
        UIInfo.m_pic.onClick.Add(delegate () { Wnd_PicMsg.Instance.Show(new object[0]); });
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        SetPage(0);
        UIInfo.m_tip.text = null;
        string txt = GFileUtil.ReadTXT(UpdateFile, false);
        if (!string.IsNullOrEmpty(txt) && GlobleDataMgr.Instance.GetInt("UpdateGotIt") < UpdateVersion)
        {
            Wnd_Update wnd = UILogicMgr.GetWindow<Wnd_Update>();
            wnd.Show(0);
            wnd.SetUpdateText(txt);
        }
    }

    private void StartTeach(bool newbee, int challenge)
    {
        SetPage(2);
        GameWatch.Instance.LoadVersion = 0f;
        GameWatch.Instance.Mode = g_emGameMode.HardCore;
        GameWatch.Instance.NewbeeMode = newbee;
        GameWatch.Instance.Challenge = challenge;
        GameWatch.Instance.StartGame();
    }

    /// <summary>
    /// Page 0 the menu, 1 the saves, 2 the loading tips.
    /// </summary>
    private void SetPage(int page)
    {
        UIInfo.m_Mode.selectedIndex = page;
        UIInfo.m_newgame.visible = page == 0;
        UIInfo.m_loadgame.visible = page == 0;
        UIInfo.m_bug.visible = page == 0;
        UIInfo.m_pic.visible = page == 0;
        UIInfo.m_teach.visible = page == 0;
        UIInfo.m_challenge1.visible = page == 0;
        UIInfo.m_challenge2.visible = page == 0;
        UIInfo.m_saves.visible = page == 1;
        UIInfo.m_back.visible = page == 1;
        UIInfo.m_tip.visible = page == 2;
    }

    /// <summary>
    /// Lists saves/*.save, newest first; a click loads the save.
    /// </summary>
    private void UpdateSaves()
    {
        UIInfo.m_saves.RemoveChildrenToPool();
        string dir = GFileUtil.LocateFile("saves");
        if (!Directory.Exists(dir))
        {
            return;
        }
        List<FileInfo> list = new List<FileInfo>(new DirectoryInfo(dir).GetFiles("*.save", SearchOption.TopDirectoryOnly));
        list.Sort((a, b) => b.LastWriteTime.CompareTo(a.LastWriteTime));
        foreach (FileInfo file in list)
        {
            string name = file.Name.Remove(file.Name.Length - 5);
            UI_LoadLable lab = UIInfo.m_saves.AddItemFromPool() as UI_LoadLable;
            lab.name = name;
            lab.title = name;
            lab.data = name;
            lab.tooltips = file.LastWriteTime.ToString();
            lab.onClick.Set(delegate ()
            {
                SetPage(2);
                GameWatch.Instance.StartGame(name);
            });
        }
    }

    /// <summary>
    /// Called while the update notice is open: the notice of this version is taken as read.
    /// </summary>
    public void UpdateGotIt()
    {
        GlobleDataMgr.Instance.SetInt("UpdateGotIt", UpdateVersion);
    }

    protected override void OnUpdate()
    {
        if (UIInfo.m_Mode.selectedIndex == 2)
        {
            UIInfo.m_tip.text = GameWatch.Instance.TipTitle + "\n" + GameWatch.Instance.CoroutineTip;
        }
    }
}

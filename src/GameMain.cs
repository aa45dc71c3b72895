using System.Collections;
using UnityEngine;
using ObnoVo;

/// <summary>
/// Host of one running game: creates the game's scene objects and MainManager, builds a new world
/// or loads a save, then steps the modules every frame.
/// </summary>
public class GameMain : MonoBehaviour
{
    public static GameMain Instance { get; private set; }

    public bool LoadGame;
    public string LoadName;
    public int MapSize = 128;
    public int NpcCount = 3;
    public bool QuickBuild;
    public bool QuickWork;
    public bool TeachMode;
    public bool TestMap;
    public bool TestItem;
    public bool NoNeed;
    public bool NoEvent;
    public bool NoMonster;
    public bool NoDayNight;
    public bool AllGod;
    public bool GodFabao;
    public bool ShowDebug;
    public bool ShowAllBuff;
    public bool Paint;
    public bool CloseAutoSave;
    public string EventDriver;
    public bool Ready { get; private set; }
    public ChallengeHelper Challenge { get; private set; }

    private int lastDay = -1;
    private float fps;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        StartCoroutine(GameStart());
    }

    private IEnumerator GameStart()
    {
        if (ResourceLoader.Inst == null)
        {
            new GameObject("ResourceLoader").AddComponent<ResourceLoader>();
        }
        if (MapCamera.Instance == null)
        {
            // The map camera of the game scene, with the references the scene would give it.
            GameObject obj = new GameObject("MapCamera");
            obj.transform.SetParent(transform);
            Camera camera = obj.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 10;
            MapCamera cam = obj.AddComponent<MapCamera>();
            cam.MainCamera = camera;
            cam.Lutify = obj.AddComponent<Lutify>();
            cam.Listener = new GameObject("Listener").transform;
            cam.Listener.SetParent(obj.transform);
            cam.gridmask = new GameObject("gridmask");
            cam.gridmask.transform.SetParent(obj.transform);
            cam.gridmask.SetActive(false);
        }
        new MainManager().Init();
        GameWatch.Instance.TipTitle = null;
        GameWatch.Instance.CoroutineTip = null;
        if (LoadGame)
        {
            yield return MainManager.Instance.Load(LoadName);
            if (GameWatch.Instance.Error != g_emGameError.None)
            {
                Wnd_Message.Show(TFMgr.Get("读取存档失败") + "\n" + GameWatch.Instance.FaildMsg, 1, delegate (string rs)
                {
                    GameWatch.Instance.Back2Menu();
                });
                yield break;
            }
        }
        else
        {
            yield return WorldMgr.Instance.Create();
            MainManager.GetManager<TestManager>().GameStart();
        }
        Wnd_MainMenu.Instance.Hide();
        MapCamera.Instance.OpenCameras();
        // The world layer turns the mouse into map cells and steps the UI logic each frame.
        UIMgr.OpenUI("UI_WorldLayer");
        Wnd_GameMain.Instance.Show();
        UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
        lastDay = World.Instance.DayCount;
        Ready = true;
        if (LoadGame)
        {
            MainManager.Instance.Play(1f);
        }
        else
        {
            new NpcRandomMechine(NpcCount, true);
            // A beginner can only go on: the mask points at the enter button.
            if (World.Instance.NewBee)
            {
                Wnd_TeachMash.Instance.LockObject(Wnd_NpcGentrate.Instance.contentPane.GetChild("entergame"));
            }
        }
    }

    private void Update()
    {
        if (!Ready || MainManager.Instance == null)
        {
            return;
        }
        float dt = Time.deltaTime;
        fps = dt > 0f ? 1f / dt : 0f;
        MainManager.Instance.Step(dt);
        WorldMgr.Instance.Render(dt);
        // A challenge begins once the player has placed his people.
        if (Challenge == null && !LoadGame && GameWatch.Instance.Challenge > 0 && World.Instance.IsStart)
        {
            Challenge = new ChallengeHelper(GameWatch.Instance.Challenge);
            Challenge.Enter();
        }
        if (Challenge != null)
        {
            Challenge.Step(dt);
        }
        // A key pressed this frame goes to the panels that answer hotkeys.
        if (Input.anyKeyDown)
        {
            EventMgr.Instance.EventTrigger(g_emEvent.HotKey);
        }
        // F1 opens and closes the GM menu.
        if (Input.GetKeyDown(KeyCode.F1))
        {
            if (Wnd_GM.Instance.isShowing)
                Wnd_GM.Instance.Hide();
            else
                Wnd_GM.Instance.Show();
        }
        // One autosave per new day; replaying a challenge turns it off.
        if (World.Instance.DayCount != lastDay)
        {
            lastDay = World.Instance.DayCount;
            if (!CloseAutoSave)
            {
                MainManager.Instance.DoSave("AutoSave");
            }
        }
    }

    private void OnGUI()
    {
        if (Ready && MainManager.Instance != null)
        {
            MainManager.GetManager<TestManager>().OnGUI();
        }
    }

    public float GetFPS()
    {
        return fps;
    }

    private void OnDestroy()
    {
        UIMgr.CloseUI("UI_WorldLayer");
        if (Instance == this)
        {
            Instance = null;
        }
    }
}

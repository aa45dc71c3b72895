/*
 * Controls the map camera rig as a scene-wide singleton. Child cameras start disabled and are
 * switched on by OpenCameras, which also jumps to a random spawn cell and applies the saved
 * colour-grading effect. Moves happen instantly through LookPos or as DOTween animations through
 * MoveCamera. Each LateUpdate follows a locked thing, keeps the view inside the map and ties the
 * audio listener and mixer to the zoom. OnPostRender draws a drag-selection rectangle while
 * DrawRectBegin is set.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using ObnoVo;

public class MapCamera : MonoBehaviour
{
    private Thing lockthing;
    Camera[] cameras;
    public Material RectMat;
    public Color RectColor = Color.green;
    /// <summary>
    /// Screen-pixel start of the selection rectangle; null hides it.
    /// </summary>
    public Vector3? DrawRectBegin;
    public Camera MainCamera;
    public Transform Listener;
    public Lutify Lutify;
    public GameObject gridmask;
    public bool NoFix = false;
    public static MapCamera Instance
    {
        get;
        private set;
    }

    private void Awake()
    {
        Instance = this;
        cameras = GetComponentsInChildren<Camera>();
        foreach (var item in cameras)
        {
            item.enabled = false;
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public void ShowGridMask(bool b)
    {
        gridmask.SetActive(b);
    }

    public void SetGridMaskPos(Vector3 v)
    {
        gridmask.transform.position = v;
    }

    public void OpenCameras()
    {
        foreach (var item in cameras)
        {
            item.enabled = true;
        }

        if (World.Instance != null)
        {
            Vector3 pos = World.Instance.Key2Position(World.Instance.map.RandomBronGrid());
            pos.z = transform.position.z;
            transform.position = pos;
        }

        ChangeCameraEffect(GlobleDataMgr.Instance.GetInt("CameraEffect", 0));
    }

    public void CloseCamaeras()
    {
        foreach (var item in cameras)
        {
            item.enabled = false;
        }
    }

    public void LookKey(int key)
    {
        Vector3 pos = WorldMgr.Instance.curWorld.Key2Position(key);
        LookPos(pos);
    }

    public void LookPos(Vector3 pos)
    {
        pos.z = transform.position.z;
        transform.position = pos;
        FixPos();
    }

    /// <summary>
    /// Unless the AudioBackground setting is above zero, audio is muted while the window lacks
    /// focus.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (GlobleDataMgr.Instance != null && GlobleDataMgr.Instance.GetInt("AudioBackground", 0) <= 0)
        {
            GameWatch.Instance.SetAudioMute(!hasFocus);
        }
    }

    /// <summary>
    /// Durations default from distance: the size tween takes |current−target|/6 seconds and the
    /// move takes distance/40 seconds. For example, zoom 18 to 6 takes 2 s and an 80-unit move
    /// takes 2 s. The zoom runs alongside the move, and the coroutine ends when both finish.
    /// </summary>
    public IEnumerator MoveCamera(int key, float size = 0, float moveD = 0, float sizeD = 0)
    {
        Vector3 tpos = WorldMgr.Instance.curWorld.Key2Position(key);
        tpos.z = -300;
        Tween SzieT = null;
        if (size > 0)
        {
            SzieT = MainCamera.DOOrthoSize(size, sizeD > 0 ? sizeD : Mathf.Abs(MainCamera.orthographicSize - size) / 6);
        }
        yield return transform.DOMove(tpos, moveD > 0 ? moveD : Vector3.Distance(transform.position, tpos) / 40).WaitForCompletion();
        if (SzieT != null)
        {
            yield return SzieT.WaitForCompletion();
        }
    }

    public IEnumerator MoveCamera(Vector3 tpos, float size = 0, float moveD = 0, float sizeD = 0)
    {
        tpos.z = transform.position.z;
        // z is pinned at -300, the depth FixPos also writes.
        tpos.z = -300;
        Tween SzieT = null;
        if (size > 0)
        {
            SzieT = MainCamera.DOOrthoSize(size, sizeD > 0 ? sizeD : Mathf.Abs(MainCamera.orthographicSize - size) / 6).SetEase(Ease.Linear);
        }
        yield return transform.DOMove(tpos, moveD > 0 ? moveD : Vector3.Distance(transform.position, tpos) / 40).SetEase(Ease.Linear).WaitForCompletion();
        if (SzieT != null)
        {
            yield return SzieT.WaitForCompletion();
        }
    }

    public IEnumerator MoveCameraSize(float v)
    {
        yield return MainCamera.DOOrthoSize(v, Mathf.Abs(MainCamera.orthographicSize - v) / 6).WaitForCompletion();
    }

    public void LockAtThing(Thing t)
    {
        lockthing = t;
    }

    void Start()
    {
    }

    public void ChangeCameraEffect(int index)
    {
        if (Lutify == null)
        {
            return;
        }
        if (index == 0)
        {
            Lutify.enabled = false;
        }
        else
        {
            // Index 0 means no effect. Other indices load the lookup texture from the Resources
            // path held in the second entry of that CameraEffect row.
            Lutify.LookupTexture = Resources.Load<Texture2D>(GameDefine.CameraEffect[index][1]);
            Lutify.enabled = true;
        }
    }

    public bool InScreen(Vector3 pos)
    {
        pos = MainCamera.WorldToViewportPoint(pos);
        // Counts points up to 20% of the view outside each edge as on screen.
        return pos.x >= -0.2f && pos.x <= 1.2f && pos.y >= -0.2f && pos.y <= 1.2f;
    }

    /// <summary>
    /// Clamps the camera centre into the map square. Each test compares a view edge against the map
    /// edge pushed out by half the view, and the fix sets the centre to that map edge. For example,
    /// with map origin x 0, Size 100 and half width 10, once the right edge reaches 120 the centre
    /// goes to 100, so at most half the view shows past the map.
    /// </summary>
    void FixPos()
    {
        if (NoFix)
        {
            return;
        }

        Vector3 pos = transform.position;
        Vector3 bottomleft = MainCamera.ViewportToWorldPoint(new Vector3(0, 0));
        Vector3 topright = MainCamera.ViewportToWorldPoint(new Vector3(1, 1));
        float width1to2 = (topright.x - bottomleft.x) / 2;
        float height1to2 = (topright.y - bottomleft.y) / 2;
        Map map = WorldMgr.Instance.curWorld.map;

        Vector2 offset = new Vector2(width1to2, height1to2);

        if (topright.x >= MapRender.Instance.Tilemaps.transform.position.x + map.Size + offset.x)
        {
            Vector3 mpos = MapRender.Instance.Tilemaps.transform.position;
            pos.x = mpos.x + map.Size + offset.x - width1to2;
        }
        else if (bottomleft.x < MapRender.Instance.Tilemaps.transform.position.x - offset.x)
        {
            Vector3 mpos = MapRender.Instance.Tilemaps.transform.position;
            pos.x = mpos.x + width1to2 - offset.x;
        }

        if (topright.y >= MapRender.Instance.Tilemaps.transform.position.y + map.Size + offset.y)
        {
            Vector3 mpos = MapRender.Instance.Tilemaps.transform.position;
            pos.y = mpos.y + map.Size + offset.y - height1to2;
        }
        else if (bottomleft.y < MapRender.Instance.Tilemaps.transform.position.y - offset.y)
        {
            pos.y = MapRender.Instance.Tilemaps.transform.position.y + height1to2 - offset.y;
        }

        pos.z = -300;
        transform.position = pos;
    }

    void LateUpdate()
    {
        if (World.Instance == null
            || !World.Instance.IsStart
            || WorldMgr.Instance == null
            || WorldMgr.Instance.curWorld == null)
        {
            return;
        }

        if (lockthing != null)
        {
            if (lockthing.IsValid)
            {
                Vector3 tpos = lockthing.Pos;
                Vector3 cpos = transform.position;
                tpos.z = cpos.z;
                Vector3 v = Vector3.one;
                // v is a new local each frame, so no velocity carries from one frame to the next.
                transform.position = Vector3.SmoothDamp(transform.position, tpos, ref v, 5 * Time.deltaTime);
            }
        }

        FixPos();

        // Maps orthographic size 6..20 to 0..1, and Lerp clamps outside that range. At size 13,
        // scale 0.5 puts the listener at z 245, UnderPitch at 0.65, Under2Volume at -37.5 and
        // UnderVolume at -7.5.
        float scale = (MainCamera.orthographicSize - 6) / (20 - 6);
        float offset = Mathf.Lerp(290, 200, scale);
        Listener.localPosition = new Vector3(0, 0, offset);
        GameWatch.Instance.AudioMixer.SetFloat("UnderPitch", Mathf.Lerp(1, 0.3f, scale));
        GameWatch.Instance.AudioMixer.SetFloat("Under2Volume", Mathf.Lerp(-25, -50, scale));
        GameWatch.Instance.AudioMixer.SetFloat("UnderVolume", Mathf.Lerp(-10, -5, scale));
    }

    private void OnPostRender()
    {
        if (DrawRectBegin != null)
        {
            Vector3 dres = DrawRectBegin.Value;
            Vector3 mp = Input.mousePosition;
            GL.PushMatrix();
            if (!RectMat)
            {
                return;
            }
            RectMat.SetPass(0);
            // The pixel matrix puts vertices in screen pixels, matching Input.mousePosition, so
            // the rectangle runs from DrawRectBegin to the cursor.
            GL.LoadPixelMatrix();
            GL.Begin(GL.QUADS);
            // The fill uses RectColor at alpha 0.2, and the outline below uses the full colour.
            GL.Color(new Color(RectColor.r, RectColor.g, RectColor.b, 0.2f));
            GL.Vertex3(dres.x, dres.y, 0);
            GL.Vertex3(mp.x, dres.y, 0);
            GL.Vertex3(mp.x, mp.y, 0);
            GL.Vertex3(dres.x, mp.y, 0);
            GL.End();

            // GL.LINES takes vertex pairs, so each corner appears twice to close the four edges.
            GL.Begin(GL.LINES);
            GL.Color(RectColor);
            GL.Vertex3(dres.x, dres.y, 0);
            GL.Vertex3(mp.x, dres.y, 0);

            GL.Vertex3(mp.x, dres.y, 0);
            GL.Vertex3(mp.x, mp.y, 0);

            GL.Vertex3(mp.x, mp.y, 0);
            GL.Vertex3(dres.x, mp.y, 0);

            GL.Vertex3(dres.x, mp.y, 0);
            GL.Vertex3(dres.x, dres.y, 0);


            GL.End();
            GL.PopMatrix();
        }
    }
}

/*
 * Places an arrow window beside a target object and moves it with the target on each update until
 * the window is hidden. ArrowUI shows the window, stores the target and the side, positions the
 * arrow, and then lifts it above the other windows.
 */
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// An arrow beside a UI object that the teaching points at; dir is the side: 0 up, 1 right, 2
/// down, 3 left.
/// </summary>
public class Wnd_Arrow : Window
{
    private UI_Wnd_Arrow UIInfo;
    public GObject Target { get; private set; }

    public static Wnd_Arrow Instance { get { return UILogicMgr.GetWindow<Wnd_Arrow>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_Arrow.CreateInstance();
        contentPane = UIInfo;
        // The arrow takes no touches, so clicks reach the UI it points at.
        UIInfo.touchable = false;
    }

    public void ArrowUI(GObject obj, int dir)
    {
        Show(new object[0]);
        Target = obj;
        UIInfo.m_Dir.selectedIndex = dir;
        UpdatePos();
        BringToFront();
    }

    private void UpdatePos()
    {
        if (Target == null)
        {
            return;
        }
        UnityEngine.Vector2 p = Target.LocalToGlobal(UnityEngine.Vector2.zero);
        switch (UIInfo.m_Dir.selectedIndex)
        {
            case 0:
                // For an arrow above the target, the arrow is centred horizontally with its bottom
                // on the target's top edge, e.g. a target at (100, 50) that is 40 wide gives x 120
                // and y 50 minus the arrow's height.
                SetXY(p.x + Target.width / 2, p.y - height);
                break;
            case 1:
                SetXY(p.x + Target.width, p.y + Target.height / 2);
                break;
            case 2:
                SetXY(p.x + Target.width / 2, p.y + Target.height);
                break;
            default:
                // Any other dir, including 3, puts the arrow left of the target, with its right
                // edge on the target's left edge.
                SetXY(p.x - width, p.y + Target.height / 2);
                break;
        }
    }

    protected override void OnUpdate()
    {
        UpdatePos();
    }

    protected override void OnHide()
    {
        // With no target UpdatePos returns at once, so a hidden arrow stops following.
        Target = null;
    }
}

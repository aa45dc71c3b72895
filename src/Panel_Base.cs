/// <summary>
/// A part of a window that shows one view; the window passes on showing, hiding and each update.
/// </summary>
public abstract class Panel_Base
{
    public virtual void OnShow(object[] objs = null)
    {
    }

    public virtual void OnHide()
    {
    }

    public virtual void OnUpdate(float dt)
    {
    }
}

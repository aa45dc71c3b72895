/// <summary>
/// A node that starts a name scope: the named nodes below it register with it.
/// </summary>
public interface INameSpliteNode
{
    void AddChild(UINameNode nameNode);

    void RemoveChild(UINameNode nameNode);
}

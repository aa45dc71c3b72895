/// <summary>
/// A Bezier curve helper; TestLine only creates one.
/// </summary>
public class Bezier
{
}

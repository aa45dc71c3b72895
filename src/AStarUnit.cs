/// <summary>
/// Something standing on an A* grid cell; a cost of 0 or less blocks the cell.
/// </summary>
public class AStarUnit
{
    public int Cost { get; private set; }

    public void SetCost(int cost)
    {
        Cost = cost;
    }
}

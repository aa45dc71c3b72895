/*
 * Builds the grid of cells once in the constructor and keeps it; each FindPath call makes its own
 * arrays of path costs, back-links and closed flags, so the units on the cells are the only state
 * shared between searches. The open set is a priority queue ordered by cost so far plus the
 * heuristic, and BuildPath then walks the back-links from the end cell to give the path.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A* path finding on a grid of cells; a cell costs the sum of its units' costs (1 when empty)
/// and is blocked by a unit of cost 0 or less.
/// </summary>
public class AStarUtils
{
    public class AStarNode
    {
        public int X { get; private set; }
        public int Y { get; private set; }
        private List<AStarUnit> m_lisUnits = new List<AStarUnit>();

        public AStarNode(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Puts a unit on the cell; with clear the units already there are taken off first.
        /// </summary>
        public void AddUnit(AStarUnit unit, bool clear)
        {
            if (clear)
                m_lisUnits.Clear();
            m_lisUnits.Add(unit);
        }

        public bool Walkable
        {
            // TrueForAll is true on an empty list, so a cell with no units is walkable.
            get { return m_lisUnits.TrueForAll(u => u.Cost > 0); }
        }

        public int Cost
        {
            get
            {
                // With units on the cell the costs add up: units of cost 2 and 3 make a cell of
                // cost 5.
                if (m_lisUnits.Count == 0)
                    return 1;
                int c = 0;
                foreach (AStarUnit u in m_lisUnits)
                    c += u.Cost;
                return c;
            }
        }

        public override string ToString()
        {
            return string.Format("({0},{1})", X, Y);
        }
    }

    private AStarNode[,] m_arrNodes;

    public int Width { get; private set; }
    public int Height { get; private set; }

    public AStarUtils(int width, int height)
    {
        Width = width;
        Height = height;
        m_arrNodes = new AStarNode[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
                m_arrNodes[x, y] = new AStarNode(x, y);
        }
    }

    public AStarNode GetNode(int x, int y)
    {
        // FindPath relies on this null to skip neighbours past the grid's edges.
        if (x < 0 || y < 0 || x >= Width || y >= Height)
            return null;
        return m_arrNodes[x, y];
    }

    /// <summary>
    /// The first four rows are the straight steps and the last four the diagonal ones; FindPath
    /// takes only the first four without diagonal and prices a step by whether d is below 4, so
    /// this order must hold.
    /// </summary>
    private static readonly int[,] Dirs = { { 0, 1 }, { 0, -1 }, { -1, 0 }, { 1, 0 }, { -1, 1 }, { 1, 1 }, { -1, -1 }, { 1, -1 } };

    /// <summary>
    /// The cheapest path from start to end, both included; null when there is none. With
    /// diagonal the eight neighbours are used, else the four.
    /// </summary>
    public List<AStarNode> FindPath(AStarNode start, AStarNode end, bool diagonal = false)
    {
        // The end cell must be walkable, or no path can reach it.
        if (start == null || end == null || !end.Walkable)
            return null;
        int dirs = diagonal ? 8 : 4;
        float[,] g = new float[Width, Height];
        AStarNode[,] from = new AStarNode[Width, Height];
        bool[,] closed = new bool[Width, Height];
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
                g[x, y] = float.MaxValue;
        }
        PriorityQueue<AStarNode, float> open = new PriorityQueue<AStarNode, float>();
        g[start.X, start.Y] = 0f;
        open.Enqueue(start, Heuristic(start, end, diagonal));
        while (open.Count > 0)
        {
            AStarNode cur = open.Dequeue();
            // A cell is queued again each time a cheaper cost is found, and the older, costlier
            // copies are skipped here instead of being taken out of the queue.
            if (closed[cur.X, cur.Y])
                continue;
            // The end is tested when it is dequeued, not when it is queued, so its cost is final
            // when the path is built.
            if (cur == end)
                return BuildPath(from, end);
            closed[cur.X, cur.Y] = true;
            for (int d = 0; d < dirs; d++)
            {
                AStarNode next = GetNode(cur.X + Dirs[d, 0], cur.Y + Dirs[d, 1]);
                if (next == null || closed[next.X, next.Y] || !next.Walkable)
                    continue;
                // A diagonal step costs the entered cell's cost times the square root of 2: a cell
                // of cost 2 costs about 2.83 diagonally.
                float step = next.Cost * (d < 4 ? 1f : 1.41421356f);
                float cost = g[cur.X, cur.Y] + step;
                if (cost < g[next.X, next.Y])
                {
                    g[next.X, next.Y] = cost;
                    from[next.X, next.Y] = cur;
                    open.Enqueue(next, cost + Heuristic(next, end, diagonal));
                }
            }
        }
        return null;
    }

    private static float Heuristic(AStarNode a, AStarNode b, bool diagonal)
    {
        int dx = Math.Abs(a.X - b.X);
        int dy = Math.Abs(a.Y - b.Y);
        if (!diagonal)
            return dx + dy;
        // On a grid of cost-1 cells this is the cheapest move count: dx 3, dy 1 gives 3.414, the
        // same as two straight steps plus one diagonal.
        return Math.Max(dx, dy) + 0.41421356f * Math.Min(dx, dy);
    }

    private static List<AStarNode> BuildPath(AStarNode[,] from, AStarNode end)
    {
        List<AStarNode> path = new List<AStarNode>();
        // The start cell has no back-link, so the walk stops there; when start and end are the
        // same cell the path holds just that cell.
        for (AStarNode n = end; n != null; n = from[n.X, n.Y])
            path.Add(n);
        path.Reverse();
        return path;
    }
}

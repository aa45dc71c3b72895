/*
 * Builds a 500×500 A* grid and gives the top-left 5×5 cells costs from a table. It then times two
 * searches from (0,0) to (400,400), the second passing true, and logs each time with its path.
 */
using System;
using UnityEngine;

public class PathTest2 : MonoBehaviour
{
    private AStarUtils astar;
    // Start is called before the first frame update
    private void Start()
    {
        astar = new AStarUtils(500, 500);
        // arr[i, j] becomes the cost of cell (i, j); cells outside this 5×5 block get no unit.
        int[,] arr = { { 1, 1, 1, 100, 100 }, { 1, 1, 1, 0, 105 }, { 1, 1, 1, 0, 0 }, { 1, 1, 1, 0, 0 }, { 1, 1, 1, 0, 1 } };
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 5; j++)
            {
                var u = new AStarUnit();
                u.SetCost(arr[i, j]);
                astar.GetNode(i, j).AddUnit(u, true);
            }
        }
        var tt = DateTime.Now;
        var path = astar.FindPath(astar.GetNode(0, 0), astar.GetNode(400, 400));
        Debug.Log(DateTime.Now.Subtract(tt).TotalMilliseconds+" "+ path);

        tt = DateTime.Now;
        var p2 = astar.FindPath(astar.GetNode(0, 0), astar.GetNode(400, 400), true);
        Debug.Log(DateTime.Now.Subtract(tt).TotalMilliseconds + " " + p2);
    }

    // Update is called once per frame
    private void Update()
    {
    }
}

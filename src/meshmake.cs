/*
 * Colors three 50 by 50 tile blocks in rows 0 to 49: columns 0 to 49 red, 50 to 99 green and 100
 * to 149 blue, at alpha 0.9, 0.9 and 0.8.
 */
using UnityEngine;

using CreativeSpore.SuperTilemapEditor;

public class meshmake : MonoBehaviour
{
    public MeshFilter mf;
    public Tilemap map;

    void Start ()
    {
		for( int i = 0; i < 50;i++ )
        {
            for (int j = 0; j < 50; j++)
            {
                map.SetTileColor(i, j, new Color(1, 0, 0, 0.9f));
                
            }
        }

        for (int i = 0; i < 50; i++)
        {
            for (int j = 0; j < 50; j++)
            {
                // The offset of 50 puts this block right after the red one; the next loop uses
                // 100.
                map.SetTileColor(i + 50, j, new Color(0, 1, 0, 0.9f));
                
            }
        }

        for (int i = 0; i < 50; i++)
        {
            for (int j = 0; j < 50; j++)
            {
                map.SetTileColor(i+100, j, new Color(0, 0, 1, 0.8f));
                
            }
        }
    }
	
	void Update ()
    {
		
	}
}

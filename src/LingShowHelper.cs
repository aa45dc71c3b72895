/*
 * Sets up the Tilemap on this object as a size-by-size grid, optionally filled with one tile in
 * every cell, and sets the texture its material reads as _Mask.
 */
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

public class LingShowHelper : MonoBehaviour
{
    public void Init(int size,bool visible = false,bool fill = true)
    {
        Tilemap map = GetComponent<Tilemap>();
        map.ClearMap();
        map.MaxGridX = size - 1;
        map.MaxGridY = size - 1;
        map.AllowPaintingOutOfBounds = false;
        map.IsBurshMode = true;
        map.RecalculateMapBounds();

        // The mesh is rebuilt only after filling. With fill false, the cleared map is left without
        // that rebuild.
        if (fill)
        {
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    map.SetTileData(x, y, 1, 0, eTileFlags.None);
                }
            }
            map.UpdateMesh();
        }

        map.IsVisible = visible;
    }

    public void SetTex(Texture tex)
    {
        Tilemap map = GetComponent<Tilemap>();
        map.Material.SetTexture("_Mask", tex);
    }
}

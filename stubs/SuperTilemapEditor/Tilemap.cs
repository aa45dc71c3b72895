// Stand-in for the SuperTilemapEditor asset (the project's modified copy): tiles and tile colours are kept
// in a grid and read back; nothing is meshed or drawn. BrushUtil's grid maths is real.
using System.Collections.Generic;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public enum eTileFlags
    {
        None = 0,
        FlipH = 1,
        FlipV = 2,
        Rot90 = 4,
    }

    public class Tile
    {
        public Rect uv;
    }

    public class TilesetBrush : ScriptableObject
    {
        public Rect uv;

        public Rect GetAnimUV()
        {
            return uv;
        }
    }

    public class Tileset : ScriptableObject
    {
        public Texture2D AtlasTexture;
        public List<Tile> Tiles = new List<Tile>();
        public Dictionary<int, TilesetBrush> Brushes = new Dictionary<int, TilesetBrush>();

        public Tile GetTile(int id)
        {
            return id >= 0 && id < Tiles.Count ? Tiles[id] : null;
        }

        public TilesetBrush FindBrush(int id)
        {
            TilesetBrush brush;
            Brushes.TryGetValue(id, out brush);
            return brush;
        }
    }

    public static class BrushUtil
    {
        public static int GetGridX(Vector2 position, Vector2 cellSize)
        {
            return Mathf.FloorToInt(position.x / cellSize.x);
        }

        public static int GetGridY(Vector2 position, Vector2 cellSize)
        {
            return Mathf.FloorToInt(position.y / cellSize.y);
        }
    }

    public class Tilemap : MonoBehaviour
    {
        public struct TileData
        {
            public int TileId;
            public int BrushId;
            public eTileFlags Flags;
        }

        public Tileset Tileset;
        public Material Material = new Material((Shader)null);
        public Vector2 CellSize = Vector2.one;
        public int MinGridX;
        public int MinGridY;
        public int MaxGridX;
        public int MaxGridY;
        public bool AllowPaintingOutOfBounds = true;
        public bool IsBurshMode;
        public bool IsVisible = true;
        public int SortMapY;

        readonly Dictionary<long, TileData> tiles = new Dictionary<long, TileData>();
        readonly Dictionary<long, Color> colors = new Dictionary<long, Color>();

        static long Key(int x, int y)
        {
            return ((long)x << 32) | (uint)y;
        }

        bool InBounds(int x, int y)
        {
            return AllowPaintingOutOfBounds || (x >= MinGridX && x <= MaxGridX && y >= MinGridY && y <= MaxGridY);
        }

        public void SetTileData(int gridX, int gridY, int tileId, int brushId, eTileFlags flags = eTileFlags.None)
        {
            if (InBounds(gridX, gridY))
                tiles[Key(gridX, gridY)] = new TileData { TileId = tileId, BrushId = brushId, Flags = flags };
        }

        public bool TryGetTileData(int gridX, int gridY, out TileData data)
        {
            return tiles.TryGetValue(Key(gridX, gridY), out data);
        }

        public void SetTileColor(int gridX, int gridY, Color color)
        {
            if (InBounds(gridX, gridY))
                colors[Key(gridX, gridY)] = color;
        }

        public Color GetTileColor(int gridX, int gridY)
        {
            Color c;
            return colors.TryGetValue(Key(gridX, gridY), out c) ? c : Color.white;
        }

        public void Erase(int gridX, int gridY)
        {
            tiles.Remove(Key(gridX, gridY));
            colors.Remove(Key(gridX, gridY));
        }

        public void ClearMap()
        {
            tiles.Clear();
            colors.Clear();
        }

        /// <summary>
        /// Empty here, so the Min/Max grid fields keep whatever was set on them; the asset's
        /// version recomputes them from the painted tiles.
        /// </summary>
        public void RecalculateMapBounds()
        {
        }

        public void Refresh()
        {
        }

        public void UpdateMesh()
        {
        }
    }
}

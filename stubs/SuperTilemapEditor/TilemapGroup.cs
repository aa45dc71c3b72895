// Stand-in for SuperTilemapEditor's TilemapGroup: the tilemaps under one parent.
using System.Collections.Generic;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public class TilemapGroup : MonoBehaviour
    {
        public List<Tilemap> Tilemaps = new List<Tilemap>();
    }
}

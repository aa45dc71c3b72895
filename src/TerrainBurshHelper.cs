/*
 * Paints the splat control mask and the colour mask of a Tilemap-based terrain. Init sizes the
 * tilemap to size×size cells and creates a control mask for this instance at 4 texels per cell. It
 * also creates a static colour mask that all instances share, counted through OnDestroy, and binds
 * both masks to the tilemap material. DrawBrush sets tile data on the cell, and optionally on its
 * eight neighbours, and blends a brush texture's alpha into a mask. The changes only appear once
 * UpdateMask applies the textures and rebuilds the tilemap mesh.
 */
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

public class TerrainBurshHelper : MonoBehaviour
{
    Tilemap map;
    public Texture2D mask;
    public static Texture2D colormask;
    static int colormaskUsers;
    bool usesColormask;
    public Texture2D[] brushs;

    public bool DrawColorMask;

    /// <summary>
    /// Mask texels per map cell along each axis.
    /// </summary>
    int mapMask = 4;
    int MapSize = 256;
    public void Init(int size)
    {
        MapSize = size;
        map = GetComponent<Tilemap>();
        map.MaxGridX = MapSize - 1;
        map.MaxGridY = MapSize - 1;
        map.AllowPaintingOutOfBounds = false;
        map.IsBurshMode = true;
        map.RecalculateMapBounds();
        mask = new Texture2D(MapSize * mapMask, MapSize * mapMask, TextureFormat.RGBA32, false);
        // The colour mask is static and shared; only the first instance creates it and fills its
        // initial values.
        if (!usesColormask)
        {
            usesColormask = true;
            colormaskUsers++;
        }
        // The shared mask keeps the size of whichever Init created it; only a newly created
        // texture is reset to opaque black.
        bool fillColor = colormask == null;
        if(fillColor)
        {
            
            colormask = new Texture2D(MapSize * mapMask, MapSize * mapMask, TextureFormat.RGBA32, false);
        }
            // Every control-mask texel starts pure red, the same colour DrawBrush uses for index
            // 0.
            for (int j = 0; j < mask.width; j++)
            {
                for (int i = 0; i < mask.height; i++)
                {
                    mask.SetPixel(j,i,new Color(1f,0,0,1f));
                    if (fillColor)
                        colormask.SetPixel(j,i,new Color(0,0,0, 1f));
                }
            }
       
        map.Material.SetTexture("_ControlMask", mask);
        map.Material.SetTexture("_ColorMask", colormask);
    }

    private void OnDestroy()
    {
        // The last instance using the shared colour mask destroys and clears it, so the next Init
        // creates a fresh one.
        if (usesColormask)
        {
            usesColormask = false;
            if (--colormaskUsers == 0)
            {
                Destroy(colormask);
                colormask = null;
            }
        }
    }

    public void SetSnowTex(Texture tex)
    {
        map.Material.SetTexture("_Snow", tex);

    }
    public void UpdateMask()
    {
        mask.Apply();
        colormask.Apply();
        map.UpdateMesh();
    }

    public void SetTexture(int index, Texture2D tex)
    {
        map.Material.SetTexture("_Splat" + index, tex);
    }

    public void ClearBrush(int PuX, int PuY)
    {

        map.Erase(PuX, PuY);
    }

    /// <summary>
    /// Maps index 1, 2 and 3 to green, blue and clear, and any other index to red. justcolor skips
    /// the control mask. The colour mask is painted only when DrawColorMask is set, and with hide
    /// true so the tilemap cells are not set a second time.
    /// </summary>
    public void DrawBrush(int PuX, int PuY, int index, Color vcolor, bool hide = false, bool outline = false, int brushindex = -1, bool justcolor = false)
    {
        Color c = Color.red;

        if (index == 1)
            c = Color.green;

        if (index == 2)
            c = Color.blue;

        if (index == 3)
            c = Color.clear;


        if (!justcolor)
        {
            DrawBrush(mask, PuX, PuY, c, hide, outline, brushindex);
        }

        // White becomes opaque black, the value the colour mask is initialised with.
        if (vcolor == Color.white)
        {
            vcolor = new Color(0, 0, 0, 1);
        }

        if (DrawColorMask)
            DrawBrush(colormask, PuX, PuY, vcolor, true, false, brushindex);
    }
    public void DrawBrush(Texture2D tex, int PuX, int PuY, Color c, bool hide = false, bool outline = false, int brushindex = -1)
    {
        if (!hide)
        {
            map.SetTileData(PuX, PuY, 0, 0);
            if (outline)
            {
                map.SetTileData(PuX, PuY + 1, 0, 0);
                map.SetTileData(PuX, PuY - 1, 0, 0);
                map.SetTileData(PuX + 1, PuY + 1, 0, 0);
                map.SetTileData(PuX + 1, PuY - 1, 0, 0);
                map.SetTileData(PuX + 1, PuY, 0, 0);
                map.SetTileData(PuX - 1, PuY + 1, 0, 0);
                map.SetTileData(PuX - 1, PuY - 1, 0, 0);
                map.SetTileData(PuX - 1, PuY, 0, 0);
            }
            
        }

        // Cell coordinates become mask texel coordinates.
        PuX *= mapMask;
        PuY *= mapMask;

        // Seeding from the texel position makes a given cell always pick the same random brush;
        // this reseeds UnityEngine.Random for all callers.
        if (brushindex == -1)
        {
            //给个种子，同一个格子应该种子都是一样的
            UnityEngine.Random.InitState(PuX * 1000 + PuY);
            brushindex = Random.Range(0, brushs.Length);
        }
        var brush = brushs[brushindex];
        // Centres the brush footprint on the cell. A brush of w pixels covers w*4/8 = w/2 texels,
        // so a 16-pixel brush spans 8 texels and shifts back by (8-4)/2 = 2.
        PuX -= ((int)(brush.width * mapMask / 8f) - mapMask) / 2;
        PuY -= ((int)(brush.height * mapMask / 8f) - mapMask) / 2;
        for (int j = 0; j < brush.width; j++)
        {
            for (int i = 0; i < brush.height; i++)
            {

                float x = j * mapMask / 8.0f;
                float y = i * mapMask / 8.0f;

                //间隔2
                if (x % 1 > 0 || y % 1 > 0)
                    continue;

                var xx = (int)x;
                var yy = (int)y;

                int nx = PuX + xx;
                int ny = PuY + yy;
                var brushpc = brush.GetPixel(j, i);

                // Brush alpha scaled to 80% is the blend weight toward c, so a single stroke never
                // fully replaces the existing colour.
                float a = brushpc.a * 0.8f;

                var mpc = tex.GetPixel(nx, ny);
                mpc = Color.Lerp(mpc, c, a);
                tex.SetPixel(nx, ny, mpc);
            }
        }
    }

}

using System;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using CreativeSpore.SuperTilemapEditor;
using ObnoVo;

public class GMyLoader : GLoader
{
	public GMyLoader()
	{
	}

	protected override void LoadExternal()
	{
		if (this.url.StartsWith("thing://"))
		{
			LoadThing();
			return;
		}
		if (this.url.StartsWith("https://") || this.url.StartsWith("http://"))
		{
            LoadWWW(this.url);
			return;
		}
		if (this.url.StartsWith("thingid://"))
		{
			LoadThingID();
			return;
		}

        LoadPath(this.url,Color.white,Color.white);
    }

    void LoadWWW(string path)
    {
        // The callback gets null when the fetch produced no texture, which is reported as a load
        // failure.
        RenderPool.Instance.GetWWWTexture(path, (Texture2D obj) => {
            if (obj == null)
            {
                onExternalLoadFailed();
                return;
            }
            NTexture t = new NTexture(obj);
            onExternalLoadSuccess(t);
        });
    }

    /// <summary>
    /// If a mask was requested but no mask sprite is found, defcolor is used as the tint instead of
    /// color.
    /// </summary>
    void LoadPath(string path,Color color,Color defcolor, string shader = null, string maskpath=null)
    {
        Texture2D texture;
        Sprite mask = null;
        Vector2 maskOffset = Vector2.zero;
        bool hasmask = !string.IsNullOrEmpty(maskpath);
        if (hasmask) {
            mask = RenderPool.Instance.GetSprite(maskpath);
            if (mask == null) {
                // Fallback mask name drops the path's last character, so "Wall0" is retried as
                // "Wall_alp".
                maskpath = path.Substring(0, path.Length - 1) + "_alp";
                mask = RenderPool.Instance.GetSprite(maskpath);
            }
        }

        if (RenderPool.Instance != null)
        {
            Sprite t = RenderPool.Instance.GetSprite(path);
            if (t == null)
            {
                onExternalLoadFailed();
                return;
            }

            if (mask != null) {
                    // Lines up the mask and sprite by their pivots, then takes the gap between
                    // their atlas rects; dividing by the mask texture size turns it into a UV
                    // offset.
                    float mx = mask.textureRect.x + (mask.pivot.x - t.pivot.x) - t.textureRect.x;
                    float my = mask.textureRect.y + (mask.pivot.y - t.pivot.y) - t.textureRect.y;
               maskOffset = new Vector2(mx / mask.texture.width, my / mask.texture.height);
            }

            NTexture tex = new NTexture(t.texture, t.textureRect);
            tex.stuffColor = hasmask && mask == null ? defcolor : color;
            tex.shader = shader;
            tex.maskTexture = mask == null ? null : mask.texture;
            tex.maskUVOffst = maskOffset;
            onExternalLoadSuccess(tex);

        }
        else
        {
            // Without a RenderPool this loads this.url from Resources, and no mask UV offset is
            // set.
            texture = Resources.Load(this.url, typeof(Texture2D)) as Texture2D;
            if (texture != null)
            {
                NTexture tex = new NTexture(texture);
                tex.stuffColor = hasmask && mask == null ? defcolor : color;
                tex.shader = shader;
                tex.maskTexture = mask == null ? null :mask.texture;
                onExternalLoadSuccess(tex);
            }
            else
            {
                onExternalLoadFailed();
            }
        }
    }

	void LoadThingID()
	{
		string id = url.Substring(10);
		int tid = int.Parse(id);
		Thing t = ThingMgr.Instance.FindThingByID(tid);
		if (t == null)
		{
			onExternalLoadFailed();
			return;
		}

		string texpath = null;
		string stuffname = t.StuffDef == null ? null : t.StuffDef.Name;
		if (t.ThingType == g_emThingType.Item)
		{
			ItemThing it = t as ItemThing;
			// FaBao items are drawn with the texture of the def their Fabao.Oitem names, not their
			// own.
			if (it.IsFaBao)
			{
				texpath = ThingMgr.Instance.GetDef(g_emThingType.Item, it.Fabao.Oitem).GetTexPath(-1);
			}
		}

		LoadThing(t.ThingType, t.def.Name, stuffname, texpath);
	}

	/// <summary>
	/// Tint order: def.Color, replaced by the material's main colour when a stuff is given, then by
	/// its floor or roof colour for such buildings, and forced to white when NoColour is set.
	/// </summary>
	void LoadThing(g_emThingType thingtype, string thingname, string stuffname, string texpath=null)
	{
		ThingDef def = ThingMgr.Instance.GetDef(thingtype, thingname);
		if (def == null)
		{
 			onExternalLoadFailed();
			return;
		}
        bool hasmask = false;
        if (def.Type == g_emThingType.Building)
        {
            // Only buildings ask for an "_alp" mask.
            hasmask = true;
        }

		Color c = def.Color;
		ThingDef stuffdef = null;
		if (!string.IsNullOrEmpty(stuffname))
		{
			stuffdef = ThingMgr.Instance.GetDef(g_emThingType.Item, stuffname);
			c = stuffdef.Item.BeMaterial.ColorWhenBeMain;
			if (def.Building != null)
			{
				if (def.Building.IsFloor > 0)
				{
					c = stuffdef.Item.BeMaterial.ColorWhenBeFloor;
				}
				else if (def.Building.IsRoof > 0)
				{
					c = stuffdef.Item.BeMaterial.ColorWhenBeRoof;
				}

				if (def.Building.NoColour > 0)
				{
					c = Color.white;
				}
			}
		}

		// A texpath passed in by the caller wins over the def's own path.
		if (string.IsNullOrEmpty(texpath))
		{
			texpath = def.GetTexPath(0);
		}

		if (!string.IsNullOrEmpty(texpath))
		{
			//兼容木头不同需要写一些特殊的_Wood后缀 尽量少写
			string rpath = texpath;
			string mpath = texpath;
			if (stuffdef != null)
			{
				if (stuffdef.Item.Lable == g_emItemLable.Wood || stuffdef.Item.Lable == g_emItemLable.WoodBlock)
				{
					// The "_Wood" variant is used only when such a sprite exists; otherwise the
					// plain path stays.
					string wpath = mpath + "_Wood";
					Sprite test = RenderPool.Instance.GetSprite(wpath);
					if (test != null)
					{
						mpath = wpath;
					}
				}
			}

            string alppath = string.Empty;
            if (hasmask) {
                alppath = mpath + "_alp";
            }

			// The stuff shader is applied only when a stuff name is present.
			string sdfstr = "Sprites/Sprites-UIStuff";
			if (string.IsNullOrEmpty(stuffname))
			{
				sdfstr = null;
			}
            LoadPath(mpath, c, def.Color, sdfstr, alppath);
			return;
		}
		else
		{
			//Tilemap
			if (def.TileID != 0 
				|| (def.Building != null && def.Building.IsFloor > 0))
			{
				int tileid = def.TileID;
				if (def.Building != null && def.Building.IsFloor > 0)
				{
					// Floors take their tile from the terrain def named by FloorDefName.
					tileid = TerrainMgr.Instance.GetTerraniDef(def.Building.FloorDefName).TiledID;
				}

				//检验替换TileID
				if (def.Building != null && def.Building.BeMade.InheritStuffTileID > 0 && stuffdef != null)
				{
					tileid = stuffdef.Item.BeMaterial.BuildingTileIDWhenBeMain;
				}

				string sdfstr = "Sprites/Sprites-UIStuff";
				// The shader is dropped when there is no stuff, or when the def has its own TileID
				// and neither inherits the stuff tile nor is a floor.
				if (string.IsNullOrEmpty(stuffname)
				  || (def.TileID != 0 && (def.Building == null || (def.Building.BeMade.InheritStuffTileID == 0 && def.Building.IsFloor <= 0))))
				{
					sdfstr = null;
				}

				Tileset ts = MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuilding).Tileset;
				if (def.Building != null && def.Building.IsFloor > 0)
				{
					c = c * 0.5f; //地板颜色一般很浅
				}

				// A positive id picks a single tile; a negative id names a brush by its negation,
				// so -5 uses brush 5; zero falls through to failure.
				if (tileid > 0)
				{
					Tile t = ts.GetTile(tileid);
					NTexture tex = new NTexture(ts.AtlasTexture);
					tex.uvRect = t.uv;
					tex.stuffColor = c;
					tex.shader = sdfstr;
					onExternalLoadSuccess(tex);
					return;
				}
				else if (tileid < 0)
				{
					TilesetBrush br = ts.FindBrush(-tileid);
					NTexture tex = new NTexture(ts.AtlasTexture);
					tex.uvRect = br.GetAnimUV();
					tex.stuffColor = c;
					tex.shader = sdfstr;
					onExternalLoadSuccess(tex);
					return;
				}
			}
		}

		// Reached when there is no texture path and no usable tile id.
		onExternalLoadFailed();
	}

	void LoadThing()
	{
		//"thing://" +(g_emThingType) + "," + thingname + "," + stuffname
		string split = url.Substring(8);
		string[] ss = split.Split(',');
		g_emThingType thingtype = (g_emThingType)(int.Parse(ss[0]));
		string thingname = ss[1];
		string stuffname = string.Empty;
		if (ss.Length > 2)
		{
			stuffname = ss[2];
		}

		LoadThing(thingtype, thingname, stuffname);
	}
}

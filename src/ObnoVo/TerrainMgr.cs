/*
 * Loads terrain definitions from every XML file under Settings/TerrainDef into a map keyed by
 * name, applies language text, and exposes a static Instance and a cached Sand def. Inheritance
 * from a Parent def or from TerrainDef._Base, and the tag data, are resolved lazily on the first
 * lookup of each def.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Xml.Serialization;
using UnityEngine;
using XLua;
namespace ObnoVo
{
	[LuaCallCSharp(GenFlag.No)]
	public class TerrainMgr : IManagerModule
	{
		private Dictionary<string, TerrainDef> m_mapTerrainDefs;
		public static TerrainDef Sand;
		public static TerrainMgr Instance;
		public TerrainMgr()
		{
			this.m_mapTerrainDefs = new Dictionary<string, TerrainDef>();
		}
		public override void Init()
		{
			KLog.Log(KLogLevel.Default, "Load TerrainDef", new object[0]);
			this.m_mapTerrainDefs.Clear();
			TerrainMgr.Instance = this;
			ModsMgr.Instance.LoadXmlDefs<TerrainDefs>("Settings/TerrainDef", delegate(TerrainDefs defs, int flag)
			{
				foreach (TerrainDef current in defs.Terrains)
				{
					// A later file with the same Name replaces the earlier def.
					this.m_mapTerrainDefs[current.Name] = current;
				}
			}, "*.xml");
			ModsMgr.Instance.DoXmlDefsLanguage<TerrainDef>("Settings/TerrainDef", this.m_mapTerrainDefs);
			KLog.Log(KLogLevel.Default, "Load TerrainDef Count:" + this.m_mapTerrainDefs.Count, new object[0]);
			// Looked up only after loading, because GetTerraniDef asserts that the name exists.
			TerrainMgr.Sand = this.GetTerraniDef("Sand");
		}
		public TerrainDef GetTerraniDef(string name)
		{
			GException.G_Assert(this.m_mapTerrainDefs.ContainsKey(name), null);
			TerrainDef terrainDef = this.m_mapTerrainDefs[name];
			if (!terrainDef._Init)
			{
				TerrainDef baseclass = TerrainDef._Base;
				if (!string.IsNullOrEmpty(terrainDef.Parent))
				{
					// The recursion resolves the parent first, so a child merges with a parent
					// that has already merged with its own parent.
					baseclass = this.GetTerraniDef(terrainDef.Parent);
				}
				terrainDef = GameUlt.InheritClass<TerrainDef>(terrainDef, baseclass, null);
				terrainDef.TagData = new TagData(null);
				if (terrainDef.Tags != null && terrainDef.Tags.Count > 0)
				{
					foreach (TagDef current in terrainDef.Tags)
					{
						terrainDef.TagData.SetTag(current.Name, current.Level);
					}
				}
				// Marking the def stops later lookups from merging it again.
				terrainDef._Init = true;
			}
			return terrainDef;
		}
		public override void Destroy()
		{
			TerrainMgr.Sand = null;
            TerrainMgr.Instance = null;
        }
	}
}

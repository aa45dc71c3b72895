/*
 * Owns the current World and carries it through creation, saving and loading. Create is a
 * coroutine that builds a new world and map, and Save packs the world, things, areas, commands,
 * fog and render pool into one SL_World. Loading runs Load, then AfterLoad, then AfterLoad2, which
 * clears IsLoading. Step and Render pass straight to curWorld and need it to be set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FoW;
using UnityEngine;
using ObnoVo.SaveLoad;
using XLua;

namespace ObnoVo
{
	[LuaCallCSharp(GenFlag.No)]
	public class WorldMgr : IManagerModule
	{
		public World curWorld;
		public bool IsLoading;

		public static WorldMgr Instance
		{
			get;
			private set;
		}

		public override void Init()
		{
			WorldMgr.Instance = this;
		}

		private void SaveFog()
		{
		}

		public override void Save(SL_GAME gamedata)
		{
			SL_World sL_World = new SL_World();
			gamedata.World = sL_World;
			// Stores a reference to the live World object rather than a copy.
			sL_World.world = World.Instance;
			sL_World.thing = ThingMgr.Instance.GetSaveData();
			sL_World.areas = AreaMgr.Instance.GetSaveData();
			sL_World.cmds = CommandMgr.Instance.GetSaveData();
			sL_World.fog = FogOfWar.current.Drawer.GetSaveData();
			RenderPool.Instance.Save(sL_World);
		}

		public override IEnumerator Load(SL_GAME gamedata)
		{
			// Any exception during the restore is logged and flags LoadFail, and TempMods is
			// appended to FaildMsg when it is set. Either way, the coroutine ends without
			// yielding.
			try
			{
				SL_World sL_World = gamedata.World;
				// Areas, things and commands are restored before the World is rebuilt from its
				// saved data.
				AreaMgr.Instance.LoadSaveData(sL_World.areas);
				ThingMgr.Instance.LoadSaveData(sL_World.thing);
				CommandMgr.Instance.LoadSaveData(sL_World.cmds);
				this.curWorld = new World(sL_World.world);
				// The rebuilt map gets its back reference to the new World before it is drawn.
				this.curWorld.map.World = this.curWorld;
				// Both the top and roof tilemaps sort by Y over the map size; Create sets the same
				// value from GameMain.MapSize.
				MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuildingTop).SortMapY = this.curWorld.map.Size;
				MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuildingRoof).SortMapY = this.curWorld.map.Size;
				this.curWorld.map.Draw();
				FogOfWar.current.Drawer.Load(gamedata.World.fog);
				RenderPool.Instance.Load(sL_World);
			}
			catch (Exception e)
			{
				KLog.Err(e.ToString());
				GameWatch.Instance.Error = g_emGameError.LoadFail;
				if (GameWatch.Instance.TempMods != null)
				{
					GameWatch.Instance.FaildMsg = GameWatch.Instance.FaildMsg + GameWatch.Instance.TempMods + "\n";
				}
			}
			yield break;
		}

		public override void AfterLoad(SL_GAME data)
		{
			// Fog data is applied in two stages: Drawer.Load during Load, and LoadSaveData here,
			// before the world and the other managers run their after-load steps.
			FogOfWar.current.Drawer.LoadSaveData(data.World.fog);
			this.curWorld.LoadStart();
			ThingMgr.Instance.AfterLoad();
			AreaMgr.Instance.AfterLoad();
			CommandMgr.Instance.AfterLoad();
			RenderPool.Instance.AfterLoad(data.World);
		}

		public override void AfterLoad2(SL_GAME data)
		{
			CommandMgr.Instance.AfterLoad2();
			this.IsLoading = false;
		}

		public IEnumerator Create()
		{
			GameWatch.Instance.TipTitle = TFMgr.Get("生成世界");
			this.curWorld = new World();
			this.curWorld.GameMode = GameWatch.Instance.Mode;
			this.curWorld.NewBee = GameWatch.Instance.NewbeeMode;
			this.curWorld.SaveID = GlobleDataMgr.Instance.GetSaveID();
			this.curWorld.UserID = GlobleDataMgr.Instance.GetUserKey();
			this.curWorld.RealMode = GameWatch.Instance.RealMode;
			MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuildingTop).SortMapY = GameMain.Instance.MapSize;
			MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuildingRoof).SortMapY = GameMain.Instance.MapSize;
			PlacesMgr.Instance.MakeRandomPlaces();
			yield return this.curWorld.MakeMap(GameMain.Instance.MapSize);
			GameWatch.Instance.CoroutineTip = TFMgr.Get("开天辟地");
			// Draw runs once inside the WaitUntil predicate. The predicate returns true at its
			// first check, so the coroutine carries on right after the draw.
			yield return new WaitUntil(delegate
			{
				this.curWorld.map.Draw();
				return true;
			});
			// The second argument is 11 under QuickBuild and 7 otherwise.
			this.curWorld.Start(8, !GameMain.Instance.QuickBuild ? 7 : 11);
			GameWatch.Instance.CoroutineTip = string.Empty;
		}

		public override void Step(float dt)
		{
			this.curWorld.Step(dt);
		}

		public override void Destroy()
		{
			if (this.curWorld != null)
			{
				this.curWorld.Destroy();
			}
			WorldMgr.Instance = null;
		}

		public void Render(float dt)
		{
			this.curWorld.Render(dt);
		}
	}
}

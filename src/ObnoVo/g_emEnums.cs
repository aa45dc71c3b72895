/*
 * Declares the enums and the one constant class that the game's code shares: kinds of things,
 * directions, job and path states, NPC skills, properties and flags, commands, UI modes and select
 * sorts, events, item labels, building and plant states, and fight and weather kinds. Many members
 * are given explicit numbers because the code compares, orders or indexes by those numbers.
 * Several enums also give two or more names the same value; such names compare equal, and
 * Enum.ToString may return either of them. g_emGameMode and g_emWorldFlag values are written into
 * World's save.
 */
using System;

namespace ObnoVo
{
	/// <summary>
	/// When GetThingType returns None, UILogicMode_SelectThingsBase.ApplyKey looks up no thing and
	/// passes null, so the cell itself is the target. Null (-1) is a separate value from None.
	/// </summary>
	public enum g_emThingType
	{
		Null = -1,
		None = 0,
		Npc = 1,
		Item = 2,
		Building = 3,
		Plant = 4,
		Space = 5,
		CMD = 6
	}

	public enum g_emThingDir
	{
		None = 0,
		Up = 1,
		Right = 2,
		Down = 3,
		Left = 4,
		/// <summary>
		/// Max lies one past Left, at 5.
		/// </summary>
		Max = 5
	}

	/// <summary>
	/// Values index GridMgr's direction table: 0 is the cell itself, 5-8 the diagonals.
	/// </summary>
	public enum g_emGridDir
	{
		Up = 1,
		Down = 2,
		Left = 3,
		Right = 4
	}

	public enum g_emJobToilState
	{
		None = 0,
		Pause = 1,
		Runing = 2,
		Succeeded = 3,
		Interrupt = 4
	}

	public enum g_emPathEndMode
	{
		OnPos = 0,
		Touch = 1,
		TouchOnly = 2,
		AroundTouchOnly = 3,
		Immediately = 4
	}

	/// <summary>The results of Map.CheckPath, which gives a grid key: noway when none is reached.</summary>
	public static class g_map_path_status
	{
		public const int noway = 0;
		public const int ok = 1;
	}

	public enum g_emBehaviourKind
	{
		Need = 0,
		Magic = 1,
		Work = 2,
		Free = 3
	}

	/// <summary>
	/// OutFire..Xiulian are the work kinds; the work window lists Treat and Cooking..15.
	/// </summary>
	public enum g_emBehaviourWorkKind
	{
		None = 0,
		OutFire = 1,
		Treat = 2,
		Care = 3,
		Cooking = 4,
		Smithing = 5,
		Sew = 6,
		Handwork = 7,
		Plant = 8,
		Hunting = 9,
		Mine = 10,
		Cutoff = 11,
		Build = 12,
		Carry = 13,
		Clean = 14,
		Rest = 15,
		Xiulian = 16,
		/// <summary>
		/// Count is 17, one past Xiulian, and equals the number of members from None to Xiulian.
		/// </summary>
		Count = 17
	}

	/// <summary>
	/// 0-12 are the general skills, 13-15 the cultivation skills.
	/// </summary>
	public enum g_emNpcSkillType
	{
		Fight = 0,
		Qi = 1,
		DouFa = 2,
		DanQi = 3,
		Mining = 4,
		Farming = 5,
		Building = 6,
		Manual = 7,
		SocialContact = 8,
		Art = 9,
		Cooking = 10,
		Medicine = 11,
		Entertain = 12,
		Fabao = 13,
		FightSkill = 14,
		Barrier = 15,
		/// <summary>
		/// Count is 16, the number of skills from Fight to Barrier.
		/// </summary>
		Count = 16
	}

	/// <summary>
	/// Below 5 the attributes (0..10), from 5 the body functions (0..1) in the order of the body function kinds.
	/// </summary>
	public enum g_emNpcBasePropertyType
	{
		Perception = 0,
		Physique = 1,
		Charisma = 2,
		Intelligence = 3,
		Luck = 4,
		Consciousness = 5,
		Movement = 6,
		Operation = 7,
		Feeling = 8,
		Meridian = 9,
		Pain = 10,
		/// <summary>
		/// Count is 11, the number of properties from Perception to Pain.
		/// </summary>
		Count = 11
	}

	public enum g_emNpcSex
	{
		None = 0,
		Male = 1,
		Female = 2
	}

	public enum g_emNpcRank
	{
		None = 0,
		Normal = 1,
		Worker = 2,
		Disciple = 3,
		Elder = 4,
		Joiner = 5
	}

	public enum g_emNpcRaceType
	{
		None = 0,
		Wisdom = 1,
		Human = 2,
		Animal = 3,
		Puppet = 4,
		Special = 5
	}

	/// <summary>
	/// None and Normal are both 0. The other values are 1, 2, 4 and 8, so they can be tested as
	/// bits. Because the enum has no Flags attribute, a mix such as Dying | Coma (10) prints as 10,
	/// not as names.
	/// </summary>
	public enum g_emNpcHealthState
	{
		None = 0,
		Normal = 0,
		Demon = 1,
		Dying = 2,
		Downed = 4,
		Coma = 8
	}

	public enum g_emNpcBodyType
	{
		None = 0,
		Normal = 1,
		Strong = 2,
		Big = 3
	}

	/// <summary>
	/// Members after None take implicit consecutive values, so inserting or removing a member
	/// renumbers every later one. For example, FLAG_ISTEACHER is 3 and TeachFlag is 55.
	/// </summary>
	public enum g_emNpcSpecailFlag
	{
		None = 0,
		FLAG_ISFREE,
		FLAG_ISVISTOR,
		FLAG_ISTEACHER,
		FLAG_BEPICK,
		FLAG_CANTSELECT,
		FLAG_CANNOT_UNEQUPT,
		FLAG_CANTEXPLORESTAY,
		FLAG_EXPLORESTAY,
		FLAG_ANIMAL_LEAVEMAP,
		FLAG_AbsorbGong_5,
		FLAG_AbsorbGong_6,
		FLAG_DROPSOULCRYSTAL,
		FLAG_FIGHTHIDE,
		FLAG_FLYGAWALY,
		FLAG_GLODTITLE,
		FLAG_HAVEUMBRELLA,
		FLAG_Healing_Charisma,
		FLAG_Healing_Intelligence,
		FLAG_Healing_Perception,
		FLAG_Healing_Physique,
		FLAG_LAME,
		FLAG_LEFTHANDED,
		FLAG_MAGIC,
		FLAG_MAGICDAMAGE,
		FLAG_MAGICING,
		FLAG_NEGATIVETIME,
		FLAG_NOCOMMUNICATE,
		FLAG_NOFIGHT,
		FLAG_NOLING,
		FLAG_NOMAGIC,
		FLAG_NOMOOD,
		FLAG_NONEED,
		FLAG_NOSLEEP,
		FLAG_NOTNEGATIVE,
		FLAG_NOTRUNAWAY,
		FLAG_NoDemon,
		FLAG_OPPOSITESEXANI_F,
		FLAG_OPPOSITESEXANI_M,
		FLAG_PRACTICEDIE,
		FLAG_RUNAWAY,
		FLAG_SACRIFICIAL,
		FLAG_SeachSoul,
		FLAG_THUNDERING,
		/// <summary>
		/// From BrokenNeck on, the names lack the FLAG_ prefix. World.PlayerReady adds
		/// FLAG_ISTEACHER with AddSpecialFlag but sets TeachFlag to 1 with SetSpecialFlag.
		/// </summary>
		BrokenNeck,
		CarryKind,
		HelperType,
		LostEye,
		LostHand,
		MapExploring,
		NpcBindPuppet,
		PuppetBindNpc,
		PuppetFrom,
		OutFireCount,
		SkillSing,
		TeachFlag,
		WaitDefection,
		WaitHelping,
		WaitReceive,
		WorkBroken
	}

	public enum g_emNpcCarryKind
	{
		None = 0,
		Thing = 1,
		Water = 2,
		Npc = 3,
		BodyPuppet = 4,
		Explore = 5
	}

	public enum g_emNpcHelperType
	{
		None = 0,
		Help = 1,
		MakeFriend = 2,
		Horde = 3
	}

	/// <summary>
	/// Magic commands lie in [1000, 1022), see UILogicMode_IndividualCommand.
	/// </summary>
	public enum g_emIndividualCommandType
	{
		/// <summary>
		/// Attack through RefiningFabao take the implicit values 0 to 19. Npc restarts the
		/// numbering at 1000, so members added before it stay below the magic range as long as they
		/// number fewer than 980.
		/// </summary>
		Null = -1,
		Attack = 0,
		MulAttack,
		CastSkill,
		MoveNpc,
		ShelfMove,
		ItemShelf,
		ItemShelfFabo,
		EquipItem,
		EatItem,
		Teach,
		Bury,
		BrokenNeck,
		BrokenGodNeck,
		CuiTi,
		Guanding,
		JiangDao,
		KaiGuang,
		PaintCharm,
		RefiningDan,
		RefiningFabao,
		Npc = 1000,
		NpcWithSelf = 1001,
		AbsorbLing = 1002,
		AbsorbLing_Live = 1003,
		DieStay = 1004,
		AbsorbLing_Body = 1005,
		AbsorbLing_Thing = 1006,
		AbsorbLing_Item = 1007,
		Plant = 1008,
		NormalNpcRace = 1009,
		NormalRaceSexNpc = 1010,
		NormalNpc = 1011,
		CloseDoor = 1012,
		BuildPuppet = 1013,
		MakePuppet = 1014,
		MakeSoulCrystal = 1015,
		SoulCrystalLingPowerUp = 1016,
		SoulCrystalYouPowerUp = 1017,
		RebornSelf = 1018,
		RobBodyHigh = 1019,
		RobBodyLow = 1020
	}

	public enum g_emUILogicMode
	{
		/// <summary>
		/// UILogicMode_SelectThingsBase returns to Select when the map is clicked with any button
		/// other than 0.
		/// </summary>
		Select = 0,
		Build = 1,
		Area = 2,
		IndividualCommand = 3,
		MagicCommand = 4
	}

	public enum g_emUICommandType
	{
		AreaStorage = 0,
		AreaPlant = 1,
		AreaTang = 2,
		DiscipleAreaPlant = 3
	}

	/// <summary>
	/// Select cycles Npc..GridArea; the area sorts after Max take the zone icon.
	/// </summary>
	public enum g_emSelectThingSort
	{
		Null = -1,
		None = 0,
		Npc = 1,
		Item = 2,
		Building = 3,
		Plant = 4,
		VBuilding = 5,
		PlantSpace = 6,
		RoomSpace = 7,
		TangSpace = 8,
		StorageSpace = 9,
		/// <summary>
		/// Max (10) follows the last distinct sort, StorageSpace (9).
		/// </summary>
		Max = 10,
		/// <summary>
		/// These three names are aliases. Storage is 9, AreaPlant is 6 and AreaTangt is 8, so each
		/// one is equal to the Space name it points to.
		/// </summary>
		Storage = StorageSpace,
		AreaPlant = PlantSpace,
		AreaTangt = TangSpace
	}

	public enum g_emSelectMode
	{
		Single = 0,
		Line = 1
	}

	/// <summary>
	/// The order matters. OnDragBegin ignores a drag when SelectMode is at most Click, so None (0)
	/// and Click (1) take only single clicks, while Area (2) picks every cell of the dragged
	/// rectangle.
	/// </summary>
	public enum g_emMagicSelectMode
	{
		None = 0,
		Click = 1,
		Area = 2
	}

	public enum g_emMagicTarget
	{
		Point = 0,
		Walkable = 1,
		PathFind = 2,
		InLight = 3,
		Npc = 4,
		Item = 5,
		Building = 6,
		Plant = 7,
		PlayerThing = 8,
		NoItem = 9,
		NoBuilding = 10,
		NoPlant = 11
	}

	/// <summary>
	/// Values run implicitly from None (0). World.Step raises DayChange when DayCount changes, and
	/// WorldWarehouse.ChangeItemCount raises WarehouseItemChange with the item name as an argument.
	/// </summary>
	public enum g_emEvent
	{
		None = 0,
		DayChange,
		HotKey,
		SelectNpc,
		ThingUpdate,
		AreaUpdate,
		BagUpdate,
		BagBegUpdate,
		EquipUpdate,
		BuildingAddTask,
		WarehouseItemChange,
		EsotericaChanged,
		FightBodyBeHit,
		WillFightBodyBeHit,
		FristMeet,
		IndividualEnter,
		IndividualUpdate,
		IndividualApply,
		IndividualLeave,
		ModifierFavour,
		ModifierMood,
		NpcBeKick,
		NpcDeath,
		NpcDefection,
		NpcGod,
		NpcHealthChanged,
		NpcPracticeChange,
		NpcPropertyChange,
		NpcPutDown,
		NpcSlotChanged,
		PlaceUpdate,
		SecretUpdate,
		UpdateNpcView,
		UpdateNpcWeapon,
		UpdateSchool,
		UpdateThingHUD,
		UpdateUIBntLine,
		WeatherUpdate
	}

	/// <summary>
	/// WorldWarehouse keeps one total per label; FoodCount reads the total under Food (1). Members
	/// are numbered implicitly from Other (0).
	/// </summary>
	public enum g_emItemLable
	{
		Other = 0,
		Food,
		Meat,
		Ingredient,
		Condiment,
		Plant,
		PlantProduct,
		Wood,
		WoodBlock,
		Rock,
		RockBlock,
		Metal,
		MetalBlock,
		Leather,
		Cloth,
		LeftoverMaterial,
		Garbage,
		LingStone,
		SoulCrystal,
		Drug,
		Dan,
		SpellPaper,
		Spell,
		Esoterica,
		Tool,
		Weapon,
		Clothes,
		Hat,
		Trousers,
		FightFabao,
		TreasureFabao
	}

	public enum g_emItemKind
	{
		None = 0,
		Material = 1,
		Equipment = 2
	}

	public enum g_emItemFashionType
	{
		Any = 0
	}

	/// <summary>
	/// Slot keys: body slots below 1000, hand slots Weapon..End (NpcEquipData walks up to 1007).
	/// </summary>
	public enum g_emEquipType
	{
		None = 0,
		Clothes = 1,
		Hat = 2,
		Trousers = 3,
		Esoterica = 4,
		AtkFabao = 5,
		Fu1 = 6,
		Fu3 = 8,
		Weapon = 1000,
		Tool1 = 1001,
		Tool4 = 1004,
		End = 1007
	}

	public enum g_emWeaponKind
	{
		None = 0,
		Sword = 1,
		Spear = 2,
		Double = 3,
		Glove = 4,
		Bow = 5
	}

	public enum g_emNpcAniIdleKind
	{
		None = 0,
		Fight = 1,
		RH_Fight = 2,
		DB_Fight = 3,
		BOW_FIGHT = 4
	}

	public enum g_emNpcAniKind
	{
		None = 0
	}

	/// <summary>
	/// Jin..Tu are 1..5; EARTH is the last element, PHYSICS and NONE mark fight skills and plain recipes.
	/// </summary>
	public enum g_emElementKind
	{
		/// <summary>
		/// None, NONE and PHYSICS are all 0, and Tu and EARTH are both 5. At run time a value
		/// cannot tell which of the names it was written as.
		/// </summary>
		None = 0,
		NONE = 0,
		PHYSICS = 0,
		Jin = 1,
		Mu = 2,
		Shui = 3,
		Huo = 4,
		Tu = 5,
		EARTH = 5
	}

	public enum g_emElementRelation
	{
		None = 0,
		Same = 1,
		Born = 2,
		Contrary = 3
	}

	public enum g_emNeedType
	{
		/// <summary>
		/// The enum has no member at 0, so default(g_emNeedType) is an unnamed value.
		/// </summary>
		Food = 1,
		Water = 2,
		Rest = 3,
		Fun = 4,
		Practice = 5,
		Demons = 6,
		MindState = 7
	}

	public enum g_emProduceKind
	{
		None = 0,
		Cooking,
		CutWood,
		StoneWork,
		Smithing,
		Sew,
		Handwork,
		DrugProduct,
		RefiningDan,
		Sacrifice
	}

	/// <summary>
	/// Ordered by progress: 1..Building_Op under construction, from 6 built (WaitMove..WaitMoveHere moving).
	/// </summary>
	public enum g_emBuildingState
	{
		/// <summary>
		/// Building and Building_Op are both 5. Stoped (9) and Destroied (10) also lie above
		/// WaitMove (6), so a test of state &gt;= WaitMove counts them as well.
		/// </summary>
		Created = 0,
		Marking = 1,
		WaitMats = 2,
		WaitingMats = 3,
		WaitBuild = 4,
		Building = 5,
		Building_Op = 5,
		WaitMove = 6,
		WaitMoveHere = 7,
		Working = 8,
		Stoped = 9,
		Destroied = 10
	}

	public enum g_emSchoolData
	{
		NumDisciple = 0,
		NumWorker,
		NumDie,
		KillDisciple,
		KillNormal,
		WaitAccept,
		WaitReceive,
		Help,
		Explore,
		FoundPlace,
		FoundEsoterica,
		Danyao,
		Fabao,
		Fu,
		Magic
	}

	/// <summary>
	/// Three sizes; the later names are the same sizes.
	/// </summary>
	public enum g_emSchoolLevel
	{
		/// <summary>
		/// Because the aliases share values, Zhai == ZhaiZai, Pai == Fort == Centre, and Dong ==
		/// BlessCave == Land all hold.
		/// </summary>
		None = 0,
		Zhai = 1,
		ZhaiZai = 1,
		Pai = 2,
		Fort = 2,
		Centre = 2,
		Dong = 3,
		BlessCave = 3,
		Land = 3
	}

	/// <summary>
	/// Good ranks above Rank0, bad ranks below it.
	/// </summary>
	public enum g_emPrestigeRank
	{
		/// <summary>
		/// None (-100) lies below Rank23 (-3), so a test of rank &lt; Rank0 is also true for None.
		/// </summary>
		None = -100,
		Rank23 = -3,
		Rank22 = -2,
		Rank21 = -1,
		Rank0 = 0,
		Rank11 = 1,
		Rank12 = 2,
		Rank13 = 3
	}

	/// <summary>
	/// From best to worst; a room not yet rated is None.
	/// </summary>
	public enum g_emFengshuiRank
	{
		/// <summary>
		/// Larger numbers are worse ranks, so a test such as rank &gt;= Bad picks Bad, VeryBad and
		/// Worst. None (0) sorts before Best.
		/// </summary>
		None = 0,
		Best = 1,
		Good = 2,
		Funny = 3,
		Bad = 4,
		VeryBad = 5,
		Worst = 6
	}

	[Flags]
	public enum g_emRoomKind
	{
		None = 0
	}

	public enum g_emSocialStatus
	{
		None = 0,
		DominantBoss = 1
	}

	public enum g_emNpcTitleType
	{
		Normal = 0,
		Tang = 1,
		TangMaster = 2
	}

	public enum g_emTimePlanning
	{
		None = 0,
		Sleep = 1,
		Eat = 2,
		Practice = 3
	}

	public enum g_emNpcInteractiveKind
	{
		None = 0,
		Talk = 1,
		SayHello = 2,
		Quarrel = 3,
		Neglect = 4,
		Insult = 5,
		DeepTalk = 6,
		Declaration = 9,
		Amuse = 10,
		BeDeclaration = 11,
		Intimacy = 13,
		Tenderness = 14
	}

	/// <summary>
	/// Ordered by weight: the strongest relation of a pair wins.
	/// </summary>
	public enum g_emRelationLevel
	{
		/// <summary>
		/// The implicit values run from None (0) to Enemy (10), so Enemy outweighs Lover (9).
		/// </summary>
		None = 0,
		Normal,
		School,
		Practice2,
		Practice1,
		Friend,
		Family2,
		Family1,
		Fancy,
		Lover,
		Enemy
	}

	public enum g_emSeason
	{
		None = 0,
		Spring = 1,
		Summer = 2,
		Autumn = 3,
		Winter = 4
	}

	public enum g_emWeatherKind
	{
		None = 0,
		Clear,
		Rain,
		Snow,
		Hail,
		SandMist
	}

	public enum g_emMapProperty
	{
		LightAddP = 0,
		LoveRate = 1
	}

	public enum g_emMapEffectKind
	{
		None = 0,
		LingAddion = 1,
		MoveLock = 2
	}

	public enum g_emFunLookSkyType
	{
		Sky = 0,
		Cloud,
		Star,
		Moon,
		SunRise,
		SunDown,
		Rain,
		Snow,
		Room,
		ReadBook,
		Dance
	}

	public enum g_emBodyPartKind
	{
		Any = 0,
		Bone = 1,
		Flesh = 2,
		Organ = 3,
		Meridian = 4,
		Physique = 5,
		Intelligence = 6
	}

	public enum g_emDamageLable
	{
		None = 0,
		Clotting = 1,
		Wound = 2,
		Bruise = 3
	}

	public enum g_emDamageSource
	{
		None = 0,
		Work = 1,
		Fire = 2,
		Rot = 3
	}

	public enum g_emHarvestTag
	{
		Harvest = 0,
		Cut,
		Dig,
		SquatCollection,
		StandCollection
	}

	public enum g_emPlantKind
	{
		LowPlant = 0,
		HighPlant = 1,
		Mine = 2,
		Object = 3
	}

	public enum g_emPlantState
	{
		Growing = 0,
		Riping,
		Ripe,
		Riped,
		Wither,
		Dried,
		Dead,
		HarvestedDie,
		FireDie
	}

	public enum g_emSpreadKind
	{
		Fire = 0
	}

	public enum g_emTerrainType
	{
		Ground = 0,
		Floor = 1
	}

	public enum g_emColliderKind
	{
		Pass = 0,
		Slow = 1,
		NoPass = 2
	}

	public enum g_emTileMapType
	{
		PlantBuilding = 0,
		PlantBuildingTop,
		PlantBuildingRoof,
		BuildingUI,
		BuildingShowUI,
		SelectUI
	}

	public enum g_emBiomePlaceType
	{
		Random = 0,
		Cluster,
		Replace,
		RandomReplace
	}

	public enum g_emExploreKind
	{
		None = 0,
		Free,
		Find,
		Find_Cold,
		HighFind,
		HighFind_Cold,
		Story,
		Story_Cold,
		Secret,
		Secret_Cold,
		Treasure,
		GoodFight,
		BadFight,
		Join,
		Visit
	}

	public enum g_emAchievementCountKind
	{
		Dan_Count = 0,
		Die_Count,
		DiscipleDie_Count,
		Explore_Count,
		FabaoGod,
		FindPlace_Count,
		Food_Count,
		Fu_Count,
		GameSchoolDiscipleOwn,
		GameSchoolOwn,
		Ghost_Count,
		KillDisciple_Count,
		Kill_Count,
		MakeItem,
		Parasitic_Count,
		PartBroken,
		Persuade_Count,
		RefiningSoul_Count,
		Refining_Count,
		RobAge_Count,
		RobBody_Count,
		Sacrifice_Count,
		SchoolFengshui,
		SchoolRank,
		SchoolScore,
		SeachSoul_Count,
		UseMagic,
		WeatherEnd
	}

	public enum g_emGongBottleNeckType
	{
		Work = 0,
		Explore,
		Chance,
		Gold,
		Thunder,
		God,
		Die
	}

	/// <summary>
	/// The realm stages (1 is the stage before the golden core); GameDefine maps gong levels to them.
	/// </summary>
	public enum g_emGongStageLevel
	{
		None = 0,
		ZhuJi = 1,
		Dan1 = 2,
		Dan2 = 3,
		God = 4,
		God2 = 5
	}

	public enum g_emPracticeBehaviourKind
	{
		None = 0,
		Practice = 1,
		Quiet = 2,
		Skill = 3
	}

	public enum g_emPracticeResourceType
	{
		Ling = 0
	}

	public enum g_emMagic
	{
		m3 = 3,
		m4 = 4,
		m11 = 11,
		m12 = 12,
		m23 = 23,
		m24 = 24,
		m25 = 25
	}

	public enum g_emEsotericaType
	{
		None = 0
	}

	public enum g_emEsotericaUnitKind
	{
		Property = 0,
		FiveBase,
		SkillExp,
		Flag,
		Spell,
		FightSkill,
		Dan
	}

	public enum g_emSkillShape
	{
		Missile = 1
	}

	public enum g_emFightSkillKind
	{
		Damage = 0,
		Health,
		Sheild,
		Skill,
		Fabao
	}

	public enum g_emFightSkillTargetType
	{
		Self = 0,
		Target,
		Thing,
		AutoThing,
		Point,
		Area,
		AllNpc
	}

	public enum g_emFightSkillTargetTeam
	{
		Enemy = 0,
		Friendly = 1
	}

	public enum g_emFaBaoState
	{
		None = 0,
		Idle,
		Move2Center,
		WaitAtk,
		Atk,
		KnockBack,
		Back
	}

	public enum g_emFaBaoMode
	{
		None = 0,
		Practice,
		Jie,
		Zhen
	}

	public enum g_emFaBaoTargetType
	{
		FightBody = 0,
		FaBao = 1
	}

	public enum g_emAtkMode
	{
		Passive = 1
	}

	public enum g_emDefMode
	{
		Passive = 1
	}

	public enum g_emTargetMode
	{
		Enemy = 1
	}

	public enum g_emNpcFeatureType
	{
		Normal = 0
	}

	public enum g_emBackstoryGrades
	{
		Childhood = 0,
		Adult = 1
	}

	public enum g_emNpcRichLable
	{
		Normal = 0
	}

	public enum g_emNpcMessage
	{
		Low_Mood = 0,
		MoodMessg = 1,
		NegativeTimes_Add = 2,
		NegativeTimes_Removed = 3
	}

	/// <summary>
	/// Message ids withdrawn when the matching tool is equipped.
	/// </summary>
	public enum g_emMessageMark
	{
		AxeEquiped = 34,
		CapEquiped = 35,
		SickleEquiped = 36,
		WeaponEquiped = 37
	}

	public enum g_emMsgKind
	{
		Zhuangtai = 1
	}

	public enum g_emMiniHelpType
	{
		NpcTemperatureDifference = 0
	}

	/// <summary>
	/// World stores GameMode in its save, so renumbering members changes how saved worlds read.
	/// </summary>
	public enum g_emGameMode
	{
		Build = 0,
		HardCore = 1
	}

	public enum g_emGameError
	{
		None = 0,
		LoadFail = 1
	}

	public enum g_emWorldFlag
	{
		/// <summary>
		/// World.GetFlag returns 0 for a flag that was never set.
		/// </summary>
		Magic_Prophesy = 0
	}

	public enum g_emModifierType
	{
		Normal = 0
	}

	public enum KLogLevel
	{
		Debug = 0,
		Log = 1,
		/// <summary>
		/// Log and Default are both 1.
		/// </summary>
		Default = 1,
		KLogLevel_Info = 2
	}

	public enum BuryingPointType
	{
		Fu = 0,
		Explore,
		Damge,
		Eat,
		Magic,
		Die,
		Kill,
		Refining,
		MAKE_DAN,
		SchoolCreate,
		SchoolSuffix,
		SchoolPrestige,
		GameSchoolDown
	}

	public enum MessageShowType
	{
		Appear = 0,
		Choose = 1
	}

	/// <summary>
	/// Ids of MessageMgr messages raised by the sect.
	/// </summary>
	public enum EventMessageType
	{
		/// <summary>
		/// This is a message id, not an index; it is set explicitly to 40.
		/// </summary>
		ZhuKong = 40
	}

	public enum ePropModifierNil
	{
		Explore = 1
	}

	public enum Language
	{
		cn = 0
	}

	/// <summary>
	/// Item rates: B is the first one shown in colour.
	/// </summary>
	public enum emRate
	{
		B = 3
	}
}

/*
 * Builds random player-camp NPCs from seeds and sets up their starting relationships. An instance
 * holds an array of slots: the constructor fills each slot with the instance RandomNpc, runs
 * MakeRelation for each index, fires FristMeet for every ordered pair, and then hands itself to
 * the generation window. AddNpcSlot, RemoveNpcSlot and rerolling a slot keep that array and the
 * other NPCs' relation and favour data in step, and PutDownAllNpc places the array on the current
 * map. All generation goes through _RandomNpc, which seeds the shared World random and then draws
 * stories, features, skills and looks from it. RandomBestNpcs draws a larger pool, ranks it by a
 * stat score and keeps a window of it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ObnoVo.Fight;

namespace ObnoVo
{
	public class NpcRandomMechine
	{
		/// <summary>
		/// Slots of the current group. A slot is null until the instance RandomNpc fills it, and
		/// that method removes an existing occupant before replacing it.
		/// </summary>
		public Npc[] npcs;

		/// <summary>
		/// Set from the constructor argument; the window is shown with the argument itself, not
		/// with this field.
		/// </summary>
		private bool isfrist;

		/// <summary>
		/// Every slot is filled before any MakeRelation call, because MakeRelation reads every
		/// entry of the array. Relations are built before the FristMeet events fire.
		/// </summary>
		public NpcRandomMechine(int count, bool frist = false)
		{
			this.isfrist = frist;
			this.npcs = new Npc[count];
			for (int i = 0; i < count; i++)
			{
				// makerelation is false here, so no relations or meet events are made while the
				// array is still partly empty.
				Npc npc = this.RandomNpc(i, false, g_emNpcSex.None, 0, false, null, null, false);
			}
			for (int j = 0; j < count; j++)
			{
				NpcRandomMechine.MakeRelation(j, this.npcs, true);
			}
			for (int k = 0; k < count; k++)
			{
				for (int l = 0; l < count; l++)
				{
					// Fires for every ordered pair, including each NPC with itself, so a group of
					// 3 raises 9 events.
					EventMgr.Instance.EventTrigger(g_emEvent.FristMeet, this.npcs[k], new object[]
					{
						this.npcs[l]
					});
				}
			}
			Wnd_NpcGentrate.Instance.Show(new object[]
			{
				frist
			});
			Wnd_NpcGentrate.Instance.InitData(this);
		}

		/// <summary>
		/// Grows the array by one, keeping existing NPCs in place, and fills the new last slot.
		/// </summary>
		public void AddNpcSlot()
		{
			Npc[] newNpcs = new Npc[this.npcs.Length + 1];
			for (int i = 0; i < this.npcs.Length; i++)
			{
				newNpcs[i] = this.npcs[i];
			}
			this.npcs = newNpcs;
			// The new slot is null, so RandomNpc removes nothing. With makerelation true, the
			// newcomer gets relations and two-way meet events with every slot.
			Npc npc = this.RandomNpc(newNpcs.Length - 1, true, g_emNpcSex.None, 0, false, null, null, false);
		}

		/// <summary>
		/// Expects at least one slot. The copy keeps every entry except the last one.
		/// </summary>
		public void RemoveNpcSlot()
		{
			Npc[] newNpcs = new Npc[this.npcs.Length - 1];
			for (int i = 0; i < newNpcs.Length; i++)
			{
				newNpcs[i] = this.npcs[i];
			}
			int lastIndex = this.npcs.Length - 1;
			// Before the last NPC is dropped, every slot, including that NPC itself, forgets its
			// relationships and favour toward it. Then it is removed from ThingMgr.
			if (this.npcs[lastIndex] != null)
			{
				for (int j = 0; j < this.npcs.Length; j++)
				{
					Npc npc = this.npcs[j];
					npc.PropertyMgr.RelationData.RemoveNpcRelationShip(this.npcs[lastIndex]);
					npc.PropertyMgr.RelationData.RemoveNpcFavour(this.npcs[lastIndex]);
				}
				ThingMgr.Instance.RemoveThing(this.npcs[lastIndex], true, false);
			}
			this.npcs = newNpcs;
		}

		public void PutDownAllNpc()
		{
			for (int i = 0; i < this.npcs.Length; i++)
			{
				// Each NPC goes on a random birth grid of the current world's map, in the Player
				// camp.
				NpcMgr.Instance.AddNpc(this.npcs[i], WorldMgr.Instance.curWorld.map.RandomBronGrid(), WorldMgr.Instance.curWorld.map, g_emFightCamp.Player);
			}
		}

		/// <summary>
		/// Builds the relations of list[index] toward every other valid entry, then recomputes
		/// RivalInlove across the whole list. list is read at once, so it must be passed even
		/// though it defaults to null.
		/// </summary>
		public static void MakeRelation(int index, Npc[] list = null, bool begin = false)
		{
			Npc npc = list[index];
			for (int i = 0; i < list.Length; i++)
			{
				Npc other = list[i];
				if (npc != other)
				{
					if (other.IsValid)
					{
						if (begin)
						{
							// At the start of a game, favour is added in both directions for the
							// pair.
							npc.PropertyMgr.RelationData.AddFavour(other, "BeginTogether", null);
							other.PropertyMgr.RelationData.AddFavour(npc, "BeginTogether", null);
						}
						// When both NPCs come from reincarnation data, a fixed relation listed in
						// npc's data under the other's id takes the place of the random roll
						// (continue). This sets one direction only.
						if (npc.Reaincarnate > 0 && other.Reaincarnate > 0)
						{
							ReincarnateData npcReincarnate = NpcMgr.Instance.GetReincarnateDataByID(npc.Reaincarnate);
							string relationName = null;
							if (npcReincarnate.Relations != null && npcReincarnate.Relations.TryGetValue(other.Reaincarnate, out relationName))
							{
								npc.PropertyMgr.RelationData.AddRelationShip(other, relationName);
								continue;
							}
						}
						// Otherwise a relation is drawn at random; a null result means no relation
						// for this pair.
						NpcRelationDef npcRelationDef = NpcMgr.Instance.RandomRelation(npc, other, 0.02f);
						if (npcRelationDef != null)
						{
							// The relation is vetoed if a feature of npc bans its name, or a
							// feature of other bans its opposite.
							if (!NpcRandomMechine.CheckFeatureRelation(npc, npcRelationDef.Name))
							{
								if (!NpcRandomMechine.CheckFeatureRelation(other, npcRelationDef.Opposite))
								{
									bool canAdd = true;
									// A Spouse is refused if either side's reincarnation data
									// names a Spouse with a different id. For example, npc data
									// {7:"Spouse"} with other.Reaincarnate 9 sets canAdd to false.
									if (npcRelationDef.Name == "Spouse")
									{
										if (npc.Reaincarnate > 0)
										{
											ReincarnateData selfReincarnate = NpcMgr.Instance.GetReincarnateDataByID(npc.Reaincarnate);
											if (selfReincarnate.Relations != null)
											{
												foreach (KeyValuePair<int, string> keyValuePair in selfReincarnate.Relations)
												{
													if (keyValuePair.Value == npcRelationDef.Name && keyValuePair.Key != other.Reaincarnate)
													{
														canAdd = false;
														break;
													}
												}
											}
										}
										if (canAdd && other.Reaincarnate > 0)
										{
											ReincarnateData otherReincarnate = NpcMgr.Instance.GetReincarnateDataByID(other.Reaincarnate);
											if (otherReincarnate.Relations != null)
											{
												foreach (KeyValuePair<int, string> otherPair in otherReincarnate.Relations)
												{
													if (otherPair.Value == npcRelationDef.Name && otherPair.Key != npc.Reaincarnate)
													{
														canAdd = false;
														break;
													}
												}
											}
										}
									}
									if (canAdd)
									{
										npc.PropertyMgr.RelationData.AddRelationShip(other, npcRelationDef.Name);
									}
								}
							}
						}
					}
				}
			}
			// This second pass covers every ordered pair of valid NPCs, not just the one at index.
			// It drops any old RivalInlove and adds it again if someone first fancies is fancied,
			// loved or married by second.
			for (int j = 0; j < list.Length; j++)
			{
				for (int k = 0; k < list.Length; k++)
				{
					Npc first = list[j];
					if (first.IsValid)
					{
						Npc second = list[k];
						if (second.IsValid && second != first)
						{
							first.PropertyMgr.RelationData.RemoveRelationShip(second, "RivalInlove");
							List<Npc> fancyNpcs = first.PropertyMgr.RelationData.GetRelationShipNpcs("Fancy");
							if (fancyNpcs != null)
							{
								if (fancyNpcs.Count > 0)
								{
									// second's Fancy, Lover and Spouse targets are merged into one
									// list. For example, if A fancies C and B is married to C, A
									// gets RivalInlove toward B.
									List<Npc> secondLoved = new List<Npc>();
									List<Npc> secondFancy = second.PropertyMgr.RelationData.GetRelationShipNpcs("Fancy");
									if (secondFancy != null)
									{
										secondLoved.AddRange(secondFancy);
									}
									List<Npc> secondLovers = second.PropertyMgr.RelationData.GetRelationShipNpcs("Lover");
									if (secondLovers != null)
									{
										secondLoved.AddRange(secondLovers);
									}
									List<Npc> secondSpouses = second.PropertyMgr.RelationData.GetRelationShipNpcs("Spouse");
									if (secondSpouses != null)
									{
										secondLoved.AddRange(secondSpouses);
									}
									foreach (Npc item in fancyNpcs)
									{
										if (secondLoved.Contains(item))
										{
											first.PropertyMgr.RelationData.AddRelationShip(second, "RivalInlove");
											break;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Regenerates slot index from a seed (0 means a fresh one). It clears the old occupant,
		/// builds a Human NPC, dresses it, and optionally gives it experiences and relations.
		/// </summary>
		public Npc RandomNpc(int index, bool makerelation = false, g_emNpcSex sex = g_emNpcSex.None, int seed = 0, bool experience = false, string pname = null, string sname = null, bool comenpc = false)
		{
			KLog.Dbg("{0}{1}:{2}", new object[]
			{
				pname,
				sname,
				seed
			});
			// A value for the later restore is drawn from Unity's random before the World seed is
			// changed.
			int restoreSeed = UnityEngine.Random.Range(-10000000, 10000000);
			if (seed != 0)
			{
				World.SetRandomSeed(seed);
			}
			else
			{
				seed = UnityEngine.Random.Range(-999999999, 999999999);
				World.SetRandomSeed(seed);
			}
			// Reached only when rerolling an occupied slot. Every slot drops its links to the old
			// NPC before that NPC is removed, and this loop reads every entry.
			if (this.npcs[index] != null)
			{
				for (int i = 0; i < this.npcs.Length; i++)
				{
					Npc npc = this.npcs[i];
					npc.PropertyMgr.RelationData.RemoveNpcRelationShip(this.npcs[index]);
					npc.PropertyMgr.RelationData.RemoveNpcFavour(this.npcs[index]);
				}
				ThingMgr.Instance.RemoveThing(this.npcs[index], true, false);
			}
			Npc newNpc = NpcRandomMechine.RandomNpc("Human", sex, seed, null, pname, sname, comenpc, 0);
			ReincarnateData reincarnateData = null;
			if (comenpc)
			{
				// Reincarnation data is looked up only for comenpc, by the concatenated name, to
				// pick its clothing material.
				reincarnateData = NpcMgr.Instance.GetReincarnateDataByName(pname + sname, sex);
			}
			// Reseeding with the same seed makes the clothing rolls depend only on the seed,
			// however many draws generation used.
			World.SetRandomSeed(seed);
			// Clothes are equipped for females, when the base temperature is 25 or below, or on an
			// 80% roll. The roll happens only when both earlier tests fail. Trousers are equipped
			// every time.
			if (newNpc.Sex == g_emNpcSex.Female || newNpc.world.Weather.GetBaseTemperature() <= 25f || World.RandomRate(0.8f))
			{
				newNpc.EquipItem(ItemRandomMachine.RandomItem(g_emItemLable.Clothes, 0, 12, 0f, newNpc.world.Weather.GetSeason(), (reincarnateData == null) ? null : reincarnateData.ClothesStuff), g_emEquipType.None);
			}
			newNpc.EquipItem(ItemRandomMachine.RandomItem(g_emItemLable.Trousers, 0, 12, 0f, newNpc.world.Weather.GetSeason(), (reincarnateData == null) ? null : reincarnateData.ClothesStuff), g_emEquipType.None);
			newNpc.SetCamp(g_emFightCamp.Player);
			// The slot is assigned before MakeRelation, which reads list[index].
			this.npcs[index] = newNpc;
			if (experience)
			{
				// The experience budget is 5 plus LeadExperienceAddtion. Each listed reincarnation
				// experience costs its def.Point. For example, an addition of 2 gives 7; one
				// experience of Point 4 leaves 3 for random picks.
				int experiencePoints = 5 + (int)newNpc.GetProperty("LeadExperienceAddtion");
				if (reincarnateData != null)
				{
					if (reincarnateData.Experiences.Count > 0)
					{
						foreach (string experienceName in reincarnateData.Experiences)
						{
							if (!string.IsNullOrEmpty(experienceName))
							{
								NpcExperienceDef def = NpcMgr.Instance.ExperienceMgr.GetDef(experienceName);
								if (def != null)
								{
									newNpc.PropertyMgr.AddExperience(experienceName);
									experiencePoints -= def.Point;
								}
							}
						}
					}
				}
				if (experiencePoints > 0)
				{
					NpcMgr.Instance.ExperienceMgr.RandomNpcExperiences(newNpc, experiencePoints, reincarnateData != null);
				}
			}
			// Relations are made for this index only. Meet events fire both ways with each slot,
			// including the new NPC itself.
			if (makerelation)
			{
				NpcRandomMechine.MakeRelation(index, this.npcs, true);
				for (int j = 0; j < this.npcs.Length; j++)
				{
					EventMgr.Instance.EventTrigger(g_emEvent.FristMeet, newNpc, new object[]
					{
						this.npcs[j]
					});
					EventMgr.Instance.EventTrigger(g_emEvent.FristMeet, this.npcs[j], new object[]
					{
						newNpc
					});
				}
			}
			if (seed != 0)
			{
				// Moves the World random off this NPC's seed so later world draws do not follow
				// it.
				World.SetRandomSeed(restoreSeed);
			}
			return newNpc;
		}

		/// <summary>
		/// Returns true when any of the NPC's features lists name among its banned relations.
		/// </summary>
		public static bool CheckFeatureRelation(Npc npc, string name)
		{
			for (int i = 0; i < npc.PropertyMgr.FeatureList.Count; i++)
			{
				NpcFeatureDef npcFeatureDef = npc.PropertyMgr.FeatureList[i];
				if (npcFeatureDef.BanRelations != null)
				{
					if (npcFeatureDef.BanRelations.Contains(name))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Parent age window: the lower bound is max(AgeMin, age + AgeOffsetMin) and the upper
		/// bound is min(100, age + AgeOffsetMax). For AgeMin 16, age 20 and offsets 18..40, that is
		/// [38, 60]. A father and mother are generated in that window and logged.
		/// </summary>
		public static void RandomParent(Npc npc)
		{
			NpcRelationDef relationDef = NpcMgr.Instance.GetRelationDef("Parent");
			Vector2 age = new Vector2((float)relationDef.AgeMin, 100f);
			age.x = Mathf.Max(age.x, npc.Age + relationDef.AgeOffsetMin);
			age.y = Mathf.Min(age.y, npc.Age + relationDef.AgeOffsetMax);
			Npc father = NpcRandomMechine.RandomNpc(npc.RaceDefName, g_emNpcSex.Male, 0, new Vector2?(age), null, null, false, 0);
			Npc mother = NpcRandomMechine.RandomNpc(npc.RaceDefName, g_emNpcSex.Female, 0, new Vector2?(age), null, null, false, 0);
			KLog.Dbg("F:" + father.GetName(), new object[0]);
			KLog.Dbg("M:" + mother.GetName(), new object[0]);
		}

		/// <summary>
		/// Generates an NPC and rerolls it until the age is below MaxAge and, if given, inside
		/// age.x..age.y. NPCs with reincarnation data are never rerolled.
		/// </summary>
		public static Npc RandomNpc(string race, g_emNpcSex sex = g_emNpcSex.None, int seed = 0, Vector2? age = default(Vector2?), string pname = null, string sname = null, bool comenpc = false, int school = 0)
		{
			ReincarnateData reincarnate = null;
			if (comenpc)
			{
				reincarnate = NpcMgr.Instance.GetReincarnateDataByName(pname + sname, sex);
			}
			Npc npc = NpcRandomMechine._RandomNpc(race, sex, seed, pname, sname, comenpc, reincarnate);
			int retryCount = 0;
			// Each rejected NPC is removed from ThingMgr. The next seed comes from World random,
			// which the previous attempt seeded, so the retry chain follows from the first seed.
			while (reincarnate == null && (npc.PropertyMgr.Age >= npc.PropertyMgr.GetProperty("MaxAge", false) || (age != null && (npc.PropertyMgr.Age < age.Value.x || npc.PropertyMgr.Age > age.Value.y))))
			{
				Debug.LogError("Random More");
				seed = World.RandomRange(-999999999, 999999999);
				ThingMgr.Instance.RemoveThing(npc, true, false);
				npc = null;
				retryCount++;
				if (age != null)
				{
					// With an age window, it returns null after more than 20 retries. Without one,
					// it keeps retrying until the age is below MaxAge.
					if (retryCount > 20)
					{
						return null;
					}
				}
				// null is correct here: the loop only runs when reincarnate is null.
				npc = NpcRandomMechine._RandomNpc(race, sex, seed, pname, sname, comenpc, null);
			}
			npc.SchoolID = school;
			return npc;
		}

		/// <summary>
		/// The pool holds max(count, 10) NPCs. It is sorted ascending by score, and count of them
		/// are taken starting at a position that rises with level.
		/// </summary>
		public static List<Npc> RandomBestNpcs(string race, int count, int level = 0, float reincarnate = 0f)
		{
			List<Npc> candidates = new List<Npc>();
			for (int i = 0; i < Mathf.Max(count, 10); i++)
			{
				candidates.Add(NpcRandomMechine.RandomNpc(race, g_emNpcSex.None, 0, null, null, null, false, 0));
			}
			try
			{
				// The score is Perception + Physique + Charisma + Intelligence + Luck + (50 - Age)
				// / 2. For stats summing to 25 at age 30, that is 35. Lower indices are weaker.
				candidates.Sort((Npc n1, Npc n2) => (n1.PropertyMgr.Perception + n1.PropertyMgr.Physique + n1.PropertyMgr.Charisma + n1.PropertyMgr.Intelligence + n1.PropertyMgr.Luck + (50f - n1.Age) / 2f).CompareTo(n2.PropertyMgr.Perception + n2.PropertyMgr.Physique + n2.PropertyMgr.Charisma + n2.PropertyMgr.Intelligence + n2.PropertyMgr.Luck + (50f - n2.Age) / 2f));
				level = Mathf.Clamp(level, 0, 10);
				// For count 3 and a pool of 10, level 10 gives clamp(10, 0, 6) = 6, so indices
				// 6..8; level 0 gives 0..2. When count exceeds 10, Mathf.Clamp yields -1 and Max
				// lifts it to 0.
				int start = Mathf.Max(0, Mathf.Clamp(level, 0, candidates.Count - 1 - count));
				List<Npc> result = new List<Npc>();
				for (int j = start; j < start + count; j++)
				{
					// When the school master has this localized name and this reincarnation id is
					// not yet seen, the id is marked seen and that reincarnated NPC fills the
					// place instead of the candidate. This happens once per world.
					if (SchoolMgr.Instance.Created)
					{
						if (SchoolMgr.Instance.MasterID > 0)
						{
							Thing thing = ThingMgr.Instance.FindThingByID(SchoolMgr.Instance.MasterID);
							if (thing != null)
							{
								int reincarnateId = 1056;
								if (thing.GetName() == TFMgr.Get("寅九妹") && !World.Instance.CheckReincarnateSee(reincarnateId))
								{
									World.Instance.AddReincarnateSee(reincarnateId);
									ReincarnateData masterReincarnate = NpcMgr.Instance.GetReincarnateDataByID(reincarnateId);
									result.Add(NpcRandomMechine.RandomNpc(race, masterReincarnate.Sex, 0, null, masterReincarnate.LastName, masterReincarnate.FristName, true, 0));
									continue;
								}
							}
						}
					}
					// Otherwise, with probability reincarnate, a random reincarnation is marked
					// seen and replaces the candidate.
					if (World.RandomRate(reincarnate))
					{
						ReincarnateData reincarnateData = NpcMgr.Instance.RandomReincarnateData(true);
						if (reincarnateData != null)
						{
							World.Instance.AddReincarnateSee(reincarnateData.ID);
							result.Add(NpcRandomMechine.RandomNpc(race, reincarnateData.Sex, 0, null, reincarnateData.LastName, reincarnateData.FristName, true, 0));
							continue;
						}
					}
					result.Add(candidates[j]);
				}
				// Candidates not kept, including those whose place went to a reincarnated NPC, are
				// removed from ThingMgr.
				for (int k = 0; k < candidates.Count; k++)
				{
					if (!result.Contains(candidates[k]))
					{
						ThingMgr.Instance.RemoveThing(candidates[k], true, false);
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				// On an exception, every candidate is removed and null is returned.
				KLog.Err(ex.ToString(), new object[0]);
				for (int l = 0; l < candidates.Count; l++)
				{
					ThingMgr.Instance.RemoveThing(candidates[l], true, false);
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a Human NPC straight from reincarnation data with a fresh seed and no age retry.
		/// It returns null for an unknown id.
		/// </summary>
		public static Npc MakeReincarnateNpc(int id)
		{
			ReincarnateData reincarnateData = NpcMgr.Instance.GetReincarnateDataByID(id);
			if (reincarnateData == null)
			{
				return null;
			}
			return NpcRandomMechine._RandomNpc("Human", reincarnateData.Sex, 0, reincarnateData.LastName, reincarnateData.FristName, true, reincarnateData);
		}

		/// <summary>
		/// Every draw after SetRandomSeed comes from World random, so one seed with the same data
		/// yields the same NPC.
		/// </summary>
		private static Npc _RandomNpc(string race, g_emNpcSex sex = g_emNpcSex.None, int seed = 0, string pname = null, string sname = null, bool comenpc = false, ReincarnateData Reincarnate = null)
		{
			if (seed == 0)
			{
				seed = UnityEngine.Random.Range(-999999999, 999999999);
			}
			World.SetRandomSeed(seed);
			RaceDef raceDef = NpcMgr.Instance.GetRaceDef(race);
			Npc npc = ThingMgr.Instance.AddEmptyNpcThing(raceDef.Template);
			npc.Seed = seed;
			npc.InitNpc(raceDef, true, false, true, sex);
			npc.ComeNpc = comenpc;
			npc.PropertyMgr.ChangeName(pname, sname);
			// Reincarnation values override the generated ones where set. A Beard of -1 clears
			// HuziID to 0.
			if (Reincarnate != null)
			{
				npc.Reaincarnate = Reincarnate.ID;
				if (Reincarnate.Age > 0)
				{
					npc.PropertyMgr.Age = Reincarnate.Age;
				}
				if (Reincarnate.Hair > 0)
				{
					npc.HairID = Reincarnate.Hair;
				}
				if (Reincarnate.Beard > 0)
				{
					npc.HuziID = Reincarnate.Beard;
				}
				if (Reincarnate.Beard == -1)
				{
					npc.HuziID = 0;
				}
			}
			// Only Wisdom races get stories, features, skills and property bonuses. Other races
			// keep their InitNpc result apart from body looks.
			if (raceDef.RaceType == g_emNpcRaceType.Wisdom)
			{
				// A childhood story applies from ChildhoodAge and an adult story from AdultAge.
				// The reincarnation's fixed story is preferred, with a random one when it is
				// absent or not found.
				if (npc.PropertyMgr.Age >= raceDef.ChildhoodAge)
				{
					NpcBackstoryData childhoodStory = null;
					if (Reincarnate != null && Reincarnate.BackStory1 > 0)
					{
						childhoodStory = NpcMgr.Instance.GetStory(Reincarnate.BackStory1);
					}
					if (childhoodStory == null)
					{
						childhoodStory = NpcMgr.Instance.GetRandomStory(g_emBackstoryGrades.Childhood, npc.PropertyMgr.Sex, npc.PropertyMgr.Race, false);
					}
					npc.PropertyMgr.EffectStory(childhoodStory, true);
				}
				if (npc.PropertyMgr.Age >= raceDef.AdultAge)
				{
					NpcBackstoryData adultStory = null;
					if (Reincarnate != null && Reincarnate.BackStory2 > 0)
					{
						adultStory = NpcMgr.Instance.GetStory(Reincarnate.BackStory2);
					}
					if (adultStory == null)
					{
						adultStory = NpcMgr.Instance.GetRandomStory(g_emBackstoryGrades.Adult, npc.PropertyMgr.Sex, npc.PropertyMgr.Race, false);
					}
					npc.PropertyMgr.EffectStory(adultStory, true);
				}
				if (Reincarnate != null)
				{
					if (Reincarnate.BackStory3 > 0)
					{
						NpcBackstoryData story = NpcMgr.Instance.GetStory(Reincarnate.BackStory3);
						if (story != null)
						{
							npc.PropertyMgr.EffectStory(story, true);
						}
					}
				}
				// Three feature slots, minus features already added by stories. Reincarnation
				// features use up slots. Each remaining slot i rolls at 0.15 * i, so with 2 slots
				// the rolls are 0 and 0.15.
				int featureSlots = 3 - npc.PropertyMgr.FeatureList.Count;
				if (Reincarnate != null && Reincarnate.Features.Count > 0)
				{
					foreach (string feature in Reincarnate.Features)
					{
						if (!string.IsNullOrEmpty(feature))
						{
							npc.PropertyMgr.AddFeature(feature);
							featureSlots--;
						}
					}
				}
				if (featureSlots > 0)
				{
					for (int i = 0; i < featureSlots; i++)
					{
						if (World.RandomRate(0.15f * (float)i))
						{
							npc.PropertyMgr.AddFeature(NpcMgr.Instance.FeatureMgr.GetRandomFeature());
						}
					}
				}
				NpcSkillData skillData = npc.PropertyMgr.SkillData;
				Dictionary<g_emBehaviourWorkKind, int> banJobMap = npc.PropertyMgr.BanJobMap;
				int bannedCraftCount = 0;
				// Banned Sew, Smithing and Handwork are counted; other banned kinds ban their
				// linked skill. When all three crafts are banned, Manual is banned too.
				foreach (KeyValuePair<g_emBehaviourWorkKind, int> keyValuePair in banJobMap)
				{
					if (keyValuePair.Value > 0)
					{
						if (keyValuePair.Key == g_emBehaviourWorkKind.Sew || keyValuePair.Key == g_emBehaviourWorkKind.Smithing || keyValuePair.Key == g_emBehaviourWorkKind.Handwork)
						{
							bannedCraftCount++;
							continue;
						}
					}
					if (GameDefine.BehaviourLinkSkill.ContainsKey(keyValuePair.Key))
					{
						skillData.BanSkill(GameDefine.BehaviourLinkSkill[keyValuePair.Key], true);
					}
				}
				if (bannedCraftCount >= 3)
				{
					skillData.BanSkill(g_emNpcSkillType.Manual, true);
				}
				skillData.FixSkillData();
				// Collects the unbanned skills from index 0 through Entertain; loves and skill
				// points go only to these.
				List<g_emNpcSkillType> skillTypes = new List<g_emNpcSkillType>();
				for (int j = 0; j <= (int)g_emNpcSkillType.Entertain; j++)
				{
					NpcSkillData.NpcSkillUnit skill = skillData.GetSkill((g_emNpcSkillType)j);
					if (skill != null)
					{
						if (!skill.Ban)
						{
							skillTypes.Add(skill.Type);
						}
					}
				}
				if (skillTypes.Count > 0)
				{
					// Loved skills get love 1, then great-loved skills get love 2. Picks come from
					// unbanned skills and may repeat.
					int loveCount = World.RandomRange(1, 3);
					int k = 0;
					while (k < loveCount)
					{
						g_emNpcSkillType lovedSkill = skillTypes[World.RandomRange(0, skillTypes.Count)];
						if (skillData.GetSkill(lovedSkill).Ban)
						{
							k--;
						}
						else
						{
							skillData.AddSkillLove(lovedSkill, 1, false);
						}
						k++;
					}
					int greatLoveCount = World.RandomRange(0, 3);
					int l = 0;
					while (l < greatLoveCount)
					{
						g_emNpcSkillType greatLovedSkill = skillTypes[World.RandomRange(0, skillTypes.Count)];
						if (skillData.GetSkill(greatLovedSkill).Ban)
						{
							l--;
						}
						else
						{
							skillData.AddSkillLove(greatLovedSkill, 2, false);
						}
						l++;
					}
				}
				// Each cultivation skill from Fabao to Barrier has a 30% chance of love. Of those,
				// 35% are great love, so about 10.5% get 2 and 19.5% get 1.
				g_emNpcSkillType cultivationSkill = g_emNpcSkillType.Fabao;
				while (cultivationSkill <= g_emNpcSkillType.Barrier)
				{
					if (World.RandomRate(0.3f))
					{
						if (World.RandomRate(0.35f))
						{
							skillData.AddSkillLove(cultivationSkill, 2, false);
						}
						else
						{
							skillData.AddSkillLove(cultivationSkill, 1, false);
						}
					}
					cultivationSkill++;
				}
				int propertyBonusCount = World.RandomRange(0, 6);
				for (int m = 0; m < propertyBonusCount; m++)
				{
					// Adds 1 to a random base property, but only while it is below 10.
					g_emNpcBasePropertyType propertyType = (g_emNpcBasePropertyType)World.RandomRange(0, 5);
					if (npc.PropertyMgr.BaseData.GetValue(propertyType, null) < 10f)
					{
						npc.PropertyMgr.BaseData.AddAddion(propertyType, 1f, 0f);
					}
				}
				// Points = floor((30 + YearSkillPoint * min(age, 40)) *
				// IntelligenceSkillEXPConstant). For 1, age 25 and 1.2, that is floor(55 * 1.2) =
				// 66. Each loved skill takes one point first.
				int skillPoints = Mathf.FloorToInt((30f + raceDef.YearSkillPoint * Mathf.Min(npc.PropertyMgr.Age, 40f)) * npc.GetProperty("IntelligenceSkillEXPConstant"));
				Dictionary<g_emNpcSkillType, int> skillPointMap = new Dictionary<g_emNpcSkillType, int>();
				for (int n = 0; n < skillTypes.Count; n++)
				{
					int skillLove = skillData.GetSkillLove(skillTypes[n]);
					if (skillLove > 0)
					{
						skillPointMap[skillTypes[n]] = 1;
						skillPoints--;
					}
				}
				while (skillPoints > 0)
				{
					g_emNpcSkillType pickedSkill = skillTypes[World.RandomRange(0, skillTypes.Count)];
					if (skillPointMap.ContainsKey(pickedSkill))
					{
						skillPointMap[pickedSkill] = skillPointMap[pickedSkill] + 1;
					}
					else
					{
						skillPointMap[pickedSkill] = 1;
					}
					skillPoints--;
				}
				// Love scales the points before the cap of 10: love 0 uses the points as they are,
				// love 1 uses floor(x1.4) and love 2 uses floor(x3). For 4 points that gives 4, 5
				// and 10.
				foreach (KeyValuePair<g_emNpcSkillType, int> skillPoint in skillPointMap)
				{
					int skillLove2 = skillData.GetSkillLove(skillPoint.Key);
					if (skillLove2 == 0)
					{
						skillData.AddSkillBaseLevel(skillPoint.Key, Mathf.Min(skillPoint.Value, 10), false);
					}
					else if (skillLove2 == 1)
					{
						skillData.AddSkillBaseLevel(skillPoint.Key, Mathf.Min(Mathf.FloorToInt((float)skillPoint.Value * 1.4f), 10), false);
					}
					else if (skillLove2 == 2)
					{
						skillData.AddSkillBaseLevel(skillPoint.Key, Mathf.Min(Mathf.FloorToInt((float)skillPoint.Value * 3f), 10), false);
					}
				}
				for (int s = 0; s < skillTypes.Count; s++)
				{
					NpcSkillData.NpcSkillUnit skill2 = skillData.GetSkill(skillTypes[s]);
					// Each usable skill starts with random experience of up to 80% of its MaxExp.
					skill2.Exp = World.RandomRange(0f, skill2.MaxExp * 0.8f);
				}
				for (g_emNpcSkillType baseSkill = g_emNpcSkillType.Fabao; baseSkill < g_emNpcSkillType.Count; baseSkill++)
				{
					// Passes every type from Fabao up to Count through AddSkillBaseLevel with zero
					// levels.
					skillData.AddSkillBaseLevel(baseSkill, 0, false);
				}
			}
			// Later rolls override earlier ones: Big (10%) replaces Strong, and each BodyColor
			// roll overwrites the one before. Reincarnation values override last.
			npc.BodyType = g_emNpcBodyType.Normal;
			if (npc.PropertyMgr.Physique >= 5f && World.RandomRate(0.6f))
			{
				npc.BodyType = g_emNpcBodyType.Strong;
			}
			if (npc.PropertyMgr.Physique >= 5f && World.RandomRate(0.5f))
			{
				npc.BodyColor = 2;
			}
			if (World.RandomRate(0.1f))
			{
				npc.BodyType = g_emNpcBodyType.Big;
			}
			if (npc.Sex == g_emNpcSex.Female && World.RandomRate(0.5f))
			{
				npc.BodyColor = 1;
			}
			if (npc.Sex == g_emNpcSex.Male && World.RandomRate(0.2f))
			{
				npc.BodyColor = 1;
			}
			if (npc.Sex == g_emNpcSex.Male && npc.PropertyMgr.Physique <= 2f && World.RandomRate(0.3f))
			{
				npc.BodyColor = 3;
			}
			if (Reincarnate != null)
			{
				if (Reincarnate.BodyType != g_emNpcBodyType.Normal)
				{
					npc.BodyType = Reincarnate.BodyType;
				}
				if (Reincarnate.BodyColor > 0)
				{
					npc.BodyColor = Reincarnate.BodyColor;
				}
			}
			npc.PropertyMgr.RelationData.InitCache(true);
			// A comenpc NPC without a third backstory gets one drawn at random from the ids in
			// this range.
			if (comenpc && npc.PropertyMgr.BackStory[2] == null)
			{
				npc.PropertyMgr.EffectStory(NpcMgr.Instance.GetStory(World.RandomRange(100002, 100007)), false);
			}
			return npc;
		}
	}
}

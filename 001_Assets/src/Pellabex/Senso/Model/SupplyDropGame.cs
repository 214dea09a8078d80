/*
 * Game mode in which a supply item spawns at the world's drop point every supplyDropInterval
 * server updates, as long as fewer than 14 items exist. A team holding 8 or more supplies starts a
 * win countdown. ProcessItemChange raises a flag on supply changes, ServerUpdate_UpdateGame clears
 * it each update, and CheckGameEndCondition recounts team supplies only while it is set. Dead
 * mercenaries respawn after respawnTime. AssignTeams splits six mercenaries into two teams of
 * three by scoring every possible split.
 */
using System;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
	public class SupplyDropGame : Game
	{
		/// <summary>
		/// Team index currently counting down to victory, or -1 when none; GetWinner casts it to
		/// byte, so -1 comes out as 255.
		/// </summary>
		private int supplyWinner = -1;
		/// <summary>
		/// Remaining CheckGameEndCondition calls before the leading team wins; only meaningful
		/// while supplyWinner is not -1.
		/// </summary>
		private int supplyEndCounter;
		private int supplyDropInterval;
		/// <summary>
		/// Starts at the full interval, so the first supply appears only after supplyDropInterval
		/// qualifying updates.
		/// </summary>
		private int supplyDropCounter;
		private int respawnTime;

		/// <summary>
		/// Set by ProcessItemChange when a supply count changes and cleared in
		/// ServerUpdate_UpdateGame after the base update; it gates the supply recounts.
		/// </summary>
		private bool itemMercenaryUpdates;

		public SupplyDropGame(GameConfig gameConfig, int supplyDropInterval, int respawnTime, CMArena cmArena)
			: base(gameConfig, cmArena)
		{
			this.supplyDropInterval = supplyDropInterval;
			this.respawnTime = respawnTime;
			supplyDropCounter = supplyDropInterval;
		}

		public override byte GetWinner()
		{
			return (byte) supplyWinner;
		}

		/// <summary>
		/// Sums Supplies over all mercenaries on the given team; a team with no mercenaries yields
		/// 0.
		/// </summary>
		private int GetSuppliesForTeam(int index)
		{
			var supplies = 0;
			foreach (var mercenary in mercenaries.Values)
			{
				if (mercenary.TeamIndex == index)
				{
					supplies += mercenary.Supplies;
				}
			}
			
			return supplies;
		}

		public override GameEndState CheckGameEndCondition()
		{
			// The time limit takes precedence over a running countdown: the game ends with no
			// winner even if a team holds 8 supplies.
			if (PlayingTicks > supplyMaxGameTime)
			{
				supplyWinner = -1;
				State = GameState.Finished;
				return GameEndState.GameEnded;
			}

			var state = GameEndState.None;
			if (State == GameState.Playing)
			{
				// Check if the winner has changed
				if (supplyWinner != -1)
				{
					// A win is possible: we check if the condition is still true 
					if (itemMercenaryUpdates && GetSuppliesForTeam(supplyWinner) < 8)
					{
						// The leader fell below 8 after a supply change, so the countdown is
						// cancelled. In the same call the else branch below may start a countdown
						// for the other team, replacing CountdownStopped with CountdownStarted.
						supplyWinner = -1;
						state = GameEndState.CountdownStopped;
					}
				}

				// If the game has a winner, we check whether the win countdown ran out
				if (supplyWinner != -1)
				{
					// Counts down once per call while Playing; reaching 0 ends the game with
					// supplyWinner as GetWinner's result.
					supplyEndCounter--;
					if (supplyEndCounter <= 0)
					{
						State = GameState.Finished;
						state = GameEndState.GameEnded;
					}
				}
				else // No winner yet. Check if there are supplies that gave an update. Otherwise we skip
				if (itemMercenaryUpdates)
				{
					// Check team supply count
					for (var i = 0; i < teamCount; i++)
					{
						// Teams are checked in index order and the loop stops at the first match,
						// so if both reach 8 together, team 0 gets the countdown.
						if (GetSuppliesForTeam(i) >= 8)
						{
							supplyWinner = i;
							// The countdown lasts ten times ServerUpdateFrequency calls, e.g. 200
							// at a frequency of 20.
							supplyEndCounter = ServerUpdateFrequency*10;
							state = GameEndState.CountdownStarted;
							break;
						}
					}
				}
			}

			return state;
		}

		internal override void ServerUpdate_UpdateGame()
		{
			base.ServerUpdate_UpdateGame();
			// Cleared after the base update, so each update starts with no recorded supply change
			// until ProcessItemChange reports one.
			itemMercenaryUpdates = false;
			
			// If it is time a new supply drop has to be added, do so
			if (items.Count < 14)
			{
				// The counter pauses without resetting while 14 or more items exist, so drops
				// resume where they left off once the count falls.
				supplyDropCounter--;
				if (supplyDropCounter <= 0)
				{
					// Reset before spawning so drops repeat every supplyDropInterval qualifying
					// updates; with an interval of 100, one drop per 100 updates with fewer than
					// 14 items.
					supplyDropCounter = supplyDropInterval;
					Server_CreateSupply();
					return;
				}
			}
		}

		private void Server_CreateSupply()
		{
			// Looks up the item config with id "supply" and creates an item with a fresh entity
			// id.
			CMItem cmItemSupply = ConfigModel.GetItemById("supply");
			Item item = new Item(this, Entity.GetNewId(), cmItemSupply, 0f);
			var spawnLocation = this.World.GetSupplyDropPoint();
			Shared_SpawnEntity(item, 0.2f, 0.2f, spawnLocation, new Point(0, 0, 0), 0f, 0f, true);
			// Queues a GameUpdate_ItemIn in gameUpdates announcing the spawned item.
			gameUpdates.Add(new GameUpdate_ItemIn(item));
		}

		internal override void ProcessMercenaryDead(Mercenary mercenary, Mercenary killer)
		{
			base.ProcessMercenaryDead(mercenary, killer);

			Point deathLocation = mercenary.Collider.Position;
			// The respawn delay is sent divided by ServerUpdateFrequency, together with the death
			// position; respawnTime 60 at frequency 20 sends 3.
			gameUpdates.Add(new GameUpdate_MercenaryDead(mercenary, killer, respawnTime/(float) ServerUpdateFrequency, deathLocation.X, deathLocation.Y, deathLocation.Z));
			// RespawnMercenary receives the undivided respawnTime.
			RespawnMercenary(respawnTime, mercenary, 0.001f);
		}

		internal override void ProcessItemChange(ItemType type, Mercenary mercenary)
		{
			base.ProcessItemChange(type, mercenary);
			switch (type)
			{
				case ItemType.Supply:
					// Lets the next CheckGameEndCondition recount supplies to start or stop a
					// countdown.
					itemMercenaryUpdates = true;
					// Sends the team's new supply total, cast to byte, alongside the win threshold
					// of 8.
					gameUpdates.Add(new GameUpdate_SupplyTeamItemCountUpdate(mercenary.TeamIndex, (byte)GetSuppliesForTeam(mercenary.TeamIndex), 8));
					break;
			}

		}

		// -----------------------------------------------
		// Team Balancing
		// -----------------------------------------------

		public override void AssignTeams(int maxMercsPerTeam)
		{
			// Copies the mercenaries into an array so combination indices 0 to 5 can address them;
			// at least six entries are needed.
			Mercenary[] teamAssignments = new Mercenary[mercenaries.Count];
			mercenaries.Values.CopyTo(teamAssignments, 0);
			
			float max = -1;
			int maxIndex = -1;
			// Scores every split and keeps the highest; the strict comparison keeps the earliest
			// row on ties.
			for (int i = 0; i < teamCombinations.GetLength(0); i++)
			{
				Mercenary t1m1 = teamAssignments[teamCombinations[i, 0]];
				Mercenary t1m2 = teamAssignments[teamCombinations[i, 1]];
				Mercenary t1m3 = teamAssignments[teamCombinations[i, 2]];
				Mercenary t2m1 = teamAssignments[teamCombinations[i, 3]];
				Mercenary t2m2 = teamAssignments[teamCombinations[i, 4]];
				Mercenary t2m3 = teamAssignments[teamCombinations[i, 5]];

				float teamHeuristicValue1 = GetTeamHeuristicValue(t1m1, t1m2, t1m3);
				float teamHeuristicValue2 = GetTeamHeuristicValue(t2m1, t2m2, t2m3);
				float matchHeuristicValue = GetMatchHeuristicValue(t1m1, t1m2, t1m3, t2m1, t2m2, t2m3);

				float value = teamHeuristicValue1 + teamHeuristicValue2 + matchHeuristicValue;

				if (value > max)
				{
					max = value;
					maxIndex = i;
				}
			}

			// Reached only if no score exceeded the starting -1, in which case the first split is
			// used.
			if (maxIndex == -1)
			{
				maxIndex = 0;
			}

			// The first three indices of the chosen row form team 0 and the last three form team
			// 1; mercenaries beyond index 5 get no team here.
			teamAssignments[teamCombinations[maxIndex, 0]].SetTeam(0);
			teamAssignments[teamCombinations[maxIndex, 1]].SetTeam(0);
			teamAssignments[teamCombinations[maxIndex, 2]].SetTeam(0);
			teamAssignments[teamCombinations[maxIndex, 3]].SetTeam(1);
			teamAssignments[teamCombinations[maxIndex, 4]].SetTeam(1);
			teamAssignments[teamCombinations[maxIndex, 5]].SetTeam(1);
		}

		/// <summary>
		/// Lists each of the ten ways to split six mercenaries into two teams of three exactly
		/// once, ignoring which team is which; the last three rows are the splits that put index 0
		/// in the second team.
		/// </summary>
		private int[,] teamCombinations =
		{
			{0, 1, 2, 3, 4, 5},
			{0, 1, 3, 2, 4, 5},
			{0, 1, 4, 2, 3, 5},
			{0, 1, 5, 2, 3, 4},
			{0, 3, 2, 1, 4, 5},
			{0, 4, 2, 1, 3, 5},
			{0, 5, 2, 1, 3, 4},
			{3, 1, 2, 0, 4, 5},
			{4, 1, 2, 0, 3, 5},
			{5, 1, 2, 0, 3, 4}
		};

		/// <summary>
		/// Sums controller matchmaking values per team, counting a null controller as 0, and
		/// returns 500 divided by the absolute gap, with the gap clamped to at least 1. Totals of
		/// 10 and 6 give 500/4 = 125, and any gap up to 1 gives the maximum of 500.
		/// </summary>
		private float GetMatchHeuristicValue(Mercenary m1, Mercenary m2, Mercenary m3, Mercenary m4, Mercenary m5, Mercenary m6)
		{
			float matchHeuristicValue = 0;

			float t1Points = 0;
			t1Points += m1.Controller != null ? m1.Controller.GetMatchmakingValue() : 0;
			t1Points += m2.Controller != null ? m2.Controller.GetMatchmakingValue() : 0;
			t1Points += m3.Controller != null ? m3.Controller.GetMatchmakingValue() : 0;
			
			float t2Points = 0;
			t2Points += m4.Controller != null ? m4.Controller.GetMatchmakingValue() : 0;
			t2Points += m5.Controller != null ? m5.Controller.GetMatchmakingValue() : 0;
			t2Points += m6.Controller != null ? m6.Controller.GetMatchmakingValue() : 0;

			float diff = FloatUtils.Abs(t1Points - t2Points);
			if (diff < 1) diff = 1;
			matchHeuristicValue = 500/diff;

			return matchHeuristicValue;
		}

		/// <summary>
		/// Adds 1000 for each differing class pair, so three distinct classes score 3000, a
		/// repeated class scores 2000 and three equal classes score 0. Because the match score
		/// never exceeds 500, class variety always outweighs rating balance.
		/// </summary>
		private float GetTeamHeuristicValue(Mercenary t1m1, Mercenary t1m2, Mercenary t1m3)
		{
			float heuristicValue = 0;
			if (t1m1.CmClass != t1m2.CmClass) heuristicValue += 1000;
			if (t1m2.CmClass != t1m3.CmClass) heuristicValue += 1000;
			if (t1m1.CmClass != t1m3.CmClass) heuristicValue += 1000;
			return heuristicValue;
		}
	}
}

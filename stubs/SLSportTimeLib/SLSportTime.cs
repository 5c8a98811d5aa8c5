// Stand-in for the timing device's player statistics (SLSportTimeLib), the COM object a plug-in
// creates by its CLSID. The device is not rebuilt: all instances share one device's points and
// fouls per team and button, which its operator enters through SetPlayer; each change raises that
// team's score or foul version. Register the built assembly for COM (regasm /codebase) for
// plug-ins to create it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SLSportTimeLib
{
	[ComVisible(true)]
	public interface ISLSportPlayerInfo
	{
		/// <summary>
		/// The number of buttons per team; 0 when no player is known to the device.
		/// </summary>
		void GetMaxNumPlayers(out int count);
		void GetScoreInfoVersion(int team, out uint version);
		void GetFoulsInfoVersion(int team, out uint version);

		/// <summary>
		/// The button of the team's last scorer, that player's points and the team's score version.
		/// </summary>
		void GetLastPlayerScore(int team, out int button, out int points, out uint version);

		/// <summary>
		/// The button of the team's last fouling player, that player's fouls in the period and the
		/// team's foul version.
		/// </summary>
		void GetLastPlayerFoulsPeriod(int team, out int button, out int foulsPeriod, out uint version);
		void GetPlayerFoulsTotal(int team, int button, out int foulsTotal);
	}

	[ComVisible(true)]
	public interface ISLSportPlayerInfo2
	{
		/// <summary>
		/// The shirt number of the player on that button of group (team) 0 or 1.
		/// </summary>
		void GetPlayerInfo(int group, int button, int info, out string number);
	}

	[ComVisible(true)]
	[Guid("4084B7CB-B2DD-49FC-98B1-BBD364DEF274")]
	[ClassInterface(ClassInterfaceType.None)]
	public class SLSportTime : ISLSportPlayerInfo, ISLSportPlayerInfo2
	{
		class Player
		{
			public string Number;
			public int Points;
			public int FoulsPeriod;
			public int FoulsTotal;
		}

		class Team
		{
			public readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();
			public uint ScoreVersion;
			public uint FoulsVersion;
			public int LastScorer;
			public int LastFouler;
		}

		static readonly Team[] s_teams = { new Team(), new Team() };

		/// <summary>
		/// The operator's entry for the player on a button of team 0 or 1.
		/// </summary>
		public void SetPlayer(int team, int button, string number, int points, int foulsPeriod, int foulsTotal)
		{
			lock (s_teams)
			{
				Team teamInfo = s_teams[team];
				Player player;
				if (!teamInfo.Players.TryGetValue(button, out player))
				{
					player = new Player();
					teamInfo.Players.Add(button, player);
				}
				player.Number = number;
				if (player.Points != points)
				{
					player.Points = points;
					teamInfo.LastScorer = button;
					++teamInfo.ScoreVersion;
				}
				if (player.FoulsPeriod != foulsPeriod || player.FoulsTotal != foulsTotal)
				{
					player.FoulsPeriod = foulsPeriod;
					player.FoulsTotal = foulsTotal;
					teamInfo.LastFouler = button;
					++teamInfo.FoulsVersion;
				}
			}
		}

		public void GetMaxNumPlayers(out int count)
		{
			lock (s_teams)
			{
				count = s_teams.SelectMany(t => t.Players.Keys).Select(button => button + 1).DefaultIfEmpty(0).Max();
			}
		}

		public void GetScoreInfoVersion(int team, out uint version)
		{
			lock (s_teams)
			{
				version = s_teams[team].ScoreVersion;
			}
		}

		public void GetFoulsInfoVersion(int team, out uint version)
		{
			lock (s_teams)
			{
				version = s_teams[team].FoulsVersion;
			}
		}

		public void GetLastPlayerScore(int team, out int button, out int points, out uint version)
		{
			lock (s_teams)
			{
				Team teamInfo = s_teams[team];
				button = teamInfo.LastScorer;
				points = GetPlayer(teamInfo, button).Points;
				version = teamInfo.ScoreVersion;
			}
		}

		public void GetLastPlayerFoulsPeriod(int team, out int button, out int foulsPeriod, out uint version)
		{
			lock (s_teams)
			{
				Team teamInfo = s_teams[team];
				button = teamInfo.LastFouler;
				foulsPeriod = GetPlayer(teamInfo, button).FoulsPeriod;
				version = teamInfo.FoulsVersion;
			}
		}

		public void GetPlayerFoulsTotal(int team, int button, out int foulsTotal)
		{
			lock (s_teams)
			{
				foulsTotal = GetPlayer(s_teams[team], button).FoulsTotal;
			}
		}

		/// <summary>
		/// A button with no player entered throws, as the device answers with an error.
		/// </summary>
		public void GetPlayerInfo(int group, int button, int info, out string number)
		{
			lock (s_teams)
			{
				Player player;
				if (!s_teams[group].Players.TryGetValue(button, out player))
				{
					throw new ArgumentOutOfRangeException("button");
				}
				number = player.Number;
			}
		}

		static Player GetPlayer(Team team, int button)
		{
			Player player;
			return team.Players.TryGetValue(button, out player) ? player : new Player();
		}
	}
}

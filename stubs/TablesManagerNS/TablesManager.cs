// Replacement for the host's tables manager (TablesManagerNS), which reads the players database.
// Here the database is one XML file: a <Game> element, a <Team> element for each team (Id "0" or
// "1"; Scores holds its period scores joined by '_') and a <Player> element for each player
// (TeamId, Number, ButtonId, ...), every column an attribute.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace TablesManagerNS
{
	public class TablesManager
	{
		public class PlayerDesc
		{
			public string Number { get; set; }

			/// <summary>
			/// Every column of the player, Number and ButtonId among them.
			/// </summary>
			public Dictionary<string, string> KeyValueDict { get; } = new Dictionary<string, string>();
		}

		static readonly string s_teamScoresColumn = "Scores";

		readonly object _lock = new object();
		XDocument _database;
		DateTime _databaseWriteTime;
		Dictionary<string, string> _gameInfo = new Dictionary<string, string>();
		readonly string[] _teamsGoals = { string.Empty, string.Empty };

		/// <summary>
		/// The path of the database file; a relative one is taken from the working folder.
		/// </summary>
		public string DataBaseAddress { get; set; }

		/// <summary>
		/// The game's columns, such as Period_1_Name.
		/// </summary>
		public Dictionary<string, string> GameInfoDict
		{
			get { return _gameInfo; }
		}

		public void CreateDatabaseMgr()
		{
			LoadPlayersInfo();
		}

		public void FreeDatabaseMgr()
		{
			lock (_lock)
			{
				_database = null;
			}
		}

		/// <summary>
		/// Reads the database file again.
		/// </summary>
		public void LoadPlayersInfo()
		{
			lock (_lock)
			{
				ReadDatabase();
				XElement game = _database.Root.Element("Game");
				_gameInfo = game == null ? new Dictionary<string, string>() : Columns(game);
			}
		}

		/// <summary>
		/// Fills teams with each team's columns under its id.
		/// </summary>
		public void GetTeamsInfoWithIDs(Dictionary<string, Dictionary<string, string>> teams)
		{
			lock (_lock)
			{
				teams.Clear();
				foreach (XElement team in _database.Root.Elements("Team"))
				{
					teams[(string)team.Attribute("Id")] = Columns(team);
				}
			}
		}

		/// <summary>
		/// Fills players with each team's players under its id, in the order of the file.
		/// </summary>
		public void GetPlayersWithTeamIds(Dictionary<string, List<PlayerDesc>> players)
		{
			lock (_lock)
			{
				players.Clear();
				foreach (XElement player in _database.Root.Elements("Player"))
				{
					string teamId = (string)player.Attribute("TeamId");
					List<PlayerDesc> teamPlayers;
					if (!players.TryGetValue(teamId, out teamPlayers))
					{
						teamPlayers = new List<PlayerDesc>();
						players.Add(teamId, teamPlayers);
					}
					PlayerDesc playerDesc = new PlayerDesc { Number = (string)player.Attribute("Number") };
					foreach (KeyValuePair<string, string> column in Columns(player))
					{
						playerDesc.KeyValueDict.Add(column.Key, column.Value);
					}
					teamPlayers.Add(playerDesc);
				}
			}
		}

		/// <summary>
		/// Each team's period scores joined by '_', as the file holds them now: a changed file is
		/// read again. A file that cannot be read at the moment (being written) keeps the scores
		/// read last.
		/// </summary>
		public void GetTeamsGoals(out string team1Goals, out string team2Goals)
		{
			lock (_lock)
			{
				if (_database != null && File.GetLastWriteTimeUtc(DataBaseAddress) != _databaseWriteTime)
				{
					try
					{
						ReadDatabase();
					}
					catch (IOException) { }
					catch (XmlException) { }
				}
				team1Goals = _teamsGoals[0];
				team2Goals = _teamsGoals[1];
			}
		}

		void ReadDatabase()
		{
			DateTime writeTime = File.GetLastWriteTimeUtc(DataBaseAddress);
			_database = XDocument.Load(DataBaseAddress);
			_databaseWriteTime = writeTime;
			ReadTeamsGoals();
		}

		void ReadTeamsGoals()
		{
			foreach (XElement team in _database.Root.Elements("Team"))
			{
				int teamIndex;
				if (int.TryParse((string)team.Attribute("Id"), out teamIndex) && teamIndex >= 0 && teamIndex < _teamsGoals.Length)
				{
					_teamsGoals[teamIndex] = (string)team.Attribute(s_teamScoresColumn) ?? string.Empty;
				}
			}
		}

		static Dictionary<string, string> Columns(XElement element)
		{
			return element.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value);
		}
	}
}

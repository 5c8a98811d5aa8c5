// Replacement for the host's SQL dynamic-info source (ExtSQLDynamicInfoSource). Its config file is
// <SQLConfig ConnectionString="..." Query="..."/>: an ODBC connection string and the user's query,
// run as given. Each row's Name and Value columns, with TeamId and PlayerId where the row has them,
// become a game, team or player info.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Xml.Linq;
using TitlePluginsInterfaces.DynamicInfoSources;

namespace ExtSQLDynamicInfoSource
{
	public class ExtSQLDynamicInfoSource : IDynamicInfoSource<DynamicInfo>
	{
		readonly Dictionary<string, DynamicInfo> _infos = new Dictionary<string, DynamicInfo>();
		string _connectionString;
		string _query;

		public IEnumerable<DynamicInfo> Infos
		{
			get
			{
				lock (_infos)
				{
					return _infos.Values.ToList();
				}
			}
		}

		/// <summary>
		/// Reads the config file; null resets the source.
		/// </summary>
		public void Init4SQL(string configFile)
		{
			lock (_infos)
			{
				_infos.Clear();
				_connectionString = null;
				_query = null;
				if (configFile != null)
				{
					XElement config = XDocument.Load(configFile).Root;
					_connectionString = (string)config.Attribute("ConnectionString");
					_query = (string)config.Attribute("Query");
				}
			}
		}

		public void Load()
		{
			List<DynamicInfo> rows = ReadRows();
			lock (_infos)
			{
				_infos.Clear();
				foreach (DynamicInfo row in rows)
				{
					_infos[Key(row)] = row;
				}
			}
		}

		/// <summary>
		/// Runs the query again; the rows that are new or whose value changed.
		/// </summary>
		public IEnumerable<DynamicInfo> Poll()
		{
			List<DynamicInfo> changed = new List<DynamicInfo>();
			List<DynamicInfo> rows = ReadRows();
			lock (_infos)
			{
				foreach (DynamicInfo row in rows)
				{
					DynamicInfo known;
					if (!_infos.TryGetValue(Key(row), out known) || known.Value != row.Value)
					{
						_infos[Key(row)] = row;
						changed.Add(row);
					}
				}
			}
			return changed;
		}

		List<DynamicInfo> ReadRows()
		{
			string connectionString, query;
			lock (_infos)
			{
				connectionString = _connectionString;
				query = _query;
			}
			List<DynamicInfo> rows = new List<DynamicInfo>();
			using (OdbcConnection connection = new OdbcConnection(connectionString))
			using (OdbcCommand command = new OdbcCommand(query, connection))
			{
				connection.Open();
				using (OdbcDataReader reader = command.ExecuteReader())
				{
					Dictionary<string, int> columns = Enumerable.Range(0, reader.FieldCount).ToDictionary(i => reader.GetName(i), i => i, StringComparer.OrdinalIgnoreCase);
					while (reader.Read())
					{
						string teamId = Column(reader, columns, "TeamId");
						string playerId = Column(reader, columns, "PlayerId");
						DynamicInfo info = playerId != null ? new PlayerDynamicInfo { TeamId = teamId, PlayerId = playerId }
							: teamId != null ? new TeamDynamicInfo { TeamId = teamId }
							: new DynamicInfo();
						info.Name = Column(reader, columns, "Name");
						info.Value = Column(reader, columns, "Value") ?? string.Empty;
						rows.Add(info);
					}
				}
			}
			return rows;
		}

		/// <summary>
		/// Null where the query has no such column or the row holds no value in it.
		/// </summary>
		static string Column(OdbcDataReader reader, Dictionary<string, int> columns, string name)
		{
			int index;
			if (!columns.TryGetValue(name, out index) || reader.IsDBNull(index))
			{
				return null;
			}
			return Convert.ToString(reader.GetValue(index));
		}

		static string Key(DynamicInfo info)
		{
			PlayerDynamicInfo playerInfo = info as PlayerDynamicInfo;
			TeamDynamicInfo teamInfo = info as TeamDynamicInfo;
			return string.Join("\u0001", playerInfo?.TeamId ?? teamInfo?.TeamId, playerInfo?.PlayerId, info.Name);
		}
	}
}

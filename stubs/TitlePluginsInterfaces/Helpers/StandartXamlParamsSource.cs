// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces.Helpers): turns the game and
// team columns of the players database into layout parameters.
using System.Collections.Generic;
using TablesManagerNS;

namespace TitlePluginsInterfaces.Helpers
{
	public class StandartXamlParamsSource
	{
		public static readonly string s_gameParamTemplate = "Game_{0}";
		public static readonly string s_teamParamTemplate = "Team_{0}_{1}";

		readonly TablesManager _tablesManager;
		readonly TitlePluginBase _plugin;

		public StandartXamlParamsSource(TablesManager tablesManager, TitlePluginBase plugin)
		{
			_tablesManager = tablesManager;
			_plugin = plugin;
		}

		/// <summary>
		/// Adds Game_{column} for each game column and Team_{1|2}_{column} for each team's column,
		/// each name behind prefix.
		/// </summary>
		public void LoadAndPrepareParams(TitleWindowBase window, string prefix, Dictionary<string, string> xamlParams)
		{
			foreach (KeyValuePair<string, string> column in _tablesManager.GameInfoDict)
			{
				TitleWindowHelper.AddXamlParam(_plugin, window, xamlParams, prefix + string.Format(s_gameParamTemplate, column.Key), column.Value);
			}

			Dictionary<string, Dictionary<string, string>> teams = new Dictionary<string, Dictionary<string, string>>();
			_tablesManager.GetTeamsInfoWithIDs(teams);
			AddTeamParams(window, prefix, teams, Constants.s_team1BaseId, Constants.s_team1XamlId, xamlParams);
			AddTeamParams(window, prefix, teams, Constants.s_team2BaseId, Constants.s_team2XamlId, xamlParams);
		}

		void AddTeamParams(TitleWindowBase window, string prefix, Dictionary<string, Dictionary<string, string>> teams, string teamBaseId, string teamXamlId, Dictionary<string, string> xamlParams)
		{
			Dictionary<string, string> columns;
			if (teams.TryGetValue(teamBaseId, out columns))
			{
				foreach (KeyValuePair<string, string> column in columns)
				{
					TitleWindowHelper.AddXamlParam(_plugin, window, xamlParams, prefix + string.Format(s_teamParamTemplate, teamXamlId, column.Key), column.Value);
				}
			}
		}
	}
}

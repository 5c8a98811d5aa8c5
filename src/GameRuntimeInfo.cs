namespace ZenmeTec
{
	/// <summary>
	/// Класс, в котором хранится вся, связанная с матчем информация
	/// </summary>
	public class GameRuntimeInfo
	{
		#region Члены

		int[] _team1PlayersScores;
		int[] _team1PlayersFouls;
		int[] _team1PlayersFoulsTotal;
		int[] _team2PlayersScores;
		int[] _team2PlayersFouls;
		int[] _team2PlayersFoulsTotal;
		#endregion

		#region Свойства

		/// <summary>
		/// Версия информации об очках первой команды 
		/// </summary>
		public uint Team1ScoresInfoVersion { get; set; }

		/// <summary>
		/// Версия информации о фолах первой команды 
		/// </summary>
		public uint Team1FoulsInfoVersion { get; set; }

		/// <summary>
		/// Версия информации об очках второй команды 
		/// </summary>
		public uint Team2ScoresInfoVersion { get; set; }

		/// <summary>
		/// Версия информации о фолах второй команды 
		/// </summary>
		public uint Team2FoulsInfoVersion { get; set; }

		/// <summary>
		/// Количество игроков, для которых есть информация
		/// <remarks> Высчитывается по длине массива с очками первой команды </remarks>
		/// </summary>
		public int PlayersNumber 
		{ 
			// The count comes from the first team's score array; SetPlayersNumber keeps all six
			// arrays the same length.
			get 
			{ 
				if(_team1PlayersScores == null)
					return 0; 
				return _team1PlayersScores.Length; 
			} 
		}
		#endregion

		/// <summary>
		/// Values below 1 are raised to 1, so after this call every array holds at least one
		/// player. All six arrays are reallocated together, which resets every score and foul to
		/// zero.
		/// </summary>
		public void SetPlayersNumber(int num)
		{
			if(num < 1)
				num = 1;
			_team1PlayersScores = new int[num];
			_team1PlayersFouls = new int[num];
			_team1PlayersFoulsTotal = new int[num];
			_team2PlayersScores = new int[num];
			_team2PlayersFouls = new int[num];
			_team2PlayersFoulsTotal = new int[num];
		}
		/// <summary>
		/// Team 0 is the first team and team 1 the second. An unknown team or an out-of-range
		/// player yields zeros instead of throwing.
		/// </summary>
		public void GetPlayerInfo(int team, int player, out int score, out int fouls, out int foulsTotal)
		{
			if((player >= 0) && (player < PlayersNumber))
			{
				switch(team)
				{
					case 0:
						score = _team1PlayersScores[player];
						fouls = _team1PlayersFouls[player];
						foulsTotal = _team1PlayersFoulsTotal[player];
						break;
					case 1:
						score = _team2PlayersScores[player];
						fouls = _team2PlayersFouls[player];
						foulsTotal = _team2PlayersFoulsTotal[player];
						break;
					default:
						score = fouls = foulsTotal = 0;
						break;
				}
			}
			else
				score = fouls = foulsTotal = 0;
		}
		/// <summary>
		/// Returns true only when the score grew, so the caller can tell a new basket from a
		/// correction or a repeat of the same value. An out-of-range player is ignored and returns
		/// false.
		/// </summary>
		public bool SetTeam1PlayerScore(int player, int score)
		{
			if((player < 0) || (player >= PlayersNumber))
				return false;

			bool bAdded = (score > _team1PlayersScores[player]);
			_team1PlayersScores[player] = score;
			return bAdded;
		}
		public bool SetTeam2PlayerScore(int player, int score)
		{
			if((player < 0) || (player >= PlayersNumber))
				return false;

			bool bAdded = (score > _team2PlayersScores[player]);
			_team2PlayersScores[player] = score;
			return bAdded;
		}
		/// <summary>
		/// Growth is judged on the total foul count only; the other foul count is stored without
		/// comparison.
		/// </summary>
		public bool SetTeam1PlayerFoul(int player, int fouls, int foulsTotal)
		{
			if((player < 0) || (player >= PlayersNumber))
				return false;

			bool bAdded = (foulsTotal > _team1PlayersFoulsTotal[player]);
			_team1PlayersFouls[player] = fouls;
			_team1PlayersFoulsTotal[player] = foulsTotal;
			return bAdded;
		}
		public bool SetTeam2PlayerFoul(int player, int fouls, int foulsTotal)
		{
			if((player < 0) || (player >= PlayersNumber))
				return false;

			bool bAdded = (foulsTotal > _team2PlayersFoulsTotal[player]);
			_team2PlayersFouls[player] = fouls;
			_team2PlayersFoulsTotal[player] = foulsTotal;
			return bAdded;
		}
	}
}

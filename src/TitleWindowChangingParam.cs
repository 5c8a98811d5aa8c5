namespace ZenmeTec
{
	/// <summary>
	/// Класс хранит информацию о изменении титульной графики
	/// </summary>
	public class TitleWindowChangingParam
	{
		/// <summary>
		/// Длительность кадра на котором изменился счет первой команды
		/// </summary>
		public int Team1GoalChangedShot { get; set; }

		string _team1Goals;
		/// <summary>
		/// очки первой команды
		/// </summary>
		public string Team1Goals { 
			get { return _team1Goals;}
			// Text that does not parse counts as 0. Going from "10" to "13" gives a step of 3 and
			// a delta of "+3"; with no change the "+#;-#" format yields an empty string.
			set {
					int prevScore = 0;
					int.TryParse(_team1Goals, out prevScore);

					int newScore = 0;
					int.TryParse(value, out newScore);

					_team1Goals = value;
					Team1GoalStep = newScore - prevScore;
					Team1GoalsDelta = (newScore - prevScore).ToString("+#;-#");
				}  
		}

		/// <summary>
		/// There are exactly two entries, one per team, so only indexes 0 and 1 are valid; any
		/// other index throws.
		/// </summary>
		private string[] _teamPreiodScore = new string[2]{"", ""};
		/// <summary>
		/// Возвращает строковое представление количества очков (включая пробелы, разделители и тд) для указанной команды 
		/// </summary>
		public string GetTeamPeriodScore(int teamIndex)
		{
			return _teamPreiodScore[teamIndex];
		}
		/// <summary>
		/// Устанавливает строковое представление количества очков за четверть (включая пробелы, разделители и тд) для указанной команды 
		/// </summary>
		public void SetTeamPeriodScore(int teamIndex, string value)
		{
			_teamPreiodScore[teamIndex] = value;
		}

		/// <summary>
		/// Изменение очков первой команды (по сравнению с прошлым разом)
		/// </summary>
		public string Team1GoalsDelta { get; private set; }
		/// <summary>
		/// Шаг изменения очков первой команды
		/// </summary>
		public int Team1GoalStep { get; private set; }	// шаг изменения очков первой команды

		/// <summary>
		/// Длительность кадра на котором изменился счет второй команды
		/// </summary>
		public int Team2GoalChangedShot { get; set; }

		string _team2Goals;
		/// <summary>
		/// очки 2й команды
		/// </summary>
		public string Team2Goals { 
			get { return _team2Goals;} 
			// Same rule as the first team: an empty or non-numeric previous value counts as 0, so
			// the first score "5" produces a step of 5.
			set {
					int prevScore = 0;
					int.TryParse(_team2Goals, out prevScore);

					int newScore = 0;
					int.TryParse(value, out newScore);

					_team2Goals = value;
					Team2GoalStep = newScore - prevScore; 
					Team2GoalsDelta = (newScore - prevScore).ToString("+#;-#");
				}  
		}

		/// <summary>
		/// Изменение очков второй команды (по сравнению с прошлым разом)
		/// </summary>
		public string Team2GoalsDelta { get; private set; }
		/// <summary>
		/// Шаг изменения очков второй команды
		/// </summary>
		public int Team2GoalStep { get; private set; }	// шаг изменения очков второй команды

	}
}

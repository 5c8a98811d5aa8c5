/*
 * Checks that GameRuntimeInfo's score and foul setters return true only when the value grows, keep
 * the new value either way, and ignore out-of-range teams and players.
 */
using Xunit;

namespace ZenmeTec.Tests
{
	public class GameRuntimeInfoTests
	{
		[Fact]
		public void OnlyAGrowingScoreIsALastScorerEvent()
		{
			GameRuntimeInfo info = new GameRuntimeInfo();
			info.SetPlayersNumber(5);

			Assert.True(info.SetTeam1PlayerScore(2, 3));
			Assert.False(info.SetTeam1PlayerScore(2, 3));
			// A lower score gives false yet is still stored, so the next 2 grows from 1, and the
			// final read gives 2.
			Assert.False(info.SetTeam1PlayerScore(2, 1));
			Assert.True(info.SetTeam1PlayerScore(2, 2));
			Assert.True(info.SetTeam2PlayerScore(4, 2));
			Assert.False(info.SetTeam2PlayerScore(4, 2));

			info.GetPlayerInfo(0, 2, out int score, out _, out _);
			Assert.Equal(2, score);
			info.GetPlayerInfo(1, 4, out score, out _, out _);
			Assert.Equal(2, score);
		}

		[Fact]
		public void OnlyAGrowingFoulTotalIsALastFoulerEvent()
		{
			GameRuntimeInfo info = new GameRuntimeInfo();
			info.SetPlayersNumber(5);

			Assert.True(info.SetTeam1PlayerFoul(1, 1, 1));
			// The arguments are fouls then total; only a growing total gives true, yet the fouls
			// still become 2.
			Assert.False(info.SetTeam1PlayerFoul(1, 2, 1));
			Assert.True(info.SetTeam2PlayerFoul(1, 0, 3));
			Assert.False(info.SetTeam2PlayerFoul(1, 0, 2));

			info.GetPlayerInfo(0, 1, out _, out int fouls, out int foulsTotal);
			Assert.Equal(2, fouls);
			Assert.Equal(1, foulsTotal);
			info.GetPlayerInfo(1, 1, out _, out fouls, out foulsTotal);
			Assert.Equal(2, foulsTotal);
		}

		[Fact]
		public void PlayersOutOfRangeAreIgnored()
		{
			GameRuntimeInfo info = new GameRuntimeInfo();
			// No player index is valid before SetPlayersNumber.
			Assert.False(info.SetTeam1PlayerScore(0, 2));

			info.SetPlayersNumber(0);
			// Zero players is raised to one, leaving only index 0.
			Assert.Equal(1, info.PlayersNumber);
			Assert.False(info.SetTeam1PlayerScore(1, 2));
			Assert.False(info.SetTeam2PlayerScore(-1, 2));
			Assert.False(info.SetTeam1PlayerFoul(1, 1, 1));
			Assert.False(info.SetTeam2PlayerFoul(-1, 1, 1));

			Assert.True(info.SetTeam1PlayerScore(0, 2));
			// Team 2 and player 1 lie outside the table and read as zeros.
			info.GetPlayerInfo(2, 0, out int score, out int fouls, out int foulsTotal);
			Assert.Equal(0, score + fouls + foulsTotal);
			info.GetPlayerInfo(0, 1, out score, out fouls, out foulsTotal);
			Assert.Equal(0, score + fouls + foulsTotal);
		}
	}
}

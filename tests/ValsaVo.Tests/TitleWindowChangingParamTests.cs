/*
 * Checks that setting a team's goals as text updates that team's step and signed delta from its
 * previous value.
 */
using Xunit;

namespace ZenmeTec.Tests
{
	public class TitleWindowChangingParamTests
	{
		[Fact]
		public void TheStepAndDeltaFollowEachTeamsScore()
		{
			TitleWindowChangingParam param = new TitleWindowChangingParam();

			param.Team1Goals = "10";
			// The first value steps from zero, so 10 gives 10.
			Assert.Equal(10, param.Team1GoalStep);
			param.Team1Goals = "12";
			Assert.Equal(2, param.Team1GoalStep);
			Assert.Equal("+2", param.Team1GoalsDelta);
			param.Team1Goals = "12";
			// The same text again gives a step of 0.
			Assert.Equal(0, param.Team1GoalStep);

			param.Team2Goals = "7";
			param.Team2Goals = "10";
			Assert.Equal(3, param.Team2GoalStep);
			Assert.Equal("+3", param.Team2GoalsDelta);
			param.Team2Goals = "9";
			Assert.Equal(-1, param.Team2GoalStep);
			Assert.Equal("-1", param.Team2GoalsDelta);
			Assert.Equal("12", param.Team1Goals);
		}

		[Fact]
		public void TextThatIsNoNumberCountsAsZero()
		{
			TitleWindowChangingParam param = new TitleWindowChangingParam();
			// Text that is not a number counts as 0, so the step to 1 is 1.
			param.Team1Goals = "--";
			param.Team1Goals = "1";
			Assert.Equal(1, param.Team1GoalStep);
			Assert.Equal("+1", param.Team1GoalsDelta);
		}
	}
}

/*
 * Checks that QueuedStoryboardComparer treats two queued storyboards as equal when their types
 * match, whatever their tags.
 */
using System.Linq;
using TitlePluginsInterfaces.Helpers;
using Xunit;
using SbTypes = ZenmeTec.ALTAVELTimeWindow.TitleWindowStoryboardTypes;

namespace ZenmeTec.Tests
{
	public class QueuedStoryboardComparerTests
	{
		[Fact]
		public void AQueuedStoryboardIsFoundByItsTypeAlone()
		{
			QueuedStoryboardComparer<SbTypes> comparer = new QueuedStoryboardComparer<SbTypes>();
			QueuedStoryboard<SbTypes>[] queue =
			{
				new QueuedStoryboard<SbTypes>(SbTypes.Team1GoalPlus2OutSb, null),
				new QueuedStoryboard<SbTypes>(SbTypes.Team1GoalPlus2InSb, null)
			};

			// Found although its tag differs from the queued one's null.
			Assert.Contains(new QueuedStoryboard<SbTypes>(SbTypes.Team1GoalPlus2InSb, "tag"), queue, comparer);
			Assert.DoesNotContain(new QueuedStoryboard<SbTypes>(SbTypes.Team1GoalPlus3InSb, null), queue, comparer);
			Assert.DoesNotContain(new QueuedStoryboard<SbTypes>(SbTypes.Team2GoalPlus2InSb, null), queue, comparer);
			// Each type appears twice in the doubled queue; Distinct keeps one Out storyboard.
			Assert.Single(queue.Concat(queue).Distinct(comparer), q => q.SbType == SbTypes.Team1GoalPlus2OutSb);
		}
	}
}

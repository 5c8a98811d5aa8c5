/*
 * Checks that GroupDesc.Load reads a Group element's attributes into its properties, and that a
 * later Load keeps any value whose attribute is missing or not a number.
 */
using System.Xml.Linq;
using Xunit;

namespace ZenmeTec.Tests
{
	public class GroupDescTests
	{
		[Fact]
		public void LoadReadsTheGroupsAttributes()
		{
			GroupDesc group = new GroupDesc();
			group.Load(XElement.Parse("<Group Min='3' Max='7' Sorted='-1' SortedStartPos='2' ColumnName='Number' ColumnValue='1[0-9]' />"));

			Assert.Equal(3, group.Min);
			Assert.Equal(7, group.Max);
			Assert.Equal(-1, group.Sorted);
			Assert.Equal(2, group.SortedStartPos);
			Assert.Equal("Number", group.ColumnName);
			Assert.Equal("1[0-9]", group.ColumnValue);
		}

		[Fact]
		public void AMissingOrUnreadableAttributeKeepsItsValue()
		{
			GroupDesc group = new GroupDesc();
			group.Load(XElement.Parse("<Group Min='1' Max='5' ColumnName='Position' ColumnValue='C' />"));
			// Max='x' is unreadable and Min is absent, so 5 and 1 stay; only Sorted changes.
			group.Load(XElement.Parse("<Group Max='x' Sorted='1' />"));

			Assert.Equal(1, group.Min);
			Assert.Equal(5, group.Max);
			Assert.Equal(1, group.Sorted);
			// SortedStartPos is never given and keeps its default 0.
			Assert.Equal(0, group.SortedStartPos);
			Assert.Equal("Position", group.ColumnName);
			Assert.Equal("C", group.ColumnValue);
			Assert.Equal("", new GroupDesc().ColumnName);
		}
	}
}

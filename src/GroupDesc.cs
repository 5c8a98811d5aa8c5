using System.Xml.Linq;

namespace ZenmeTec
{
	/// <summary>
	/// One &lt;Group&gt; of the groups file: which players of a team fill the layout's player slots
	/// Min to Max.
	/// </summary>
	public class GroupDesc
	{
		/// <summary>
		/// First and last slot number of the group in the layout's element names.
		/// </summary>
		public int Min { get; private set; }
		public int Max { get; private set; }

		/// <summary>
		/// 0: the players whose ColumnName column matches the regular expression ColumnValue;
		/// above 0: all players in ascending order of ColumnName, below 0: in descending order.
		/// </summary>
		public int Sorted { get; private set; }

		/// <summary>
		/// The number of sorted players skipped before the first slot.
		/// </summary>
		public int SortedStartPos { get; private set; }

		public string ColumnName { get; private set; } = string.Empty;
		public string ColumnValue { get; private set; } = string.Empty;

		/// <summary>
		/// A missing or unreadable attribute leaves its value as it was.
		/// </summary>
		public void Load(XElement groupElement)
		{
			Min = ReadInt(groupElement, "Min", Min);
			Max = ReadInt(groupElement, "Max", Max);
			Sorted = ReadInt(groupElement, "Sorted", Sorted);
			SortedStartPos = ReadInt(groupElement, "SortedStartPos", SortedStartPos);
			ColumnName = (string)groupElement.Attribute("ColumnName") ?? ColumnName;
			ColumnValue = (string)groupElement.Attribute("ColumnValue") ?? ColumnValue;
		}

		static int ReadInt(XElement groupElement, string name, int value)
		{
			int result;
			return int.TryParse((string)groupElement.Attribute(name), out result) ? result : value;
		}
	}
}

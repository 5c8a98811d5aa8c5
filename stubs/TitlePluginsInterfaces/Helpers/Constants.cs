// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces.Helpers): values shared by the
// host and its plug-ins.
namespace TitlePluginsInterfaces.Helpers
{
	public static class Constants
	{
		/// <summary>
		/// Team keys of the players database and the timing device.
		/// </summary>
		public static readonly string s_team1BaseId = "0";
		public static readonly string s_team2BaseId = "1";

		/// <summary>
		/// Team numbers in the names of layout elements, such as Team_1_Score.
		/// </summary>
		public static readonly string s_team1XamlId = "1";
		public static readonly string s_team2XamlId = "2";

		/// <summary>
		/// Duration of one frame in milliseconds.
		/// </summary>
		public static readonly int s_frameDuration = 40;
	}
}

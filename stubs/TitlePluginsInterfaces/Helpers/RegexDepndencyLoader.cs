// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces.Helpers): fills the texts of a
// layout that depend on game information.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace TitlePluginsInterfaces.Helpers
{
	public interface ITextBlockDependencyLoader
	{
		void LoadDependencies(TitleWindowBase[] windows, Dictionary<string, string> gameInfo);
	}

	/// <summary>
	/// A TextBlock whose Tag is a regular expression shows the value of the game information whose
	/// whole key it matches.
	/// </summary>
	public class RegexDepndencyLoader : ITextBlockDependencyLoader
	{
		public void LoadDependencies(TitleWindowBase[] windows, Dictionary<string, string> gameInfo)
		{
			foreach (TitleWindowBase window in windows)
			{
				UserControl ctrl = null;
				window?.GetUserControl(out ctrl);
				if (ctrl == null)
				{
					continue;
				}
				ctrl.Dispatcher.Invoke(() => TitleWindowHelper.EnumAllChildElementsOfType<TextBlock>(ctrl, textBlock =>
				{
					string pattern = textBlock.Tag as string;
					if (string.IsNullOrEmpty(pattern))
					{
						return;
					}
					foreach (KeyValuePair<string, string> info in gameInfo)
					{
						if (Regex.IsMatch(info.Key, "^(?:" + pattern + ")$"))
						{
							textBlock.Text = info.Value;
							break;
						}
					}
				}));
			}
		}
	}
}

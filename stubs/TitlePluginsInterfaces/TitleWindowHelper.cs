// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): helpers for title windows,
// their storyboards, the layout check and the XAML parameters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TitlePluginsInterfaces
{
	public static class TitleWindowHelper
	{
		/// <summary>
		/// Calls action for every element of type T below parent in the logical tree.
		/// </summary>
		public static void EnumAllChildElementsOfType<T>(DependencyObject parent, Action<T> action)
		{
			foreach (object child in LogicalTreeHelper.GetChildren(parent))
			{
				if (child is T)
				{
					action((T)child);
				}
				DependencyObject childObject = child as DependencyObject;
				if (childObject != null)
				{
					EnumAllChildElementsOfType(childObject, action);
				}
			}
		}

		/// <summary>
		/// A storyboard the layout must have; its absence is an error.
		/// </summary>
		public static void LoadStoryboardInternal(UserControl ctrl, string key, out Storyboard sb, out TimeSpan duration)
		{
			TryLoadStoryboardInternal(ctrl, key, out sb, out duration);
			if (sb == null)
			{
				throw new TitlePluginException("There is no storyboard '{0}' in the layout", key);
			}
		}

		/// <summary>
		/// The storyboard of that key and its duration: the one it sets, else the natural one of
		/// its animations. An absent storyboard gives null and zero.
		/// </summary>
		public static void TryLoadStoryboardInternal(UserControl ctrl, string key, out Storyboard sb, out TimeSpan duration)
		{
			sb = ctrl.TryFindResource(key) as Storyboard;
			duration = TimeSpan.Zero;
			if (sb != null)
			{
				Duration sbDuration = sb.Duration.HasTimeSpan ? sb.Duration : sb.CreateClock().NaturalDuration;
				if (sbDuration.HasTimeSpan)
				{
					duration = sbDuration.TimeSpan;
				}
			}
		}

		public static void CheckStoryboardInternal(UserControl ctrl, string key, List<AbsentElementDesc> absentElements, bool required)
		{
			absentElements.Add(new AbsentElementDesc(string.Format("<Storyboard x:Key='{0}' />", key), ctrl.TryFindResource(key) is Storyboard, required));
		}

		/// <summary>
		/// An absent required element is fatal, an absent optional one a warning.
		/// </summary>
		public static void GetPluginState(List<AbsentElementDesc> absentElements, out PluginState state)
		{
			state = PluginState.Ok;
			foreach (AbsentElementDesc element in absentElements)
			{
				if (!element.Found)
				{
					if (element.Required)
					{
						state = PluginState.FatalErrors;
						return;
					}
					state = PluginState.Warnings;
				}
			}
		}

		/// <summary>
		/// Adds the parameter; a value that names a file of the project is given as its full path.
		/// </summary>
		public static void AddXamlParam(TitlePluginBase plugin, TitleWindowBase window, Dictionary<string, string> xamlParams, string name, string value)
		{
			string fullPath = plugin.GetFullPath(value);
			xamlParams[name] = File.Exists(fullPath) ? fullPath : value;
		}
	}
}

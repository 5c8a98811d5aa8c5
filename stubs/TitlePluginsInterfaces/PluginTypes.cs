// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the plain types a plug-in
// and its host exchange.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TitlePluginsInterfaces
{
	/// <summary>
	/// Marks a class that the host loads as a title plug-in.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class IsTitlePluginAttribute : Attribute
	{
	}

	/// <summary>
	/// Result of a layout check, from best to worst.
	/// </summary>
	public enum PluginState
	{
		Ok,
		Warnings,
		FatalErrors
	}

	/// <summary>
	/// One element a layout was checked for: whether it was found and whether it is required.
	/// </summary>
	public class AbsentElementDesc
	{
		public string Element { get; private set; }
		public bool Found { get; private set; }
		public bool Required { get; private set; }

		public AbsentElementDesc(string element, bool found, bool required)
		{
			Element = element;
			Found = found;
			Required = required;
		}
	}

	public class TitlePluginException : Exception
	{
		public TitlePluginException(string format, params object[] args)
			: base(string.Format(format, args))
		{
		}
	}

	public interface IXamlChecker
	{
		void CheckXAML(List<AbsentElementDesc> elements, out PluginState state);
	}

	/// <summary>
	/// Implemented by a plug-in that reads the timing device the host hands it.
	/// </summary>
	public interface ITimerUser
	{
		void SetTimerObject([In, MarshalAs(UnmanagedType.IUnknown)] object timerObj);
	}

	public interface ILogger
	{
		void LogText(string text);
	}
}

// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces.DynamicInfoSources): named
// values from an outside source, about the game, a team or a player.
using System;
using System.Collections.Generic;

namespace TitlePluginsInterfaces.DynamicInfoSources
{
	public interface IDynamicInfoVisitor
	{
		void Visit(DynamicInfo info);
		void Visit(TeamDynamicInfo info);
		void Visit(PlayerDynamicInfo info);
	}

	/// <summary>
	/// A value about the game.
	/// </summary>
	public class DynamicInfo
	{
		public string Name { get; set; }
		public string Value { get; set; }

		public virtual void AcceptVisitor(IDynamicInfoVisitor visitor)
		{
			visitor.Visit(this);
		}
	}

	public class TeamDynamicInfo : DynamicInfo
	{
		public string TeamId { get; set; }

		public override void AcceptVisitor(IDynamicInfoVisitor visitor)
		{
			visitor.Visit(this);
		}
	}

	public class PlayerDynamicInfo : DynamicInfo
	{
		public string TeamId { get; set; }
		public string PlayerId { get; set; }

		public override void AcceptVisitor(IDynamicInfoVisitor visitor)
		{
			visitor.Visit(this);
		}
	}

	/// <summary>
	/// A source the DynamicInfoSourceManager loads once and then polls.
	/// </summary>
	public interface IDynamicInfoSource<T>
	{
		/// <summary>
		/// What the source holds since it was last loaded or polled.
		/// </summary>
		IEnumerable<T> Infos { get; }

		void Load();

		/// <summary>
		/// Reads the source again and returns the infos whose value changed.
		/// </summary>
		IEnumerable<T> Poll();
	}

	public class DynamicInfoChangedEventArgs<T> : EventArgs
	{
		public T Info { get; private set; }

		public DynamicInfoChangedEventArgs(T info)
		{
			Info = info;
		}
	}
}

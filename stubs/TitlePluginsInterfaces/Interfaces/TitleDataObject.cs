// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces.Interfaces): the host's data
// object, through which plug-ins register the kinds of player selection they take and get the
// players the host's operator selected.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TitlePluginsInterfaces.Interfaces
{
	public class PlayerDesc
	{
		public int TeamId { get; set; }
		public int PlayerNumber { get; set; }
	}

	public class TypeDesc
	{
		public string FriendlyName { get; set; }
		public Type Type { get; set; }
		public int MaxSelectedPlayers { get; set; }
		public Guid TypeId { get; set; }
	}

	public interface ITitleDataObject
	{
		void GetSelectedPlayers(List<PlayerDesc> players, Type type, Guid typeId);
		void RegisterType(TypeDesc typeDesc);
	}

	public interface ITitleDataObjectUser
	{
		void SetDataObject(ITitleDataObject obj);
	}

	public class TitleDataObject : ITitleDataObject
	{
		readonly Dictionary<Guid, TypeDesc> _types = new Dictionary<Guid, TypeDesc>();
		readonly Dictionary<Guid, List<PlayerDesc>> _selectedPlayers = new Dictionary<Guid, List<PlayerDesc>>();

		public void RegisterType(TypeDesc typeDesc)
		{
			lock (_types)
			{
				_types[typeDesc.TypeId] = typeDesc;
			}
		}

		/// <summary>
		/// The operator's selection for a registered type id.
		/// </summary>
		public void SelectPlayers(Guid typeId, IEnumerable<PlayerDesc> players)
		{
			lock (_types)
			{
				_selectedPlayers[typeId] = players.ToList();
			}
		}

		/// <summary>
		/// Adds the players selected for the type id, at most its MaxSelectedPlayers; an unknown
		/// type, or one of another class, gets none.
		/// </summary>
		public void GetSelectedPlayers(List<PlayerDesc> players, Type type, Guid typeId)
		{
			lock (_types)
			{
				TypeDesc typeDesc;
				List<PlayerDesc> selected;
				if (_types.TryGetValue(typeId, out typeDesc) && typeDesc.Type == type && _selectedPlayers.TryGetValue(typeId, out selected))
				{
					players.AddRange(selected.Take(typeDesc.MaxSelectedPlayers));
				}
			}
		}
	}
}

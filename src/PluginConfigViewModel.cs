/*
 * Holds the plugin's configuration as bindable properties, validates them, and reads and writes
 * them as attributes of one XML element. Each file setting exists twice: a 4Dialog property
 * holding the full path used by file dialogs, and a project-relative property that is stored.
 * Setting either one recomputes the other through the plugin. Validated setters clear and re-add
 * errors for their own property, call Validate so that Valid reflects HasErrors, and only then
 * raise their change events. Load and Clone assign through the public setters, so every loaded or
 * copied value is validated again.
 */
using System;
using System.ComponentModel;
using System.Xml;
using TitlePluginsInterfaces;

namespace ZenmeTec
{
	/// <summary>
	/// Класс для передачи информации между диалогом конфигурации нашего плагина и плагином
	/// </summary>
	public class PluginConfigViewModel : ViewModelBase, ICloneable
	{
		#region Propertychange EventArgs

		/// <summary>
		/// Cached event arguments. Their PropertyName strings are also the XML attribute names used
		/// by Load and Save, so renaming one changes the saved format.
		/// </summary>
		public static readonly PropertyChangedEventArgs _pcea_valid = new PropertyChangedEventArgs("Valid");
		public static readonly PropertyChangedEventArgs _pcea_xamlFile4Dialog = new PropertyChangedEventArgs("XamlFile4Dialog");
		public static readonly PropertyChangedEventArgs _pcea_xamlFile = new PropertyChangedEventArgs("XamlFile");
		public static readonly PropertyChangedEventArgs _pcea_databaseAddr = new PropertyChangedEventArgs("DataBaseAddr");
		public static readonly PropertyChangedEventArgs _pcea_showPreview = new PropertyChangedEventArgs("ShowPreview");
		public static readonly PropertyChangedEventArgs _pcea_usePlayerSelection = new PropertyChangedEventArgs("UsePlayerSelection");
		public static readonly PropertyChangedEventArgs _pcea_maxPlayersCount = new PropertyChangedEventArgs("MaxPlayersCount");
		public static readonly PropertyChangedEventArgs _pcea_title = new PropertyChangedEventArgs("Title");
		public static readonly PropertyChangedEventArgs _pcea_groupsFile = new PropertyChangedEventArgs("GroupsFile");
		public static readonly PropertyChangedEventArgs _pcea_groupsFile4Dialog = new PropertyChangedEventArgs("GroupsFile4Dialog");
		public static readonly PropertyChangedEventArgs _pcea_useGroups = new PropertyChangedEventArgs("UseGroups");
		public static readonly PropertyChangedEventArgs _pcea_fifoSize = new PropertyChangedEventArgs("FifoSize");
		public static readonly PropertyChangedEventArgs _pcea_timeShift = new PropertyChangedEventArgs("TimeShift");
		public static readonly PropertyChangedEventArgs _pcea_removeLeadingZeros = new PropertyChangedEventArgs("RemoveLeadingZeros");
		public static readonly PropertyChangedEventArgs _pcea_restTimerFractionsLimit = new PropertyChangedEventArgs("RestTimerFractionsLimit");
		public static readonly PropertyChangedEventArgs _pcea_alignTimeUp = new PropertyChangedEventArgs("AlignTimeUp");
		public static readonly PropertyChangedEventArgs _pcea_useSQL = new PropertyChangedEventArgs("UseSQL");
		public static readonly PropertyChangedEventArgs _pcea_sqlConfigFile = new PropertyChangedEventArgs("SQLConfigFile");
		public static readonly PropertyChangedEventArgs _pcea_sqlConfigFile4Dialog = new PropertyChangedEventArgs("SQLConfigFile4Dialog");

		#endregion

		#region Свойства и приватные члены

		bool _bValid;
		/// <summary>
		/// Set by Validate to the opposite of HasErrors after each validated change. Load, Save and
		/// Clone never copy it directly.
		/// </summary>
		public bool Valid
		{
			get { return _bValid; }
			set { _bValid = value; OnPropertyChanged(_pcea_valid); }
		}

		string _xamlFile4Dialog;
		/// <summary>
		/// Свойство, которое используется при работс диалоговыми окнами
		/// </summary>
		public string XamlFile4Dialog
		{
			get 
			{ 
				return _xamlFile4Dialog; 
			}
			set
			{
				_xamlFile4Dialog = value;
				// The full path is made relative to the project path and routed through the
				// XamlFile setter. That setter validates it and rebuilds _xamlFile4Dialog from the
				// relative value, so the stored full path ends up as the plugin's expansion of the
				// relative one.
				XamlFile = TitlePluginBase.MakeRelativePath(_plugin.GetProjectPath(), _xamlFile4Dialog);
				OnPropertyChanged(_pcea_xamlFile4Dialog);
			}
		}
		string _xamlFile;
		public string XamlFile
		{
			get { return _xamlFile; }
			set
			{
				// The comparison ignores case. Assigning the same path in another letter case,
				// e.g. "A.xaml" after "a.xaml", changes nothing and raises no events.
				if(String.Compare(_xamlFile, value, true) != 0)
				{
					_xamlFile = value;
					ClearErrors(_pcea_xamlFile.PropertyName);
					// An empty relative path is recorded as an error, which makes Valid false once
					// Validate runs below.
					if(String.IsNullOrEmpty(_xamlFile))
						AddError(_pcea_xamlFile.PropertyName, "Xaml file is empty");

					// Only the field is written, so the two setters do not call each other; its
					// change event is raised here.
					_xamlFile4Dialog = _plugin.GetFullPath(_xamlFile);
					Validate();
					OnPropertyChanged(_pcea_xamlFile);
					OnPropertyChanged(_pcea_xamlFile4Dialog);
				}
			}
		}
		string _databaseAddr;
		public string DataBaseAddr
		{
			get { return _databaseAddr; }
			set 
			{ 
				_databaseAddr = value;
				// Only emptiness is checked here; any non-empty text passes as a database address.
				ClearErrors(_pcea_databaseAddr.PropertyName);
				if(String.IsNullOrEmpty(_databaseAddr))
					AddError(_pcea_databaseAddr.PropertyName, "Database address is empty");

				Validate();
				OnPropertyChanged(_pcea_databaseAddr); 
			}
		}

		bool _bUsePlayerSelection;
		public bool UsePlayerSelection
		{ 
			get { return _bUsePlayerSelection; } 
			set { _bUsePlayerSelection = value; OnPropertyChanged(_pcea_usePlayerSelection); } 
		}

		/// <summary>
		/// Следует ли использовать группы
		/// </summary>
		bool _bUseGroups;
		public bool UseGroups
		{
			get { return _bUseGroups; }
			set 
			{
				_bUseGroups = value;
				// The errors for the groups file and the title depend on this flag, so both are
				// re-checked here; turning groups off removes those errors.
				ValidateGroupsFile();
				ValidateTitle();
				Validate();
				OnPropertyChanged(_pcea_useGroups);
			}
		}
		string _groupsFile4Dialog;
		/// <summary>
		/// Свойство, которое используется при работс диалоговыми окнами
		/// </summary>
		public string GroupsFile4Dialog
		{
			get { return _groupsFile4Dialog; }
			set 
			{ 
				_groupsFile4Dialog = value;
				// Relative to ProjectPath; the relative result then goes through the GroupsFile
				// setter, which rebuilds the full path and validates.
				GroupsFile = TitlePluginBase.MakeRelativePath(_plugin.ProjectPath, _groupsFile4Dialog);
				OnPropertyChanged(_pcea_groupsFile4Dialog); 
			}
		}
		string _groupsFile;
		/// <summary>
		/// Файл настройки групп
		/// </summary>
		public string GroupsFile
		{
			get { return _groupsFile; }
			set 
			{ 
				_groupsFile = value;
				// Unlike XamlFile, this setter has no change check, so the full path is rebuilt
				// and both events are raised on every assignment.
				_groupsFile4Dialog = _plugin.GetFullPath(_groupsFile);
				ValidateGroupsFile();
				Validate();
				OnPropertyChanged(_pcea_groupsFile4Dialog); 
				OnPropertyChanged(_pcea_groupsFile); 
			}
		}

		string _title;
		/// <summary>
		/// Заголовок группы или названия страны
		/// </summary>
		public string Title
		{
			get 
			{ 
				return _title; 
			}
			set 
			{ 
				_title = value;
				// ValidateTitle reports an empty title only while UseGroups is true.
				ValidateTitle();
				Validate(); 
				OnPropertyChanged(_pcea_title);
			}
		}

		uint _maxPlayersCount;
		/// <summary>
		/// Максимальное кол-во игроков, для которых выводится статистическая информация
		/// </summary>
		public uint MaxPlayersCount
		{
			get
			{
				return _maxPlayersCount;
			}
			set
			{
				_maxPlayersCount = value;
				OnPropertyChanged(_pcea_maxPlayersCount);
			}
		}


		/// <summary>
		/// Starts at the plugin's default without validation; the first assignment through the
		/// setter checks it against the minimum.
		/// </summary>
		int _fifoSize = ValsaVo.s_defaultFifoSize;
		public int FifoSize
		{
			get { return _fifoSize; }
			set
			{
				_fifoSize = value;
				ClearErrors(_pcea_fifoSize.PropertyName);
				// Values below s_minFifoSize are errors, and the minimum itself is accepted.
				if(_fifoSize < ValsaVo.s_minFifoSize)
					AddError(_pcea_fifoSize.PropertyName, String.Format("Fifo size must be greater then {0}", ValsaVo.s_minFifoSize));
				Validate();
				OnPropertyChanged(_pcea_fifoSize);
			}
		}

		int _timeShift = ValsaVo.s_defaultTimeShift;
		/// <summary>
		/// Сдвиг вывода таймера со стоп кадра (чтобы была более точная информация)
		/// </summary>
		public int TimeShift
		{
			get { return _timeShift; }
			set
			{
				_timeShift = value;
				// There is no range check here; Validate only refreshes Valid from the errors
				// other properties left behind.
				Validate();
				OnPropertyChanged(_pcea_timeShift);
			}
		}

		bool _bRemoveLeadingZeros;
		public bool RemoveLeadingZeros
		{
			get { return _bRemoveLeadingZeros; }
			set
			{
				_bRemoveLeadingZeros = value;
				OnPropertyChanged(_pcea_removeLeadingZeros);
			}
		}

		int _restTimerFractionsLimit;
		public int RestTimerFractionsLimit
		{
			get { return _restTimerFractionsLimit; }
			set
			{
				_restTimerFractionsLimit = value;
				ClearErrors(_pcea_restTimerFractionsLimit.PropertyName);
				// Values up to 10 pass, and zero and negative values pass too; 11 or more is an
				// error, so 12 turns Valid false.
				if(_restTimerFractionsLimit > 10)
					AddError(_pcea_restTimerFractionsLimit.PropertyName, "Value must be < 11 or zero.");
				Validate();
				OnPropertyChanged(_pcea_restTimerFractionsLimit);
			}
		}

		bool _bAlignTimeUp;
		public bool AlignTimeUp
		{
			get { return _bAlignTimeUp; }
			set
			{
				_bAlignTimeUp = value;
				OnPropertyChanged(_pcea_alignTimeUp);
			}
		}

		bool _bUseSQL;
		public bool UseSQL
		{
			get { return _bUseSQL; }
			set
			{
				_bUseSQL = value;
				// Re-checks the SQL config file, because whether it is required depends on this
				// flag, and also re-checks the title.
				ValidateSQLConfigFile();
				ValidateTitle();
				Validate();
				OnPropertyChanged(_pcea_useSQL);
			}
		}

		string _sqlConfigFile4Dialog;
		/// <summary>
		/// Свойство, которое используется при работс диалоговыми окнами
		/// </summary>
		public string SQLConfigFile4Dialog
		{
			get { return _sqlConfigFile4Dialog; }
			set
			{
				_sqlConfigFile4Dialog = value;
				// Relative to ProjectPath; the SQLConfigFile setter then rebuilds the full path
				// and validates it.
				SQLConfigFile = TitlePluginBase.MakeRelativePath(_plugin.ProjectPath, _sqlConfigFile4Dialog);
				OnPropertyChanged(_pcea_sqlConfigFile4Dialog);
			}
		}
		string _sqlConfigFile;
		/// <summary>
		/// Файл настройки подключения к БД
		/// </summary>
		public string SQLConfigFile
		{
			get { return _sqlConfigFile; }
			set
			{
				_sqlConfigFile = value;
				_sqlConfigFile4Dialog = _plugin.GetFullPath(_sqlConfigFile);
				ValidateSQLConfigFile();
				Validate();
				OnPropertyChanged(_pcea_sqlConfigFile4Dialog);
				OnPropertyChanged(_pcea_sqlConfigFile);
			}
		}

		/// <summary>
		/// Идентификатор
		/// </summary>
		public Guid Id { get; private set; }
		#endregion

		#region Конструкторы
		ValsaVo _plugin;
		/// <summary>
		/// Every file-path setter calls into _plugin, so a view model built with a null plugin
		/// throws as soon as one of them is assigned. Each instance gets a fresh Id.
		/// </summary>
		public PluginConfigViewModel(ValsaVo plugin)
		{
			_plugin = plugin;
			Id = Guid.NewGuid();	
		}
		#endregion

		#region Валидация

		void ValidateGroupsFile()
		{
			ClearErrors(_pcea_groupsFile.PropertyName);
			ClearErrors(_pcea_groupsFile4Dialog.PropertyName);
			string GroupsFileEmpty = "Groups file is empty";
			// A missing groups file is reported on both the relative and the full-path property,
			// so controls bound to either one show it.
			if(UseGroups && String.IsNullOrEmpty(_groupsFile))
			{
				AddError(_pcea_groupsFile.PropertyName, GroupsFileEmpty);
				AddError(_pcea_groupsFile4Dialog.PropertyName, GroupsFileEmpty);
			}
		}

		void ValidateTitle()
		{
			ClearErrors(_pcea_title.PropertyName);
			if(UseGroups && String.IsNullOrEmpty(_title))
				AddError(_pcea_title.PropertyName, "Title is empty");
		}

		void ValidateSQLConfigFile()
		{
			ClearErrors(_pcea_sqlConfigFile.PropertyName);
			ClearErrors(_pcea_sqlConfigFile4Dialog.PropertyName);
			string SqlCfgFileEmpty = "SQL config file is empty";
			if(UseSQL && String.IsNullOrEmpty(_sqlConfigFile))
			{
				AddError(_pcea_sqlConfigFile.PropertyName, SqlCfgFileEmpty);
				AddError(_pcea_sqlConfigFile4Dialog.PropertyName, SqlCfgFileEmpty);
			}
		}

		void Validate()
		{
			// HasErrors spans the errors of all properties, so Valid stays false until each
			// reported error is cleared by its own validator.
			Valid = !HasErrors;
		}
		#endregion

		#region Загрузка/сохранение настроек

		public void Load(XmlElement pluginElement)
		{
			if(pluginElement == null)
				return;
			// XmlElement.GetAttribute returns an empty string for a missing attribute. A missing
			// path therefore becomes an empty-path error, and missing numbers or flags fall back
			// to their TryParse defaults.
			XamlFile = pluginElement.GetAttribute(_pcea_xamlFile.PropertyName);
			DataBaseAddr = pluginElement.GetAttribute(_pcea_databaseAddr.PropertyName);
			uint maxplayerscount;
			if(!uint.TryParse(pluginElement.GetAttribute(_pcea_maxPlayersCount.PropertyName), out maxplayerscount))
				maxplayerscount = 0;
			MaxPlayersCount = maxplayerscount;
			// GroupsFile and Title are loaded before UseGroups, so the UseGroups setter validates
			// them against their loaded values.
			GroupsFile = pluginElement.GetAttribute(_pcea_groupsFile.PropertyName);
			Title = pluginElement.GetAttribute(_pcea_title.PropertyName);
			
			// загружаем переменные типа bool
			bool res;
			if(!bool.TryParse(pluginElement.GetAttribute(_pcea_usePlayerSelection.PropertyName), out res))
				res = false;
			UsePlayerSelection = res;
			if(!bool.TryParse(pluginElement.GetAttribute(_pcea_useGroups.PropertyName), out res))
				res = false;
			UseGroups = res;

			// загружаем переменные типа int
			int tmp;
			// A missing or non-numeric size falls back to s_defaultFifoSize; a parsed value below
			// the minimum is kept and flagged.
			if(!int.TryParse(pluginElement.GetAttribute(_pcea_fifoSize.PropertyName), out tmp))
				tmp = ValsaVo.s_defaultFifoSize;
			FifoSize = tmp;
			if(!int.TryParse(pluginElement.GetAttribute(_pcea_timeShift.PropertyName), out tmp))
				tmp = ValsaVo.s_defaultTimeShift;
			TimeShift = tmp;
			if(!bool.TryParse(pluginElement.GetAttribute(_pcea_removeLeadingZeros.PropertyName), out res))
				res = false;
			RemoveLeadingZeros = res;
			if(!int.TryParse(pluginElement.GetAttribute(_pcea_restTimerFractionsLimit.PropertyName), out tmp))
				tmp = 0;
			RestTimerFractionsLimit = tmp;
			if(!bool.TryParse(pluginElement.GetAttribute(_pcea_alignTimeUp.PropertyName), out res))
				res = false;
			AlignTimeUp = res;
			if(!bool.TryParse(pluginElement.GetAttribute(_pcea_useSQL.PropertyName), out res))
				res = false;
			// UseSQL is set before SQLConfigFile, and the file setter validates again, so the
			// final errors reflect both values.
			UseSQL = res;
			SQLConfigFile = pluginElement.GetAttribute(_pcea_sqlConfigFile.PropertyName);
		}

		public void Save(XmlElement pluginElement)
		{
			if(pluginElement == null)
				return;
			// Writes the project-relative paths, not the full dialog paths.
			pluginElement.SetAttribute(_pcea_xamlFile.PropertyName, XamlFile);
			pluginElement.SetAttribute(_pcea_databaseAddr.PropertyName, DataBaseAddr);
			pluginElement.SetAttribute(_pcea_maxPlayersCount.PropertyName, MaxPlayersCount.ToString());
			pluginElement.SetAttribute(_pcea_groupsFile.PropertyName, GroupsFile);
			pluginElement.SetAttribute(_pcea_title.PropertyName, Title);
			
			// сохраняем переменные типа bool
			pluginElement.SetAttribute(_pcea_usePlayerSelection.PropertyName, UsePlayerSelection.ToString());
			// Booleans are written as "True" or "False", which bool.TryParse in Load reads back.
			pluginElement.SetAttribute(_pcea_useGroups.PropertyName, UseGroups.ToString());

			// сохраняем переменные типа int
			pluginElement.SetAttribute(_pcea_fifoSize.PropertyName, FifoSize.ToString());
			pluginElement.SetAttribute(_pcea_timeShift.PropertyName, TimeShift.ToString());
			pluginElement.SetAttribute(_pcea_removeLeadingZeros.PropertyName, RemoveLeadingZeros.ToString());
			pluginElement.SetAttribute(_pcea_restTimerFractionsLimit.PropertyName, RestTimerFractionsLimit.ToString());
			pluginElement.SetAttribute(_pcea_alignTimeUp.PropertyName, AlignTimeUp.ToString());
			pluginElement.SetAttribute(_pcea_useSQL.PropertyName, UseSQL.ToString());
			pluginElement.SetAttribute(_pcea_sqlConfigFile.PropertyName, SQLConfigFile);
		}

		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// Copies through the setters, so the clone re-derives its full paths and errors from
			// the same plugin. It gets a new Id, and Valid is recomputed rather than copied.
			return new PluginConfigViewModel(_plugin)
						{
							UseSQL = this.UseSQL,
							SQLConfigFile = this.SQLConfigFile,
							AlignTimeUp = this.AlignTimeUp,
							RestTimerFractionsLimit = this.RestTimerFractionsLimit,
							RemoveLeadingZeros = this.RemoveLeadingZeros,
							TimeShift = this.TimeShift,
							FifoSize = this.FifoSize,
							UseGroups = this.UseGroups,
							UsePlayerSelection = this.UsePlayerSelection,
							Title = this.Title,
							GroupsFile = this.GroupsFile,
							MaxPlayersCount = this.MaxPlayersCount,
							DataBaseAddr = this.DataBaseAddr,
							XamlFile = this.XamlFile,
						};
		}

		#endregion
	}

}

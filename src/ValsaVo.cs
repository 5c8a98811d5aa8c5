/*
 * Renders a sports timer and scoreboard overlay into frame buffers: each animation thread draws
 * its own title window for one shot at a time and hands the pixels to the region FIFO with the
 * shot number. A background update thread polls team scores from the table manager and per-player
 * score and foul events from a COM player-info object. It queues storyboard requests on two
 * tracks: a main track for appearance, idle, goal and disappearance animations, and a track for
 * the last scoring or fouling player. Each animation pass advances both tracks by one frame and
 * takes the next buffer and shot number in one locked step, then renders outside the lock, reading
 * the clock for that shot from the timer object, and reschedules itself on the dispatcher until
 * the main track stops. Team, player and game parameters come from the database, from optional
 * group files that map players to numbered slots, and from an optional SQL dynamic source whose
 * values are pushed to every window.
 */
namespace ZenmeTec
{
    using SLGetVHLInfoNS;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media.Animation;
    using TablesManagerNS;
    using TitlePluginsInterfaces;
    using TitlePluginsInterfaces.DynamicInfoSources;
    using TitlePluginsInterfaces.Helpers;
    using TitlePluginsInterfaces.Interfaces;
    using System.Xml.Linq;
    using System.Xml;

    /// <summary>
    /// Besides the title-plugin base behavior, the class answers cloning through Clone and XAML
    /// checks through both CheckXAML overloads. It receives the timer object through SetTimerObject
    /// and the shared selection object through SetDataObject, and acts as the visitor that turns
    /// dynamic info items into XAML parameter names.
    /// </summary>
    [IsTitlePlugin]
    public class ValsaVo : TitlePluginBase, ICloneable, IXamlChecker, ITimerUser, ITitleDataObjectUser, IDynamicInfoVisitor
    {
        /// <summary>
        /// Kind of runtime event found by UpdateGameRuntimeInformation. It stays None when a
        /// version changed but GameRuntimeInfo reported no change for that player, and then nothing
        /// is queued for the event.
        /// </summary>
        enum enumUpdationType
        {
            None,
            Fouls,
            Score
        }

        public static readonly int s_defaultFifoSize = 4;
        public static readonly int s_defaultTimeShift = 0;
        public static readonly int s_minFifoSize = 4;

        /// <summary>
        /// Team indices as used by the player-info object and the period-score accessors: team 1 is
        /// 0 and team 2 is 1.
        /// </summary>
        public const int s_team1Id = 0;
        public const int s_team2Id = 1;
        /// <summary>
        /// Number of storyboard tracks; it sizes _sbStates and the per-thread state arrays, and
        /// matches the two queues.
        /// </summary>
        public const int s_sbTypesCount = 2;

        /// <summary>
        /// Milliseconds UpdateThread waits on its stop event between polling rounds, so scores and
        /// player events are polled at most about twenty times a second.
        /// </summary>
        const int s_updateTimeout = 50;

        private static readonly string s_timeName = "Time";
        private static readonly string s_backTimerName = "Backtimer";
        /// <summary>
        /// Column names looked up in a player's KeyValueDict: the button index column, and the
        /// number column used when the player-info object can translate a button into a number.
        /// </summary>
        private static readonly string s_playerButtonIdParamName = "ButtonId";
        private static readonly string s_playerNumberParamName = "Number";
        /// <summary>
        /// Player parameter name built from team XAML id, projected slot and column name, so slot 3
        /// of a team with XAML id X and column Number gives Team_X_Player_3_Number.
        /// </summary>
        private static readonly string s_playerParamTemplate = "Team_{0}_Player_{1}_{2}";
        /// <summary>
        /// Expected root element of the groups file and the name of its child elements, each child
        /// being read into one GroupDesc.
        /// </summary>
        private static readonly string s_groupsRoot = "PlayerGroups";
        private static readonly string s_group = "Group";

        /// <summary>
        /// Track indices into _sbStates, the queues and the per-thread arrays: 0 carries
        /// appearance, idle, goal and disappearance storyboards, and 1 carries the last score or
        /// last foul storyboards.
        /// </summary>
        private static readonly int s_lastSbIndex = 1;
        private static readonly int s_simpleSbIndex = 0;

        /// <summary>
        /// Per animation thread, the track states last applied to that thread's window.
        /// UpdateAnimation compares each new frame against them to detect a storyboard change;
        /// InitializeInternal fills them with non-null states.
        /// </summary>
        private StoryboardState[][] _sbStatesForAnimationThread;
        /// <summary>
        /// Guards both queues and _sbStates. AnimationThread holds it while advancing the tracks
        /// and taking the next buffer and shot number, so shots and storyboard frames are handed
        /// out in the same order across threads.
        /// </summary>
        private readonly object _nextLock = new object();

        /// <summary>
        /// Pending storyboards per track. The update thread and StopInternal fill them, and
        /// NextFrameParamsSimple and NextFrameParamsLast drain them. Every access except
        /// StartInternal's clearing happens under _nextLock.
        /// </summary>
        private Queue<QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes>>[] _storyboardsQueues =
        {
            new Queue<QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes>>(),
            new Queue<QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes>>()
        };
        /// <summary>
        /// Shared current state per track, advanced by one frame per shot. Entry 0 is used without
        /// a null check while running, and entry 1 becomes null when the last-player track has
        /// nothing to show.
        /// </summary>
        private StoryboardState[] _sbStates = new StoryboardState[s_sbTypesCount];
        /// <summary>
        /// One title window per animation thread, indexed by thread number; InitializeInternal
        /// replaces this two-element array with one sized by the processor count. Window 0 also
        /// supplies the storyboard durations used by the shared track logic.
        /// </summary>
        private ALTAVELTimeWindow[] _titleWnds = new ALTAVELTimeWindow[2];
        private readonly TablesManager _tableManager = new TablesManager();
        private ISLVHLSportTimeExt _sportTimeExt;
        private ISLVHLSportTime5 _sportTime5;
        /// <summary>
        /// Latest scores as seen by the update thread. UpdateTeamsGoals copies them into each
        /// thread's own window at the moments the goal storyboards allow.
        /// </summary>
        private readonly TitleWindowChangingParam _titleWindowParams = new TitleWindowChangingParam();
        /// <summary>
        /// True from StartInternal until the disappearance storyboard finishes or the plugin is
        /// aborted; while it is true, the configuration dialog is not shown.
        /// </summary>
        private bool _bStarted;
        /// <summary>
        /// Tick time of the shot timeline. The clock for shot n is read at this anchor plus n minus
        /// TimeShift frame durations, and AnimationThread moves it forward when rendering falls
        /// behind real time.
        /// </summary>
        private long _globalShotAncTime;
        private PluginConfigViewModel _viewModel;
        /// <summary>
        /// Indices of the Time and Backtimer clocks in the timer object. They stay -1 until
        /// GetTimeIndexes finds them, and UpdateTimeParams retries the lookup on every frame while
        /// either is still -1.
        /// </summary>
        private int _timeInd = -1;
        private int _backTimerInd = -1;
        private ITitleDataObject _titleDataObject;

        private readonly List<GroupDesc> _groups = new List<GroupDesc>();
        /// <summary>
        /// Players per team, keyed by the team id as a string and filled by the table manager; also
        /// the source for button-to-player lookups.
        /// </summary>
        private readonly Dictionary<string, List<TablesManager.PlayerDesc>> _allPlayers = new Dictionary<string, List<TablesManager.PlayerDesc>>();
        private readonly Dictionary<string, Dictionary<string, string>> _allTeams = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Slot number to player for each team, built from the groups. AddPlayerParams4XamlByTeam
        /// turns the entries into XAML parameters, and AddDynInfoParam4Team uses them to place
        /// dynamic player values in the same slots.
        /// </summary>
        private readonly Dictionary<int, TablesManager.PlayerDesc> _team1ProjectedPlayer = new Dictionary<int, TablesManager.PlayerDesc>();
        private readonly Dictionary<int, TablesManager.PlayerDesc> _team2ProjectedPlayer = new Dictionary<int, TablesManager.PlayerDesc>();
        /// <summary>
        /// Accumulated dynamic parameter values by XAML parameter name. The dictionary is also the
        /// lock object for all code that touches it, and the whole dictionary is resent to the
        /// windows after each event.
        /// </summary>
        private readonly Dictionary<string, string> _dynInfoParams = new Dictionary<string, string>();
        private DynamicInfoSourceManager _dynInfoSrcMgr;

        ExtSQLDynamicInfoSource.ExtSQLDynamicInfoSource _sqlInfoSrc;

        /// <summary>
        /// Last seen score and foul version numbers per team, plus per-player values. The update
        /// thread writes it, and animation threads read player values from it.
        /// </summary>
        private readonly GameRuntimeInfo _gameRTInfo = new GameRuntimeInfo();

        private SLSportTimeLib.ISLSportPlayerInfo _slSportPlayerInfo;
        /// <summary>
        /// Guards _slSportPlayerInfo, which the update thread and the animation threads both use
        /// and DeinitSportPlayerInfo clears. UpdateGameRuntimeInformation takes _nextLock while
        /// holding this lock, so code that needs both should take this one first.
        /// </summary>
        private readonly object _slSportPlayerInfoLock = new object();

        private readonly ITextBlockDependencyLoader _txtBlockDepndencyLoader;
        private readonly StandartXamlParamsSource _paramsSource;

        private LogWriter _logWriter;

        public PluginConfigViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // The legacy fields are refreshed only when a different instance is assigned;
                // changing properties on the current instance does not reach them.
                if (_viewModel != value)
                {
                    _viewModel = value;
                    SetLegacyParamsFromViewModel();
                }
            }
        }

        /// <summary>
        /// The params source is given the table manager and this plugin, and a default view model
        /// exists from construction so that settings can be loaded into it.
        /// </summary>
        public ValsaVo()
        {
            _paramsSource = new StandartXamlParamsSource(_tableManager, this);
            _viewModel = new PluginConfigViewModel(this);
            _txtBlockDepndencyLoader = new RegexDepndencyLoader();
        }

        /// <summary>
        /// Runs only with SQL enabled. Both handlers are attached before Start is called, and the
        /// SQL source is set up from the configured file before it is registered.
        /// </summary>
        void InitializeDynamicSources()
        {
            if (!_viewModel.UseSQL)
            {
                return;
            }
            _dynInfoSrcMgr = new DynamicInfoSourceManager();

            _dynInfoSrcMgr.InfoLoaded += _dynInfoSrcMgr_InfoLoaded;
            _dynInfoSrcMgr.InfoChanged += _dynInfoSrcMgr_InfoChanged;

            _sqlInfoSrc = new ExtSQLDynamicInfoSource.ExtSQLDynamicInfoSource();
            _sqlInfoSrc.Init4SQL(_viewModel.SQLConfigFile4Dialog);
            _dynInfoSrcMgr.RegisterSource(_sqlInfoSrc, false);

            _dynInfoSrcMgr.Start();
        }

        /// <summary>
        /// Reverses InitializeDynamicSources: stop, unregister, detach the handlers, then clear the
        /// collected values under the same lock the handlers use, so a handler still running cannot
        /// interleave with the clear. Nulling the manager makes a second call return at once.
        /// </summary>
        void DeinitializeDynamicSources()
        {
            if (null == _dynInfoSrcMgr)
            {
                return;
            }
            _dynInfoSrcMgr.Stop();
            _dynInfoSrcMgr.UnregisterAll();

            _dynInfoSrcMgr.InfoLoaded -= _dynInfoSrcMgr_InfoLoaded;
            _dynInfoSrcMgr.InfoChanged -= _dynInfoSrcMgr_InfoChanged;

            lock (_dynInfoParams)
            {
                _dynInfoParams.Clear();
            }

            _sqlInfoSrc?.Init4SQL(null);

            _dynInfoSrcMgr = null;
        }

        /// <summary>
        /// Full load: every info of the sending source is visited into _dynInfoParams, and the
        /// whole set is pushed to all windows while the lock is held. Senders that are not an
        /// IDynamicInfoSource of DynamicInfo are ignored.
        /// </summary>
        private void _dynInfoSrcMgr_InfoLoaded(object sender, EventArgs e)
        {
            lock (_dynInfoParams)
            {
                IDynamicInfoSource<DynamicInfo> infoSrc = sender as IDynamicInfoSource<DynamicInfo>;
                if (infoSrc != null)
                {
                    foreach (DynamicInfo info in infoSrc.Infos)
                    {
                        info.AcceptVisitor(this);
                    }
                    SetXamlParams(_dynInfoParams);
                }
            }
        }

        private void _dynInfoSrcMgr_InfoChanged(object sender, DynamicInfoChangedEventArgs<DynamicInfo> e)
        {
            // The visitor stores the changed value under its game, team or player parameter name.
            lock (_dynInfoParams)
            {
                e.Info.AcceptVisitor(this);
                // The whole accumulated dictionary is pushed, not just the changed entry, so
                // windows also receive values loaded earlier.
                SetXamlParams(_dynInfoParams);
            }
        }

        /// <summary>
        /// Creates the player-info COM object from a fixed class id unless one already exists. An
        /// object that reports zero players, or any exception while creating or querying it, leaves
        /// the field null. Later users then either do nothing or, in GetPlayerByTeamIdAndButtonId,
        /// fall back to matching the button column.
        /// </summary>
        void InitSportPlayerInfo()
        {
            try
            {
                lock (_slSportPlayerInfoLock)
                {
                    _slSportPlayerInfo = _slSportPlayerInfo ?? (SLSportTimeLib.SLSportTime)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("4084B7CB-B2DD-49FC-98B1-BBD364DEF274"))) as SLSportTimeLib.ISLSportPlayerInfo;
                    if (_slSportPlayerInfo != null)
                    {
                        int playersCount;
                        _slSportPlayerInfo.GetMaxNumPlayers(out playersCount);
                        if (0 == playersCount)
                        {
                            _logger?.LogText("ValsaVo: Unable to initialize SLSportPlayerInfo");
                            _slSportPlayerInfo = null;
                        }
                    }
                }
            }
            catch
            {
                _logger?.LogText("ValsaVo: Unable to initialize SLSportPlayerInfo");
                _slSportPlayerInfo = null;
            }
        }

        /// <summary>
        /// Cleared under the lock, so the update thread, which holds the same lock while calling
        /// the object, never loses it in the middle of a round.
        /// </summary>
        void DeinitSportPlayerInfo()
        {
            lock (_slSportPlayerInfoLock)
            {
                _slSportPlayerInfo = null;
            }
        }

        /// <summary>
        /// Copies the XAML file and the database address into _xamlFile and the table manager. This
        /// runs on every view model assignment and after settings are loaded.
        /// </summary>
        void SetLegacyParamsFromViewModel()
        {
            _xamlFile = _viewModel.XamlFile;
            _tableManager.DataBaseAddress = _viewModel.DataBaseAddr;
        }

        /// <summary>
        /// Windows that are not created yet are skipped.
        /// </summary>
        void SetXamlParams(Dictionary<string, string> xamlParams)
        {
            foreach (var t in _titleWnds)
            {
                t?.SetSeveralParams(xamlParams);
            }
        }

        /// <summary>
        /// The table manager loads player info first, then fills _allTeams and _allPlayers from it.
        /// Selected players are requested only when a data object is set and both groups and
        /// selection are enabled. Otherwise the list stays empty, and with selection on,
        /// GetGroupPlayers then keeps no player.
        /// </summary>
        void LoadPlayers(Dictionary<string, string> xamlParams)
        {
            List<PlayerDesc> selectedPlayers4CurrentPlugin = new List<PlayerDesc>();
            _tableManager.LoadPlayersInfo();

            _tableManager.GetTeamsInfoWithIDs(_allTeams);
            _tableManager.GetPlayersWithTeamIds(_allPlayers);
            
            if (null != _titleDataObject && _viewModel.UseGroups && _viewModel.UsePlayerSelection)
            {
                _titleDataObject.GetSelectedPlayers(selectedPlayers4CurrentPlugin, typeof(ValsaVo), _viewModel.Id);
            }

            PreparePlayersParams4Xaml(_allPlayers, xamlParams, selectedPlayers4CurrentPlugin);
        }

        /// <summary>
        /// Builds the slot projection first, because the parameter names come from the slot
        /// numbers. With groups off, the projection dictionaries are left as they were.
        /// </summary>
        void PreparePlayersParams4Xaml(Dictionary<string, List<TablesManager.PlayerDesc>> allPlayers, Dictionary<string, string> xamlPlayersParams, List<PlayerDesc> selectedPlayers4CurrentPlugin)
        {
            CreatePlayersProjection(allPlayers, selectedPlayers4CurrentPlugin);
            AddPlayerParams4XamlByTeam(Constants.s_team1XamlId, _team1ProjectedPlayer, xamlPlayersParams);
            AddPlayerParams4XamlByTeam(Constants.s_team2XamlId, _team2ProjectedPlayer, xamlPlayersParams);
        }

        /// <summary>
        /// Both projections are rebuilt from scratch, one group at a time in file order. A slot
        /// taken by an earlier group is kept, so overlapping ranges resolve in favor of the first
        /// group.
        /// </summary>
        void CreatePlayersProjection(Dictionary<string, List<TablesManager.PlayerDesc>> allPlayers, List<PlayerDesc> selectedPlayers4CurrentPlugin)
        {
            if (_viewModel.UseGroups)
            {
                _team1ProjectedPlayer.Clear();
                _team2ProjectedPlayer.Clear();
                foreach (GroupDesc group in _groups)
                {
                    CreateTeamPlayersProjection4Group(Constants.s_team1BaseId, group, allPlayers, selectedPlayers4CurrentPlugin, _team1ProjectedPlayer);
                    CreateTeamPlayersProjection4Group(Constants.s_team2BaseId, group, allPlayers, selectedPlayers4CurrentPlugin, _team2ProjectedPlayer);
                }
            }
        }

        /// <summary>
        /// Fills slots Min through Max inclusive from the group's players, in order. With Min 1,
        /// Max 3 and players a, b, c, d: a goes to 1, b to 2 and c to 3, and the check after c
        /// stops the loop. If Max is below Min, only slot Min is filled. Sorted groups first skip
        /// SortedStartPos leading players. A slot already taken still consumes a player, who is
        /// left out rather than moved on. A team absent from allPlayers adds nothing.
        /// </summary>
        void CreateTeamPlayersProjection4Group(string teamBaseId, GroupDesc group, Dictionary<string, List<TablesManager.PlayerDesc>> allPlayers, List<PlayerDesc> selectedPlayers4CurrentPlugin, Dictionary<int, TablesManager.PlayerDesc> projectedPlayers)
        {
            List<TablesManager.PlayerDesc> teamPlayers;
            if (allPlayers.TryGetValue(teamBaseId, out teamPlayers))
            {
                IEnumerable<TablesManager.PlayerDesc> groupPlayers = GetGroupPlayers(teamBaseId, teamPlayers, selectedPlayers4CurrentPlugin, group);
                int index = group.Min;
                foreach (TablesManager.PlayerDesc player in (group.Sorted == 0) ? groupPlayers : groupPlayers.Skip(group.SortedStartPos))
                {
                    if (!projectedPlayers.ContainsKey(index))
                    {
                        projectedPlayers.Add(index, player);
                    }
                    if (index++ >= group.Max)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a lazily evaluated sequence, enumerated later by the caller, that either orders
        /// the team or filters it, and then optionally keeps only selected players.
        /// </summary>
        IEnumerable<TablesManager.PlayerDesc> GetGroupPlayers(string teamBaseId, List<TablesManager.PlayerDesc> teamPlayers, List<PlayerDesc> selectedPlayers, GroupDesc group)
        {
            IEnumerable<TablesManager.PlayerDesc> groupPlayers;
            if (group.Sorted != 0)
            {
                // The sort key is the integer value of the group's column; a value that is absent
                // or not numeric sorts as 0. A positive Sorted sorts ascending and a negative one
                // descending.
                var keySelector = new Func<TablesManager.PlayerDesc, int>(pd =>
                {
                    pd.KeyValueDict.TryGetValue(group.ColumnName, out string paramValue);
                    int.TryParse(paramValue, out int paramId);
                    return paramId;
                });
                groupPlayers = group.Sorted > 0 ? teamPlayers.OrderBy(keySelector) : teamPlayers.OrderByDescending(keySelector);
            }
            else
            {
                // Unsorted groups keep players whose column value is matched in full by the
                // ColumnValue pattern: the first match must equal the whole value. With pattern
                // 1|10 and value 10, the first match is 1, so the player is rejected. A new Regex
                // is built for each player.
                groupPlayers = teamPlayers.Where(p =>
                {
                    if (p.KeyValueDict.TryGetValue(group.ColumnName, out string paramValue))
                    {
                        Regex regex = new Regex(group.ColumnValue);
                        Match match = regex.Match(paramValue);
                        if (match.Success && match.Value == paramValue)
                        {
                            return true;
                        }
                    }
                    return false;
                });
            }

            // A player is kept when some selected entry has this team's base id and a player
            // number equal to the player's Number, both compared as strings.
            if (_viewModel.UsePlayerSelection)
            {
                groupPlayers = groupPlayers.Where(p => selectedPlayers.Find(sp => sp.TeamId.ToString() == teamBaseId && sp.PlayerNumber.ToString() == p.Number) != null);
            }

            return groupPlayers;
        }

        /// <summary>
        /// Adds one parameter per column of each projected player. Names already present are left
        /// alone, so parameters prepared earlier by the params source take precedence.
        /// </summary>
        void AddPlayerParams4XamlByTeam(string teamXamlId, Dictionary<int, TablesManager.PlayerDesc> projectedPlayers, Dictionary<string, string> xamlPlayersParams)
        {
            foreach (KeyValuePair<int, TablesManager.PlayerDesc> projectedPlayer in projectedPlayers)
            {
                foreach (KeyValuePair<string, string> keyValuePair in projectedPlayer.Value.KeyValueDict)
                {
                    string paramName = string.Format(s_playerParamTemplate, teamXamlId, projectedPlayer.Key, keyValuePair.Key);
                    if (!xamlPlayersParams.ContainsKey(paramName))
                    {
                        TitleWindowHelper.AddXamlParam(this, _titleWnds[0], xamlPlayersParams, paramName, keyValuePair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// By default, finds the player whose ButtonId column equals the button index. When the
        /// player-info object implements ISLSportPlayerInfo2, it is asked for the number on that
        /// button (group 1 for team id 1, group 0 otherwise) and the Number column is matched
        /// instead. If that call throws, the ButtonId match is used. Returns the first match, or
        /// null when the team or player is not found.
        /// </summary>
        TablesManager.PlayerDesc GetPlayerByTeamIdAndButtonId(int teamId, int playerId)
        {
            List<TablesManager.PlayerDesc> teamPlayers;
            if (!_allPlayers.TryGetValue(teamId.ToString(), out teamPlayers))
            {
                return null;
            }

            string curParamName = s_playerButtonIdParamName;
            string curParamValue = playerId.ToString();
            lock (_slSportPlayerInfoLock)
            {
                if (_slSportPlayerInfo is SLSportTimeLib.ISLSportPlayerInfo2 slSportPlayerInfo2)
                {
                    int playerGroup = (teamId == 1) ? 1 : 0;
                    try
                    {
                        slSportPlayerInfo2.GetPlayerInfo(playerGroup, playerId, 0, out string playerNumberStr);
                        curParamName = s_playerNumberParamName;
                        curParamValue = playerNumberStr;
                    }
                    catch
                    { }
                }
            }

            return teamPlayers.Find(pd => pd.KeyValueDict.TryGetValue(curParamName, out string paramValue) && paramValue == curParamValue);
        }

        /// <summary>
        /// Sums underscore-separated period scores and skips parts that do not parse, so 2_1__3
        /// gives 6. Null or empty input gives 0.
        /// </summary>
        private string GetTotalScore(string scoreStr)
        {
            if (string.IsNullOrEmpty(scoreStr))
            {
                return "0";
            }
            string[] periodScores = scoreStr.Split('_');
            int totalScore = 0;
            foreach (var score in periodScores)
            {
                int goals = 0;
                if (int.TryParse(score, out goals))
                {
                    totalScore += goals;
                }
            }
            return totalScore.ToString();
        }

        /// <summary>
        /// Pulls both teams' period score strings from the table manager, stores any change, and
        /// recomputes each team's total. A changed total is stored with the current shot and queues
        /// an out/in storyboard pair chosen by the goal step.
        /// </summary>
        void UpdateScores()
        {
            _tableManager.GetTeamsGoals(out string teamsGoals1, out string teamsGoals2);
            if (_titleWindowParams.GetTeamPeriodScore(ValsaVo.s_team1Id) != teamsGoals1)
            {
                _titleWindowParams.SetTeamPeriodScore(ValsaVo.s_team1Id, teamsGoals1);
            }
            if (_titleWindowParams.GetTeamPeriodScore(ValsaVo.s_team2Id) != teamsGoals2)
            {
                _titleWindowParams.SetTeamPeriodScore(ValsaVo.s_team2Id, teamsGoals2);
            }
            bool bFirstTimeChanged = false;
            var team1GoalsStr = GetTotalScore(teamsGoals1);
            if (team1GoalsStr != _titleWindowParams.Team1Goals)
            {
                // A change away from an empty stored total is stored without animation.
                // StartDataUpdating calls this method once before the update thread starts.
                bFirstTimeChanged = string.IsNullOrEmpty(_titleWindowParams.Team1Goals);
                _titleWindowParams.Team1Goals = team1GoalsStr;
                _titleWindowParams.Team1GoalChangedShot = _globalShot;
                ALTAVELTimeWindow.TitleWindowStoryboardTypes sbType1;
                ALTAVELTimeWindow.TitleWindowStoryboardTypes sbType2;
                // Steps 1 and 2 pick their own storyboards; any other step, whether 0, negative or
                // larger, uses the +3 pair.
                switch (_titleWindowParams.Team1GoalStep)
                {
                    case 1:
                        sbType1 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus1OutSb;
                        sbType2 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus1InSb;
                        break;
                    case 2:
                        sbType1 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus2OutSb;
                        sbType2 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus2InSb;
                        break;
                    default:
                        sbType1 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus3OutSb;
                        sbType2 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus3InSb;
                        break;

                }
                QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes> qsb1 = new QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes>(sbType1, null);
                QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes> qsb2 = new QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes>(sbType2, null);
                QueuedStoryboardComparer<ALTAVELTimeWindow.TitleWindowStoryboardTypes> qcs = new QueuedStoryboardComparer<ALTAVELTimeWindow.TitleWindowStoryboardTypes>();
                // A goal animation is queued as an out/in pair, and only when neither half is
                // already waiting. Rapid repeated changes then play once, showing the latest
                // total. The queue is shared with the animation threads, under the frame lock.
                lock (_nextLock)
                {
                    if (!bFirstTimeChanged && !_storyboardsQueues[s_simpleSbIndex].Contains(qsb1, qcs) && !_storyboardsQueues[s_simpleSbIndex].Contains(qsb2, qcs))
                    {
                        _storyboardsQueues[s_simpleSbIndex].Enqueue(qsb1);
                        _storyboardsQueues[s_simpleSbIndex].Enqueue(qsb2);
                    }
                }
            }
            // Team 2 repeats the team 1 steps with its own fields. bFirstTimeChanged is
            // recomputed, so team 1's first change does not affect it.
            var team2GoalsStr = GetTotalScore(teamsGoals2);
            if (team2GoalsStr != _titleWindowParams.Team2Goals)
            {
                bFirstTimeChanged = string.IsNullOrEmpty(_titleWindowParams.Team2Goals);
                _titleWindowParams.Team2Goals = team2GoalsStr;
                _titleWindowParams.Team2GoalChangedShot = _globalShot;
                ALTAVELTimeWindow.TitleWindowStoryboardTypes sbType1;
                ALTAVELTimeWindow.TitleWindowStoryboardTypes sbType2;
                switch (_titleWindowParams.Team2GoalStep)
                {
                    case 1:
                        sbType1 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus1OutSb;
                        sbType2 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus1InSb;
                        break;
                    case 2:
                        sbType1 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus2OutSb;
                        sbType2 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus2InSb;
                        break;
                    default:
                        sbType1 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus3OutSb;
                        sbType2 = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus3InSb;
                        break;
                }
                QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes> qsb1 = new QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes>(sbType1, null);
                QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes> qsb2 = new QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes>(sbType2, null);
                QueuedStoryboardComparer<ALTAVELTimeWindow.TitleWindowStoryboardTypes> qcs = new QueuedStoryboardComparer<ALTAVELTimeWindow.TitleWindowStoryboardTypes>();
                lock (_nextLock)
                {
                    if (!bFirstTimeChanged && !_storyboardsQueues[s_simpleSbIndex].Contains(qsb1, qcs) && !_storyboardsQueues[s_simpleSbIndex].Contains(qsb2, qcs))
                    {
                        _storyboardsQueues[s_simpleSbIndex].Enqueue(qsb1);
                        _storyboardsQueues[s_simpleSbIndex].Enqueue(qsb2);
                    }
                }
            }
        }

        /// <summary>
        /// Handles at most one changed version per call, in the order team 1 score, team 2 score,
        /// team 1 fouls, team 2 fouls, and returns true when it handled one. UpdateThread repeats
        /// the call until it returns false, which drains several pending changes one per call. The
        /// stored version is the one returned with the event, not the one just polled.
        /// </summary>
        bool UpdateGameRuntimeInformation()
        {
            lock (_slSportPlayerInfoLock)
            {
                if (_slSportPlayerInfo == null)
                {
                    return false;
                }

                _slSportPlayerInfo.GetScoreInfoVersion(s_team1Id, out uint team1ScoresInfoVersion);
                _slSportPlayerInfo.GetScoreInfoVersion(s_team2Id, out uint team2ScoresInfoVersion);
                _slSportPlayerInfo.GetFoulsInfoVersion(s_team1Id, out uint team1FoulsInfoVersion);
                _slSportPlayerInfo.GetFoulsInfoVersion(s_team2Id, out uint team2FoulsInfoVersion);

                int lastPlayerButtonInd = 0;
                int lastPlayerFouls;
                uint infoVersion;
                int lastPointsTeamId = 0;
                enumUpdationType updationType = enumUpdationType.None;

                if (_gameRTInfo.Team1ScoresInfoVersion != team1ScoresInfoVersion)
                {
                    // GetLastPlayerScore gives the button index, a value for this event and the
                    // version it belongs to. SetTeam1PlayerScore reports whether the stored player
                    // info changed.
                    _slSportPlayerInfo.GetLastPlayerScore(s_team1Id, out lastPlayerButtonInd, out lastPlayerFouls, out infoVersion);
                    _gameRTInfo.Team1ScoresInfoVersion = infoVersion;
                    lastPointsTeamId = s_team1Id;
                    if (_gameRTInfo.SetTeam1PlayerScore(lastPlayerButtonInd, lastPlayerFouls))
                    {
                        updationType = enumUpdationType.Score;
                    }
                }
                else if (_gameRTInfo.Team2ScoresInfoVersion != team2ScoresInfoVersion)
                {
                    _slSportPlayerInfo.GetLastPlayerScore(s_team2Id, out lastPlayerButtonInd, out lastPlayerFouls, out infoVersion);
                    _gameRTInfo.Team2ScoresInfoVersion = infoVersion;
                    lastPointsTeamId = s_team2Id;
                    if (_gameRTInfo.SetTeam2PlayerScore(lastPlayerButtonInd, lastPlayerFouls))
                    {
                        updationType = enumUpdationType.Score;
                    }
                }
                else if (_gameRTInfo.Team1FoulsInfoVersion != team1FoulsInfoVersion)
                {
                    // For fouls, the period value of the last player comes from
                    // GetLastPlayerFoulsPeriod, and the total comes from GetPlayerFoulsTotal for
                    // the same button.
                    _slSportPlayerInfo.GetLastPlayerFoulsPeriod(s_team1Id, out lastPlayerButtonInd, out int lastPlayerFoulsPeriod, out infoVersion);
                    _slSportPlayerInfo.GetPlayerFoulsTotal(s_team1Id, lastPlayerButtonInd, out lastPlayerFouls);
                    _gameRTInfo.Team1FoulsInfoVersion = infoVersion;
                    lastPointsTeamId = s_team1Id;
                    if (_gameRTInfo.SetTeam1PlayerFoul(lastPlayerButtonInd, lastPlayerFoulsPeriod, lastPlayerFouls))
                    {
                        updationType = enumUpdationType.Fouls;
                    }
                }
                else if (_gameRTInfo.Team2FoulsInfoVersion != team2FoulsInfoVersion)
                {
                    _slSportPlayerInfo.GetLastPlayerFoulsPeriod(s_team2Id, out lastPlayerButtonInd, out int lastPlayerFoulsPeriod, out infoVersion);
                    _slSportPlayerInfo.GetPlayerFoulsTotal(s_team2Id, lastPlayerButtonInd, out lastPlayerFouls);
                    _gameRTInfo.Team2FoulsInfoVersion = infoVersion;
                    lastPointsTeamId = s_team2Id;
                    if (_gameRTInfo.SetTeam2PlayerFoul(lastPlayerButtonInd, lastPlayerFoulsPeriod, lastPlayerFouls))
                    {
                        updationType = enumUpdationType.Fouls;
                    }
                }
                else
                {
                    // No version changed, so UpdateThread stops draining.
                    return false;
                }

                // Events whose player cannot be found in the database are logged and not animated,
                // but the version is still recorded, so the same event is not retried. The queue is
                // shared with the animation threads, under the frame lock.
                if (GetPlayerByTeamIdAndButtonId(lastPointsTeamId, lastPlayerButtonInd) == null)
                {
                    _logger?.LogText(string.Format("ValsaVo: wrang last player ID - no such player info!!! teamId = {0}, buttonInd = {1}", lastPointsTeamId, lastPlayerButtonInd));
                }
                else if (updationType == enumUpdationType.Fouls)
                {
                    lock (_nextLock)
                    {
                        // The tag carries the team index and the button index, which
                        // UpdatePlayerScoreFouls later uses to look up the player's values when
                        // the storyboard starts.
                        _storyboardsQueues[s_lastSbIndex].Enqueue(new QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes>(ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastFoulSb, new Tuple<int, int>(lastPointsTeamId, lastPlayerButtonInd)));
                    }
                }
                else if (updationType == enumUpdationType.Score)
                {
                    lock (_nextLock)
                    {
                        _storyboardsQueues[s_lastSbIndex].Enqueue(new QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes>(ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastScoreSb, new Tuple<int, int>(lastPointsTeamId, lastPlayerButtonInd)));
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Sizes the per-player storage and records the current versions as the baseline. Events
        /// that happened before this call therefore produce no storyboards, and
        /// UpdateGameRuntimeInformation reports only later changes.
        /// </summary>
        void LoadGameRuntimeInformation()
        {
            lock (_slSportPlayerInfoLock)
            {
                if (_slSportPlayerInfo == null)
                {
                    return;
                }

                _slSportPlayerInfo.GetMaxNumPlayers(out int maxPlayersCount);
                _gameRTInfo.SetPlayersNumber(maxPlayersCount);

                _slSportPlayerInfo.GetScoreInfoVersion(s_team1Id, out uint gameRTVersion);
                _gameRTInfo.Team1ScoresInfoVersion = gameRTVersion;
                _slSportPlayerInfo.GetScoreInfoVersion(s_team2Id, out gameRTVersion);
                _gameRTInfo.Team2ScoresInfoVersion = gameRTVersion;
                _slSportPlayerInfo.GetFoulsInfoVersion(s_team1Id, out gameRTVersion);
                _gameRTInfo.Team1FoulsInfoVersion = gameRTVersion;
                _slSportPlayerInfo.GetFoulsInfoVersion(s_team2Id, out gameRTVersion);
                _gameRTInfo.Team2FoulsInfoVersion = gameRTVersion;
            }
        }

        /// <summary>
        /// Scans all clocks for names exactly equal to Time and Backtimer, case-sensitive. If a
        /// name appears twice the later index wins, and a name that is not found leaves its index
        /// at -1.
        /// </summary>
        void GetTimeIndexes()
        {
            if (_sportTimeExt != null)
            {
                _sportTimeExt.GetTimeCount(out int timeCount);
                for (int i = 0; i < timeCount; ++i)
                {
                    _sportTimeExt.GetTimeName(i, out string timeName);
                    if (string.Compare(s_timeName, timeName) == 0)
                    {
                        _timeInd = i;
                        _logWriter?.Log(string.Format("ALTAVELTime  GetTimeIndexes({0}) = {1} !!!", s_timeName, i));
                    }
                    if (string.Compare(s_backTimerName, timeName) == 0)
                    {
                        _backTimerInd = i;
                    }
                }
            }
        }

        /// <summary>
        /// Standard game and team parameters are prepared first. Player slot parameters are then
        /// added without overwriting them, and the whole set is pushed to every existing window.
        /// </summary>
        void LoadDataBase()
        {
            Dictionary<string, string> xamlParams = new Dictionary<string, string>();
            _paramsSource.LoadAndPrepareParams(_titleWnds[0], string.Empty, xamlParams);

            LoadPlayers(xamlParams);

            SetXamlParams(xamlParams);
        }

        /// <summary>
        /// Runs only for last score and last foul storyboards. Player values are written at the
        /// storyboard's first frame, or at any frame when UpdateAnimation reports a switch, using
        /// the team and button stored in the tag. Every window is updated, not only this thread's.
        /// An unknown player or team passes null dictionaries.
        /// </summary>
        void UpdatePlayerScoreFouls(int threadNum, StoryboardState sbState, bool bUpdate)
        {
            if (sbState == null)
            {
                return;
            }

            if (sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastScoreSb ||
                sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastFoulSb)
            {
                if ((sbState.CurrFrame == 0 || bUpdate) && sbState.Tag != null)
                {
                    Tuple<int, int> teamPlayerId = (Tuple<int, int>)sbState.Tag;

                    _gameRTInfo.GetPlayerInfo(teamPlayerId.Item1, teamPlayerId.Item2, out int lastPlayerPoints, out int lastPlayerPeriod, out int lastPlayerFouls);

                    var playerDesc = GetPlayerByTeamIdAndButtonId(teamPlayerId.Item1, teamPlayerId.Item2);
                    _allTeams.TryGetValue(teamPlayerId.Item1.ToString(), out Dictionary<string, string> teamParams);
                    for (int i = 0; i < _titleWnds.Length; ++i)
                    {
                        _titleWnds[i]?.SetLastPlayerParams(lastPlayerPoints, lastPlayerPeriod, lastPlayerFouls, playerDesc?.KeyValueDict, teamParams);
                    }
                }
            }
        }

        /// <summary>
        /// Fouls are shown only when the timer object also implements ISLVHLSportTime5; otherwise
        /// the counts are not touched.
        /// </summary>
        void UpdateTeamsFouls(int threadNum)
        {
            if (_sportTime5 != null)
            {
                _sportTime5.GetTeamFouls(out int team1Fouls, out int team2Fouls);

                _titleWnds[threadNum].Team1FoulsCount = team1Fouls;
                _titleWnds[threadNum].Team2FoulsCount = team2Fouls;
            }
        }

        /// <summary>
        /// Derives the AdvIdle storyboard frame from the game clock rather than from the shot
        /// count. With reverse time, the elapsed time is max period time minus the remaining time.
        /// A max of 600 s with 590 s remaining gives 10000 ms, which with a 4000 ms storyboard is
        /// 2000 ms into the cycle. The frame is 2000 divided by the frame duration, truncated.
        /// </summary>
        void SetAdvIdleStoryboardFrame(ALTAVELTimeWindow wnd, int isReverseTime, double timeInSec, double maxPeriodTime)
        {
            if (wnd.HasAdvIdleStoryboard)
            {
                double currPosInMS = isReverseTime != 0 ? (maxPeriodTime - timeInSec) * 1000 : timeInSec * 1000;
                double currBannerPosInMS = currPosInMS % (wnd.AdvIdleSbDuration.TotalMilliseconds);
                int frameNum = (int)(currBannerPosInMS / Constants.s_frameDuration);
                wnd.SetAdvIdleAnimationFrame(frameNum);
            }
        }

        /// <summary>
        /// Writes the period number, then copies game info key Period_{period}_{name} into text
        /// Period_{name} for each period name the window declares. In period 2 with the name Title,
        /// Period_2_Title fills Period_Title. Keys that game info lacks leave the text unchanged.
        /// </summary>
        void SetPeriodParams(ALTAVELTimeWindow wnd, uint period)
        {
            wnd.SetTextBlockText(ALTAVELTimeWindow.s_periodNum, period.ToString());

            foreach (string periodName in wnd.PeriodNames)
            {
                string tableParamName = string.Format("Period_{0}_{1}", period, periodName);
                string xamlParamName = string.Format("Period_{0}", periodName);

                if (_tableManager.GameInfoDict.ContainsKey(tableParamName))
                {
                    wnd.SetTextBlockText(xamlParamName, _tableManager.GameInfoDict[tableParamName]);
                }
            }
        }

        /// <summary>
        /// Reads both clocks at the real time this shot stands for, and writes the timer,
        /// back-timer, period and AdvIdle values of this thread's window.
        /// </summary>
        void UpdateTimeParams(int threadNum, int globalShot)
        {
            if (_timeInd == -1 || _backTimerInd == -1)
            {
                GetTimeIndexes();
            }

            if (_sportTimeExt != null)
            {
                double timeInSec = 0, backTimerInSec;
                int isReverseTime = 0;
                int curSecs = 0, backTimer = 0;
                int isBackTimeWork;
                int isBackTimerReverse;

                // Times are in 100 ns ticks, 10000 per millisecond. The shot number minus
                // TimeShift, times the frame duration, gives the offset from the anchor, so a
                // larger TimeShift reads the clock that many frames earlier.
                long currTime = (globalShot - ViewModel.TimeShift) * (long)(_fifoPool.FrameDurationMS * 10000);
                long timeWithDelay = _globalShotAncTime + currTime;
                
                uint currPeriod;
                double currPeriodInSec;
                double maxPeriodTime;

                _sportTimeExt.GetTime(_timeInd, timeWithDelay, out timeInSec, out isReverseTime, out curSecs, out isBackTimeWork);

                string curTimeStr;
                // Converts the time to tenths of a second with near rounding, so 65.26 s gives
                // 653. Values of 600 tenths and above show minutes and seconds, with the tenths
                // rounded to a whole second as AlignTimeUp chooses: 653 becomes 660, shown as
                // 01:06 or 1:06, or 650, shown as 01:05. Lower values show seconds and tenths, so
                // 123 shows as 12.3.
                int allSecs = (int)((timeInSec * 10) + 0.499);
                if (allSecs > 599)
                {
                    int remainder = allSecs % 10;
                    if (ViewModel.AlignTimeUp)
                    {
                        // align up using allSecs
                        if (remainder > 0)
                        {
                            allSecs += 10 - remainder;
                        }
                    }
                    else
                    {
                        // align down using allSecs
                        allSecs -= remainder;
                    }

                    TimeSpan ts = new TimeSpan(0, 0, 0, 0, allSecs * 100);
                    curTimeStr = ViewModel.RemoveLeadingZeros ? ts.ToString(@"m\:ss") : ts.ToString(@"mm\:ss");
                }
                else
                {
                    TimeSpan ts = new TimeSpan(0, 0, 0, 0, allSecs * 100);
                    curTimeStr = ViewModel.RemoveLeadingZeros ? ts.ToString(@"s\.f") : ts.ToString(@"ss\.f");
                }

                // Splits the offset into seconds and milliseconds for the log line only.
                long shiftPart = currTime / 10000;
                long shiftSec = shiftPart / 1000;
                shiftPart -= shiftSec * 1000;

                _logWriter?.Log(string.Format("ALTAVELTime[{0}] ShowTime=\"{1}\" for_frame={2} timeInSec={3:F3} offset={4}.{5:D3} currTime={6} _globalShotAncTime={7}",
                        threadNum, curTimeStr, globalShot, timeInSec, shiftSec, shiftPart, timeWithDelay, _globalShotAncTime));

                _titleWnds[threadNum].SetTextBlockText(ALTAVELTimeWindow.s_timer1, curTimeStr);
                _titleWnds[threadNum].SetTextBlockText(ALTAVELTimeWindow.s_timer2, curTimeStr);

                // The back timer is blank when it is not working or is under 0.01 s. Below
                // RestTimerFractionsLimit it shows one decimal, and above it whole seconds,
                // truncated. With a limit of 5, 4.27 shows 4.3 and 12.9 shows 12.
                _sportTimeExt.GetTime(_backTimerInd, timeWithDelay, out backTimerInSec, out isBackTimerReverse, out backTimer, out isBackTimeWork);
                string backTimerStr;
                if (isBackTimeWork == 0 || backTimerInSec < 0.01)
                {
                    backTimerStr = string.Empty;
                }
                else if (backTimerInSec < ViewModel.RestTimerFractionsLimit)
                {
                    backTimerStr = backTimerInSec.ToString("F1");
                }
                else
                {
                    backTimerStr = ((int)backTimerInSec).ToString();
                }
                _titleWnds[threadNum].SetTextBlockText(ALTAVELTimeWindow.s_backTimer, (isBackTimeWork == 0 || backTimerInSec < 0.01) ? string.Empty : backTimerStr);

                // Period data is read last; it also supplies the max period time that the AdvIdle
                // frame calculation needs.
                _sportTimeExt.GetPeriod(out currPeriod, out currPeriodInSec, out maxPeriodTime);

                SetPeriodParams(_titleWnds[threadNum], currPeriod);

                SetAdvIdleStoryboardFrame(_titleWnds[threadNum], isReverseTime, timeInSec, maxPeriodTime);
            }
        }

        /// <summary>
        /// Applies goal changes to this thread's window following the main track: an Out storyboard
        /// writes the added-goals text, and an In storyboard writes the new total. Outside those,
        /// the total is also written when the window has none yet or when its text sorts after the
        /// new total in a case-insensitive string comparison. Period scores are copied whenever
        /// they differ.
        /// </summary>
        void UpdateTeamsGoals(int threadNum, StoryboardState sbState)
        {
            if (sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus1OutSb ||
                sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus2OutSb ||
                sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus3OutSb)
            {
                _titleWnds[threadNum].SetTextBlockText(ALTAVELTimeWindow.s_team1GoalsAdd, _titleWindowParams.Team1GoalsDelta);
            }
            if (sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus1OutSb ||
                sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus2OutSb ||
                    sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus3OutSb)
            {
                _titleWnds[threadNum].SetTextBlockText(ALTAVELTimeWindow.s_team2GoalsAdd, _titleWindowParams.Team2GoalsDelta);
            }

            if (sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus1InSb ||
                sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus2InSb ||
                sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team1GoalPlus3InSb ||
                string.IsNullOrEmpty(_titleWnds[threadNum].Team1Goals) ||
                string.Compare(_titleWnds[threadNum].Team1Goals, _titleWindowParams.Team1Goals, true) > 0)
            {
                _titleWnds[threadNum].Team1Goals = _titleWindowParams.Team1Goals;
            }
            if (sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus1InSb ||
                sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus2InSb ||
                sbState.SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.Team2GoalPlus3InSb ||
                string.IsNullOrEmpty(_titleWnds[threadNum].Team2Goals) ||
                string.Compare(_titleWnds[threadNum].Team2Goals, _titleWindowParams.Team2Goals, true) > 0)
            {
                _titleWnds[threadNum].Team2Goals = _titleWindowParams.Team2Goals;
            }
            for (int i = 0; i < 2; ++i)
            {
                if (_titleWnds[threadNum].GetTeamPeriodScore(i) != _titleWindowParams.GetTeamPeriodScore(i))
                {
                    _titleWnds[threadNum].SetTeamPeriodScore(i, _titleWindowParams.GetTeamPeriodScore(i));
                }
            }
        }

        /// <summary>
        /// The null-conditional length makes the loop run zero times once DeinitializeInternal has
        /// cleared the array; windows not yet created are skipped.
        /// </summary>
        void StartAdvIdles()
        {
            for (int i = 0; i < _titleWnds?.Length; i++)
            {
                if (_titleWnds[i] != null)
                {
                    _titleWnds[i].StartAdvIdle();
                }
            }
        }

        /// <summary>
        /// Same null handling as StartAdvIdles.
        /// </summary>
        void StopAdvIdles()
        {
            for (int i = 0; i < _titleWnds?.Length; i++)
            {
                if (_titleWnds[i] != null)
                {
                    _titleWnds[i].StopAdvIdle();
                }
            }
        }

        /// <summary>
        /// Waits for a free FIFO buffer, waking on the FIFO's free event or on the stop event. If
        /// the stop event wins, the buffer stays null and the caller skips rendering. The global
        /// shot counter advances in both cases, under the FIFO lock.
        /// </summary>
        void NextBuffer(out int globalShot, out byte[] buffer)
        {
            lock (m_regionFifo)
            {
                buffer = null;
                do
                {
                    m_regionFifo.GetFreeBuffer(ref buffer);
                    // WaitAny returns 0 for the free event; any other index means stop.
                    if ((buffer == null) && (0 != WaitHandle.WaitAny(new WaitHandle[] { m_regionFifo.HasFreeEvent, m_animationStopEvent })))
                    {
                        break;
                    }
                }
                while (buffer == null);

                _globalShot++;
                globalShot = _globalShot;
            }
        }

        /// <summary>
        /// Advances the last-player track by one frame. A queued storyboard replaces the current
        /// one at once. If the current one is active and not idle, the new one starts at the
        /// current frame, capped at half its duration: with duration 20, frame 6 starts it at 6 and
        /// frame 15 starts it at 10. A finished storyboard becomes a one-frame LastIdleSb, and a
        /// finished idle clears the track. When not running, queued items are dropped one per call.
        /// </summary>
        public bool NextFrameParamsLast(out ALTAVELTimeWindow.TitleWindowStoryboardTypes sbType, out int frameNum, out object tag)
        {
            sbType = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Stopped;
            frameNum = 0;
            tag = null;

            int index = s_lastSbIndex;
            if (_bRunning)
            {
                if (_storyboardsQueues[index].Count > 0)
                {
                    QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes> qsb = _storyboardsQueues[index].Dequeue();
                    int currFrame = 0;
                    if (_sbStates[index] != null && _sbStates[index].SbType != ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastIdleSb)
                    {
                        if (_sbStates[index].CurrFrame < _sbStates[index].DurationInFrames / 2)
                        {
                            currFrame = _sbStates[index].CurrFrame;
                        }
                        else
                        {
                            currFrame = _sbStates[index].DurationInFrames / 2;
                        }
                    }
                    // Durations come from window 0: milliseconds are truncated to an integer, then
                    // integer-divided by the frame duration.
                    _sbStates[index] = new StoryboardState
                        {
                            SbType = qsb.SbType,
                            Tag = qsb.Tag,
                            DurationInFrames = (int)_titleWnds[0].GetStoryboardDuration(qsb.SbType).TotalMilliseconds / Constants.s_frameDuration,
                            CurrFrame = currFrame
                        };
                }
                else if (_sbStates[index] != null)
                {
                    if (_sbStates[index].CurrFrame < _sbStates[index].DurationInFrames)
                    {
                        ++_sbStates[index].CurrFrame;
                    }
                    else
                    {
                        if (_sbStates[index].SbType != ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastIdleSb)
                        {
                            _sbStates[index].SbType = ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastIdleSb;
                            _sbStates[index].Tag = null;
                            _sbStates[index].DurationInFrames = 1;
                            _sbStates[index].CurrFrame = 0;
                        }
                        else
                        {
                            _sbStates[index] = null;
                        }
                    }
                }
            }
            else
            {
                if (_storyboardsQueues[index].Count > 0)
                {
                    _storyboardsQueues[index].Dequeue();
                }
            }

            if (_sbStates[index] != null)
            {
                frameNum = _sbStates[index].CurrFrame;
                sbType = _sbStates[index].SbType;
                tag = _sbStates[index].Tag;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Advances the main track by one frame. Queued storyboards are taken only when the current
        /// one ends, so a goal waits for the current idle cycle. At an end, an appearance signals
        /// ReadyToGoEvent. The track then goes to idle when nothing is queued, to Stopped after a
        /// disappearance, or otherwise to the next queued storyboard, and restarts at frame 0. A
        /// Stopped track no longer advances.
        /// </summary>
        public void NextFrameParamsSimple(out ALTAVELTimeWindow.TitleWindowStoryboardTypes sbType, out int frameNum)
        {
            int index = s_simpleSbIndex;
            if (_bRunning)
            {
                ProcessFirstStoryboardFrame(index);
                if (_sbStates[index].SbType != ALTAVELTimeWindow.TitleWindowStoryboardTypes.Stopped)
                {
                    if (_sbStates[index].CurrFrame >= _sbStates[index].DurationInFrames)
                    {
                        if (_sbStates[index].SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.AppearanceSb)
                        {
                            m_regionFifo.ReadyToGoEvent.Set();
                        }
                            
                        if (_storyboardsQueues[index].Count == 0 && _sbStates[index].SbType != ALTAVELTimeWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            _sbStates[index].SbType = ALTAVELTimeWindow.TitleWindowStoryboardTypes.IdleSb;
                            _sbStates[index].Tag = null;
                        }
                        else if (_sbStates[index].SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            _sbStates[index].SbType = ALTAVELTimeWindow.TitleWindowStoryboardTypes.Stopped;
                            _sbStates[index].Tag = null;
                            // The FIFO player is stopped at an even shot two or three shots back:
                            // shot 100 gives 98, and shot 101 also gives 98.
                            _fifoPlayer?.StopAtFrame(_globalShot % 2 == 0 ? _globalShot - 2 : _globalShot - 3);
                            _bStarted = false;
                        }
                        else if (_storyboardsQueues[index].Count > 0)
                        {
                            QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes> qsb = _storyboardsQueues[index].Dequeue();
                            _sbStates[index].SbType = qsb.SbType;
                            _sbStates[index].Tag = qsb.Tag;
                        }
                        _sbStates[index].DurationInFrames = (int)_titleWnds[0].GetStoryboardDuration(_sbStates[index].SbType).TotalMilliseconds / Constants.s_frameDuration;
                        _sbStates[index].CurrFrame = 0;
                    }
                    else
                    {
                        ++_sbStates[index].CurrFrame;
                    }
                }
            }
            frameNum = _sbStates[index].CurrFrame;
            sbType = _sbStates[index].SbType;
        }

        /// <summary>
        /// At the first frame of a main-track storyboard, the duration is made even and at least 2:
        /// 1 becomes 2 and 7 becomes 8. It also raises lifecycle events. An appearance starts the
        /// AdvIdle animations and reports running. A disappearance reports stopping only when the
        /// idle storyboard is longer than two frames, and stops the AdvIdle animations. An idle
        /// storyboard reports run at the start of every idle cycle.
        /// </summary>
        void ProcessFirstStoryboardFrame(int index)
        {
            if (_sbStates[index] == null)
            {
                return;
            }
            if (_sbStates[index].CurrFrame == 0)
            {
                if (_sbStates[index].DurationInFrames < 2)
                {
                    _sbStates[index].DurationInFrames = 2;
                }
                int mod = _sbStates[index].DurationInFrames % 2;
                if (mod != 0)
                {
                    _sbStates[index].DurationInFrames += 2 - mod;
                }

                if (_sbStates[index].SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.AppearanceSb)
                {
                    StartAdvIdles();
                    RaiseTitleAnimationRunning();
                }
                else if (_sbStates[index].SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                {
                    if (_titleWnds[0].IdleSbDuration.TotalMilliseconds > 2 * Constants.s_frameDuration)
                    {
                        RaiseTitleAnimationStopping();
                    }
                    StopAdvIdles();
                }
                else if (_sbStates[index].SbType == ALTAVELTimeWindow.TitleWindowStoryboardTypes.IdleSb)
                {
                    RaiseTitleAnimationRun();
                }
            }
        }

        /// <summary>
        /// Compares this thread's new track states with the ones it applied last. When the main
        /// track switches away from an active storyboard (not idle, disappearance or stopped) to
        /// anything but idle, the window is first set to idle at frame 0. When the last track
        /// switches away from anything but LastIdleSb, the window is set to LastIdleSb at frame 0
        /// and bUpdateLastInfo is raised, so player values are rewritten. In every case the new
        /// state then replaces the old one.
        /// </summary>
        void UpdateAnimation(int threadNum, StoryboardState[] sbNewStates, StoryboardState[] sbOldStates, out bool bUpdateLastInfo)
        {
            int index = s_simpleSbIndex;
            if (sbNewStates[index] != null && sbOldStates[index] != null)
            {
                if (sbNewStates[index].SbType != sbOldStates[index].SbType || sbNewStates[index].Tag != sbOldStates[index].Tag)
                {
                    if (sbOldStates[index].SbType != ALTAVELTimeWindow.TitleWindowStoryboardTypes.IdleSb &&
                        sbOldStates[index].SbType != ALTAVELTimeWindow.TitleWindowStoryboardTypes.DisappearanceSb &&
                        sbOldStates[index].SbType != ALTAVELTimeWindow.TitleWindowStoryboardTypes.Stopped &&
                        sbNewStates[index].SbType != ALTAVELTimeWindow.TitleWindowStoryboardTypes.IdleSb)
                    {
                        sbOldStates[index].SbType = ALTAVELTimeWindow.TitleWindowStoryboardTypes.IdleSb;
                        sbOldStates[index].Tag = null;
                        sbOldStates[index].CurrFrame = 0;
                        sbOldStates[index].DurationInFrames = (int)_titleWnds[0].IdleSbDuration.TotalMilliseconds / Constants.s_frameDuration;
                        _titleWnds[threadNum].SetAnimationFrames(sbOldStates);
                    }
                }
            }
            sbOldStates[index] = sbNewStates[index];

            index = s_lastSbIndex;
            bUpdateLastInfo = false;
            if (sbNewStates[index] != null && sbOldStates[index] != null)
            {
                if (sbNewStates[index].SbType != sbOldStates[index].SbType || sbNewStates[index].Tag != sbOldStates[index].Tag)
                {
                    if (sbOldStates[index].SbType != ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastIdleSb)
                    {
                        sbOldStates[index].SbType = ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastIdleSb;
                        sbOldStates[index].Tag = null;
                        sbOldStates[index].CurrFrame = 0;
                        sbOldStates[index].DurationInFrames = (int)_titleWnds[0].LastIdleSbDuration.TotalMilliseconds / Constants.s_frameDuration;
                        _titleWnds[threadNum].SetAnimationFrames(sbOldStates);

                        bUpdateLastInfo = true;
                    }
                }
            }
            sbOldStates[index] = sbNewStates[index];
        }

        /// <summary>
        /// The element list is required; a temporary window checks the file and updates the state.
        /// </summary>
        public void CheckXAML(string fileName, List<AbsentElementDesc> elements, out PluginState state)
        {
            state = PluginState.Ok;
            if (elements == null)
            {
                throw new ArgumentNullException();
            }
            new ALTAVELTimeWindow(this).CheckXaml(fileName, elements, ref state);
        }

        public override string Description
        {
            get
            {
                return "This plug-in shows ALTAVEL timer title";
            }
        }

        public override bool FullScreenTitle
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Multithreading is reported as supported; InitializeInternal sizes the windows and the
        /// per-thread states by processor count, and AnimationThread works per thread number.
        /// </summary>
        public override bool SupportedMultithreading
        {
            get
            {
                return true;
            }
        }

        public override bool SupportedRunTimeConfig
        {
            get
            {
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return "ALTAVEL time title plug-in";
            }
        }

        /// <summary>
        /// Abort only clears the started flag, which lets the configuration dialog open again.
        /// </summary>
        protected override void AbortInternal()
        {
            _bStarted = false;
        }

        /// <summary>
        /// Checks the index, then creates window titleWndNum with a 1-based ID, loads it from the
        /// configured XAML file and publishes its control for rendering. An empty XAML path or an
        /// absent control throws. The FIFO size is then taken from the view model.
        /// </summary>
        protected override void InitializeTitleWndInternal(int titleWndNum)
        {
            if (titleWndNum < 0 || titleWndNum >= m_titleWndsCount)
            {
                throw new IndexOutOfRangeException(string.Format("ValsaVo::InitializeTitleWndInternal titleWndNum out of range ({0})", titleWndNum));
            }
            _titleWnds[titleWndNum] = new ALTAVELTimeWindow(this);
            if (_titleWnds[titleWndNum] == null)
            {
                throw new OutOfMemoryException("ValsaVo::InitializeTitleWndInternal Unable to allocate title window");
            }
            _titleWnds[titleWndNum].ID = titleWndNum + 1;

            _titleWnds[titleWndNum].SetLogger(_logger);

            string fileName = GetFullPath(_xamlFile);
            if (string.IsNullOrEmpty(fileName))
            {
                throw new InvalidOperationException("ValsaVo::InitializeTitleWndInternal Xaml file isn't selected");
            }
            _titleWnds[titleWndNum].LoadXaml(fileName);
            _titleWnds[titleWndNum].GetUserControl(out m_titleWndCtrls[titleWndNum]);

            if (m_titleWndCtrls[titleWndNum] == null)
            {
                throw new NullReferenceException("ValsaVo::InitializeTitleWndInternal Unable to initialize title window in team members info plug-in.");
            }

            // fifo size
            _fifoSize = ViewModel.FifoSize;
        }

        protected override void DeinitializeTitleWndInternal(int titleWndNum)
        {
            _titleWnds[titleWndNum] = null;
        }

        /// <summary>
        /// Sizes the windows and per-thread state arrays by processor count and creates the
        /// player-info object. Each per-thread state starts non-null, so the first UpdateAnimation
        /// call has states to compare.
        /// </summary>
        protected override void InitializeInternal(int processorsNum, int fifoSize)
        {
            _logWriter = LogWriter.Create("ValsaVo");
            _titleWnds = new ALTAVELTimeWindow[processorsNum];
            InitSportPlayerInfo();

            _sbStatesForAnimationThread = new StoryboardState[processorsNum][];
            for (int i = 0; i < processorsNum; ++i)
            {
                _sbStatesForAnimationThread[i] = new StoryboardState[s_sbTypesCount];
                for (int j = 0; j < s_sbTypesCount; ++j)
                {
                    _sbStatesForAnimationThread[i][j] = new StoryboardState();
                }
            }
        }

        /// <summary>
        /// Releases in reverse order; StartAdvIdles and StopAdvIdles tolerate the null window array
        /// afterwards.
        /// </summary>
        protected override void DeinitializeInternal()
        {
            _titleWnds = null;
            DeinitSportPlayerInfo();

            _sbStatesForAnimationThread = null;

            _logWriter?.Close();
            _logWriter = null;
        }

        /// <summary>
        /// Groups are loaded before the database so the player projection can use them. The runtime
        /// baseline is taken, and the first score update runs, before StartUpdate starts the update
        /// thread. Only TitlePluginException from the groups file is caught; exceptions of other
        /// types, such as those from reading the file, propagate.
        /// </summary>
        protected override void StartDataUpdating()
        {
            if (!string.IsNullOrEmpty(_viewModel.GroupsFile))
            {
                try
                {
                    LoadGroups(_viewModel.GroupsFile4Dialog, _groups);
                }
                catch(TitlePluginException e)
                {
                    _logger?.LogText("Unable to load group file. File name: "+ _viewModel.GroupsFile4Dialog + ".\n Exception: "+ e);
                }
            }

            InitializeDynamicSources();
            _tableManager.CreateDatabaseMgr();

            LoadDataBase();
            
            LoadGameRuntimeInformation();

            _txtBlockDepndencyLoader.LoadDependencies(_titleWnds, _tableManager.GameInfoDict);

            UpdateScores();

            StartUpdate();
        }

        /// <summary>
        /// Stops the update thread before tearing down the dynamic sources and the database it
        /// reads; any exception during teardown is swallowed.
        /// </summary>
        protected override void StopDataUpdating()
        {
            try
            {
                StopUpdate();

                DeinitializeDynamicSources();

                _tableManager.FreeDatabaseMgr();
            }
            catch { }
        }

        /// <summary>
        /// A null element leaves the settings as they are; otherwise the settings are loaded and
        /// pushed to the legacy fields.
        /// </summary>
        protected override void LoadInternal(XmlElement pluginElement)
        {
            if (pluginElement == null) { return; }
            _viewModel.Load(pluginElement);
            SetLegacyParamsFromViewModel();
        }

        protected override void SaveInternal(XmlElement pluginElement)
        {
            if (pluginElement == null) { return; }
            _viewModel.Save(pluginElement);
        }

        /// <summary>
        /// The list is cleared first, so a failure leaves it empty or partly filled. The root name
        /// is compared as the full XName text, so a root in an XML namespace does not match. Only
        /// direct Group children are read.
        /// </summary>
        void LoadGroups(string fileName, List<GroupDesc> groups)
        {
            groups.Clear();
            XDocument xdoc = XDocument.Load(fileName);
            if (string.Compare(xdoc.Root.Name.ToString(), s_groupsRoot) != 0)
            {
                throw new TitlePluginException("There is no root element '<{0}>'", s_groupsRoot);
            }

            foreach (XElement xe in xdoc.Root.Elements(s_group))
            {
                GroupDesc gd = new GroupDesc();
                gd.Load(xe);
                groups.Add(gd);
            }
        }

        /// <summary>
        /// The dialog is skipped while started, and OK is reported. The dialog edits a clone, and
        /// only on OK is the clone assigned, which also refreshes the legacy fields.
        /// </summary>
        protected override void ShowConfigDialogInternal(Window owner, out bool bOk)
        {
            bOk = true;
            if (!_bStarted)
            {
                PluginConfigDialog dlg = new PluginConfigDialog(this, (PluginConfigViewModel)ViewModel.Clone());
                dlg.Owner = owner;

                bOk = dlg.ShowDialog().GetValueOrDefault();
                if (bOk)
                {
                    ViewModel = dlg.ViewModel;
                }
            }
        }

        protected override void ShowRunTimeConfigDialogInternal(Window owner, bool bOnStart, out bool bOk)
        {
            bOk = true;
        }

        /// <summary>
        /// Resets both tracks and queues for a new run: the main track starts the appearance
        /// storyboard and the last track starts an 8-frame LastIdleSb. Without window 0, both stay
        /// null. The clock anchor is set to the current time.
        /// </summary>
        protected override void StartInternal()
        {
            _sbStates[s_lastSbIndex] = null;
            _sbStates[s_simpleSbIndex] = null;
            _storyboardsQueues[s_simpleSbIndex].Clear();
            _storyboardsQueues[s_lastSbIndex].Clear();
            if (_titleWnds[0] != null)
            {
                _sbStates[s_simpleSbIndex] = _sbStates[s_simpleSbIndex] ?? new StoryboardState();
                _sbStates[s_simpleSbIndex].SbType = ALTAVELTimeWindow.TitleWindowStoryboardTypes.AppearanceSb;
                _sbStates[s_simpleSbIndex].Tag = null;
                _sbStates[s_simpleSbIndex].CurrFrame = 0;
                _sbStates[s_simpleSbIndex].DurationInFrames = (int)_titleWnds[0].AppearanceSbDuration.TotalMilliseconds / Constants.s_frameDuration;

                _sbStates[s_lastSbIndex] = _sbStates[s_lastSbIndex] ?? new StoryboardState();
                _sbStates[s_lastSbIndex].SbType = ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastIdleSb;
                _sbStates[s_lastSbIndex].Tag = null;
                _sbStates[s_lastSbIndex].CurrFrame = 0;
                _sbStates[s_lastSbIndex].DurationInFrames = 8;
            }
            _globalShotAncTime = DateTime.Now.Ticks;
            _bStarted = true;
            _logWriter?.Log(string.Format("ALTAVELTime +++++ Start with _globalShotAncTime={0} +++++", _globalShotAncTime));
        }

        /// <summary>
        /// Stops the update thread, drops pending last-player storyboards and idles that track,
        /// then queues a disappearance on the main track behind any goal storyboards already
        /// waiting. The run ends when NextFrameParamsSimple finishes the disappearance.
        /// </summary>
        protected override bool StopInternal()
        {
            StopUpdate();
            lock (_nextLock)
            {
                _storyboardsQueues[s_lastSbIndex].Clear();

                _sbStates[s_lastSbIndex] = _sbStates[s_lastSbIndex] ?? new StoryboardState();
                _sbStates[s_lastSbIndex].SbType = ALTAVELTimeWindow.TitleWindowStoryboardTypes.LastIdleSb;
                _sbStates[s_lastSbIndex].Tag = null;
                _sbStates[s_lastSbIndex].CurrFrame = 0;
                _sbStates[s_lastSbIndex].DurationInFrames = 8;
                _storyboardsQueues[s_simpleSbIndex].Enqueue(new QueuedStoryboard<ALTAVELTimeWindow.TitleWindowStoryboardTypes>(ALTAVELTimeWindow.TitleWindowStoryboardTypes.DisappearanceSb, null));
            }
            return true;
        }

        /// <summary>
        /// Polls until the stop event is set: one score update, then runtime events until none is
        /// left, then up to 50 ms of waiting. A TimeoutException abandons the current round and the
        /// loop continues; other exceptions end the method.
        /// </summary>
        protected override void UpdateThread()
        {
            for (; ; )
            {
                try
                {
                    UpdateScores();
                    do { } while (UpdateGameRuntimeInformation());

                    if (_updateThreadStopEvent.WaitOne(s_updateTimeout))
                    {
                        break;
                    }
                }
                catch (TimeoutException)
                {
                }
            }
        }

        /// <summary>
        /// Renders one frame per call, then queues itself again on the current dispatcher until the
        /// main track is Stopped or the plugin stops running.
        /// </summary>
        protected override unsafe void AnimationThread(int threadNum)
        {
            byte[] buffer;
            ALTAVELTimeWindow.TitleWindowStoryboardTypes sbType;
            int shotNum, index;
            object tag;
            bool bUpdateLastInfo;
            StoryboardState[] sbNewStates = new StoryboardState[s_sbTypesCount];
            StoryboardState[] sbOldStates = _sbStatesForAnimationThread[threadNum];

            // Both tracks are advanced, and the buffer and shot number taken, in one locked step,
            // so across threads each shot gets the next storyboard frame.
            lock (_nextLock)
            {
                sbNewStates[s_simpleSbIndex] = new StoryboardState();
                NextFrameParamsSimple(out sbType, out index);
                sbNewStates[s_simpleSbIndex].SbType = sbType;
                sbNewStates[s_simpleSbIndex].CurrFrame = index;
                sbNewStates[s_simpleSbIndex].Behavior = HandoffBehavior.Compose;

                if (NextFrameParamsLast(out sbType, out index, out tag))
                {
                    sbNewStates[s_lastSbIndex] = new StoryboardState();
                    sbNewStates[s_lastSbIndex].SbType = sbType;
                    sbNewStates[s_lastSbIndex].CurrFrame = index;
                    sbNewStates[s_lastSbIndex].Behavior = HandoffBehavior.Compose;
                    sbNewStates[s_lastSbIndex].Tag = tag;
                }

                NextBuffer(out shotNum, out buffer);
            }

            // Without a buffer, because stop was requested, nothing is rendered, but rescheduling
            // is still checked.
            if (buffer != null)
            {
                m_renderTargerBMPs[threadNum].Clear();

                // Storyboard changes are reconciled first; then fouls, clock, goals and player
                // values are filled in, and finally the frames are applied and the control is
                // rendered into this thread's bitmap.
                UpdateAnimation(threadNum, sbNewStates, sbOldStates, out bUpdateLastInfo);
                UpdateTeamsFouls(threadNum);
                UpdateTimeParams(threadNum, shotNum);
                UpdateTeamsGoals(threadNum, sbOldStates[s_simpleSbIndex]);
                UpdatePlayerScoreFouls(threadNum, sbOldStates[s_lastSbIndex], bUpdateLastInfo);
                _titleWnds[threadNum].SetAnimationFrames(sbOldStates);

                m_titleWndCtrls[threadNum].UpdateLayout();
                m_renderTargerBMPs[threadNum].Render(m_titleWndCtrls[threadNum]);

                fixed (byte* pbuffer = buffer)
                {
                    m_renderTargerBMPs[threadNum].CopyPixels(new Int32Rect(0, 0, (int)_width, (int)_height - 1), new IntPtr(pbuffer), (int)(_width * _height * _bpps), (int)(_width * _bpps));
                }

                m_regionFifo.AddReadyBuffer(buffer, shotNum);

                // Every 50th shot checks drift. When real time is more than two frames past this
                // shot's expected time, the anchor moves forward by whole two-frame steps. With 40
                // ms frames and a 250 ms lag, the step is 80 ms and the anchor moves 240 ms. The
                // anchor never moves back.
                if (shotNum % 50 == 49)
                {
                    long stamp = DateTime.Now.Ticks;
                    long fifoStamp = _globalShotAncTime + shotNum * (long)(_fifoPool.FrameDurationMS * 10000);
                    int threshold = 2 * (int)(_fifoPool.FrameDurationMS * 10000);
                    if (stamp > fifoStamp + threshold)
                    {
                        long prevAncTime = _globalShotAncTime;
                        _globalShotAncTime += ((stamp - fifoStamp) / threshold) * threshold;
                        _logWriter?.Log(string.Format("ALTAVELTime +++++ Change _globalShotAncTime {0}->{1} diff={2} +++++", prevAncTime, _globalShotAncTime, _globalShotAncTime - prevAncTime));
                    }
                }
            }

            if (sbOldStates[s_simpleSbIndex].SbType != ALTAVELTimeWindow.TitleWindowStoryboardTypes.Stopped && _bRunning)
            {
                Action action = () => { AnimationThread(threadNum); };
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Copies only the configuration and the project path; runtime state is not carried over.
        /// </summary>
        public object Clone()
        {
            return new ValsaVo { ViewModel = (PluginConfigViewModel)_viewModel.Clone(), m_projectPath = m_projectPath };
        }

        public void CheckXAML(List<AbsentElementDesc> elements, out PluginState state)
        {
            string path = GetFullPath(_xamlFile);
            CheckXAML(path, elements, out state);
        }

        /// <summary>
        /// Either interface is null when the object does not implement it. The clock display is
        /// then skipped for ISLVHLSportTimeExt, and the foul display for ISLVHLSportTime5.
        /// </summary>
        public void SetTimerObject([In, MarshalAs(UnmanagedType.IUnknown)] object timerObj)
        {
            _sportTimeExt = timerObj as ISLVHLSportTimeExt;
            _sportTime5 = timerObj as ISLVHLSportTime5;
        }

        /// <summary>
        /// Registers this plugin type for player selection only when groups and selection are
        /// enabled, using the title, id and maximum selected players from the view model.
        /// </summary>
        public void SetDataObject(ITitleDataObject obj)
        {
            _titleDataObject = obj;
            if (_viewModel.UseGroups && _viewModel.UsePlayerSelection && null != _titleDataObject)
            {
                _titleDataObject.RegisterType(new TypeDesc { FriendlyName = _viewModel.Title, Type = typeof(ValsaVo), MaxSelectedPlayers = (int)_viewModel.MaxPlayersCount, TypeId = _viewModel.Id });
            }
        }

        /// <summary>
        /// Visitor callbacks run from the source handlers under the _dynInfoParams lock; a later
        /// value for the same name replaces an earlier one.
        /// </summary>
        public void Visit(DynamicInfo info)
        {
            string paramStr = string.Format(StandartXamlParamsSource.s_gameParamTemplate, info.Name);
            _dynInfoParams[paramStr] = info.Value;
        }

        public void Visit(TeamDynamicInfo info)
        {
            string paramStr = string.Format(StandartXamlParamsSource.s_teamParamTemplate, info.TeamId, info.Name);
            _dynInfoParams[paramStr] = info.Value;
        }

        /// <summary>
        /// Player values are routed by team base id to that team's slot projection; other team ids
        /// are ignored.
        /// </summary>
        public void Visit(PlayerDynamicInfo info)
        {
            if (info.TeamId == Constants.s_team1BaseId)
            {
                AddDynInfoParam4Team(info, Constants.s_team1XamlId, _team1ProjectedPlayer);
            }
            if (info.TeamId == Constants.s_team2BaseId)
            {
                AddDynInfoParam4Team(info, Constants.s_team2XamlId, _team2ProjectedPlayer);
            }
        }

        /// <summary>
        /// Finds the first projected slot whose ButtonId column equals the info's player id, and
        /// stores the value under that slot's player parameter name. Players without a slot are not
        /// stored.
        /// </summary>
        void AddDynInfoParam4Team(PlayerDynamicInfo info, string teamXamlId, Dictionary<int, TablesManager.PlayerDesc> teamProjectedPlayers)
        {
            foreach (KeyValuePair<int, TablesManager.PlayerDesc> proj in teamProjectedPlayers)
            {
                if (proj.Value.KeyValueDict.TryGetValue(s_playerButtonIdParamName, out string playerId))
                {
                    if(playerId == info.PlayerId)
                    {
                        string paramStr = string.Format(s_playerParamTemplate, teamXamlId, proj.Key, info.Name);
                        _dynInfoParams[paramStr] = info.Value;
                        break;
                    }
                }
            }
        }
    }
}

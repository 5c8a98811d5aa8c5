/*
 * Loads a scoreboard title from a XAML UserControl, fills its named text elements with goals,
 * fouls, period scores and last-player details, and drives its storyboards frame by frame.
 * CheckXamlInternal parses a XAML file and records which named elements and storyboards are
 * present. LoadCtrlsInternal finds those elements and storyboards on a loaded control and stores
 * them, with their durations, in fields. ResetCtrlsInternal clears those fields again. The public
 * setters do nothing until m_titleWndCtrl is set, and they queue work on its Dispatcher when
 * called from another thread. SetAnimationFrames takes one StoryboardState per slot, maps each
 * type to a loaded storyboard, starts it paused and seeks it to the requested frame.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Linq;
using TitlePluginsInterfaces;
using TitlePluginsInterfaces.Helpers;

namespace ZenmeTec
{
    /// <summary>
    /// The class is not partial, so m_titleWndCtrl, mainCanvas, _restrictedNames, SetTextBlockText,
    /// SetImage and SetImageBrush come from TitleWindowBase.
    /// </summary>
    public class ALTAVELTimeWindow : TitleWindowBase
    {
        /// <summary>
        /// Names the storyboard a slot is playing. GetStoryboardDuration and SetAnimationFrame
        /// switch on these values. In SetAnimationFrame, Stopped falls to the default branch, so it
        /// maps to no storyboard.
        /// </summary>
        public enum TitleWindowStoryboardTypes
        {
            Stopped,
            AppearanceSb,
            DisappearanceSb,
            IdleSb,
            Team1GoalPlus1OutSb,
            Team1GoalPlus1InSb,
            Team1GoalPlus2OutSb,
            Team1GoalPlus2InSb,
            Team1GoalPlus3OutSb,
            Team1GoalPlus3InSb,
            Team2GoalPlus1OutSb,
            Team2GoalPlus1InSb,
            Team2GoalPlus2OutSb,
            Team2GoalPlus2InSb,
            Team2GoalPlus3OutSb,
            Team2GoalPlus3InSb,
            LastScoreSb,
            LastFoulSb,
            LastIdleSb
        }

        /// <summary>
        /// Only CheckXamlInternal uses these element names, to report whether they are present. The
        /// timer entry counts as found if either s_timer1 or s_timer2 names a TextBlock.
        /// </summary>
        public static readonly string s_periodNum = "PeriodNum";
        public static readonly string s_timer1 = "TimerBlock";
        public static readonly string s_timer2 = "Timer";
        public static readonly string s_backTimer = "BackTimer";

        /// <summary>
        /// The first argument is the team (1 or 2) and the second is the period, counted from 1.
        /// For example, team 1, period 3 gives Team_1_Period_3_Score.
        /// </summary>
        private static readonly string s_teamPeriodScore = "Team_{0}_Period_{1}_Score";

        /// <summary>
        /// These two goal TextBlocks are required by CheckXamlInternal and held in fields. They are
        /// also in _restrictedNames, so the period-name scan skips them.
        /// </summary>
        public static readonly string s_team1Goals = "Team_1_Score";
        public static readonly string s_team2Goals = "Team_2_Score";

        /// <summary>
        /// CheckXamlInternal checks these names, but nothing else in the class reads them.
        /// </summary>
        public static readonly string s_team1GoalsAdd = "Team_1_ScoreAdd";
        public static readonly string s_team2GoalsAdd = "Team_2_ScoreAdd";

        public static readonly string s_team1Fouls = "Team_1_Fouls";
        public static readonly string s_team2Fouls = "Team_2_Fouls";

        public static readonly string s_appearanceStoryboard = "AppearanceStoryboard";
        public static readonly string s_disappearanceStoryboard = "DisappearanceStoryboard";
        public static readonly string s_idleStoryboard = "IdleStoryboard";

        public static readonly string s_team1GoalOutStoryboard = "Team1GoalOutStoryboard";
        public static readonly string s_team1GoalInStoryboard = "Team1GoalInStoryboard";
        /// <summary>
        /// Entry 0 is the +1 storyboard, 1 is +2 and 2 is +3. LoadCtrlsInternal tries each of these
        /// first and falls back to the single generic name when the lookup returns a zero duration.
        /// </summary>
        public static readonly string[] s_team1GoalPlusOutStoryboard = { "Team1GoalPlus1OutStoryboard", "Team1GoalPlus2OutStoryboard", "Team1GoalPlus3OutStoryboard" };
        public static readonly string[] s_team1GoalPlusInStoryboard = { "Team1GoalPlus1InStoryboard", "Team1GoalPlus2InStoryboard", "Team1GoalPlus3InStoryboard" };

        public static readonly string s_team2GoalOutStoryboard = "Team2GoalOutStoryboard";
        public static readonly string s_team2GoalInStoryboard = "Team2GoalInStoryboard";
        public static readonly string[] s_team2GoalPlusOutStoryboard = { "Team2GoalPlus1OutStoryboard", "Team2GoalPlus2OutStoryboard", "Team2GoalPlus3OutStoryboard" };
        public static readonly string[] s_team2GoalPlusInStoryboard = { "Team2GoalPlus1InStoryboard", "Team2GoalPlus2InStoryboard", "Team2GoalPlus3InStoryboard" };

        /// <summary>
        /// The first argument is the team (1 or 2) and the second is a foul count from 0 to
        /// s_maxFoulValue. For example, Team2Fouls5Storyboard is team 2 at five fouls.
        /// </summary>
        public static readonly string s_teamFoulsStoryboardTemplate = "Team{0}Fouls{1}Storyboard";

        public static readonly string s_advIdleStoryboard = "AdvIdleStoryboard";

        public static readonly string s_lastScoreStroyboard = "LastScoreStoryboard";

        public static readonly string s_lastFoulStoryboard = "LastFoulStoryboard";

        public static readonly string s_lastIdleStoryboard = "LastIdleStoryboard";

        public int ID = 0;

        /// <summary>
        /// The duration fields are filled through out parameters in LoadCtrlsInternal and read by
        /// GetStoryboardDuration. SetAnimationFrame and OnSbTypeChanged turn them into frame
        /// counts.
        /// </summary>
        TimeSpan _appearanceSbDuration = TimeSpan.Zero;
        public TimeSpan AppearanceSbDuration { get { return _appearanceSbDuration; } }

        TimeSpan _disappearanceSbDuration = TimeSpan.Zero;
        public TimeSpan DisappearanceSbDuration { get { return _disappearanceSbDuration; } }

        TimeSpan _idleSbDuration = TimeSpan.Zero;
        public TimeSpan IdleSbDuration { get { return _idleSbDuration; } }

        /// <summary>
        /// Only goal index 0 (the +1 storyboard or its fallback) sets these four durations. The +2
        /// and +3 types report the same value.
        /// </summary>
        TimeSpan _team1GoalInSbDuration = TimeSpan.Zero;
        public TimeSpan Team1GoalInSbDuration { get { return _team1GoalInSbDuration; } }

        TimeSpan _team1GoalOutSbDuration = TimeSpan.Zero;
        public TimeSpan Team1GoalOutSbDuration { get { return _team1GoalOutSbDuration; } }

        TimeSpan _team2GoalInSbDuration = TimeSpan.Zero;
        public TimeSpan Team2GoalInSbDuration { get { return _team2GoalInSbDuration; } }

        TimeSpan _team2GoalOutSbDuration = TimeSpan.Zero;
        public TimeSpan Team2GoalOutSbDuration { get { return _team2GoalOutSbDuration; } }

        TimeSpan _advIdleSbDuration = TimeSpan.Zero;
        public TimeSpan AdvIdleSbDuration { get { return _advIdleSbDuration; } }

        TimeSpan _lastScoreSbDuration = TimeSpan.Zero;
        public TimeSpan LastScoreSbDuration { get { return _lastScoreSbDuration; } }

        TimeSpan _lastFoulSbDuration = TimeSpan.Zero;
        public TimeSpan LastFoulSbDuration { get { return _lastFoulSbDuration; } }

        TimeSpan _lastIdleSbDuration = TimeSpan.Zero;
        public TimeSpan LastIdleSbDuration { get { return _lastIdleSbDuration; } }

        /// <summary>
        /// Keeps the last goals and period-score strings. The setters compare new values against
        /// these to skip ones that have not changed.
        /// </summary>
        private readonly TitleWindowChangingParam _changingParams = new TitleWindowChangingParam();

        /// <summary>
        /// One slot per storyboard driven through SetAnimationFrames. The array length comes from
        /// ValsaVo.s_sbTypesCount, and SetAnimationFrames rejects input of any other length.
        /// </summary>
        StoryboardState[] _sbStates = new StoryboardState[ValsaVo.s_sbTypesCount];

        private TextBlock team1Goals = null;
        private TextBlock team2Goals = null;

        /// <summary>
        /// Index 0 is team 1 and index 1 is team 2. Each list holds that team's period-score
        /// TextBlocks in period order, starting at period 1.
        /// </summary>
        private List<TextBlock>[] teamPeriodScore = {new List<TextBlock>(),
                                                     new List<TextBlock>()};

        Storyboard _appearanceSB = null;
        Storyboard _disappearanceSB = null;
        Storyboard _idleSB = null;

        /// <summary>
        /// Sets the three storyboard slots for each team and direction, one for each goal increment
        /// of +1, +2 and +3.
        /// </summary>
        static readonly int s_maxGoalValue = 3;
        Storyboard[] _team1GoalOutSB = new Storyboard[s_maxGoalValue];
        Storyboard[] _team1GoalInSB = new Storyboard[s_maxGoalValue];
        Storyboard[] _team2GoalOutSB = new Storyboard[s_maxGoalValue];
        Storyboard[] _team2GoalInSB = new Storyboard[s_maxGoalValue];

        /// <summary>
        /// Foul counts 0 through 9 inclusive are looked up, which makes ten candidate storyboards
        /// per team.
        /// </summary>
        static readonly int s_maxFoulValue = 9;
        /// <summary>
        /// The outer key is the team id (1 or 2), the inner key is the foul count. A team gets an
        /// entry only once at least one of its foul storyboards is found with a fixed duration. The
        /// durations dictionary is filled in step with this one.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, Storyboard>> _teamFoulsSBs = new Dictionary<int, Dictionary<int, Storyboard>>();
        private readonly Dictionary<int, Dictionary<int, TimeSpan>> _teamFoulsSBsDurations = new Dictionary<int, Dictionary<int, TimeSpan>>();

        Storyboard _advIdleSb = null;

        Storyboard _lastScoreSb = null;

        Storyboard _lastFoulSb = null;

        Storyboard _lastIdleSb = null;

        /// <summary>
        /// Holds the text after "Period_" from TextBlock names found on mainCanvas.
        /// LoadCtrlsInternal clears it before each scan.
        /// </summary>
        private readonly List<string> _periodNames = new List<string>();
        public IList<string> PeriodNames => _periodNames;

        static readonly string s_periodPrefix = "Period";

        static readonly string s_lastPlayerScore = "LastPlayer_Score";
        static readonly string s_lastPlayerFouls = "LastPlayer_Fouls";
        static readonly string s_lastPlayerFoulsTotal = "LastPlayer_FoulsTotal";

        /// <summary>
        /// Each dictionary key in SetLastPlayerParams is appended after an underscore. For example,
        /// key K gives LastPlayer_K or LastPlayer_Team_K.
        /// </summary>
        static readonly string s_lastPlayerPrefix = "LastPlayer";
        static readonly string s_lastPlayerTeamPrefix = "LastPlayer_Team";

        /// <summary>
        /// Milliseconds per advanced-idle frame. Frame 25 seeks to 25 × 20 = 500 ms. The other
        /// slots use Constants.s_frameDuration instead.
        /// </summary>
        static readonly int s_oneFrameDuration = 20;

        /// <summary>
        /// Becomes true only when the Begin/Pause step of StartAdvIdle actually runs. When that
        /// step is queued on the dispatcher, the flag stays false until the queued action executes.
        /// </summary>
        bool _bAdvIdleSbStarted = false;

        private readonly ValsaVo _titlePlugin;
        /// <summary>
        /// The plugin is used only to turn last-player values into full paths through GetFullPath.
        /// </summary>
        public ALTAVELTimeWindow(ValsaVo plugin)
        {
            _titlePlugin = plugin;
        }

        /// <summary>
        /// Starts at -1 so the first real count, including 0, differs from it and triggers an
        /// update.
        /// </summary>
        int _team1FoulsCount = -1;
        public int Team1FoulsCount
        {
            get
            {
                return _team1FoulsCount;
            }
            set
            {
                // Before a control is attached the value is dropped, and the field keeps its old
                // count.
                if (m_titleWndCtrl != null)
                {
                    if (_team1FoulsCount != value)
                    {
                        // The old count is copied before the field is set below, so the queued
                        // cross-thread call stops the storyboard of the count shown before.
                        int oldFoulsCount = _team1FoulsCount;
                        // Off the UI thread, SetTeamFouls is queued. The field and the fouls text
                        // are still updated right away on the calling thread, before the queued
                        // call runs.
                        if (!m_titleWndCtrl.Dispatcher.CheckAccess())
                            m_titleWndCtrl.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    SetTeamFouls(1, value, oldFoulsCount);
                                }
                            ));
                        else
                            SetTeamFouls(1, value, oldFoulsCount);
                        // The field already holds the new count when the next set arrives, so a
                        // second change compares against this value even if the first queued call
                        // has not run yet.
                        _team1FoulsCount = value;
                        SetTextBlockText(s_team1Fouls, value.ToString());
                    }
                }
            }
        }

        int _team2FoulsCount = -1;
        public int Team2FoulsCount
        {
            get
            {
                return _team2FoulsCount;
            }
            set
            {
                if (m_titleWndCtrl != null)
                {
                    if (_team2FoulsCount != value)
                    {
                        // This works the same as for team 1.
                        int oldFoulsCount = _team2FoulsCount;
                        if (!m_titleWndCtrl.Dispatcher.CheckAccess())
                            m_titleWndCtrl.Dispatcher.BeginInvoke(new Action(() => 
                                {
                                    SetTeamFouls(2, value, oldFoulsCount);
                                }
                            ));
                        else
                            SetTeamFouls(2, value, oldFoulsCount);
                        _team2FoulsCount = value;
                        SetTextBlockText(s_team2Fouls, value.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The getter returns the value last applied by SetTeam1Goals, not the value last passed to
        /// the setter. When the apply step is queued, _changingParams is updated only when the
        /// queued call runs.
        /// </summary>
        public string Team1Goals
        {
            get
            {
                return _changingParams.Team1Goals;
            }
            set
            {
                if (m_titleWndCtrl != null && value != _changingParams.Team1Goals)
                {
                    if (!m_titleWndCtrl.Dispatcher.CheckAccess())
                    {
                        m_titleWndCtrl.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SetTeam1Goals(value);
                            }
                        ));
                    }
                    else
                        SetTeam1Goals(value);
                }
            }
        }
        /// <summary>
        /// Works the same as Team1Goals, for the team 2 TextBlock.
        /// </summary>
        public string Team2Goals
        {
            get
            {
                return _changingParams.Team2Goals;
            }
            set
            {
                if (m_titleWndCtrl != null && value != _changingParams.Team2Goals)
                {
                    if (!m_titleWndCtrl.Dispatcher.CheckAccess())
                    {
                        m_titleWndCtrl.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SetTeam2Goals(value);
                            }
                        ));
                    }
                    else
                        SetTeam2Goals(value);
                }
            }
        }
        public bool HasAdvIdleStoryboard => _advIdleSb != null;
        /// <summary>
        /// Walks every TextBlock under mainCanvas and splits each candidate name at its first
        /// underscore. Only names whose first part equals "Period", ignoring case, are kept. For
        /// example, Period_Overtime adds "Overtime", while Team_1_Period_1_Score contains "Period"
        /// but starts with "Team" and is skipped. Names are appended without a duplicate check.
        /// </summary>
        private void EnumAllPeriodTextBlocks()
        {
            TitleWindowHelper.EnumAllChildElementsOfType<TextBlock>(mainCanvas, (TextBlock t) =>
            {
                if(t != null && 
                   string.IsNullOrEmpty(t.Name) == false &&
                   _restrictedNames.Contains(t.Name) == false &&
                   t.Name.Contains(s_periodPrefix))
                {
                    var parts = t.Name.Split(new char[] { '_' }, 2);
                    if (parts.Length == 2 && string.Compare(parts[0], s_periodPrefix, true) == 0)
                    {
                        _periodNames.Add(parts[1]);
                    }
                }
            });
        }
        /// <summary>
        /// Stops the storyboard for the count shown before, then shows the new count's storyboard
        /// in its final state: it begins the storyboard, pauses it and seeks to its duration. For
        /// example, going from 3 to 4 stops Team1Fouls3Storyboard and leaves Team1Fouls4Storyboard
        /// at its end. If the new count has no storyboard, for example above 9, the old one is
        /// still stopped and nothing replaces it. A team with no foul storyboards is skipped
        /// entirely.
        /// </summary>
        private void SetTeamFouls(int teamId, int newFoulsCount, int oldFoulsCount)
        {
            if (_teamFoulsSBs.ContainsKey(teamId) && _teamFoulsSBsDurations.ContainsKey(teamId))
            {
                Storyboard sb;
                if (_teamFoulsSBs[teamId].TryGetValue(oldFoulsCount, out sb))
                {
                    if (sb != null)
                    {
                        sb.Stop(mainCanvas);
                    }
                }
                TimeSpan duration;
                if (_teamFoulsSBs[teamId].TryGetValue(newFoulsCount, out sb) &&
                    sb != null &&
                    _teamFoulsSBsDurations[teamId].TryGetValue(newFoulsCount, out duration))
                {
                    // The true argument makes the storyboard controllable on mainCanvas, which the
                    // later Pause and Seek calls on the same element require.
                    sb.Begin(mainCanvas, HandoffBehavior.Compose, true);
                    sb.Pause(mainCanvas);
                    sb.SeekAlignedToLastTick(mainCanvas, duration, TimeSeekOrigin.BeginTime);
                }
            }
        }
        /// <summary>
        /// A non-string argument becomes null through the as cast. If the goals TextBlock was not
        /// found, neither the text nor _changingParams changes, so later sets keep retrying.
        /// </summary>
        private void SetTeam1Goals(object val)
        {
            string val_str = val as string;
            if (val_str != _changingParams.Team1Goals && team1Goals != null)
            {
                team1Goals.Text = val_str;
                _changingParams.Team1Goals = val_str;
            }

        }
        private void SetTeam2Goals(object val)
        {
            string val_str = val as string;
            if (val_str != _changingParams.Team2Goals && team2Goals != null)
            {
                team2Goals.Text = val_str;
                _changingParams.Team2Goals = val_str;
            }

        }
        /// <summary>
        /// Splits a value such as "2_0_3" on underscores and writes each part into the matching
        /// period TextBlock of that team. It writes no more parts than there are TextBlocks. It
        /// stops at the first part that is not an integer, so "5_x_7" writes 5 into period 1 and
        /// leaves periods 2 and 3 unchanged. Empty values and team indexes outside 0 to 1 do
        /// nothing.
        /// </summary>
        private void UpdateTextPeriodScore4Team(int teamIndex, string new_value)
        {
            if (string.IsNullOrEmpty(new_value))
            {
                return;
            }
            if (teamIndex < 0 || teamIndex >= teamPeriodScore.Length)
            {
                return;
            }
            string[] scores_parts = new_value.Split(new char[] { '_' });
            int count = teamPeriodScore[teamIndex].Count;
            if (scores_parts.Length < count)
            {
                count = scores_parts.Length;
            }
            for (int index = 0; index < count; ++index)
            {
                int score = 0;
                if (!int.TryParse(scores_parts[index], out score))
                {
                    break;
                }
                // The parsed int is written back, so a part like "07" is shown as 7.
                teamPeriodScore[teamIndex][index].Text = score.ToString();
            }
        }
        public string GetTeamPeriodScore(int teamIndex)
        {
            return _changingParams.GetTeamPeriodScore(teamIndex);
        }
        /// <summary>
        /// Unlike the goals setters, this stores the new value in _changingParams before the
        /// TextBlocks are updated, so GetTeamPeriodScore returns it at once even when the update is
        /// queued.
        /// </summary>
        public void SetTeamPeriodScore(int teamIndex, string value)
        {
            if (m_titleWndCtrl != null && value != _changingParams.GetTeamPeriodScore(teamIndex))
            {
                _changingParams.SetTeamPeriodScore(teamIndex, value);
                if (!m_titleWndCtrl.Dispatcher.CheckAccess())
                {
                    m_titleWndCtrl.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            UpdateTextPeriodScore4Team(teamIndex, value);
                        }
                    ));
                }
                else
                    UpdateTextPeriodScore4Team(teamIndex, value);
            }
        }
        /// <summary>
        /// Maps a storyboard type to the duration recorded at load time. All three increments of a
        /// team's goal-in or goal-out share the index-0 duration.
        /// </summary>
        public TimeSpan GetStoryboardDuration(TitleWindowStoryboardTypes sbType)
        {
            switch (sbType)
            {
                // Stopped shares the appearance duration. Any value not listed here falls
                // through to zero.
                case TitleWindowStoryboardTypes.Stopped:
                case TitleWindowStoryboardTypes.AppearanceSb:
                    return AppearanceSbDuration;
                case TitleWindowStoryboardTypes.DisappearanceSb:
                    return DisappearanceSbDuration;
                case TitleWindowStoryboardTypes.Team1GoalPlus1InSb:
                case TitleWindowStoryboardTypes.Team1GoalPlus2InSb:
                case TitleWindowStoryboardTypes.Team1GoalPlus3InSb:
                    return Team1GoalInSbDuration;
                case TitleWindowStoryboardTypes.Team1GoalPlus1OutSb:
                case TitleWindowStoryboardTypes.Team1GoalPlus2OutSb:
                case TitleWindowStoryboardTypes.Team1GoalPlus3OutSb:
                    return Team1GoalOutSbDuration;
                case TitleWindowStoryboardTypes.Team2GoalPlus1InSb:
                case TitleWindowStoryboardTypes.Team2GoalPlus2InSb:
                case TitleWindowStoryboardTypes.Team2GoalPlus3InSb:
                    return Team2GoalInSbDuration;
                case TitleWindowStoryboardTypes.Team2GoalPlus1OutSb:
                case TitleWindowStoryboardTypes.Team2GoalPlus2OutSb:
                case TitleWindowStoryboardTypes.Team2GoalPlus3OutSb:
                    return Team2GoalOutSbDuration;
                case TitleWindowStoryboardTypes.IdleSb:
                    return IdleSbDuration;
                case TitleWindowStoryboardTypes.LastFoulSb:
                    return LastFoulSbDuration;
                case TitleWindowStoryboardTypes.LastScoreSb:
                    return LastScoreSbDuration;
                case TitleWindowStoryboardTypes.LastIdleSb:
                    return LastIdleSbDuration;
            }

            return TimeSpan.Zero;
        }
        /// <summary>
        /// Writes the three counters to fixed TextBlocks, then sends each dictionary entry to an
        /// element named from the prefix and key. The raw value goes to SetTextBlockText, and the
        /// same value, resolved through GetFullPath, goes to SetImage and SetImageBrush. No
        /// Dispatcher check is made here.
        /// </summary>
        public void SetLastPlayerParams(int score, int fouls, int foulsTotal, Dictionary<string, string> playerParamsDict, Dictionary<string, string> teamParamsDict)
        {
            SetTextBlockText(s_lastPlayerScore, score.ToString());
            SetTextBlockText(s_lastPlayerFouls, fouls.ToString());
            SetTextBlockText(s_lastPlayerFoulsTotal, foulsTotal.ToString());

            if (playerParamsDict != null)
            {
                foreach (var dict_item in playerParamsDict)
                {
                    string value = dict_item.Value;
                    string name = string.Format("{0}_{1}", s_lastPlayerPrefix, dict_item.Key);
                    SetTextBlockText(name, value);
                    SetImage(name, _titlePlugin.GetFullPath(value));
                    SetImageBrush(name, _titlePlugin.GetFullPath(value));
                }
            }

            if (teamParamsDict != null)
            {
                foreach (var dict_item in teamParamsDict)
                {
                    string value = dict_item.Value;
                    string name = string.Format("{0}_{1}", s_lastPlayerTeamPrefix, dict_item.Key);
                    SetTextBlockText(name, value);
                    SetImage(name, _titlePlugin.GetFullPath(value));
                    SetImageBrush(name, _titlePlugin.GetFullPath(value));
                }
            }
        }
        /// <summary>
        /// Starts the advanced-idle storyboard paused, so that SetAdvIdleAnimationFrame can then
        /// seek it frame by frame. It does nothing when that storyboard was not loaded or is
        /// already started.
        /// </summary>
        public void StartAdvIdle()
        {
            if (_advIdleSb == null)
                return;

            if (_bAdvIdleSbStarted)
                return;

            if (!m_titleWndCtrl.Dispatcher.CheckAccess())
            {
                m_titleWndCtrl.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _advIdleSb.Begin(mainCanvas, HandoffBehavior.Compose, true);
                        _advIdleSb.Pause(mainCanvas);
                        _bAdvIdleSbStarted = true;
                    }
                ));
            }
            else
            {
                _advIdleSb.Begin(mainCanvas, HandoffBehavior.Compose, true);
                _advIdleSb.Pause(mainCanvas);
                _bAdvIdleSbStarted = true;
            }
        }
        /// <summary>
        /// Stops the advanced-idle storyboard and clears the started flag, so StartAdvIdle can
        /// begin it again. It does nothing unless the storyboard was loaded and started.
        /// </summary>
        public void StopAdvIdle()
        {
            if (_advIdleSb == null)
                return;
            if (!_bAdvIdleSbStarted)
                return;
            if (!m_titleWndCtrl.Dispatcher.CheckAccess())
            {
                m_titleWndCtrl.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _advIdleSb.Stop(mainCanvas);
                    _bAdvIdleSbStarted = false;
                }
                ));
            }
            else
            {
                _advIdleSb.Stop(mainCanvas);
                _bAdvIdleSbStarted = false;
            }
        }
        /// <summary>
        /// Seeks the paused advanced-idle storyboard to frameNum × 20 ms. Frame 50, for example,
        /// lands at 1000 ms. Frames are ignored until the started flag is set.
        /// </summary>
        public void SetAdvIdleAnimationFrame(int frameNum)
        {
            if (_advIdleSb == null)
                return;
            if (!_bAdvIdleSbStarted)
                return;
            _advIdleSb.SeekAlignedToLastTick(mainCanvas, new TimeSpan(0, 0, 0, 0, frameNum * s_oneFrameDuration), TimeSeekOrigin.BeginTime);
        }
        /// <summary>
        /// Applies each incoming state to the slot at the same index, in index order. A null array
        /// throws ArgumentNullException and a length mismatch throws InvalidOperationException,
        /// both before any slot changes.
        /// </summary>
        public void SetAnimationFrames(StoryboardState[] sbStates)
        {
            if (sbStates == null)
            {
                throw new ArgumentNullException("sbStates");
            }
            if (sbStates.Length != _sbStates.Length)
            {
                throw new InvalidOperationException("Storyboard's arrays must have identical length");
            }
            for (int index = 0; index < _sbStates.Length; ++index)
            {
                SetAnimationFrame(index, sbStates[index]);
            }
        }
        /// <summary>
        /// Brings one slot in line with the requested state. If the type changes or the new state
        /// is null, the old storyboard is first run to its end and stopped. A null state then
        /// empties the slot. A new type picks its storyboard, records Behavior and
        /// DurationInFrames, and begins the storyboard paused. In every remaining case, CurrFrame
        /// is copied and the storyboard is seeked through each frame from 0 up to that frame.
        /// </summary>
        private void SetAnimationFrame(int index, StoryboardState sbState)
        {
            if (_sbStates[index] != null)
            {
                if (sbState == null || _sbStates[index].SbType != sbState.SbType)
                {
                    // This must run before the slot is overwritten below, because it reads the old
                    // type, frame and storyboard.
                    OnSbTypeChanged(index);
                }
            }
            if (sbState == null)
            {
                _sbStates[index] = null;
                return;

            }
            // When the type stays the same, the storyboard is not restarted and Behavior and
            // DurationInFrames keep their earlier values. Only the frame is updated below.
            if (_sbStates[index] == null || _sbStates[index].SbType != sbState.SbType)
            {
                if (_sbStates[index] == null)
                    _sbStates[index] = new StoryboardState();

                _sbStates[index].SbType = sbState.SbType;
                switch (sbState.SbType)
                {
                    case TitleWindowStoryboardTypes.AppearanceSb:
                        _sbStates[index].Sb = _appearanceSB;
                        break;
                    case TitleWindowStoryboardTypes.DisappearanceSb:
                        _sbStates[index].Sb = _disappearanceSB;
                        break;
                    case TitleWindowStoryboardTypes.IdleSb:
                        _sbStates[index].Sb = _idleSB;
                        break;
                    case TitleWindowStoryboardTypes.Team1GoalPlus1OutSb:
                        _sbStates[index].Sb = _team1GoalOutSB[0];
                        break;
                    case TitleWindowStoryboardTypes.Team1GoalPlus2OutSb:
                        _sbStates[index].Sb = _team1GoalOutSB[1];
                        break;
                    case TitleWindowStoryboardTypes.Team1GoalPlus3OutSb:
                        _sbStates[index].Sb = _team1GoalOutSB[2];
                        break;
                    case TitleWindowStoryboardTypes.Team1GoalPlus1InSb:
                        _sbStates[index].Sb = _team1GoalInSB[0];
                        break;
                    case TitleWindowStoryboardTypes.Team1GoalPlus2InSb:
                        _sbStates[index].Sb = _team1GoalInSB[1];
                        break;
                    case TitleWindowStoryboardTypes.Team1GoalPlus3InSb:
                        _sbStates[index].Sb = _team1GoalInSB[2];
                        break;
                    case TitleWindowStoryboardTypes.Team2GoalPlus1OutSb:
                        _sbStates[index].Sb = _team2GoalOutSB[0];
                        break;
                    case TitleWindowStoryboardTypes.Team2GoalPlus2OutSb:
                        _sbStates[index].Sb = _team2GoalOutSB[1];
                        break;
                    case TitleWindowStoryboardTypes.Team2GoalPlus3OutSb:
                        _sbStates[index].Sb = _team2GoalOutSB[2];
                        break;
                    case TitleWindowStoryboardTypes.Team2GoalPlus1InSb:
                        _sbStates[index].Sb = _team2GoalInSB[0];
                        break;
                    case TitleWindowStoryboardTypes.Team2GoalPlus2InSb:
                        _sbStates[index].Sb = _team2GoalInSB[1];
                        break;
                    case TitleWindowStoryboardTypes.Team2GoalPlus3InSb:
                        _sbStates[index].Sb = _team2GoalInSB[2];
                        break;
                    case TitleWindowStoryboardTypes.LastFoulSb:
                        _sbStates[index].Sb = _lastFoulSb;
                        break;
                    case TitleWindowStoryboardTypes.LastScoreSb:
                        _sbStates[index].Sb = _lastScoreSb;
                        break;
                    case TitleWindowStoryboardTypes.LastIdleSb:
                        _sbStates[index].Sb = _lastIdleSb;
                        break;
                    // Stopped and any unlisted type leave Sb null. Such a slot keeps its type but
                    // is never begun or seeked.
                    default:
                        _sbStates[index].Sb = null;
                        break;
                }
                _sbStates[index].Behavior = sbState.Behavior;
                if (_sbStates[index].Sb != null)
                {
                    // The cast to int drops the fractional milliseconds before the division, and
                    // the division is an integer division. For example, a 1010 ms storyboard with
                    // a 40 ms frame gives 1010 / 40 = 25 frames.
                    _sbStates[index].DurationInFrames = (int)(GetStoryboardDuration(_sbStates[index].SbType).TotalMilliseconds) / Constants.s_frameDuration;
                    _sbStates[index].Sb.Begin(mainCanvas, _sbStates[index].Behavior, true);
                    _sbStates[index].Sb.Pause(mainCanvas);
                }
            }
            _sbStates[index].CurrFrame = sbState.CurrFrame;
            // Seeks happen in order at 0, 1, 2 and so on, up to CurrFrame ×
            // Constants.s_frameDuration, so every call passes through all earlier frames and ends
            // on the requested one. A slot without a storyboard skips the loop.
            for (int frameIndex = 0; frameIndex <= _sbStates[index].CurrFrame && _sbStates[index].Sb != null; ++frameIndex)
            {
                _sbStates[index].Sb.SeekAlignedToLastTick(mainCanvas,
                                                          new TimeSpan(0, 0, 0, 0, frameIndex * Constants.s_frameDuration),
                                                          TimeSeekOrigin.BeginTime);
            }
        }
        /// <summary>
        /// Before a slot changes type, seeks its storyboard from the last frame reached up to the
        /// frame at its full duration, then stops it. For example, at frame 10 of a 25-frame
        /// storyboard it seeks frames 10 through 25. A slot without a storyboard is left as it is.
        /// </summary>
        private void OnSbTypeChanged(int index)
        {
            if (_sbStates[index].Sb != null)
            {
                int seekFrame = (int)(GetStoryboardDuration(_sbStates[index].SbType).TotalMilliseconds) / Constants.s_frameDuration;
                for (int frameIndex = _sbStates[index].CurrFrame; frameIndex <= seekFrame; ++frameIndex)
                {
                    _sbStates[index].Sb.SeekAlignedToLastTick(mainCanvas,
                                                              new TimeSpan(0, 0, 0, 0, frameIndex * Constants.s_frameDuration),
                                                              TimeSeekOrigin.BeginTime);
                }
                _sbStates[index].Sb.Stop(mainCanvas);
            }
        }
        /// <summary>
        /// EnumAllPeriodTextBlocks excludes these names from the period-name scan.
        /// </summary>
        protected override void FillRestrictedNames()
        {
            _restrictedNames.Clear();
            _restrictedNames.Add(s_team1Goals);
            _restrictedNames.Add(s_team2Goals);
        }
        /// <summary>
        /// Binds the loaded control in this order: period names, the goal TextBlocks, the
        /// period-score TextBlocks, the foul storyboards, the appearance, disappearance and idle
        /// storyboards, the goal storyboards, and finally the optional storyboards. Lookups that
        /// fail leave the field null, and the methods that use these fields check for that.
        /// </summary>
        protected override void LoadCtrlsInternal(UserControl ctrl)
        {
            if(ctrl == null)
            {
                throw new NullReferenceException("ValsaVo::LoadCtrlsInternal");
            }
            _periodNames.Clear();
            EnumAllPeriodTextBlocks();
            team1Goals = ctrl.FindName(s_team1Goals) as TextBlock;
            team2Goals = ctrl.FindName(s_team2Goals) as TextBlock;
            // Tries periods 1 through 98 and stops at the first period where either team lacks its
            // TextBlock. For example, if both teams have periods 1 and 2 but team 2 has no period
            // 3, two periods are kept for each team.
            for (int index = 1; index < 99; ++index)
            {
                string team1_period_score_name = string.Format(s_teamPeriodScore, 1, index);
                string team2_period_score_name = string.Format(s_teamPeriodScore, 2, index);
                TextBlock team1_textBlock = ctrl.FindName(team1_period_score_name) as TextBlock;
                TextBlock team2_textBlock = ctrl.FindName(team2_period_score_name) as TextBlock;
                if (team1_textBlock == null || team2_textBlock == null)
                {
                    break;
                }
                teamPeriodScore[0].Add(team1_textBlock);
                teamPeriodScore[1].Add(team2_textBlock);
            }
            _teamFoulsSBs.Clear();
            _teamFoulsSBsDurations.Clear();
            for (int teamId = 1; teamId <= 2; ++teamId)
            {
                for (int foulValue = 0; foulValue <= s_maxFoulValue; ++foulValue)
                {
                    // Timeline.Duration defaults to Automatic, which has no TimeSpan. Only foul
                    // storyboards that declare an explicit duration are stored, because
                    // SetTeamFouls seeks to that duration.
                    if (ctrl.TryFindResource(string.Format(s_teamFoulsStoryboardTemplate, teamId, foulValue)) is Storyboard sb && sb.Duration.HasTimeSpan)
                    {
                        if (!_teamFoulsSBs.ContainsKey(teamId))
                        {
                            _teamFoulsSBs.Add(teamId, new Dictionary<int, Storyboard>());
                        }
                        _teamFoulsSBs[teamId].Add(foulValue, sb);
                        if (!_teamFoulsSBsDurations.ContainsKey(teamId))
                        {
                            _teamFoulsSBsDurations.Add(teamId, new Dictionary<int, TimeSpan>());
                        }
                        _teamFoulsSBsDurations[teamId].Add(foulValue, sb.Duration.TimeSpan);
                    }
                }
            }
            // These three use the non-Try loader. CheckXamlInternal passes true for the same three
            // storyboards.
            TitleWindowHelper.LoadStoryboardInternal(ctrl, s_appearanceStoryboard, out _appearanceSB, out _appearanceSbDuration);
            TitleWindowHelper.LoadStoryboardInternal(ctrl, s_disappearanceStoryboard, out _disappearanceSB, out _disappearanceSbDuration);
            TitleWindowHelper.LoadStoryboardInternal(ctrl, s_idleStoryboard, out _idleSB, out _idleSbDuration);
            for (int index = 0; index < s_maxGoalValue; ++index)
            {
                TimeSpan duration;
                // A zero duration from the per-increment lookup triggers the generic lookup.
                // Several indexes can therefore end up holding the same generic storyboard.
                TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_team1GoalPlusOutStoryboard[index], out _team1GoalOutSB[index], out duration);
                if (duration == TimeSpan.Zero)
                    TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_team1GoalOutStoryboard, out _team1GoalOutSB[index], out duration);
                if (index == 0)
                    _team1GoalOutSbDuration = duration;
                TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_team1GoalPlusInStoryboard[index], out _team1GoalInSB[index], out duration);
                if (duration == TimeSpan.Zero)
                    TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_team1GoalInStoryboard, out _team1GoalInSB[index], out duration);
                if (index == 0)
                    _team1GoalInSbDuration = duration;
                TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_team2GoalPlusOutStoryboard[index], out _team2GoalOutSB[index], out duration);
                if (duration == TimeSpan.Zero)
                    TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_team2GoalOutStoryboard, out _team2GoalOutSB[index], out duration);
                if (index == 0)
                    _team2GoalOutSbDuration = duration;
                TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_team2GoalPlusInStoryboard[index], out _team2GoalInSB[index], out duration);
                if (duration == TimeSpan.Zero)
                    TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_team2GoalInStoryboard, out _team2GoalInSB[index], out duration);
                if (index == 0)
                    _team2GoalInSbDuration = duration;
            }
            TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_advIdleStoryboard, out _advIdleSb, out _advIdleSbDuration);
            TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_lastFoulStoryboard, out _lastFoulSb, out _lastFoulSbDuration);
            TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_lastScoreStroyboard, out _lastScoreSb, out _lastScoreSbDuration);
            TitleWindowHelper.TryLoadStoryboardInternal(ctrl, s_lastIdleStoryboard, out _lastIdleSb, out _lastIdleSbDuration);
        }
        /// <summary>
        /// Drops every element and storyboard reference taken by LoadCtrlsInternal and clears the
        /// advanced-idle flag. The period-score lists are emptied here, which stops the next load
        /// from adding to the old entries.
        /// </summary>
        protected override void ResetCtrlsInternal()
        {
            foreach (List<TextBlock> teamList in teamPeriodScore)
            {
                teamList.Clear();
            }
            team1Goals = null;
            team2Goals = null;
            _appearanceSB = null;
            _disappearanceSB = null;
            _idleSB = null;
            _advIdleSb = null;
            _lastFoulSb = null;
            _lastScoreSb = null;
            _lastIdleSb = null;
            _bAdvIdleSbStarted = false;
            for (int index = 0; index < s_maxGoalValue; ++index)
            {
                _team1GoalOutSB[index] = null;
                _team1GoalInSB[index] = null;
                _team2GoalOutSB[index] = null;
                _team2GoalInSB[index] = null;
            }
            _teamFoulsSBs.Clear();
            _teamFoulsSBsDurations.Clear();
        }

        /// <summary>
        /// Parses the XAML file with a base URI set to the file's directory, so relative paths
        /// inside it resolve from there. If the root is not a UserControl, the state stays
        /// FatalErrors. Otherwise one entry is added per expected element or storyboard, and
        /// GetPluginState derives the final state from the whole list.
        /// </summary>
        protected override void CheckXamlInternal(string fileName, List<AbsentElementDesc> absentElements, out PluginState state)
        {
            state = PluginState.FatalErrors;

            absentElements.Clear();
            using (var fs = new StreamReader(fileName))
            {
                var ctrl = XamlReader.Load(fs.BaseStream, new ParserContext { BaseUri = new Uri(Path.GetDirectoryName(fileName) + "\\") }) as UserControl;
                if (ctrl == null)
                {
                    state = PluginState.FatalErrors;
                    return;
                }
                // The last argument is true only for the two goal TextBlocks and mainCanvas among
                // the element checks. For every other element it is false.
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_team1Goals), ctrl.FindName(s_team1Goals) is TextBlock, true));
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_team2Goals), ctrl.FindName(s_team2Goals) is TextBlock, true));
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_team1GoalsAdd), ctrl.FindName(s_team1GoalsAdd) is TextBlock, false));
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_team2GoalsAdd), ctrl.FindName(s_team2GoalsAdd) is TextBlock, false));
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_team1Fouls), ctrl.FindName(s_team1Fouls) is TextBlock, false));
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_team2Fouls), ctrl.FindName(s_team2Fouls) is TextBlock, false));
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_periodNum), ctrl.FindName(s_periodNum) is TextBlock, false));
                // This entry is listed under the TimerBlock name, but a TextBlock named Timer also
                // counts as present.
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_timer1), ctrl.FindName(s_timer1) is TextBlock || ctrl.FindName(s_timer2) is TextBlock, false));
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_backTimer), ctrl.FindName(s_backTimer) is TextBlock, false));
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_lastPlayerScore), ctrl.FindName(s_lastPlayerScore) is TextBlock, false));
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_lastPlayerFouls), ctrl.FindName(s_lastPlayerFouls) is TextBlock, false));
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", s_lastPlayerFoulsTotal), ctrl.FindName(s_lastPlayerFoulsTotal) is TextBlock, false));
                absentElements.Add(new AbsentElementDesc(string.Format("<Canvas x:Name='{0}' />", "mainCanvas"), ctrl.FindName("mainCanvas") is Canvas, true));
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_appearanceStoryboard, absentElements, true);
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_disappearanceStoryboard, absentElements, true);
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_idleStoryboard, absentElements, true);
                // Only the generic goal storyboard names are checked here, not the per-increment
                // +1/+2/+3 names that LoadCtrlsInternal tries first.
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_team1GoalOutStoryboard, absentElements, false);
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_team1GoalInStoryboard, absentElements, false);
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_team2GoalOutStoryboard, absentElements, false);
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_team2GoalInStoryboard, absentElements, false);
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_advIdleStoryboard, absentElements, false);
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_lastFoulStoryboard, absentElements, false);
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_lastScoreStroyboard, absentElements, false);
                TitleWindowHelper.CheckStoryboardInternal(ctrl, s_lastIdleStoryboard, absentElements, false);
                // Adds one optional entry per team and foul count: two teams times ten counts
                // gives twenty entries.
                for (int teamId = 1; teamId <= 2; ++teamId)
                {
                    for (int foulValue = 0; foulValue <= s_maxFoulValue; ++foulValue)
                    {
                        TitleWindowHelper.CheckStoryboardInternal(ctrl, string.Format(s_teamFoulsStoryboardTemplate, teamId, foulValue), absentElements, false);
                    }
                }
                TitleWindowHelper.GetPluginState(absentElements, out state);
            }
        }
    }
}

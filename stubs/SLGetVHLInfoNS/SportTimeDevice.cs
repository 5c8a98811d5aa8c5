// Stand-in for the timing device (SLGetVHLInfoNS) that the host hands to a plug-in's
// SetTimerObject. The device is not rebuilt: it keeps named timers, each started at a moment and
// counting up or down, the period, and the teams' fouls, and answers for the moment asked.
using System;
using System.Collections.Generic;

namespace SLGetVHLInfoNS
{
	public interface ISLVHLSportTimeExt
	{
		void GetTimeCount(out int count);
		void GetTimeName(int index, out string name);

		/// <summary>
		/// The timer's value in seconds at the moment given in DateTime ticks.
		/// </summary>
		void GetTime(int index, long ticks, out double seconds, out int isReverse, out int curSecs, out int isWorking);

		/// <summary>
		/// The period number, the seconds played in it and its length.
		/// </summary>
		void GetPeriod(out uint period, out double inPeriod, out double maxPeriod);
	}

	public interface ISLVHLSportTime5
	{
		void GetTeamFouls(out int team1Fouls, out int team2Fouls);
	}

	public class SportTimeDevice : ISLVHLSportTimeExt, ISLVHLSportTime5
	{
		static readonly string s_periodTimerName = "Time";

		class Timer
		{
			public string Name;
			public double StartSeconds;
			public bool CountDown;
			public long StartTicks;
		}

		readonly List<Timer> _timers = new List<Timer>();
		uint _period;
		double _periodLength;
		int _team1Fouls;
		int _team2Fouls;

		/// <summary>
		/// Starts period number period: the "Time" timer counts down from its length.
		/// </summary>
		public void StartPeriod(uint period, double lengthSeconds, long startTicks)
		{
			lock (_timers)
			{
				_period = period;
				_periodLength = lengthSeconds;
			}
			StartTimer(s_periodTimerName, lengthSeconds, true, startTicks);
		}

		/// <summary>
		/// Starts, or starts again, the timer of that name from startSeconds.
		/// </summary>
		public void StartTimer(string name, double startSeconds, bool countDown, long startTicks)
		{
			lock (_timers)
			{
				Timer timer = _timers.Find(t => t.Name == name);
				if (timer == null)
				{
					timer = new Timer { Name = name };
					_timers.Add(timer);
				}
				timer.StartSeconds = startSeconds;
				timer.CountDown = countDown;
				timer.StartTicks = startTicks;
			}
		}

		public void SetTeamFouls(int team1Fouls, int team2Fouls)
		{
			lock (_timers)
			{
				_team1Fouls = team1Fouls;
				_team2Fouls = team2Fouls;
			}
		}

		public void GetTimeCount(out int count)
		{
			lock (_timers)
			{
				count = _timers.Count;
			}
		}

		public void GetTimeName(int index, out string name)
		{
			lock (_timers)
			{
				name = _timers[index].Name;
			}
		}

		/// <summary>
		/// A count-down timer stops working at zero; before its start a timer shows its start value.
		/// </summary>
		public void GetTime(int index, long ticks, out double seconds, out int isReverse, out int curSecs, out int isWorking)
		{
			lock (_timers)
			{
				Timer timer = _timers[index];
				seconds = Value(timer, ticks);
				isReverse = timer.CountDown ? 1 : 0;
				curSecs = (int)seconds;
				isWorking = (!timer.CountDown || seconds > 0) ? 1 : 0;
			}
		}

		/// <summary>
		/// The seconds played are those the "Time" timer has counted down by now.
		/// </summary>
		public void GetPeriod(out uint period, out double inPeriod, out double maxPeriod)
		{
			lock (_timers)
			{
				Timer periodTimer = _timers.Find(t => t.Name == s_periodTimerName);
				period = _period;
				maxPeriod = _periodLength;
				inPeriod = periodTimer == null ? 0 : _periodLength - Value(periodTimer, DateTime.Now.Ticks);
			}
		}

		static double Value(Timer timer, long ticks)
		{
			double elapsed = Math.Max(0, TimeSpan.FromTicks(ticks - timer.StartTicks).TotalSeconds);
			return timer.CountDown ? Math.Max(0, timer.StartSeconds - elapsed) : timer.StartSeconds + elapsed;
		}

		public void GetTeamFouls(out int team1Fouls, out int team2Fouls)
		{
			lock (_timers)
			{
				team1Fouls = _team1Fouls;
				team2Fouls = _team2Fouls;
			}
		}
	}
}

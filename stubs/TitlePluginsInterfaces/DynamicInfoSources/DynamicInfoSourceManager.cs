// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces.DynamicInfoSources): loads the
// registered sources and polls them on a thread of its own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace TitlePluginsInterfaces.DynamicInfoSources
{
	public class DynamicInfoSourceManager
	{
		static readonly int s_pollInterval = 1000;

		readonly List<IDynamicInfoSource<DynamicInfo>> _sources = new List<IDynamicInfoSource<DynamicInfo>>();
		readonly HashSet<IDynamicInfoSource<DynamicInfo>> _loadedSources = new HashSet<IDynamicInfoSource<DynamicInfo>>();
		readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
		Thread _thread;

		/// <summary>
		/// A source was loaded; the sender is the source.
		/// </summary>
		public event EventHandler InfoLoaded;
		public event EventHandler<DynamicInfoChangedEventArgs<DynamicInfo>> InfoChanged;

		/// <summary>
		/// With startNow the source is loaded at once; otherwise on the polling thread's first
		/// round, one poll interval after Start.
		/// </summary>
		public void RegisterSource(IDynamicInfoSource<DynamicInfo> source, bool startNow)
		{
			lock (_sources)
			{
				_sources.Add(source);
			}
			if (startNow)
			{
				LoadSource(source);
			}
		}

		public void UnregisterAll()
		{
			lock (_sources)
			{
				_sources.Clear();
				_loadedSources.Clear();
			}
		}

		public void Start()
		{
			_stopEvent.Reset();
			_thread = new Thread(Poll) { IsBackground = true, Name = "DynamicInfoSources" };
			_thread.Start();
		}

		public void Stop()
		{
			_stopEvent.Set();
			_thread?.Join();
			_thread = null;
		}

		/// <summary>
		/// Every s_pollInterval ms, the first round included, loads each source not loaded yet and
		/// polls the others. A source that fails is tried again on the next round.
		/// </summary>
		void Poll()
		{
			while (!_stopEvent.WaitOne(s_pollInterval))
			{
				List<IDynamicInfoSource<DynamicInfo>> sources;
				lock (_sources)
				{
					sources = new List<IDynamicInfoSource<DynamicInfo>>(_sources);
				}
				foreach (IDynamicInfoSource<DynamicInfo> source in sources)
				{
					try
					{
						bool bLoaded;
						lock (_sources)
						{
							bLoaded = _loadedSources.Contains(source);
						}
						if (!bLoaded)
						{
							LoadSource(source);
							continue;
						}
						foreach (DynamicInfo info in source.Poll())
						{
							InfoChanged?.Invoke(this, new DynamicInfoChangedEventArgs<DynamicInfo>(info));
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine("DynamicInfoSourceManager: " + e.Message);
					}
				}
			}
		}

		void LoadSource(IDynamicInfoSource<DynamicInfo> source)
		{
			source.Load();
			lock (_sources)
			{
				_loadedSources.Add(source);
			}
			InfoLoaded?.Invoke(source, EventArgs.Empty);
		}
	}
}

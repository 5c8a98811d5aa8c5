// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the base of a title plug-in
// and the host's side of it. Each processor renders on its own STA thread with a Dispatcher; the
// frames go through a FIFO to a player that hands them to the host at the frame rate.
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;

namespace TitlePluginsInterfaces
{
	public abstract class TitlePluginBase
	{
		protected string _xamlFile;
		protected ILogger _logger;
		protected int _fifoSize;
		protected FifoPool _fifoPool;
		protected FifoPlayer _fifoPlayer;
		protected RegionFifo m_regionFifo;
		protected readonly ManualResetEvent m_animationStopEvent = new ManualResetEvent(false);
		protected readonly ManualResetEvent _updateThreadStopEvent = new ManualResetEvent(false);
		protected UserControl[] m_titleWndCtrls;
		protected RenderTargetBitmap[] m_renderTargerBMPs;
		protected int m_titleWndsCount;
		protected int _width;
		protected int _height;
		protected int _bpps;
		protected volatile bool _bRunning;
		protected int _globalShot;
		protected string m_projectPath;

		Dispatcher[] _dispatchers;
		Thread _updateThread;

		/// <summary>
		/// A played frame (Pbgra32, _width * _bpps bytes a row) and its shot number. The buffer is
		/// reused once the handler returns.
		/// </summary>
		public event Action<byte[], int> FramePlayed;
		public event EventHandler Stopped;
		public event EventHandler TitleAnimationRunning;
		public event EventHandler TitleAnimationStopping;
		public event EventHandler TitleAnimationRun;

		public abstract string Name { get; }
		public abstract string Description { get; }
		public abstract bool FullScreenTitle { get; }
		public abstract bool SupportedMultithreading { get; }
		public abstract bool SupportedRunTimeConfig { get; }

		public string ProjectPath
		{
			get { return m_projectPath; }
			set { m_projectPath = value; }
		}

		public string GetProjectPath()
		{
			return m_projectPath;
		}

		/// <summary>
		/// A path relative to the project folder made full. Null, empty and rooted paths, and text
		/// that cannot be a path, stay as they are.
		/// </summary>
		public string GetFullPath(string path)
		{
			if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.IsPathRooted(path))
			{
				return path;
			}
			return Path.Combine(m_projectPath ?? string.Empty, path);
		}

		/// <summary>
		/// The path relative to basePath; a path that is not rooted, or has no relative form, stays
		/// as it is.
		/// </summary>
		public static string MakeRelativePath(string basePath, string path)
		{
			if (string.IsNullOrEmpty(basePath) || string.IsNullOrEmpty(path) || !Path.IsPathRooted(path))
			{
				return path;
			}
			Uri baseUri = new Uri(basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar);
			Uri relativeUri = baseUri.MakeRelativeUri(new Uri(path));
			if (relativeUri.IsAbsoluteUri)
			{
				return path;
			}
			return Uri.UnescapeDataString(relativeUri.ToString()).Replace('/', Path.DirectorySeparatorChar);
		}

		#region The host's side

		public void Load(XmlElement pluginElement)
		{
			LoadInternal(pluginElement);
		}

		public void Save(XmlElement pluginElement)
		{
			SaveInternal(pluginElement);
		}

		public bool ShowConfigDialog(Window owner)
		{
			bool bOk;
			ShowConfigDialogInternal(owner, out bOk);
			return bOk;
		}

		/// <summary>
		/// Creates each processor's title window on its own STA Dispatcher thread, sized to the
		/// frame, with the bitmap it is rendered into, then the FIFO of _fifoSize buffers.
		/// </summary>
		public void Initialize(int width, int height, int processorsNum, double frameDurationMS)
		{
			_width = width;
			_height = height;
			_bpps = 4;
			m_titleWndsCount = processorsNum;
			m_titleWndCtrls = new UserControl[processorsNum];
			m_renderTargerBMPs = new RenderTargetBitmap[processorsNum];
			_dispatchers = new Dispatcher[processorsNum];
			InitializeInternal(processorsNum, _fifoSize);
			for (int i = 0; i < processorsNum; ++i)
			{
				int titleWndNum = i;
				_dispatchers[i] = StartDispatcher("TitleProcessor" + i);
				_dispatchers[i].Invoke(new Action(() =>
				{
					InitializeTitleWndInternal(titleWndNum);
					m_titleWndCtrls[titleWndNum].Measure(new Size(width, height));
					m_titleWndCtrls[titleWndNum].Arrange(new Rect(0, 0, width, height));
					m_renderTargerBMPs[titleWndNum] = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
				}));
			}
			_fifoPool = new FifoPool(_fifoSize, width * height * _bpps, frameDurationMS);
			m_regionFifo = new RegionFifo(_fifoPool);
		}

		public void Start()
		{
			m_regionFifo.Reset();
			m_animationStopEvent.Reset();
			_globalShot = 0;
			_bRunning = true;
			// The plug-in resets its run before its data updating starts, so that what the first
			// read queues plays after the appearance.
			StartInternal();
			StartDataUpdating();
			_fifoPlayer = new FifoPlayer(m_regionFifo, _fifoPool.FrameDurationMS, (buffer, shot) => FramePlayed?.Invoke(buffer, shot), EndRun);
			_fifoPlayer.Start();
			for (int i = 0; i < _dispatchers.Length; ++i)
			{
				int threadNum = i;
				_dispatchers[i].BeginInvoke(new Action(() => AnimationThread(threadNum)));
			}
		}

		/// <summary>
		/// Asks the plug-in to play its way out; the run ends when it tells the player the last
		/// frame.
		/// </summary>
		public bool Stop()
		{
			return StopInternal();
		}

		public void Abort()
		{
			AbortInternal();
			_fifoPlayer?.Abort();
		}

		public void Deinitialize()
		{
			for (int i = 0; i < _dispatchers.Length; ++i)
			{
				int titleWndNum = i;
				_dispatchers[i].Invoke(new Action(() => DeinitializeTitleWndInternal(titleWndNum)));
				_dispatchers[i].InvokeShutdown();
			}
			DeinitializeInternal();
		}

		void EndRun()
		{
			_bRunning = false;
			m_animationStopEvent.Set();
			StopDataUpdating();
			Stopped?.Invoke(this, EventArgs.Empty);
		}

		static Dispatcher StartDispatcher(string name)
		{
			Dispatcher dispatcher = null;
			using (ManualResetEvent started = new ManualResetEvent(false))
			{
				Thread thread = new Thread(() =>
				{
					dispatcher = Dispatcher.CurrentDispatcher;
					started.Set();
					Dispatcher.Run();
				});
				thread.Name = name;
				thread.IsBackground = true;
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				started.WaitOne();
			}
			return dispatcher;
		}

		#endregion

		#region For the plug-in

		/// <summary>
		/// Runs UpdateThread on a thread of its own until _updateThreadStopEvent is set.
		/// </summary>
		protected void StartUpdate()
		{
			_updateThreadStopEvent.Reset();
			_updateThread = new Thread(UpdateThread) { IsBackground = true, Name = "TitleUpdate" };
			_updateThread.Start();
		}

		/// <summary>
		/// May be called when no update thread runs.
		/// </summary>
		protected void StopUpdate()
		{
			Thread thread = Interlocked.Exchange(ref _updateThread, null);
			if (thread != null)
			{
				_updateThreadStopEvent.Set();
				thread.Join();
			}
		}

		protected void RaiseTitleAnimationRunning()
		{
			TitleAnimationRunning?.Invoke(this, EventArgs.Empty);
		}

		protected void RaiseTitleAnimationStopping()
		{
			TitleAnimationStopping?.Invoke(this, EventArgs.Empty);
		}

		protected void RaiseTitleAnimationRun()
		{
			TitleAnimationRun?.Invoke(this, EventArgs.Empty);
		}

		protected abstract void LoadInternal(XmlElement pluginElement);
		protected abstract void SaveInternal(XmlElement pluginElement);
		protected abstract void ShowConfigDialogInternal(Window owner, out bool bOk);
		protected abstract void ShowRunTimeConfigDialogInternal(Window owner, bool bOnStart, out bool bOk);
		protected abstract void InitializeInternal(int processorsNum, int fifoSize);
		protected abstract void DeinitializeInternal();
		protected abstract void InitializeTitleWndInternal(int titleWndNum);
		protected abstract void DeinitializeTitleWndInternal(int titleWndNum);
		protected abstract void StartDataUpdating();
		protected abstract void StopDataUpdating();
		protected abstract void StartInternal();
		protected abstract bool StopInternal();
		protected abstract void AbortInternal();
		protected abstract void UpdateThread();
		protected abstract void AnimationThread(int threadNum);

		#endregion
	}
}

// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the frame buffers a plug-in
// renders into, kept in shot order, and the player that takes them out at the frame rate.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace TitlePluginsInterfaces
{
	/// <summary>
	/// The frame buffers of one title, all of one frame's size, and the frame duration they are
	/// played at.
	/// </summary>
	public class FifoPool
	{
		readonly Queue<byte[]> _freeBuffers = new Queue<byte[]>();

		public double FrameDurationMS { get; private set; }

		/// <summary>
		/// Set while at least one buffer is free.
		/// </summary>
		public ManualResetEvent HasFreeEvent { get; } = new ManualResetEvent(true);

		public FifoPool(int size, int bufferLength, double frameDurationMS)
		{
			FrameDurationMS = frameDurationMS;
			for (int i = 0; i < size; ++i)
			{
				_freeBuffers.Enqueue(new byte[bufferLength]);
			}
		}

		/// <summary>
		/// Returns a free buffer, or null when all are in use.
		/// </summary>
		public byte[] Take()
		{
			lock (_freeBuffers)
			{
				byte[] buffer = _freeBuffers.Count > 0 ? _freeBuffers.Dequeue() : null;
				if (_freeBuffers.Count == 0)
				{
					HasFreeEvent.Reset();
				}
				return buffer;
			}
		}

		public void Free(byte[] buffer)
		{
			lock (_freeBuffers)
			{
				_freeBuffers.Enqueue(buffer);
				HasFreeEvent.Set();
			}
		}
	}

	/// <summary>
	/// Rendered buffers waiting to be played, keyed by their shot number. The plug-in locks this
	/// object itself while it waits for a free buffer, so the FIFO locks only private objects.
	/// </summary>
	public class RegionFifo
	{
		readonly FifoPool _pool;
		readonly SortedDictionary<int, byte[]> _readyBuffers = new SortedDictionary<int, byte[]>();

		public WaitHandle HasFreeEvent { get { return _pool.HasFreeEvent; } }

		/// <summary>
		/// Set by the plug-in once its appearance has played, so that the host may take the title
		/// on air.
		/// </summary>
		public ManualResetEvent ReadyToGoEvent { get; } = new ManualResetEvent(false);

		public RegionFifo(FifoPool pool)
		{
			_pool = pool;
		}

		/// <summary>
		/// Leaves buffer null when no buffer is free.
		/// </summary>
		public void GetFreeBuffer(ref byte[] buffer)
		{
			buffer = _pool.Take();
		}

		public void AddReadyBuffer(byte[] buffer, int shot)
		{
			lock (_readyBuffers)
			{
				_readyBuffers[shot] = buffer;
				Monitor.PulseAll(_readyBuffers);
			}
		}

		/// <summary>
		/// Waits up to timeoutMS for the buffer of the given shot and takes it out of the FIFO.
		/// </summary>
		public bool TakeReadyBuffer(int shot, int timeoutMS, out byte[] buffer)
		{
			lock (_readyBuffers)
			{
				if (!_readyBuffers.TryGetValue(shot, out buffer))
				{
					Monitor.Wait(_readyBuffers, timeoutMS);
					if (!_readyBuffers.TryGetValue(shot, out buffer))
					{
						return false;
					}
				}
				_readyBuffers.Remove(shot);
				return true;
			}
		}

		public void FreeBuffer(byte[] buffer)
		{
			_pool.Free(buffer);
		}

		/// <summary>
		/// Frees the buffers left from an earlier run.
		/// </summary>
		public void Reset()
		{
			lock (_readyBuffers)
			{
				foreach (byte[] buffer in _readyBuffers.Values)
				{
					_pool.Free(buffer);
				}
				_readyBuffers.Clear();
			}
			ReadyToGoEvent.Reset();
		}
	}

	/// <summary>
	/// Plays the ready buffers in shot order, from shot 1, at the frame rate, handing each to the
	/// host and freeing it. After the shot given to StopAtFrame, or on Abort, the run ends.
	/// </summary>
	public class FifoPlayer
	{
		static readonly int s_waitTimeout = 100;

		readonly RegionFifo _fifo;
		readonly double _frameDurationMS;
		readonly Action<byte[], int> _play;
		readonly Action _runEnded;
		readonly Thread _thread;
		volatile int _stopFrame = int.MaxValue;
		volatile bool _bAborted;

		public FifoPlayer(RegionFifo fifo, double frameDurationMS, Action<byte[], int> play, Action runEnded)
		{
			_fifo = fifo;
			_frameDurationMS = frameDurationMS;
			_play = play;
			_runEnded = runEnded;
			_thread = new Thread(Play) { IsBackground = true, Name = "FifoPlayer" };
		}

		public void Start()
		{
			_thread.Start();
		}

		public void StopAtFrame(int frame)
		{
			_stopFrame = frame;
		}

		public void Abort()
		{
			_bAborted = true;
		}

		void Play()
		{
			Stopwatch clock = Stopwatch.StartNew();
			double dueMS = 0;
			int shot = 1;
			while (!_bAborted && shot <= _stopFrame)
			{
				byte[] buffer;
				if (!_fifo.TakeReadyBuffer(shot, s_waitTimeout, out buffer))
				{
					continue;
				}
				_play(buffer, shot++);
				_fifo.FreeBuffer(buffer);

				// After a delay the schedule starts again from now, so late frames are not played in a
				// burst.
				dueMS = Math.Max(dueMS + _frameDurationMS, clock.Elapsed.TotalMilliseconds);
				int sleepMS = (int)(dueMS - clock.Elapsed.TotalMilliseconds);
				if (sleepMS > 0)
				{
					Thread.Sleep(sleepMS);
				}
			}
			_runEnded();
		}
	}
}

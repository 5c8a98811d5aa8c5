// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces.Helpers): a plug-in's log file
// in the temp folder.
using System;
using System.IO;

namespace TitlePluginsInterfaces.Helpers
{
	public class LogWriter
	{
		readonly StreamWriter _writer;

		LogWriter(string fileName)
		{
			_writer = new StreamWriter(fileName, true) { AutoFlush = true };
		}

		/// <summary>
		/// Opens, or goes on with, the log file named after name in the temp folder.
		/// </summary>
		public static LogWriter Create(string name)
		{
			return new LogWriter(Path.Combine(Path.GetTempPath(), name + ".log"));
		}

		/// <summary>
		/// May be called from several threads at once.
		/// </summary>
		public void Log(string text)
		{
			lock (_writer)
			{
				_writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, text);
			}
		}

		public void Close()
		{
			lock (_writer)
			{
				_writer.Close();
			}
		}
	}
}

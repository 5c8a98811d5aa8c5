// Example host: does the title host's part, on the stand-ins in stubs/, to run the ValsaVo
// plug-in (Windows only: WPF does not run under Mono).
//   Example [project folder] [seconds]   checks the layout, plays the title for the seconds given
//                                         and writes the last frame shown before the stop to a PNG
//   Example [project folder] --config    shows the settings dialog and saves the settings on OK
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using SLGetVHLInfoNS;
using SLSportTimeLib;
using TitlePluginsInterfaces;
using TitlePluginsInterfaces.Helpers;
using TitlePluginsInterfaces.Interfaces;

namespace ZenmeTec.Example
{
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			bool bConfig = args.Contains("--config");
			string[] values = args.Where(a => a != "--config").ToArray();
			string projectPath = Path.GetFullPath(values.Length > 0 ? values[0] : Path.Combine("example", "project"));
			double seconds = values.Length > 1 ? double.Parse(values[1], CultureInfo.InvariantCulture) : 10;
			string settingsFile = Path.Combine(projectPath, "settings.xml");

			// The host works in the project's folder, where the database address is resolved too.
			Environment.CurrentDirectory = projectPath;
			ValsaVo plugin = new ValsaVo { ProjectPath = projectPath };
			XmlDocument settings = new XmlDocument();
			settings.Load(settingsFile);
			plugin.Load(settings.DocumentElement);

			List<AbsentElementDesc> elements = new List<AbsentElementDesc>();
			PluginState state;
			plugin.CheckXAML(elements, out state);
			foreach (AbsentElementDesc element in elements.Where(e => !e.Found))
			{
				Console.WriteLine("absent{0}: {1}", element.Required ? " (required)" : string.Empty, element.Element);
			}
			Console.WriteLine("layout check: {0}", state);

			if (bConfig)
			{
				if (plugin.ShowConfigDialog(null))
				{
					plugin.Save(settings.DocumentElement);
					settings.Save(settingsFile);
				}
				return 0;
			}
			if (state == PluginState.FatalErrors)
			{
				return 1;
			}

			// The device's operator: the period clock and the shot clock run, two players are on
			// the statistics buttons.
			long startTicks = DateTime.Now.Ticks;
			SportTimeDevice device = new SportTimeDevice();
			device.StartPeriod(1, 600, startTicks);
			device.StartTimer("Backtimer", 24, true, startTicks);
			device.SetTeamFouls(2, 3);
			SLSportTime playerInfo = new SLSportTime();
			playerInfo.SetPlayer(0, 1, "7", 0, 0, 0);
			playerInfo.SetPlayer(1, 2, "23", 0, 0, 0);
			plugin.SetTimerObject(device);
			plugin.SetDataObject(new TitleDataObject());

			XElement layout = XDocument.Load(plugin.GetFullPath(settings.DocumentElement.GetAttribute("XamlFile"))).Root;
			int width = (int)(double)layout.Attribute("Width");
			int height = (int)(double)layout.Attribute("Height");
			byte[] lastFrame = null;
			plugin.FramePlayed += (buffer, shot) => lastFrame = (byte[])buffer.Clone();
			ManualResetEvent stopped = new ManualResetEvent(false);
			plugin.Stopped += (sender, e) => stopped.Set();

			plugin.Initialize(width, height, 1, Constants.s_frameDuration);
			plugin.Start();
			Thread.Sleep(TimeSpan.FromSeconds(seconds / 2));
			playerInfo.SetPlayer(0, 1, "7", 2, 0, 0);
			Thread.Sleep(TimeSpan.FromSeconds(seconds / 2));
			// The title plays out after the stop, down to its disappearance: the picture kept is the
			// last frame played while it was on air.
			byte[] shownFrame = lastFrame;
			plugin.Stop();
			stopped.WaitOne();

			string pngFile = Path.Combine(Path.GetTempPath(), "ValsaVo.png");
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(width, height, 96, 96, PixelFormats.Pbgra32, null, shownFrame, width * 4)));
			using (FileStream stream = File.Create(pngFile))
			{
				encoder.Save(stream);
			}
			Console.WriteLine(pngFile);
			plugin.Deinitialize();
			return 0;
		}
	}
}

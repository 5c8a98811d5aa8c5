// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the base of a title window,
// a layout loaded from a XAML file whose named elements get texts and pictures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TitlePluginsInterfaces
{
	public abstract class TitleWindowBase
	{
		protected UserControl m_titleWndCtrl;
		protected Canvas mainCanvas;
		protected readonly List<string> _restrictedNames = new List<string>();
		protected ILogger _logger;

		/// <summary>
		/// Names that SetSeveralParams must leave alone.
		/// </summary>
		protected abstract void FillRestrictedNames();
		protected abstract void LoadCtrlsInternal(UserControl ctrl);
		protected abstract void ResetCtrlsInternal();
		protected abstract void CheckXamlInternal(string fileName, List<AbsentElementDesc> absentElements, out PluginState state);

		/// <summary>
		/// Loads the layout (a UserControl) with its own folder as the base of relative paths,
		/// finds mainCanvas and hands the control to the window.
		/// </summary>
		public void LoadXaml(string fileName)
		{
			ResetCtrlsInternal();
			using (FileStream stream = File.OpenRead(fileName))
			{
				ParserContext context = new ParserContext { BaseUri = new Uri(Path.GetDirectoryName(Path.GetFullPath(fileName)) + Path.DirectorySeparatorChar) };
				m_titleWndCtrl = (UserControl)XamlReader.Load(stream, context);
			}
			mainCanvas = m_titleWndCtrl.FindName("mainCanvas") as Canvas;
			FillRestrictedNames();
			LoadCtrlsInternal(m_titleWndCtrl);
		}

		public void GetUserControl(out UserControl ctrl)
		{
			ctrl = m_titleWndCtrl;
		}

		public void SetLogger(ILogger logger)
		{
			_logger = logger;
		}

		public void CheckXaml(string fileName, List<AbsentElementDesc> absentElements, ref PluginState state)
		{
			CheckXamlInternal(fileName, absentElements, out state);
		}

		public void SetTextBlockText(string name, string text)
		{
			OnControlThread(ctrl =>
			{
				TextBlock textBlock = ctrl.FindName(name) as TextBlock;
				if (textBlock != null)
				{
					textBlock.Text = text;
				}
			});
		}

		public void SetImage(string name, string path)
		{
			OnControlThread(ctrl =>
			{
				Image image = ctrl.FindName(name) as Image;
				if (image != null && File.Exists(path))
				{
					image.Source = LoadPicture(path);
				}
			});
		}

		public void SetImageBrush(string name, string path)
		{
			OnControlThread(ctrl =>
			{
				ImageBrush brush = ctrl.FindName(name) as ImageBrush;
				if (brush != null && File.Exists(path))
				{
					brush.ImageSource = LoadPicture(path);
				}
			});
		}

		/// <summary>
		/// Each value goes to the text, picture or brush of that name, restricted names aside.
		/// </summary>
		public void SetSeveralParams(Dictionary<string, string> xamlParams)
		{
			foreach (KeyValuePair<string, string> param in xamlParams)
			{
				if (!_restrictedNames.Contains(param.Key))
				{
					SetTextBlockText(param.Key, param.Value);
					SetImage(param.Key, param.Value);
					SetImageBrush(param.Key, param.Value);
				}
			}
		}

		/// <summary>
		/// The control belongs to its Dispatcher's thread: from another thread the action is
		/// queued there.
		/// </summary>
		void OnControlThread(Action<UserControl> action)
		{
			UserControl ctrl = m_titleWndCtrl;
			if (ctrl == null)
			{
				return;
			}
			if (ctrl.Dispatcher.CheckAccess())
			{
				action(ctrl);
			}
			else
			{
				ctrl.Dispatcher.BeginInvoke(action, ctrl);
			}
		}

		BitmapImage LoadPicture(string path)
		{
			try
			{
				BitmapImage picture = new BitmapImage();
				picture.BeginInit();
				picture.CacheOption = BitmapCacheOption.OnLoad;
				picture.UriSource = new Uri(path);
				picture.EndInit();
				return picture;
			}
			catch (Exception e)
			{
				_logger?.LogText(string.Format("Unable to load the picture '{0}': {1}", path, e.Message));
				return null;
			}
		}
	}
}

/*
 * Hosts the plugin's settings window. The view model passed in becomes the data context. Browse
 * buttons let the user pick a XAML, group or SQL configuration file through the view model's
 * full-path properties, and OK or Cancel closes the window with a result. Picking a XAML file also
 * re-checks it with the plugin and lists the elements it lacks in a separate window. Each browse
 * handler catches exceptions and shows them in an error box titled with this window's title.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TitlePluginsInterfaces;
using System.IO;

namespace ZenmeTec
{
	/// <summary>
	/// Interaction logic for PluginConfigDialog.xaml
	/// </summary>
	public partial class PluginConfigDialog : Window
	{
		#region Свойства и приватные члены

		public ValsaVo Plugin { get; private set; }
		/// <summary>
		/// Setting the view model also makes it the DataContext, so bindings in the window's XAML
		/// resolve against it.
		/// </summary>
		public PluginConfigViewModel ViewModel { get { return _viewModel; } private set { _viewModel = value; this.DataContext = _viewModel; } }
		PluginConfigViewModel _viewModel = null;
		#endregion
		
		public PluginConfigDialog(ValsaVo plugin, PluginConfigViewModel viewModel)
		{	
			// The view model is assigned before InitializeComponent, so bindings created while the
			// markup loads already find their data context.
			ViewModel = viewModel;
			Plugin = plugin;
			InitializeComponent();
		}

		#region button click handlers
		private void btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = "XAML file|*.xaml";
				openFileDialog.CheckFileExists = true;
				openFileDialog.CheckPathExists = true;
				// A previous choice seeds the dialog: alternate separators are turned into the
				// platform separator, and the folder of that path becomes the starting directory.
				if(!string.IsNullOrEmpty(ViewModel.XamlFile4Dialog))
				{
					openFileDialog.FileName = ViewModel.XamlFile4Dialog.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
					openFileDialog.InitialDirectory = Path.GetFullPath(Path.GetDirectoryName(ViewModel.XamlFile4Dialog));
				}

				bool? dialogResult = openFileDialog.ShowDialog();
				if(dialogResult != null && dialogResult.Value)
				{
					// Writing the full path also updates the project-relative XamlFile through the
					// view model's setter.
					ViewModel.XamlFile4Dialog = openFileDialog.FileName;
					// после того, как мы изменили XAML-файл, необходимо заново проверить его
					if(Plugin != null)
					{
						// CheckXAML fills this list with the elements the chosen file lacks, and
						// the result window then displays them.
						List<AbsentElementDesc> notFindedElements = new List<AbsentElementDesc>(); // список не найденных элементов для отображения
						// This inner catch reports a failed check while keeping the newly chosen
						// path in the view model.
						try
						{
							PluginState pluginState;
							Plugin.CheckXAML(ViewModel.XamlFile4Dialog, notFindedElements, out pluginState);
							Window resultDialog = new CheckingResultWindow(notFindedElements, ViewModel.XamlFile4Dialog);
							// Owning the result window keeps it tied to this dialog while it is
							// shown modally.
							resultDialog.Owner = this;
							resultDialog.ShowDialog();
						}
						catch(Exception excep)
						{
							MessageBox.Show(excep.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}
				}

			}
			catch(Exception ex)
			{
				// Also catches failures while preparing the dialog, such as Path.GetFullPath
				// rejecting a malformed stored path.
				MessageBox.Show(ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Same flow as the XAML browse, for the groups file, but with no re-check after the
		/// choice.
		/// </summary>
		private void btnBrowseGroups_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = "Group configuration|*.xml";
				openFileDialog.CheckFileExists = true;
				openFileDialog.CheckPathExists = true;
				if(!string.IsNullOrEmpty(ViewModel.GroupsFile4Dialog))
				{
					openFileDialog.FileName = ViewModel.GroupsFile4Dialog.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
					openFileDialog.InitialDirectory = Path.GetFullPath(Path.GetDirectoryName(ViewModel.GroupsFile4Dialog));
				}

				bool? dialogResult = openFileDialog.ShowDialog();
				if(dialogResult != null && dialogResult.Value)
				{
					ViewModel.GroupsFile4Dialog = openFileDialog.FileName;
				}

			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Same flow for the SQL configuration file; the view model turns the chosen full path into
		/// a project-relative one.
		/// </summary>
		private void btnBrowseSQLConfig_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = "SQL configuration|*.xml";
				openFileDialog.CheckFileExists = true;
				openFileDialog.CheckPathExists = true;
				if(!string.IsNullOrEmpty(ViewModel.SQLConfigFile4Dialog))
				{
					openFileDialog.FileName = ViewModel.SQLConfigFile4Dialog.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
					openFileDialog.InitialDirectory = Path.GetFullPath(Path.GetDirectoryName(ViewModel.SQLConfigFile4Dialog));
				}

				bool? dialogResult = openFileDialog.ShowDialog();
				if(dialogResult != null && dialogResult.Value)
				{
					ViewModel.SQLConfigFile4Dialog = openFileDialog.FileName;
				}

			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// True here, and false in the Cancel handler, tells the caller of ShowDialog which
			// button closed the window.
			DialogResult = true;
			Close();
		}
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
		#endregion
	}
}

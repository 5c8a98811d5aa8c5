using System.Collections.Generic;
using System.Windows;
using TitlePluginsInterfaces;

namespace ZenmeTec
{
	/// <summary>
	/// Shows the result of a layout check: each element looked for, whether it was found and
	/// whether the plug-in requires it.
	/// </summary>
	public partial class CheckingResultWindow : Window
	{
		public List<AbsentElementDesc> Elements { get; private set; }

		/// <summary>
		/// The checked layout file.
		/// </summary>
		public string XamlFile { get; private set; }

		public CheckingResultWindow(List<AbsentElementDesc> elements, string xamlFile)
		{
			Elements = elements;
			XamlFile = xamlFile;
			DataContext = this;
			InitializeComponent();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}

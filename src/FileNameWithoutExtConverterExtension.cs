using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.IO;

namespace ZenmeTec
{
	/// <summary>
	/// Converter that returns the file name of a path without its extension
	/// </summary>
	[MarkupExtensionReturnType(typeof(System.Windows.Data.IValueConverter))]
	[ValueConversion(typeof(String), typeof(String))]
	class FileNameWithoutExtConverterExtension : MarkupExtension, IValueConverter
	{
		public FileNameWithoutExtConverterExtension() { }

		public override object ProvideValue(System.IServiceProvider serviceProvider)
		{
			// Returning itself lets XAML use the converter inline as a markup extension with no
			// resource declaration.
			return this; // return an instance of this converter
		}
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if(value == null)
				return null;
			return Path.GetFileNameWithoutExtension(value.ToString());
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only; DoNothing leaves the bound source unchanged when the target is edited.
			return System.Windows.Data.Binding.DoNothing;
		}
	}
}

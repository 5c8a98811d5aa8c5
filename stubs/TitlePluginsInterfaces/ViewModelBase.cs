// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): base of the settings view
// models, with change notification and per-property validation errors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace TitlePluginsInterfaces
{
	public class ViewModelBase : INotifyPropertyChanged, INotifyDataErrorInfo
	{
		readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		public bool HasErrors
		{
			get { return _errors.Count > 0; }
		}

		public IEnumerable GetErrors(string propertyName)
		{
			List<string> errors;
			return _errors.TryGetValue(propertyName ?? string.Empty, out errors) ? errors : null;
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		protected void AddError(string property, string error)
		{
			List<string> errors;
			if (!_errors.TryGetValue(property, out errors))
			{
				errors = new List<string>();
				_errors.Add(property, errors);
			}
			errors.Add(error);
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(property));
		}

		protected void ClearErrors(string property)
		{
			if (_errors.Remove(property))
			{
				ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(property));
			}
		}
	}
}

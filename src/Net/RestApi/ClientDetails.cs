/*
 * A client description mapped to JSON keys, none of them required. Keys missing from the input
 * leave the defaults: null for the two strings and false for the two flags. Each setter raises
 * PropertyChanged only when the value actually changes.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	public class ClientDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private string idValue;
		[JsonProperty("id")]
		public string ID
		{
			get { return idValue; }
			set
			{
				if (!String.Equals(value, idValue, StringComparison.Ordinal))
				{
					idValue = value;
					NotifyPropertyChanged("ID");
				}
			}
		}

		private string typeValue;
		[JsonProperty("type")]
		public string Type
		{
			get { return typeValue; }
			set
			{
				if (!String.Equals(value, typeValue, StringComparison.Ordinal))
				{
					typeValue = value;
					NotifyPropertyChanged("Type");
				}
			}
		}

		private bool headlessValue;
		/// <summary>
		/// An absent "headless" key leaves false, the same as an explicit false. Because the setter
		/// skips equal values, assigning false at that point raises no event.
		/// </summary>
		[JsonProperty("headless")]
		public bool Headless
		{
			get { return headlessValue; }
			set
			{
				if (value != headlessValue)
				{
					headlessValue = value;
					NotifyPropertyChanged("Headless");
				}
			}
		}

		private bool constrainedBaselineValue;
		/// <summary>
		/// Same as Headless: false by default, and assigning the current value raises nothing.
		/// </summary>
		[JsonProperty("constrained_baseline")]
		public bool ConstrainedBaseline
		{
			get { return constrainedBaselineValue; }
			set
			{
				if (value != constrainedBaselineValue)
				{
					constrainedBaselineValue = value;
					NotifyPropertyChanged("ConstrainedBaseline");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

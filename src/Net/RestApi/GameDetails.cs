/*
 * Game details mapped to JSON keys, with change notification on every property. Only "id" is
 * required. The string setters compare ordinally and the flag setters compare by value, so both
 * notify only on a real change. The process-name array is the one property that notifies on each
 * assignment.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	public class GameDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private string idValue;
		/// <summary>
		/// Deserialization fails when "id" is absent or null, so any instance read from JSON has a
		/// non-null Id.
		/// </summary>
		[JsonProperty("id", Required = Required.Always)]
		public string Id
		{
			get { return idValue; }
			set
			{
				if (!String.Equals(value, idValue, StringComparison.Ordinal))
				{
					idValue = value;
					NotifyPropertyChanged("Id");
				}
			}
		}

		private string nameValue;
		/// <summary>
		/// Every key from here on is optional. An absent key leaves null for strings and the array,
		/// and false for the flags.
		/// </summary>
		[JsonProperty("name")]
		public string Name
		{
			get { return nameValue; }
			set
			{
				if (!String.Equals(value, nameValue, StringComparison.Ordinal))
				{
					nameValue = value;
					NotifyPropertyChanged("Name");
				}
			}
		}

		private string descriptionValue;
		[JsonProperty("description")]
		public string Description
		{
			get { return descriptionValue; }
			set
			{
				if (!String.Equals(value, descriptionValue, StringComparison.Ordinal))
				{
					descriptionValue = value;
					NotifyPropertyChanged("Description");
				}
			}
		}

		private string iconImagePathValue;
		[JsonProperty("icon_image_path")]
		public string IconImagePath
		{
			get { return iconImagePathValue; }
			set
			{
				if (!String.Equals(value, iconImagePathValue, StringComparison.Ordinal))
				{
					iconImagePathValue = value;
					NotifyPropertyChanged("IconImagePath");
				}
			}
		}

		private string bannerImagePathValue;
		[JsonProperty("banner_image_path")]
		public string BannerImagePath
		{
			get { return bannerImagePathValue; }
			set
			{
				if (!String.Equals(value, bannerImagePathValue, StringComparison.Ordinal))
				{
					bannerImagePathValue = value;
					NotifyPropertyChanged("BannerImagePath");
				}
			}
		}

		private string websiteValue;
		[JsonProperty("website")]
		public string Website
		{
			get { return websiteValue; }
			set
			{
				if (!String.Equals(value, websiteValue, StringComparison.Ordinal))
				{
					websiteValue = value;
					NotifyPropertyChanged("Website");
				}
			}
		}

		private string[] processNamesValue;
		/// <summary>
		/// The setter keeps the array reference it is given and compares nothing. Assigning the
		/// same array raises PropertyChanged again, while changing elements inside the array raises
		/// nothing.
		/// </summary>
		[JsonProperty("process_names")]
		public string[] ProcessNames
		{
			get { return processNamesValue; }
			set
			{
				processNamesValue = value;
				processNamesValue = value;
				NotifyPropertyChanged("ProcessNames");
			}
		}

		private string windowTitleValue;
		[JsonProperty("window_title")]
		public string WindowTitle
		{
			get { return windowTitleValue; }
			set
			{
				if (!String.Equals(value, windowTitleValue, StringComparison.Ordinal))
				{
					windowTitleValue = value;
					NotifyPropertyChanged("WindowTitle");
				}
			}
		}

		private bool supportedValue;
		/// <summary>
		/// A missing "supported" key reads as false.
		/// </summary>
		[JsonProperty("supported")]
		public bool Supported
		{
			get { return supportedValue; }
			set
			{
				if (value != supportedValue)
				{
					supportedValue = value;
					NotifyPropertyChanged("Supported");
				}
			}
		}

		private bool isCaptureSoftwareValue;
		/// <summary>
		/// A missing "is_capture_software" key reads as false. Setting false at that point raises
		/// no event.
		/// </summary>
		[JsonProperty("is_capture_software")]
		public bool IsCaptureSoftware
		{
			get { return isCaptureSoftwareValue; }
			set
			{
				if (value != isCaptureSoftwareValue)
				{
					isCaptureSoftwareValue = value;
					NotifyPropertyChanged("IsCaptureSoftware");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Solrarel.Net.RestApi
{
	/// <summary>
	/// The signed-in user's store wallet: the credits earned so far and whether the store is in
	/// maintenance.
	/// </summary>
	public class WalletDetails : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private long cumulativeCreditsValue;
		[JsonProperty("cumulative_credits")]
		public long CumulativeCredits
		{
			get { return cumulativeCreditsValue; }
			set
			{
				if (value != cumulativeCreditsValue)
				{
					cumulativeCreditsValue = value;
					NotifyPropertyChanged("CumulativeCredits");
				}
			}
		}

		private bool maintenanceModeValue;
		[JsonProperty("maintenance_mode")]
		public bool MaintenanceMode
		{
			get { return maintenanceModeValue; }
			set
			{
				if (value != maintenanceModeValue)
				{
					maintenanceModeValue = value;
					NotifyPropertyChanged("MaintenanceMode");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

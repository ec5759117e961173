/*
 * Describes the client section of a realtime stage message, serialized under the JSON keys in its
 * attributes. A new instance gets an id from UuidHelpers and fixed defaults for type and both
 * flags. Setters raise PropertyChanged only on change, and Clone copies the four values into a new
 * instance.
 */
#region Imports

using Solrarel.Helpers;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
	public class RealtimeV4StageClientDetails : INotifyPropertyChanged, ICloneable
	{
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Fields

		/// <summary>
		/// Every new instance calls the helper once, including each clone before its ID is
		/// overwritten by the copied value.
		/// </summary>
		string idValue = UuidHelpers.NewRealtimeV4Uuid();
		string typeValue = "LUCIO";
		bool headlessValue = false;
		bool constrainedBaselineValue = false;

		#endregion Fields

		#region Properties

		[JsonProperty("id")]
		public string ID { get { return this.idValue; } set { if (!string.Equals(value, this.idValue)) { this.idValue = value; NotifyPropertyChanged("ID"); } } }
		[JsonProperty("type")]
		public string Type { get { return this.typeValue; } set { if (!string.Equals(value, this.typeValue)) { this.typeValue = value; NotifyPropertyChanged("Type"); } } }
		[JsonProperty("headless")]
		public bool Headless { get { return this.headlessValue; } set { if (value != this.headlessValue) { this.headlessValue = value; NotifyPropertyChanged("Headless"); } } }
		[JsonProperty("constrained_baseline")]
		public bool ConstrainedBaseline { get { return this.constrainedBaselineValue; } set { if (value != this.constrainedBaselineValue) { this.constrainedBaselineValue = value; NotifyPropertyChanged("ConstrainedBaseline"); } } }

		#endregion Properties

		#region Methods

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public RealtimeV4StageClientDetails Clone()
		{
			// The copy starts with no PropertyChanged subscribers, and the ID it generated for
			// itself is replaced by this ID.
			return new RealtimeV4StageClientDetails()
			{
				ID = this.ID,
				Type = this.Type,
				Headless = this.Headless,
				ConstrainedBaseline = this.ConstrainedBaseline
			};
		}

		void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods
	}
}

/*
 * Carries a four-part product version and a location Uri, bound to JSON by Newtonsoft attributes,
 * and raises PropertyChanged whenever a setter actually changes a value. CompareTo orders
 * instances part by part, and ToString prints the same parts in dotted form.
 */
#region Imports

using Newtonsoft.Json;
using System;
using System.ComponentModel;

#endregion Imports

namespace Solrarel.Net.RestApi
{
    public class ProductVersionDetails : IComparable<ProductVersionDetails>, INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Fields

        int majorValue;
        int minorValue;
        int revisionValue;
        int buildValue;
        Uri locationValue;

        #endregion Fields

        #region Properties

        [JsonProperty("major")]
        public int Major { get { return this.majorValue; } set { if (value != this.majorValue) { this.majorValue = value; NotifyPropertyChanged("Major"); } } }
        [JsonProperty("minor")]
        public int Minor { get { return this.minorValue; } set { if (value != this.minorValue) { this.minorValue = value; NotifyPropertyChanged("Minor"); } } }
        /// <summary>
        /// The JSON key "build" fills Revision, while "build_number" below fills Build.
        /// </summary>
        [JsonProperty("build")]
        public int Revision { get { return this.revisionValue; } set { if (value != this.revisionValue) { this.revisionValue = value; NotifyPropertyChanged("Revision"); } } }
        [JsonProperty("build_number")]
        public int Build { get { return this.buildValue; } set { if (value != this.buildValue) { this.buildValue = value; NotifyPropertyChanged("Build"); } } }

        /// <summary>
        /// object.Equals lets null and non-null Uris be compared without throwing, so assigning
        /// null to a null Location raises no event.
        /// </summary>
        [JsonProperty("location")]
        public Uri Location { get { return this.locationValue; } set { if (!object.Equals(value, this.locationValue)) { this.locationValue = value; NotifyPropertyChanged("Location"); } } }

        #endregion Properties

        #region Methods

        public int CompareTo(ProductVersionDetails other)
        {
            if (this.Major != other.Major)
                return this.Major - other.Major;

            if (this.Minor != other.Minor)
                return this.Minor - other.Minor;

            if (this.Revision != other.Revision)
                return this.Revision - other.Revision;

            if (this.Build != other.Build)
                return this.Build - other.Build;

            return 0;
        }

        public override string ToString()
        {
            // Prints the parts in the same order CompareTo uses, so Major 1, Minor 2, Revision 3
            // and Build 4 print as 1.2.3.4.
            return string.Format("{0}.{1}.{2}.{3}", this.Major, this.Minor, this.Revision, this.Build);
        }

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods
    }
}

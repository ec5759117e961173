using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Solrarel.Configuration
{
    /// <summary>
    /// The whole object, including both profiles, is serialized as one JSON document.
    /// </summary>
    public class LucioConfigData: INotifyPropertyChanged
    {
        private PersistentState persistentValue;
        public PersistentState Persistent
        {
            get
            {
                return persistentValue;
            }
            set
            {
                // Notification fires on every assignment, even when the value is unchanged. It
                // covers replacing the whole object, not changes made inside it.
                persistentValue = value;
                NotifyPropertyChanged();
            }
        }

        private ConfigurationProfiles profilesValue;
        public ConfigurationProfiles Profiles
        {
            get
            {
                return profilesValue;
            }
            set
            {
                profilesValue = value;
                NotifyPropertyChanged();
            }
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static LucioConfigData FromJson(string json)
        {
            // Properties missing from the JSON stay null.
            return JsonConvert.DeserializeObject<LucioConfigData>(json);
        }



        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

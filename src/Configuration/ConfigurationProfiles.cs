using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Solrarel.Configuration
{
    /// <summary>
    /// The stored configuration profiles and the name of the one in use.
    /// </summary>
    public class ConfigurationProfiles
    {
        public List<ConfigurationProfile> AllProfiles { get; } = new List<ConfigurationProfile>();

        public string NameOfActive { get; set; }

        /// <summary>
        /// The profile named by NameOfActive; when no profile has that name, the first one, so the
        /// built-in Default still serves.
        /// </summary>
        [JsonIgnore]
        public ConfigurationProfile Active
        {
            get
            {
                return AllProfiles.FirstOrDefault(x => x.Name == NameOfActive) ?? AllProfiles.FirstOrDefault();
            }
        }
    }
}

/*
 * Marks whether a configuration value is a default or an override.
 */
namespace Solrarel.Configuration
{
    public enum ConfigurationValueSources
    {
        Default,
        Override
    }
}

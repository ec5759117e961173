/*
 * Badge names that a user's Badge string is compared against to choose which badge to show.
 */
namespace solrarel
{
    public static class BadgeConstants
    {
        public const string CASTER = "CASTER";
        public const string PARTNER1 = "PARTNER1";
        public const string PARTNER2 = "PARTNER2";
        public const string PARTNER3 = "PARTNER3";
        public const string VERIFIED = "VERIFIED";
    }
}

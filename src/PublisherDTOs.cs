/*
 * Data-contract types for serialized publisher and message data. Each DataMember maps a snake_case
 * key to a property.
 */
using System.Runtime.Serialization;
using Solrarel.UIDependencies;

namespace solrarel
{
    /// <summary>
    /// Publisher also implements IUIPublisher, so deserialized instances can be passed directly to
    /// UI code expecting that interface.
    /// </summary>
    [DataContract]
    public class Publisher : IUIPublisher
    {
        [DataMember(Name = "caid")]
        public string CAID { get; set; }
        [DataMember(Name = "badge")]
        public string Badge { get; set; }
        [DataMember(Name = "username")]
        public string Username { get; set; }
        [DataMember(Name = "is_verified")]
        public bool IsVerified { get; set; }
        [DataMember(Name = "is_caster")]
        public bool IsCaster { get; set; }
    }

    [DataContract]
    public class DigitalItem
    {
        [DataMember(Name = "count")]
        public int Count { get; set; }    
        [DataMember(Name = "credits_per_item")]
        public int CreditsPerItem { get; set; }
        /// <summary>
        /// Computed and not a DataMember, so it is not serialized. For example, Count 3 with
        /// CreditsPerItem 50 gives 150.
        /// </summary>
        public int TotalCredits => CreditsPerItem * Count;
        [DataMember(Name = "static_image_path")]
        public string ImagePath { get; set; }
    }

    [DataContract]
    public class MessageBody
    {
        [DataMember(Name = "text")]
        public string Text { get; set; }
        /// <summary>
        /// Nested object. It stays null when the key is absent from the serialized data.
        /// </summary>
        [DataMember(Name = "digital_item")]
        public DigitalItem DigitalItem { get; set; }
    }
}

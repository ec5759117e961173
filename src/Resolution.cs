namespace solrarel
{
    /// <summary>
    /// A frame size in pixels, as the broadcast library takes it.
    /// </summary>
    public struct Resolution
    {
        public uint Width { get; set; }
        public uint Height { get; set; }
    }
}

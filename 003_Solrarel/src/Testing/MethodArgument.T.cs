namespace Solrarel.Testing
{
    /// <summary>
    /// Stores the literal text "T" as the type, not the name of the type argument, so all typed
    /// arguments report the same type string.
    /// </summary>
    public class MethodArgument<T> : MethodArgument
    {
        public MethodArgument(string name, object value) : base(name, "T", value)
        {
        }
    }
}

namespace Solrarel.Testing
{
    /// <summary>
    /// Stores the name of the type argument as the type.
    /// </summary>
    public class MethodArgument<T> : MethodArgument
    {
        public MethodArgument(string name, object value) : base(name, typeof(T).Name, value)
        {
        }
    }
}

/*
 * Holds one argument's name, its type name as a string, and its value; all three are set only by
 * the constructor.
 */
namespace Solrarel.Testing
{
    public class MethodArgument
    {
        public string Name { get; private set; }

        public string Type { get; private set; }

        public object Value { get; private set; }

        public MethodArgument(string name, string type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }
    }
}

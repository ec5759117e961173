/*
 * ShouldCall returns true only to its first caller, even across threads.
 */
using System.Threading;

namespace solrarel
{
    public class Once
    {
        private const int Down = 0;
        private const int Up = 1;
        private int _state = Down;

        public bool ShouldCall => Interlocked.Exchange(ref _state, Up) == Down;
    }
}

/*
 * Event data describing one intercepted call. The arguments are copied into a new list, or kept
 * null when null is passed. CallerMemberName fills CallingMember with the name of the member that
 * constructs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Solrarel.Testing
{
    public class MethodCalledEventArgs : EventArgs
    {
        public string CallingMember { get; private set; }

        public List<MethodArgument> Arguments { get; private set; }

        public MethodCalledEventArgs(IEnumerable<MethodArgument> args, [CallerMemberName] string callingMember = "")
        {
            this.CallingMember = callingMember;
            this.Arguments = args == null ? null : args.ToList();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using solrarel;
using Solrarel.Diagnostics;
using Solrarel.Testing;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>
    /// StateMachine.ProcessEvent, the dispatch every sign-in and broadcast step goes through, with the
    /// sign-in machine's own states, events and options.
    /// </summary>
    public class StateMachineTests : IDisposable
    {
        private readonly List<string> _logged = new List<string>();

        public StateMachineTests()
        {
            var log = new TestLog();
            log.MethodCalled += (s, e) => _logged.Add((string)e.Arguments[1].Value);
            Log.Init(log);
        }

        public void Dispose()
        {
            Log.Close();
        }

        private static StateMachine<AuthenticationState, AuthenticationEvent, Dictionary<string, string>> NewMachine(AuthenticationState initial, bool raise = false)
        {
            return new StateMachine<AuthenticationState, AuthenticationEvent, Dictionary<string, string>>("Auth", initial, raise);
        }

        [Fact]
        public void TheStatesOwnTransitionWinsOverTheDefaultAndItsHandlerRunsBeforeTheStateChanges()
        {
            var options = new Dictionary<string, string> { { "__username__", "alice" } };
            var machine = NewMachine(AuthenticationState.NotAuthenticated);
            AuthenticationState seenInHandler = AuthenticationState.Uninitialized;
            Dictionary<string, string> seenOptions = null;
            machine.RegisterStateTransitionHandler(AuthenticationState.NotAuthenticated, AuthenticationEvent.Authenticate, (evt, o) =>
            {
                seenInHandler = machine.CurrentState;
                seenOptions = o;
                return AuthenticationState.Authenticating;
            });
            machine.RegisterDefaultStateTransition(AuthenticationEvent.Authenticate, AuthenticationState.TooManyRequests);

            machine.ProcessEvent(AuthenticationEvent.Authenticate, options);
            Assert.Equal(AuthenticationState.Authenticating, machine.CurrentState);
            Assert.Equal(AuthenticationState.NotAuthenticated, seenInHandler);
            Assert.Same(options, seenOptions);

            // Authenticating has no transition of its own for Authenticate: the default one applies.
            machine.ProcessEvent(AuthenticationEvent.Authenticate);
            Assert.Equal(AuthenticationState.TooManyRequests, machine.CurrentState);
        }

        [Fact]
        public void AnUnhandledEventKeepsTheStateAndIsLoggedOrThrown()
        {
            var quiet = NewMachine(AuthenticationState.Authenticating);
            quiet.ProcessEvent(AuthenticationEvent.TokenRefresh);
            Assert.Equal(AuthenticationState.Authenticating, quiet.CurrentState);
            Assert.Contains(_logged, m => m.Contains("TokenRefresh") && m.Contains("Authenticating"));

            var strict = NewMachine(AuthenticationState.Authenticating, raise: true);
            strict.RegisterStateTransition(AuthenticationState.Authenticated, AuthenticationEvent.TokenRefresh, AuthenticationState.RefreshingTokens);
            Assert.Throws<InvalidOperationException>(() => strict.ProcessEvent(AuthenticationEvent.TokenRefresh));
            Assert.Equal(AuthenticationState.Authenticating, strict.CurrentState);
        }

        [Fact]
        public void AnEventSentFromAnotherThreadDuringATransitionIsJudgedAgainstTheStateItReturns()
        {
            var machine = NewMachine(AuthenticationState.NotAuthenticated);
            Task result = null;
            machine.RegisterStateTransitionHandler(AuthenticationState.NotAuthenticated, AuthenticationEvent.Authenticate, (evt, o) =>
            {
                // The sign-in's answer comes back on another thread before this handler has returned.
                var sending = new ManualResetEventSlim();
                result = Task.Run(() => { sending.Set(); machine.ProcessEvent(AuthenticationEvent.OperationSucceded); });
                sending.Wait();
                Thread.Sleep(200);
                return AuthenticationState.Authenticating;
            });
            machine.RegisterStateTransition(AuthenticationState.Authenticating, AuthenticationEvent.OperationSucceded, AuthenticationState.Authenticated);

            machine.ProcessEvent(AuthenticationEvent.Authenticate);
            result.Wait();

            Assert.Equal(AuthenticationState.Authenticated, machine.CurrentState);
        }

        [Fact]
        public void AnOwnersLockGivenToTheMachineIsNeverTakenInTheOtherOrder()
        {
            // As BroadcastManager: its handlers take _stateLock, and it sends events while holding it.
            var ownerLock = new object();
            var machine = new StateMachine<AuthenticationState, AuthenticationEvent, Dictionary<string, string>>("Auth", AuthenticationState.NotAuthenticated, false, ownerLock);
            var handlerRunning = new ManualResetEventSlim();
            machine.RegisterStateTransitionHandler(AuthenticationState.NotAuthenticated, AuthenticationEvent.Authenticate, (evt, o) =>
            {
                handlerRunning.Set();
                Thread.Sleep(200);
                lock (ownerLock)
                {
                    return AuthenticationState.Authenticating;
                }
            });
            machine.RegisterStateTransition(AuthenticationState.Authenticating, AuthenticationEvent.OperationSucceded, AuthenticationState.Authenticated);

            Task first = Task.Run(() => machine.ProcessEvent(AuthenticationEvent.Authenticate));
            handlerRunning.Wait();
            Task second = Task.Run(() => { lock (ownerLock) { machine.ProcessEvent(AuthenticationEvent.OperationSucceded); } });

            Assert.True(Task.WaitAll(new[] { first, second }, 5000));
            Assert.Equal(AuthenticationState.Authenticated, machine.CurrentState);
        }

        [Fact]
        public void EnteringAStateNotifiesItsHandlersThenStateDidTransitionThenTheCompletion()
        {
            var options = new Dictionary<string, string>();
            var machine = NewMachine(AuthenticationState.Authenticating);
            var calls = new List<string>();
            machine.RegisterDefaultStateTransition(AuthenticationEvent.OperationSucceded, AuthenticationState.Authenticated);
            machine.RegisterDefaultStateTransition(AuthenticationEvent.SignOut, AuthenticationState.NotAuthenticated);
            machine.RegisterNotificationHandlerForState(AuthenticationState.Authenticated, (from, to) => calls.Add($"entered {from}->{to}"));
            machine.RegisterNotificationHandlerForState(AuthenticationState.Authenticating, (from, to) => calls.Add($"Authenticating handler {from}->{to}"));
            machine.StateDidTransition += (from, to, evt) => calls.Add($"did {from}->{to} on {evt}");

            machine.ProcessEvent(AuthenticationEvent.OperationSucceded, options, (from, to, evt, o) =>
            {
                calls.Add($"completion {from}->{to} on {evt}");
                Assert.Same(options, o);
            });
            // A transition back into the same state notifies again (a later token refresh lands there too).
            machine.ProcessEvent(AuthenticationEvent.OperationSucceded);
            machine.ProcessEvent(AuthenticationEvent.SignOut);

            Assert.Equal(new[]
            {
                "entered Authenticating->Authenticated",
                "did Authenticating->Authenticated on OperationSucceded",
                "completion Authenticating->Authenticated on OperationSucceded",
                "entered Authenticated->Authenticated",
                "did Authenticated->Authenticated on OperationSucceded",
                "did Authenticated->NotAuthenticated on SignOut",
            }, calls);
        }
    }
}

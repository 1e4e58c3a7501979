using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using cyteria.bellevo.framework;
using strange.extensions.signal.impl;
using Utils;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void TheSceneBootsTheContextAndLaunchesTheGame()
        {
            Boot.Start();

            GlobalContext context = GlobalContext.Get();
            Assert.NotNull(context);
            Assert.IsType<ClientBootLauncher>(context.GetInstance<IBootLauncher>());
            // The launcher's first step hooks the touch listener into the life cycle.
            Assert.True(context.GetInstance<ILifeCycle>().isListenerEnabled(Singleton<TouchEventsListener>.Instance));
        }
    }

    public class StateMachineTests
    {
        private readonly List<string> _log = new List<string>();

        private State AddState(StateMachine machine, string name)
        {
            return machine.AddState(() => _log.Add(name + "+"), () => _log.Add(name + "-")).SetName(name);
        }

        [Fact]
        public void OneDispatchMovesOneStepByTheFirstTransitionAdded()
        {
            StateMachine machine = new StateMachine();
            Signal next = new Signal();
            State a = AddState(machine, "A");
            State b = AddState(machine, "B");
            State c = AddState(machine, "C");
            machine.AddTransition(a, b, next);
            // A has two transitions on the same signal; the assertions below expect only the first
            // one added to be taken.
            machine.AddTransition(a, c, next);
            machine.AddTransition(b, c, next);
            machine.InitilalState = a;
            machine.Start();

            // Entering B must not go on through B→C in the same dispatch: one dispatch moves one
            // step.
            next.Dispatch();
            Assert.Same(b, machine.CurrentState);
            next.Dispatch();
            Assert.Same(c, machine.CurrentState);
            // The old state's exit always runs before the new state's entry.
            Assert.Equal(new[] { "A+", "A-", "B+", "B-", "C+" }, _log);
        }

        [Fact]
        public void ConditionsGateTransitionsAndTheWayBackGoesToThePreviousState()
        {
            StateMachine machine = new StateMachine();
            Signal<int> done = new Signal<int>();
            Signal fail = new Signal();
            Signal restore = new Signal();
            bool allowed = false;
            State first = AddState(machine, "first");
            State second = AddState(machine, "second");
            State error = AddState(machine, "error");
            // The condition is read on each dispatch, so flipping allowed later opens the same
            // transition.
            machine.AddTransition(first, second, done).AddCondition(() => allowed);
            machine.AddTransition(first, error, fail);
            machine.AddTransition(second, error, fail);
            machine.AddTransition(error, first, restore);
            machine.AddTransition(error, second, restore);
            machine.InitilalState = first;
            machine.Start();

            done.Dispatch(1);
            Assert.Same(first, machine.CurrentState);
            allowed = true;
            done.Dispatch(2);
            Assert.Same(second, machine.CurrentState);

            fail.Dispatch();
            // error has restore transitions to both first and second; the way back must pick the
            // state it came from, not the first one added.
            restore.Dispatch();
            Assert.Same(second, machine.CurrentState);
        }

        [Fact]
        public void StopRunsTheExitIgnoresSignalsAndStartBeginsAgain()
        {
            StateMachine machine = new StateMachine();
            Signal next = new Signal();
            Signal ping = new Signal();
            int pings = 0;
            State a = AddState(machine, "A");
            State b = AddState(machine, "B");
            machine.AddTransition(a, b, next);
            b.AddAction(ping, () => pings++);
            machine.InitilalState = a;

            machine.Start();
            next.Dispatch();
            ping.Dispatch();
            machine.Stop();
            // Stop must run B's exit ("B-"), and afterwards neither transitions nor B's actions
            // may react.
            Assert.False(machine.IsRunning);
            next.Dispatch();
            ping.Dispatch();
            Assert.Equal(1, pings);
            Assert.Equal(new[] { "A+", "A-", "B+", "B-" }, _log);

            machine.Start();
            // A new Start begins at the initial state, not at the state where the machine stopped.
            Assert.Same(a, machine.CurrentState);
            next.Dispatch();
            Assert.Same(b, machine.CurrentState);
        }
    }

    public class SignalDispatcherTests
    {
        [Fact]
        public void ASignalPostedFromAnotherThreadIsDispatchedOnTheNextFrame()
        {
            Boot.Start();
            // Restarting the dispatcher gives this test a freshly initialized one.
            Singleton<SignalDispatcher>.Instance.Shutdown();
            Singleton<SignalDispatcher>.Instance.Initialize();
            Signal<int> signal = new Signal<int>();
            List<int> received = new List<int>();
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            int dispatchThread = -1;
            signal.AddListener(value =>
            {
                received.Add(value);
                dispatchThread = Thread.CurrentThread.ManagedThreadId;
            });

            Task.Run(() =>
            {
                signal.Post(7);
                signal.PostOnce(8);
                // The second PostOnce with the same value must not queue a second 8.
                signal.PostOnce(8);
            }).Wait();
            Assert.Empty(received);

            Boot.Frames(1);
            Assert.Equal(new[] { 7, 8 }, received);
            Assert.Equal(mainThread, dispatchThread);
        }
    }

    public class SingletonTests
    {
        public class Probe : Singleton<Probe>
        {
            [Inject]
            public ILifeCycle LifeCycle { get; set; }

            public bool Constructed { get; private set; }

            [PostConstruct]
            public void OnConstructed()
            {
                Constructed = LifeCycle != null;
            }
        }

        [Fact]
        public void ASingletonIsInjectedThroughTheContextOnFirstUse()
        {
            Boot.Start();
            // Shutting the probe down makes the next Instance a first use, so the injection can be
            // observed.
            Probe.Instance.Shutdown();

            Probe probe = Probe.Instance;

            Assert.Same(GlobalContext.Get().GetInstance<ILifeCycle>(), probe.LifeCycle);
            Assert.True(probe.Constructed);
            Assert.Same(probe, Probe.Instance);
        }
    }
}

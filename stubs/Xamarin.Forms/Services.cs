// Stand-in for Xamarin.Forms: Device, DependencyService, Command and the single UI thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Device
    {
        /// <summary>
        /// When UiThread has not been installed, the action runs at once on the calling thread;
        /// Xamarin.Forms always queues it to the platform main thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => UiThread.Post(action);

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer t = null;
            t = new Timer(_ => UiThread.Post(() =>
            {
                if (callback()) t.Change(interval, Timeout.InfiniteTimeSpan); else t.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);
        /// <summary>
        /// Sizes here are fixed numbers chosen by size alone, and targetElementType and useOldSizes
        /// are ignored; Xamarin.Forms asks the running platform, so its values differ by platform
        /// and element.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
            NamedSize.Header => 14, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14
        };
    }

    /// <summary>
    /// Xamarin.Forms also defines NewInstance; this stub has only GlobalInstance.
    /// </summary>
    public enum DependencyFetchTarget { GlobalInstance }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        internal Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object Gate = new object();
        static readonly List<Type> Types = new List<Type>();
        static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();
        static bool _scanned;

        static readonly Dictionary<Type, Type> Map = new Dictionary<Type, Type>();
        public static void Register<T, TImpl>() where T : class where TImpl : class, T { lock (Gate) { Map[typeof(T)] = typeof(TImpl); Instances.Remove(typeof(T)); } }
        static void Register(Type t) { lock (Gate) if (!Types.Contains(t)) Types.Add(t); }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (Gate)
            {
                Scan();
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && Instances.TryGetValue(typeof(T), out var o)) return (T)o;
                var impl = Map.TryGetValue(typeof(T), out var mapped) ? mapped : Types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (impl == null) return null;
                if (fetchTarget == DependencyFetchTarget.GlobalInstance)
                {
                    var existing = Instances.Values.FirstOrDefault(v => v.GetType() == impl);
                    if (existing == null) existing = Activator.CreateInstance(impl, true);
                    Instances[typeof(T)] = existing;
                    return (T)existing;
                }
                return (T)Activator.CreateInstance(impl, true);
            }
        }

        static void Scan()
        {
            if (_scanned) return;
            _scanned = true;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                IEnumerable<DependencyAttribute> attrs;
                try { attrs = a.GetCustomAttributes<DependencyAttribute>().ToList(); } catch { continue; }
                foreach (var d in attrs) Register(d.Implementor);
            }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> _execute;
        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        /// <summary>
        /// CanExecute always returns true and CanExecuteChanged is never raised; the Xamarin.Forms
        /// Command also accepts a canExecute delegate and raises the event from ChangeCanExecute.
        /// </summary>
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute(parameter);
        public event EventHandler CanExecuteChanged;
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => { if (IsValid(o)) execute((T)o); }) { }
        static bool IsValid(object o) => o == null ? !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null : o is T;
    }
}

namespace Xamarin.Forms.Internals
{
    public sealed class UiSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => UiThread.Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (UiThread.IsUiThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception err = null;
            UiThread.Enqueue(() => { try { d(state); } catch (Exception e) { err = e; } finally { done.Set(); } });
            done.Wait();
            if (err != null) throw err;
        }
        public override void OperationStarted() => UiThread.ChangeOperations(1);
        public override void OperationCompleted() => UiThread.ChangeOperations(-1);
        public override SynchronizationContext CreateCopy() => this;
    }

    public static class UiThread
    {
        static readonly object Gate = new object();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static readonly UiSynchronizationContext Context = new UiSynchronizationContext();
        static Thread _thread;
        static int _operations, _userWaits;

        public static void Install()
        {
            _thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        public static bool IsInstalled => _thread != null;
        public static bool IsUiThread => _thread == Thread.CurrentThread;

        public static void Post(Action action)
        {
            if (_thread == null) { action(); return; }
            Enqueue(action);
        }

        internal static void Enqueue(Action action)
        {
            lock (Gate) { Queue.Enqueue(action); Monitor.PulseAll(Gate); }
        }

        internal static void ChangeOperations(int delta)
        {
            lock (Gate) { _operations += delta; Monitor.PulseAll(Gate); }
        }

        public static void BeginUserWait() { lock (Gate) { _userWaits++; Monitor.PulseAll(Gate); } }
        public static void EndUserWait() { lock (Gate) { _userWaits = Math.Max(0, _userWaits - 1); Monitor.PulseAll(Gate); } }

        public static void RunUntilIdle(int timeoutMs = 60000)
        {
            if (SynchronizationContext.Current != Context) SynchronizationContext.SetSynchronizationContext(Context);
            var sw = Stopwatch.StartNew();
            while (true)
            {
                Action next;
                lock (Gate)
                {
                    while (Queue.Count == 0)
                    {
                        if (_operations <= _userWaits) return;
                        var left = timeoutMs - (int)sw.ElapsedMilliseconds;
                        if (left <= 0) return;
                        Monitor.Wait(Gate, Math.Min(left, 100));
                    }
                    next = Queue.Dequeue();
                }
                next();
            }
        }
    }
}

// Stand-in for Xamarin.AndroidX.Work, Xamarin.AndroidX.Concurrent.Futures and Guava's ListenableFuture as the app
// uses them: WorkManager runs an enqueued worker's StartWork on a background thread and, while it answers Retry (or
// gives no result within the 10-minute execution limit, when it is stopped), runs it again after a back-off
// (MELNOBEX_WORK_BACKOFF_MS, default 10000 ms, doubled each time) for as long as the app runs. Unique work of a name
// still unfinished is kept and a new request of that name dropped.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.Concurrent.Futures;

namespace Google.Common.Util.Concurrent
{
    public interface IListenableFuture
    {
    }
}

namespace AndroidX.Concurrent.Futures
{
    public static class CallbackToFutureAdapter
    {
        public interface IResolver
        {
            Java.Lang.Object AttachCompleter(Completer p0);
        }

        public sealed class Completer : Java.Lang.Object, Google.Common.Util.Concurrent.IListenableFuture
        {
            internal readonly TaskCompletionSource<Java.Lang.Object> Result =
                new TaskCompletionSource<Java.Lang.Object>(TaskCreationOptions.RunContinuationsAsynchronously);

            public bool Set(Java.Lang.Object p0) => Result.TrySetResult(p0);
        }

        public static Google.Common.Util.Concurrent.IListenableFuture GetFuture(IResolver callback)
        {
            var completer = new Completer();
            callback.AttachCompleter(completer);
            return completer;
        }
    }
}

namespace AndroidX.Work
{
    public class WorkerParameters : Java.Lang.Object
    {
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context appContext, WorkerParameters workerParams)
        {
        }

        public abstract Google.Common.Util.Concurrent.IListenableFuture StartWork();

        public class Result : Java.Lang.Object
        {
            readonly string name;

            Result(string name) { this.name = name; }

            public static Result InvokeRetry() => new Result("Retry");

            public static Result InvokeSuccess() => new Result("Success");

            public override string ToString() => name;
        }
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal Type Worker;
    }

    public sealed class OneTimeWorkRequest : WorkRequest
    {
        public sealed class Builder : Java.Lang.Object
        {
            Type worker;

            public static Builder From<TWorker>() where TWorker : ListenableWorker => new Builder { worker = typeof(TWorker) };

            public OneTimeWorkRequest Build() => new OneTimeWorkRequest { Worker = worker };
        }
    }

    public enum ExistingWorkPolicy { Keep }

    public class WorkManager : Java.Lang.Object
    {
        static readonly TimeSpan ExecutionLimit = TimeSpan.FromMinutes(10);
        static readonly Dictionary<string, Task> unique = new Dictionary<string, Task>();
        static int generation;

        readonly Context context;

        WorkManager(Context context) { this.context = context; }

        /// <summary>
        /// Each call gives a new object, unlike WorkManager's single instance, but all of them
        /// share the static work table.
        /// </summary>
        public static WorkManager GetInstance(Context context) => new WorkManager(context);

        public void EnqueueUniqueWork(string uniqueWorkName, ExistingWorkPolicy existingWorkPolicy, OneTimeWorkRequest work)
        {
            int started = generation;
            lock (unique)
                if (!unique.TryGetValue(uniqueWorkName, out var running) || running.IsCompleted)
                    unique[uniqueWorkName] = Task.Run(() => Run(work.Worker, started));
        }

        async Task Run(Type workerType, int started)
        {
            var backoff = int.TryParse(System.Environment.GetEnvironmentVariable("MELNOBEX_WORK_BACKOFF_MS"), out var ms) ? ms : 10000;
            while (started == generation)
            {
                var worker = (ListenableWorker)Activator.CreateInstance(workerType, context, new WorkerParameters());
                var future = (CallbackToFutureAdapter.Completer)worker.StartWork();
                // A worker that runs past the limit is not stopped here and may still be running
                // when the next one starts, whereas WorkManager would call its OnStopped first.
                if (await Task.WhenAny(future.Result.Task, Task.Delay(ExecutionLimit)) == future.Result.Task && future.Result.Task.Result?.ToString() != "Retry") return;
                await Task.Delay(backoff);
                // The delay can grow to int.MaxValue milliseconds, about 24.8 days, while
                // WorkManager caps its back-off at five hours.
                backoff = (int)Math.Min(int.MaxValue, 2L * backoff);
            }
        }

        internal static void Reset()
        {
            generation++;
            lock (unique) unique.Clear();
        }
    }
}

/*
 * WorkManager job that reports the device location in the background. StartWork wraps this worker
 * in a CallbackToFutureAdapter future, which calls AttachCompleter. That method runs the report on
 * a thread-pool task and resolves the future with success when it finishes, or with retry when it
 * throws, so WorkManager reschedules the work.
 */
using System;
using Android.Content;
using Android.Util;
using AndroidX.Concurrent.Futures;
using AndroidX.Work;
using MelnoBex.Droid.Constants;
using MelnoBex.Services.Common;
using Google.Common.Util.Concurrent;
using Xamarin.Forms;

namespace MelnoBex.Droid.Services
{
    public class ReporteUbicacionWorker : ListenableWorker, CallbackToFutureAdapter.IResolver
    {
        public ReporteUbicacionWorker(Context appContext, WorkerParameters workerParams) : base(appContext, workerParams)
        {
        }

        public Java.Lang.Object AttachCompleter(CallbackToFutureAdapter.Completer completer)
        {
            // The task is not awaited; the future completes later through the completer.
            _ = System.Threading.Tasks.Task.Run( async () =>
             {
                 try
                 {
                     var geolocationService = Xamarin.Forms.DependencyService.Get<IGeolocationService>();
                     await geolocationService.ReportarUbicacionAutomaticaAsync();

                     Android.Util.Log.Debug(nameof(AndroidLogMessage.Reporte), string.Format("Se envio reporte {0}", DateTime.Now));
                     return completer.Set(Result.InvokeSuccess());
                 }
                 catch (Exception ex)
                 {
                     Android.Util.Log.Debug(nameof(AndroidLogMessage.Reporte), string.Format("No se envio reporte {0}: {1}", DateTime.Now, ex.Message));
                 }
                 return completer.Set(Result.InvokeRetry());
             });
            // The returned string only labels the future for debugging.
            return nameof(ReporteUbicacionWorker);
        }
        public override Google.Common.Util.Concurrent.IListenableFuture StartWork()
        {
            return CallbackToFutureAdapter.GetFuture(this);
        }
    }
}

/*
 * Bound and started Android service that downloads files into the MvvmCross file store and uploads
 * stored files by HTTP PUT, each call returning true only on a success status. A client binds
 * through DroidTransferServiceConnection, which on connect stores the DroidTransferServiceBinder
 * on the HipaaApplication and sets IsBound. The binder hands back the service instance so callers
 * can await DownloadFile or UploadFile. Every transfer uses a fresh HttpClient from the shared
 * factory and disposes it afterwards, and any exception is logged and turned into a false result.
 */
using System;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Chat.Core.Helpers;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.CrossCore;
using com.fentalor.taltazo.android.v3;

namespace Chat.Droid
{
    #region service

    [IntentFilter(new String[] { "com.fentalor.taltazo.android.v3.DroidTransferService" })]
    [Service]
    public class DroidTransferService : Service
    {
        #region fields

        private Android.OS.Binder _binder;

        #endregion

        #region overrides

        public override IBinder OnBind(Intent intent)
        {
            // A new binder wrapping this service is created on every bind; it is also kept in
            // _binder.
            _binder = new DroidTransferServiceBinder(this);
            return _binder;
        }

        [Obsolete("deprecated")]
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            base.OnStartCommand(intent, flags, startId);
            Mvx.TaggedTrace("[DTS]", "STARTED");
            // Sticky asks Android to recreate the service after it is killed, without redelivering
            // the intent.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Mvx.TaggedTrace("[DTS]", "ENDED");
        }

        #endregion

        #region methods

        public async System.Threading.Tasks.Task<bool> DownloadFile(string destFilePath, string url, int threadId)
        {
            bool downloadSucceeded = false;
            try
            {
                Mvx.TaggedTrace("[DTS]", "Download request started for thread {0}.", threadId);
                byte[] data;

                using (HttpClient httpClient = Core.Services.HttpClientFactory.Instance.GetHttpClient())
                {
                    var response = await httpClient.GetAsync(new Uri(url));
                    // Only a success status writes the file; the whole body is buffered in memory
                    // before WriteFile, and a failure status leaves the result false.
                    if (response.IsSuccessStatusCode)
                    {
                        data = await response.Content.ReadAsByteArrayAsync();
                        var fileStore = Mvx.Resolve<IMvxFileStore>();
                        fileStore.WriteFile(destFilePath, data);
                        downloadSucceeded = true;
                    }
                    else
                    {
                        Mvx.TaggedTrace("[DTS]", "Download FAILED for thread {0}.", threadId);
                    }
                }

            }
            catch (Exception ex)
            {
                // Logs the inner exception when there is one, otherwise the exception itself; the
                // method then returns false.
                Mvx.TaggedTrace("[DTS].{0}".FormatEx(threadId), "downloading on BG key {0}, server FAILED with '{1}'", destFilePath, ex.InnerException ?? ex);
            }
            return downloadSucceeded;
        }

        public async System.Threading.Tasks.Task<bool> UploadFile(string filePath, string url, int threadId)
        {
            bool uploadSucceeded = false;

            try
            {
                Mvx.TaggedTrace("[DTS]", "Upload request started for thread {0}.", threadId);

                byte[] data;
                // If the file cannot be read, no request is made and the method returns false
                // without logging a failure.
                if (Mvx.Resolve<IMvxFileStore>().TryReadBinaryFile(filePath, out data))
                {
                    using (HttpContent content = new ByteArrayContent(data))
                    {
                        using (HttpClient httpClient = Core.Services.HttpClientFactory.Instance.GetHttpClient())
                        {
                            // Uploads are capped at one minute; a timeout surfaces as an exception
                            // and is handled by the catch below.
                            httpClient.Timeout = TimeSpan.FromMinutes(1);
                            var response = await httpClient.PutAsync(new Uri(url), content);
                            if (response.IsSuccessStatusCode)
                            {
                                uploadSucceeded = true;
                            }
                            else
                            {
                                Mvx.TaggedTrace("[DTS].{0}".FormatEx(threadId), "uploading on FG key {0}, S3 FAILED with {1}", filePath,
                                    response.StatusCode);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                //log all inner exceptions
                 Mvx.TaggedTrace("[DTS]", "failed to upload {1}, aborting....({0})", ex, url);
                // Members of an AggregateException are logged one by one after the outer
                // exception.
                var aggExc = ex as AggregateException;
                if (aggExc != null)
                {
                    foreach (var innerEx in aggExc.InnerExceptions)
                    {
                        Mvx.TaggedTrace("[DTS]", "failed to upload {1}, aborting....inner: ({0})", innerEx, url);
                    }
                }
            }
            return uploadSucceeded;
        }
        #endregion
    }

    #endregion

    #region service binder

    public class DroidTransferServiceBinder : Binder
    {
        DroidTransferService _service;

        public DroidTransferServiceBinder(DroidTransferService service)
        {
            _service = service;
        }

        /// <summary>
        /// Returns the service instance given at construction, letting a bound client in the same
        /// process call it directly.
        /// </summary>
        public DroidTransferService GetTransferService()
        {
            return _service;
        }
    }
    #endregion

    #region service connection

    class DroidTransferServiceConnection : Java.Lang.Object, IServiceConnection
    {
        #region fields			

        HipaaApplication _app;

        #endregion

        public DroidTransferServiceConnection(HipaaApplication app)
        {
            _app = app;
        }
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            var serviceBinder = service as DroidTransferServiceBinder;
            // A binder of another type is ignored, leaving the application's Binder and IsBound
            // unchanged.
            if (serviceBinder != null)
            {
                _app.Binder = serviceBinder;
                _app.IsBound = true;
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // Only the flag is cleared; the stored Binder reference stays on the application.
            _app.IsBound = false;
        }
    }
    #endregion
}

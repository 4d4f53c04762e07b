// Stand-in for the Windows Runtime parts that the project calls. Calls complete at once.
using System;
using System.Collections.Generic;
using System.IO;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
    public delegate void AsyncOperationCompletedHandler<T>(IAsyncOperation<T> asyncInfo, AsyncStatus asyncStatus);
    public enum AsyncStatus { Completed = 1 }

    public interface IAsyncOperation<T>
    {
        AsyncOperationCompletedHandler<T> Completed { get; set; }
        T GetResults();
    }

    public class CompletedOperation<T> : IAsyncOperation<T>
    {
        public T Result;
        public AsyncOperationCompletedHandler<T> Completed { get { return null; } set { value?.Invoke(this, AsyncStatus.Completed); } }
        public T GetResults() { return Result; }
    }
}

namespace Windows.Foundation.Collections
{
    public class ValueSet : Dictionary<string, object> { }
}

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus { Success, AppServiceUnavailable }
    public enum AppServiceResponseStatus { Success }
    public class AppServiceRequestReceivedEventArgs { public AppServiceRequest Request; }
    public class AppServiceResponse { public ValueSet Message; }

    public class AppServiceConnection : IDisposable
    {
        private AppServiceConnection peer;
        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;
        public event TypedEventHandler<AppServiceConnection, object> ServiceClosed;

        // As Windows joins the two ends.
        public static void Join(AppServiceConnection a, AppServiceConnection b) { a.peer = b; b.peer = a; }

        /// <summary>
        /// Unlike Windows, which delivers the request asynchronously, this stub runs the peer's
        /// handlers on the calling thread and returns only a response set while they run. With no
        /// peer the message goes nowhere and the returned message is null.
        /// </summary>
        public IAsyncOperation<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            var p = peer;
            var request = new AppServiceRequest { Message = message };
            p?.RequestReceived?.Invoke(p, new AppServiceRequestReceivedEventArgs { Request = request });
            return new CompletedOperation<AppServiceResponse> { Result = new AppServiceResponse { Message = request.Response } };
        }

        public void Dispose()
        {
            var p = peer;
            if (p == null) return;
            peer = p.peer = null;
            p.ServiceClosed?.Invoke(p, null);
        }
    }

    public class AppServiceRequest
    {
        public ValueSet Message, Response;
        public IAsyncOperation<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
        {
            Response = message;
            return new CompletedOperation<AppServiceResponseStatus>();
        }
    }
}

namespace Windows.Storage
{
    public class StorageFolder { public string Path; }

    public class ApplicationData
    {
        public static readonly ApplicationData Current = new ApplicationData();
        /// <summary>
        /// Unlike Windows, whose local folder belongs to the app package, this stub creates and
        /// uses a MIRIVO folder under the user's local application data.
        /// </summary>
        public readonly StorageFolder LocalFolder = new StorageFolder
        {
            Path = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MIRIVO")).FullName
        };
        public event TypedEventHandler<ApplicationData, object> DataChanged;
        public void SignalDataChanged() { DataChanged?.Invoke(this, null); }
    }
}

namespace Windows.ApplicationModel.Resources
{
    public class ResourceLoader
    {
        public string GetStringForUri(Uri uri)
        {
            var parts = uri.AbsolutePath.Split('/'); // ms-appx:///X/Resources/Name: X/Resources.resw beside the program
            var resw = new System.Xml.XmlDocument();
            resw.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, parts[1], "Resources.resw"));
            return resw.SelectSingleNode("/root/data[@name='" + parts[3] + "']/value").InnerText;
        }
    }
}

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument : System.Xml.XmlDocument { }
}

namespace Windows.UI.Notifications
{
    public class ToastNotification
    {
        public readonly Data.Xml.Dom.XmlDocument Content;
        public DateTimeOffset? ExpirationTime;
        public string Group;
        public ToastNotification(Data.Xml.Dom.XmlDocument content) { Content = content; }
    }

    public class ToastNotifier
    {
        /// <summary>
        /// This stub only writes the toast's group, expiry and XML to the console; Windows would
        /// display it.
        /// </summary>
        public void Show(ToastNotification toast)
        {
            Console.WriteLine("Toast (group {0}, expires {1}): {2}", toast.Group, toast.ExpirationTime, toast.Content.OuterXml);
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier() { return new ToastNotifier(); }
    }
}

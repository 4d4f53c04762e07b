/*
 * Base for entry classes: it takes the BackgroundAppServiceConnection passed in as an object,
 * keeps its connection and its two keys, and wraps the connection's events. PowerStatusChanged
 * pushes an encrypted notice to the front end only while _connectionStatus is Success. The close
 * wrapper reports every close as AppServiceUnavailable, and a handler can store that value in
 * _connectionStatus to stop the notices.
 */
using System;
using MIRIVO.Bg.CommonLib;
using Windows.ApplicationModel.AppService;
using Windows.Foundation;

namespace MIRIVO.Bg.BackgroundBasic
{
    public interface IBackgroundAppService
    {
        void ReceivedRequestHandler(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args);
        void ConnectionCloseHandler(AppServiceConnectionStatus status);
    }

    public class BackgroundAppServiceConnection
    {
        public AppServiceConnection Connection;
        public string PublicKey, PrivateKey;

        public void AddRequestHandler(TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> handler)
        {
            Connection.RequestReceived += handler;
        }

        public void AddCloseConnectionHandler(Action<AppServiceConnectionStatus> handler)
        {
            Connection.ServiceClosed += (sender, args) => handler(AppServiceConnectionStatus.AppServiceUnavailable);
        }
    }

    public class BaseEntry
    {
        protected readonly BackgroundAppServiceConnection _connection;
        protected readonly string _publicKey;
        protected readonly string _privateKey;
        protected AppServiceConnectionStatus _connectionStatus = AppServiceConnectionStatus.Success;

        public BaseEntry(object initObj)
        {
            // Any other initObj type throws InvalidCastException. The keys are read once here, so
            // later changes to the object's key fields are not seen.
            _connection = (BackgroundAppServiceConnection)initObj;
            _publicKey = _connection.PublicKey;
            _privateKey = _connection.PrivateKey;
        }

        protected void PowerStatusChanged()
        {
            if (_connectionStatus == AppServiceConnectionStatus.Success)
                _ = _connection.Connection.SendMessageAsync(CryptographyHelper.EncryptCommand("BackgroundBasic.PowerStatusChanged", "", _publicKey));
        }
    }
}

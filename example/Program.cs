// The host's start; each input line is a front-end request or DataChanged.
using System;
using System.Security.Cryptography;
using System.Threading;
using MIRIVO.Bg.BackgroundBasic;
using MIRIVO.Bg.BackgroundSysHost;
using MIRIVO.Bg.CommonLib;
using MIRIVO.Bg.CommonLib.BackgroundSysPipe;
using MIRIVO.Cross.Sys;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Windows.Storage;

namespace MIRIVO.Example
{
    public static class Program
    {
        /// <summary>
        /// Each provider makes a fresh random key pair. The front end encrypts with the public half
        /// of EntryKeys and decrypts with the private half of FrontEndKeys, and Join gives the
        /// entry the opposite halves.
        /// </summary>
        public static readonly RSA FrontEndKeys = new RSACryptoServiceProvider(), EntryKeys = new RSACryptoServiceProvider();

        public static void Main()
        {
            SysServiceStandIn.Start();
            var frontEnd = new AppServiceConnection();
            Join(frontEnd, new AppServiceConnection());
            // SendToServer drops commands while the pipe is unconnected, so input waits up to ten
            // seconds for the connection; on timeout it goes on anyway.
            var connected = new ManualResetEventSlim();
            SysPipeClientBackgroundApp.OnConnected += (sender, args) => connected.Set();
            SysPipeClientBackgroundApp.Start();
            connected.Wait(10000);
            string line;
            while ((line = Console.ReadLine()) != null)
                Send(frontEnd, line);
            frontEnd.Dispose();
        }

        public static void Join(AppServiceConnection frontEnd, AppServiceConnection background)
        {
            AppServiceConnection.Join(frontEnd, background);
            // Messages the entry sends on its own, rather than replies, arrive here.
            frontEnd.RequestReceived += (sender, args) => Print(args.Request.Message);
            new Entry(new BackgroundAppServiceConnection { Connection = background, PublicKey = FrontEndKeys.ToXmlString(false), PrivateKey = EntryKeys.ToXmlString(true) });
        }

        public static void Send(AppServiceConnection frontEnd, string line)
        {
            // Splits at the first space only: "BackgroundSysHost.SetELPRequest true" gives the
            // command and "true", and a line without a space sends empty content.
            var parts = line.Split(new[] { ' ' }, 2);
            // DataChanged is raised locally instead of being sent. For any other command, the
            // reply is the response set while the entry's handler ran, or null if none was set,
            // which Print skips.
            if (parts[0] == "DataChanged")
                ApplicationData.Current.SignalDataChanged();
            else
                Print(frontEnd.SendMessageAsync(CryptographyHelper.EncryptCommand(parts[0], parts.Length > 1 ? parts[1] : "", EntryKeys.ToXmlString(false))).GetResults().Message);
        }

        private static void Print(ValueSet message)
        {
            if (message == null) return;
            var command = CryptographyHelper.DecryptCommand(message, FrontEndKeys.ToXmlString(true));
            Console.WriteLine("Front end received {0} '{1}'", command.Key, command.Value);
        }
    }
}

/*
 * Keeps a named-pipe client to the MIRIVO.Sys server on a background thread, reconnecting after
 * each drop, and raises each line it reads as a CommandEventArgs through OnCommandReceived.
 * SendToServer writes through the writer field, which is null before a connection and after a
 * drop; sends made then only log. OnConnected fires after every connect.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using MIRIVO.Cross.Logging;
using MIRIVO.Cross.Sys;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIRIVO.Bg.CommonLib.BackgroundSysPipe
{
    // The pipe carries one JSON CommandEventArgs a line each way.
    public static class SysPipeClientBackgroundApp
    {
        public const string PipeName = "MIRIVO.Sys";
        private static StreamWriter writer;
        public static event EventHandler OnConnected;
        public static event EventHandler<CommandEventArgs> OnCommandReceived;

        public static void Start()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        private static void Run()
        {
            while (true)
            {
                try
                {
                    using (var pipe = new NamedPipeClientStream(PipeName))
                    {
                        pipe.Connect();
                        var reader = new StreamReader(pipe);
                        writer = new StreamWriter(pipe) { AutoFlush = true };
                        OnConnected?.Invoke(null, EventArgs.Empty);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            var e = JsonConvert.DeserializeObject<CommandEventArgs>(line);
                            // Only bool content is turned back into its declared type; other
                            // content stays as Json.NET read it into the object field.
                            if (e.ContentType == typeof(bool))
                                e.Content = JToken.FromObject(e.Content).ToObject(e.ContentType);
                            OnCommandReceived?.Invoke(null, e);
                        }
                    }
                }
                catch (Exception e)
                {
                    BgLoggingHelper.Log("Sys pipe: " + e.Message, LoggingLevel.Level3);
                    // Any failure ends the connection, and the thread waits a second before
                    // reconnecting.
                    Thread.Sleep(1000);
                }
                writer = null;
            }
        }

        public static void SendToServer(Command command, object content, bool isSerialized)
        {
            // Serialized content is parsed so it goes out as JSON rather than a quoted string, and
            // its ContentType is null.
            var message = new CommandEventArgs { Command = command, ContentType = isSerialized ? null : content?.GetType(), Content = isSerialized ? JToken.Parse((string)content) : content };
            // The field is read once so a drop can't null it mid-send, and the lock keeps lines
            // from concurrent senders whole.
            var w = writer;
            if (w == null)
                BgLoggingHelper.Log("Sys pipe not connected, dropped " + command, LoggingLevel.Level3);
            else
                lock (w)
                    w.WriteLine(JsonConvert.SerializeObject(message));
        }
    }
}

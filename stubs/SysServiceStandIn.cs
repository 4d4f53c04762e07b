// Stand-in for the Sys service, which drives display and power hardware: prints and keeps what it receives.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using MIRIVO.Bg.CommonLib.BackgroundSysPipe;
using Newtonsoft.Json;

namespace MIRIVO.Cross.Sys
{
    public static class SysServiceStandIn
    {
        public static readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();

        public static void Start()
        {
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private static void Serve()
        {
            while (true)
                using (var pipe = new NamedPipeServerStream(SysPipeClientBackgroundApp.PipeName))
                {
                    pipe.WaitForConnection();
                    var reader = new StreamReader(pipe);
                    var writer = new StreamWriter(pipe) { AutoFlush = true };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var e = JsonConvert.DeserializeObject<CommandEventArgs>(line);
                        var received = e.Command + " " + JsonConvert.SerializeObject(e.Content);
                        Console.WriteLine("Sys received " + received);
                        Received.Enqueue(received);
                        if (e.Command == Command.IsElpSupport)
                            writer.WriteLine(JsonConvert.SerializeObject(new CommandEventArgs { Command = Command.IsElpSupportResult, ContentType = typeof(bool), Content = true }));
                    }
                }
        }
    }
}

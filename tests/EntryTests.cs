/*
 * Drives the example host end to end: requests enter through Program.Send on one shared front end,
 * and tests poll the Sys server's queue of received lines and the captured console output. The
 * static constructor runs once: it captures the console, removes the flag file and stored
 * settings, starts the server, joins the entry, then starts the pipe client. Tests compare against
 * counts and queue positions taken at their start, so work done by other tests doesn't count.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MIRIVO.Bg.CommonLib.BackgroundSysPipe;
using MIRIVO.Cross.CommonDataLoader.SystemControl;
using MIRIVO.Cross.Sys;
using MIRIVO.Cross.SystemControl;
using MIRIVO.Example;
using Windows.ApplicationModel.AppService;
using Windows.Storage;
using Xunit;

namespace MIRIVO.Tests
{
    // The tests share the example's front end and entry, the Sys stand-in and the pipe.
    public class EntryTests
    {
        static readonly string Flag = Path.GetTempPath() + "MIRAVEL_ON.flg";
        static readonly StringWriter Output = new StringWriter();
        static readonly AppServiceConnection FrontEnd = new AppServiceConnection();

        static EntryTests()
        {
            // Every later console write, from any thread, lands in Output for Count.
            Console.SetOut(TextWriter.Synchronized(Output));
            File.Delete(Flag);
            // Runs the instance constructor so stored settings are gone before the entry is
            // created.
            new EntryTests();
            SysServiceStandIn.Start();
            Program.Join(FrontEnd, new AppServiceConnection());
            SysPipeClientBackgroundApp.Start();
        }

        public EntryTests()
        {
            File.Delete(Path.Combine(ApplicationData.Current.LocalFolder.Path, SystemControlStorageDataHelper.FileName));
        }

        [Fact]
        public void ConnectSendsStoredDisplaySettingsAndAsksElpSupport()
        {
            // Searches from index 0, since these lines come on the first connect; opacity 0 and
            // off are the defaults of a new SystemControlStorageInfo.
            Assert.True(SysGot(0, Display(0, false)) && SysGot(0, "IsElpSupport null"));
        }

        [Fact]
        public void PartialDisplayRequestReachesSysWithToast()
        {
            int from = SysServiceStandIn.Received.Count, toasts = Count("<toast ");
            Program.Send(FrontEnd, "BackgroundSysHost.SetPartialDisplayRequest {\"DimmingOpacity\":50,\"IsPartialDisplyOn\":true}");
            Assert.True(SysGot(from, Display(50, true)) && Count("<toast ") == toasts + 1);
        }

        [Fact]
        public void ElpRequestReachesSysAndIsStored()
        {
            int from = SysServiceStandIn.Received.Count;
            Program.Send(FrontEnd, "BackgroundSysHost.SetELPRequest true");
            Assert.True(SysGot(from, "ToSysChangeElp true") && SystemControlStorageDataHelper.GetStorageInfo().isElpOn);
        }

        [Fact]
        public void ElpSupportRequestIsAnswered()
        {
            // The request is resent on each poll until a reply has been printed.
            Assert.True(Within(() =>
            {
                Program.Send(FrontEnd, "ElpFeatureSupport.GetElpSupportRequest");
                return Count("received ElpFeatureSupport.ElpSupportResponse 'True'") > 1;
            }));
        }

        [Fact]
        public void DataChangedTellsOpenFrontEndsThePowerStatusChanged()
        {
            AppServiceConnection frontEnd = new AppServiceConnection(), background = new AppServiceConnection();
            Program.Join(frontEnd, background);
            var before = Count("BackgroundBasic.PowerStatusChanged");
            Program.Send(FrontEnd, "DataChanged");
            frontEnd.Dispose();
            AppServiceConnection.Join(frontEnd, background); // joined again: only the entry's own state keeps it silent
            Program.Send(FrontEnd, "DataChanged");
            // The first DataChanged reaches both joined front ends (+2) and the second only the
            // shared one (+1). The stub delivers synchronously, so no polling is needed.
            Assert.Equal(before + 3, Count("BackgroundBasic.PowerStatusChanged"));
        }

        [Fact]
        public void FlagSendsOffSettingsWithToastAndHoldsRequestsTillItsDeletionSendsTheStoredOnes()
        {
            SystemControlStorageDataHelper.SetStorageInfo(new SystemControlStorageInfo { DisplaySettings = new PartialDisplaySettings { DimmingOpacity = 40, IsPartialDisplyOn = true } });
            int from = SysServiceStandIn.Received.Count, toasts = Count("<toast ");
            File.Create(Flag).Dispose();
            try
            {
                Assert.True(SysGot(from, Display(75, false)) && Count("<toast ") > toasts);
                Program.Send(FrontEnd, "BackgroundSysHost.SetPartialDisplayRequest {\"DimmingOpacity\":70,\"IsPartialDisplyOn\":true}");
                Program.Send(FrontEnd, "BackgroundSysHost.SetELPRequest false");
                // This check is not polled and searches the whole queue: the display request must
                // not have reached Sys at all while the flag exists.
                Assert.True(SysGot(from, "ToSysChangeElp false") && !SysServiceStandIn.Received.Contains(Display(70, true)));
            }
            finally
            {
                // Removed even if an assert fails, so later tests don't run with the flag present.
                File.Delete(Flag);
            }
            Assert.True(SysGot(from, Display(40, true)));
        }

        static string Display(int opacity, bool on)
        {
            return "SetPartialDisplay {\"DimmingOpacity\":" + opacity + ",\"IsPartialDisplyOn\":" + (on ? "true}" : "false}");
        }

        /// <summary>
        /// Split gives one more piece than there are matches, so this returns matches plus one.
        /// Callers compare counts, and &gt; 1 means at least one match.
        /// </summary>
        static int Count(string text)
        {
            lock (Console.Out) // the writer that Console.SetOut made synchronized
                return Output.ToString().Split(new[] { text }, 0).Length;
        }

        static bool SysGot(int from, string line)
        {
            return Within(() => SysServiceStandIn.Received.Skip(from).Contains(line));
        }

        static bool Within(Func<bool> condition)
        {
            // Up to 250 tries 20 ms apart, about five seconds, then a last check so a success at
            // the very end still counts.
            for (var tries = 0; tries < 250 && !condition(); tries++)
                Thread.Sleep(20);
            return condition();
        }
    }
}

/*
 * Runs the background host that relays partial-display and ELP settings between an app-service
 * connection and a system pipe, and reacts to a MIRAVEL_ON.flg flag file in the temp folder.
 * Requests from the app service are decrypted in ReceivedRequestHandler and forwarded to the pipe
 * with SysPipeClientBackgroundApp.SendToServer, with ELP choices saved through
 * SystemControlStorageDataHelper. While the flag file exists, isMiravelLightOn is true, partial
 * display is forced off and new partial-display requests are dropped; deleting the file restores
 * the stored settings. ELP support is learned from a pipe reply and cached in IsElpSupport, which
 * answers later app-service queries.
 */
using System;
using System.IO;
using MIRIVO.Bg.BackgroundBasic;
using MIRIVO.Bg.CommonLib;
using MIRIVO.Bg.CommonLib.BackgroundSysPipe;
using MIRIVO.Cross.SystemControl;
using MIRIVO.Cross.Logging;
using MIRIVO.Cross.CommonDataLoader.SystemControl;
using MIRIVO.Cross.CommonLib.AppData;
using MIRIVO.Cross.CommonLib.AppData.AllModulesSharing;
using MIRIVO.Cross.CommonLib.Device;
using MIRIVO.Cross.CommonLib.Notification;
using MIRIVO.Cross.Sys;
using Newtonsoft.Json;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Resources;
using Windows.Storage;
using System.Windows.Forms;

namespace MIRIVO.Bg.BackgroundSysHost
{
    public class Entry : BaseEntry, IBackgroundAppService
    {

        private readonly ResourceLoader resLoader;
        /// <summary>
        /// Mirrors whether the flag file exists. It is seeded in the constructor and then kept
        /// current by Watcher_OnChanged.
        /// </summary>
        private bool isMiravelLightOn;
        /// <summary>
        /// Kept in a field so the watcher stays referenced and keeps raising events for the life of
        /// this object.
        /// </summary>
        private FileSystemWatcher watcher;
        private string miravelFlagPath
        {
            get
            {
                // GetTempPath ends with a directory separator, so plain concatenation yields a
                // full path. Watcher_OnChanged compares FullPath to this string exactly.
                return Path.GetTempPath() + "MIRAVEL_ON.flg";
            }
        }

        /// <summary>
        /// Guards _isElpSupport, which is written from the pipe command handler and read from the
        /// app-service request handler.
        /// </summary>
        private readonly object _elpLockObj;
        /// <summary>
        /// Null until the pipe answers the IsElpSupport query sent in
        /// SysPipeClientBackgroundApp_OnConnected.
        /// </summary>
        private bool? _isElpSupport;
        public bool? IsElpSupport
        {
            get
            {
                lock (_elpLockObj)
                {
                    return _isElpSupport;
                }

            }
            set
            {
                lock (_elpLockObj)
                {
                    _isElpSupport = value;
                }
            }
        }

        public Entry(object initObj): base(initObj)
        {
            resLoader = new ResourceLoader();
            _elpLockObj = new object();

            // Any exception here is only logged, so the object can end up with only some handlers
            // wired.
            try
            {
                BgLoggingHelper.Log("MIRIVO.Bg.BackgroundSysHost loading", LoggingLevel.Level1);

                _connection.AddCloseConnectionHandler(ConnectionCloseHandler);
                _connection.AddRequestHandler(ReceivedRequestHandler);

                SysPipeClientBackgroundApp.OnConnected += SysPipeClientBackgroundApp_OnConnected;
                SysPipeClientBackgroundApp.OnCommandReceived += SysPipeClientBackgroundApp_OnCommandReceived;

                ApplicationData.Current.DataChanged += ApplicationDataChangeHandler;
                

                // The watcher starts before the initial existence check, so a flag created or
                // deleted after that check still reaches Watcher_OnChanged.
                WatchMiravelState();
                isMiravelLightOn = File.Exists(miravelFlagPath);

                BgLoggingHelper.Log("MIRIVO.Bg.BackgroundSysHost loaded", LoggingLevel.Level1);
            }
            catch (Exception e)
            {
                BgLoggingHelper.Log(string.Format("{0}", e), LoggingLevel.Level3);
            }
        }

        private void ApplicationDataChangeHandler(ApplicationData sender, object args)
        {
            BgLoggingHelper.Log("BackgroundSysHost.ApplicationDataChangeHandler()", LoggingLevel.Level1);

            CheckStorageAndSetELP();
        }

        /// <summary>
        /// Re-evaluates ELP when app data changes and after the pipe connects.
        /// </summary>
        private void CheckStorageAndSetELP()
        {
            try
            {
                BgLoggingHelper.Log("BackgroundSysHost.CheckStorageAndSetELP", LoggingLevel.Level1);

                SystemControlFeature? systemControlFeature = SystemControlFeatureIndentifier.GetSupportFeature(GetPlatformHelper.SsidToPlatform(GetDeviceFeatureHelper.Ssid));
                // Only the Focus and DetectPresenceDim features drive ELP; for any other feature
                // ELP is left untouched but PowerStatusChanged still runs.
                if (systemControlFeature == SystemControlFeature.Focus ||
                systemControlFeature == SystemControlFeature.DetectPresenceDim)
                {
                    // On battery the stored choice is reapplied. Online and Unknown both take the
                    // else branch.
                    if (GetsPowerLineStatus() == PowerLineStatus.Offline)
                    {
                        var stInfo = SystemControlStorageDataHelper.GetStorageInfo();
                        SetELP(stInfo.isElpOn);
                    }
                    else
                    {
                        // store: false turns ELP off without overwriting the saved preference, so
                        // the next switch to battery restores what the user chose.
                        SetELP(false, store: false);
                    }
                }
                base.PowerStatusChanged();
            }
            catch (Exception e)
            {
                BgLoggingHelper.Log(string.Format("BackgroundSysHost.CheckStorageAndSetELP: {0}", e), LoggingLevel.Level3);
            }
        }



        /// <summary>
        /// Sends the state to the pipe first and then, if store is true, does a read-modify-write
        /// of the saved storage info. If the send throws, nothing is saved.
        /// </summary>
        private void SetELP(bool isOn, bool store = true)
        {
            try
            {
                BgLoggingHelper.Log(string.Format("SetELP: {0}", isOn), LoggingLevel.Level1);
                SysPipeClientBackgroundApp.SendToServer(Command.ToSysChangeElp, isOn, false);

                if (store)
                {
                    var stInfo = SystemControlStorageDataHelper.GetStorageInfo();
                    stInfo.isElpOn = isOn;
                    SystemControlStorageDataHelper.SetStorageInfo(stInfo);
                }
            }
            catch (Exception e)
            {
                BgLoggingHelper.Log(string.Format("BackgroundSysHost.SetELP: {0}", e), LoggingLevel.Level3);
            }
        }

        private PowerLineStatus GetsPowerLineStatus()
        {
            PowerLineStatus p = SystemInformation.PowerStatus.PowerLineStatus;
            BgLoggingHelper.Log(string.Format("PowerLine Status = {0}", p), LoggingLevel.Level1);

            return p;
        }

        private void SendElpSupportResponse(AppServiceRequestReceivedEventArgs args, string result)
        {

            try
            {
                // The reply is encrypted with _publicKey under the
                // ElpFeatureSupport.ElpSupportResponse key, the counterpart of the
                // GetElpSupportRequest command.
                var res = args.Request.SendResponseAsync(CryptographyHelper.EncryptCommand("ElpFeatureSupport.ElpSupportResponse", result, _publicKey));
                res.Completed += delegate (Windows.Foundation.IAsyncOperation<AppServiceResponseStatus> sender, Windows.Foundation.AsyncStatus status)
                {
                };
            }
            catch (Exception e)
            {
                BgLoggingHelper.Log("MIRIVO.Bg.BackgroundSysHost.SendElpSupportResponse() Error = " + e.Message, LoggingLevel.Level3);
            }
        }

        private void WatchMiravelState()
        {
            try
            {
                // Watches only the top level of the temp folder for .flg files. Only Created and
                // Deleted are subscribed below, so writes to an existing flag file raise nothing
                // here.
                watcher = new FileSystemWatcher()
                {
                    Path = Path.GetTempPath(),
                    NotifyFilter = NotifyFilters.LastWrite
                                                            | NotifyFilters.FileName | NotifyFilters.DirectoryName,
                    Filter = "*.flg",
                    IncludeSubdirectories = false,
                    EnableRaisingEvents = true
                };
                watcher.Created += Watcher_OnChanged;
                watcher.Deleted += Watcher_OnChanged;
            }
            catch (Exception e)
            {
                BgLoggingHelper.Log(string.Format("{0}", e), LoggingLevel.Level3);
            }
        }

        /// <summary>
        /// Runs on a watcher thread. Other .flg files in the temp folder also arrive here and are
        /// ignored by the path check.
        /// </summary>
        private void Watcher_OnChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                Console.WriteLine("OnChanged");
                if (e.FullPath == miravelFlagPath)
                {

                    if (e.ChangeType == WatcherChangeTypes.Created)
                    {
                        isMiravelLightOn = true;
                        // Read before anything is sent so the toast reflects whether partial
                        // display was on when the flag appeared.
                        bool isPartialDisplayOn = SystemControlStorageDataHelper.GetStorageInfo().DisplaySettings.IsPartialDisplyOn;
                        // Shows the toast only when the shared setting allows it and partial
                        // display was actually on.
                        if (IsFocusModeDisabledToastNotificationAvaliable())
                        {
                            if (isPartialDisplayOn)
                                SendFocusModeToastNotification();
                        }

                        // Only the pipe is told to turn partial display off; the stored
                        // DisplaySettings are left unchanged, so deletion can restore them.
                        PartialDisplaySettings offPartialDisplaySetting = new PartialDisplaySettings()
                        {
                            DimmingOpacity = 75,
                            IsPartialDisplyOn = false
                        };
                        SysPipeClientBackgroundApp.SendToServer(Command.SetPartialDisplay, offPartialDisplaySetting, false);

                    }
                    else if (e.ChangeType == WatcherChangeTypes.Deleted)
                    {
                        isMiravelLightOn = false;
                        // Resends the stored settings unchanged, undoing the forced off state sent
                        // on creation.
                        var settings = SystemControlStorageDataHelper.GetStorageInfo().DisplaySettings;
                        SysPipeClientBackgroundApp.SendToServer(Command.SetPartialDisplay, settings, false);
                    }
                }
            }
            catch (Exception ex)
            {
                BgLoggingHelper.Log(string.Format("{0}", ex), LoggingLevel.Level3);
            }
        }

        private void SendFocusModeToastNotification()
        {
            try
            {
                BgLoggingHelper.Log("Focus mode disabled with MIRAVEL light on toast notification", LoggingLevel.Level0);
                // All three toast texts come from package resources, so they follow the app's
                // language.
                string no = resLoader.GetStringForUri(new Uri("ms-appx:///MirivoBackgroundTask/Resources/Dismiss"));
                string dontShowAgain = resLoader.GetStringForUri(new Uri("ms-appx:///MirivoBackgroundTask/Resources/DontShowAgain"));
                string disableFocusWithMiravel = resLoader.GetStringForUri(new Uri("ms-appx:///MirivoBackgroundTask/Resources/FocusModeDisableWithMiravel"));

                ToastNotificationHelper.Create2ButtonToastNotification(ToastNotificationLaunchId.FocusModeDisableWithMiravelToastNotification,
                                disableFocusWithMiravel,
                                no,
                               dontShowAgain,
                               ToastNotificationCommands.FocusModeDisableWithMiravelToastNotificationButtonNo,
                               ToastNotificationCommands.FocusModeDisableWithMiravelToastNotificationButtonDontShowAgain,
                               ToastActivationType.Foreground,
                               ToastActivationType.Foreground,
                               DateTime.Now.AddHours(1),
                                ToastNotificationGroupName.FocusModeDisableWithMiravel);
            }
            catch (Exception ex)
            {
                BgLoggingHelper.Log(string.Format("{0}", ex), LoggingLevel.Level3);
            }
        }

        /// <summary>
        /// Returns the shared FocusModeDisableWithMiravel flag, and false if reading storage fails,
        /// so a storage error suppresses the toast.
        /// </summary>
        private bool IsFocusModeDisabledToastNotificationAvaliable()
        {
            try
            {
                AllModulesSharingDataStructure allModulesSharingDataStructure = AllModulesSharingStorageObjectHelper.GetStorageInfo();
                BgLoggingHelper.Log(string.Format("focus mode with MIRAVEL toast show={0}", allModulesSharingDataStructure.FocusModeDisableWithMiravel), LoggingLevel.Level1);

                return allModulesSharingDataStructure.FocusModeDisableWithMiravel;

            }
            catch (Exception ex)
            {
                BgLoggingHelper.Log(string.Format("{0}", ex), LoggingLevel.Level3);

                return false;
            }
        }

        /// <summary>
        /// On each pipe connection this pushes state in order: the stored partial display (skipped
        /// while the flag is on), a query for ELP support whose answer comes back through
        /// SysPipeClientBackgroundApp_OnCommandReceived, and then the ELP state for the current
        /// power line.
        /// </summary>
        private void SysPipeClientBackgroundApp_OnConnected(object sender, EventArgs e)
        {
            try
            {
                BgLoggingHelper.Log("SysPipeClientBackgroundApp_OnConnected()", LoggingLevel.Level1);

                PartialDisplaySettings settings = SystemControlStorageDataHelper.GetStorageInfo().DisplaySettings;
                if (!isMiravelLightOn)
                    SysPipeClientBackgroundApp.SendToServer(Command.SetPartialDisplay, settings, false);
                SysPipeClientBackgroundApp.SendToServer(Command.IsElpSupport, null, false);

                CheckStorageAndSetELP();
            }
            catch (Exception ex)
            {
                BgLoggingHelper.Log("SysPipeClientBackgroundApp_OnConnected error " + ex.Message, LoggingLevel.Level3);
                
            }
        }

        private void SysPipeClientBackgroundApp_OnCommandReceived(object sender, CommandEventArgs e)
        {

            BgLoggingHelper.Log(string.Format("MIRIVO.Bg.BackgroundSysHost receives command'{0}' from sys, ContentType'{1}', Content'{2}'",e.Command, e.ContentType, e.Content), LoggingLevel.Level1);
            // Both the command and a bool content type must match; any other command is only
            // logged.
            if (e.Command == Command.IsElpSupportResult && e.ContentType == typeof(bool))
            {
                IsElpSupport = (bool)e.Content;
            }
        }


        public void ReceivedRequestHandler(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            try
            {
                // The decrypted message is a key/value pair: the key picks the case below and the
                // value is a JSON string.
                var item = CryptographyHelper.DecryptCommand(args.Request.Message, _privateKey);
                var command = item.Key;
                var content = item.Value;
                switch (command)
                {
                    case "BackgroundSysHost.SetPartialDisplayRequest":
                        // While the flag is on, the request is dropped entirely: it is not
                        // forwarded, stored or queued for later.
                        if (!isMiravelLightOn)
                        {
                            BgLoggingHelper.Log("SetPartialDisplay: " + content, LoggingLevel.Level1);
                            // The raw JSON is forwarded as is, then parsed locally only to decide
                            // on the toast. For example, content with IsPartialDisplyOn true and
                            // the shared flag true sends the settings and shows the toast.
                            SysPipeClientBackgroundApp.SendToServer(Command.SetPartialDisplay, content, true);

                            PartialDisplaySettings settings = JsonConvert.DeserializeObject<PartialDisplaySettings>(content);
                            if (settings.IsPartialDisplyOn && IsFocusModeDisabledToastNotificationAvaliable())
                                SendFocusModeToastNotification();

                        }
                        break;

                    case "BackgroundSysHost.SetELPRequest":
                        // Content is a JSON boolean, so "true" gives SetELP(true), which also
                        // saves it.
                        bool isOn = JsonConvert.DeserializeObject<bool>(content);
                        SetELP(isOn);

                        break;

                    case "ElpFeatureSupport.GetElpSupportRequest":
                        if (IsElpSupport.HasValue)
                        {
                            BgLoggingHelper.Log(string.Format("GetElpSupportRequest isElpSupport? ={0}", IsElpSupport.Value), LoggingLevel.Level1);
                        }
                        else
                        {
                            BgLoggingHelper.Log("GetElpSupportRequest isElpSupport? = null", LoggingLevel.Level1);
                        }
                        // Sends "True" or "False", or an empty string while support is still
                        // unknown. This is the only command here that answers the request.
                        SendElpSupportResponse(args, IsElpSupport.ToString());

                        break;

                }

            }
            catch (Exception e)
            {
                BgLoggingHelper.Log("ReceivedRequestHandler error " + e.Message, LoggingLevel.Level3);

            }
        }

        public void ConnectionCloseHandler(AppServiceConnectionStatus status)
        {
            // Only records the status in the base-class field; nothing here reconnects.
            _connectionStatus = status;
        }

    }
}

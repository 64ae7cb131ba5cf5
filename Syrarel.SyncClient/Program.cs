/*
 * The console entry point chooses a mode from the first argument and runs it on one Program
 * object. The constructor prepares storage, logging and the plug-in domain builder. Sync signs in
 * through a challenge and digest, asks the plug-ins for experienced items and sends them to the
 * sync service. It then saves the returned playlist, brings the local library up to date with it
 * and hands the result back to the plug-ins. Every service address, credential and limit is read
 * from appSettings.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using log4net;
using log4net.Config;
using Syrarel.SyncClient.Common;
using Syrarel.SyncClient.Common.AuthenticationService;
using Syrarel.SyncClient.Common.Factory;
using Syrarel.SyncClient.Common.Services;
using Syrarel.SyncClient.Common.SyncService;

[assembly: AssemblyVersion("1.0.0.0")]

namespace Syrarel.SyncClient
{
    /// <summary>
    /// The client's start: sync (the default), monitor, options and report. Plug-in events reach
    /// this object from the plug-in domain, so it is a MarshalByRefObject that lives as long as
    /// the program.
    /// </summary>
    public class Program : MarshalByRefObject
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Program));
        private readonly IStorageProvider _storage = ServiceLocator.GetStorageProvider();
        /// <summary>
        /// The version sent to the services comes from this assembly's AssemblyVersion attribute.
        /// </summary>
        private readonly SyncModel _model = new SyncModel(new VersionInfo(Assembly.GetExecutingAssembly().GetName().Version.ToString()));

        [STAThread]
        public static int Main(string[] args)
        {
            var program = new Program();
            // With no argument the mode is sync. Exit codes are 0 for success, 1 for a failed sync
            // or report, and 2 for an unknown mode, which also prints the usage text.
            switch (args.Length > 0 ? args[0] : "sync")
            {
                case "sync":
                    return program.Sync() ? 0 : 1;
                case "monitor":
                    program.Monitor();
                    return 0;
                case "options":
                    program.Options();
                    return 0;
                case "report":
                    return program.Report() ? 0 : 1;
            }
            Console.WriteLine("Usage: SyrarelSyncClient [sync|monitor|options|report]");
            return 2;
        }

        public Program()
        {
            // Environment variables in the MediaFolder setting are expanded first. Storage is
            // configured before logging because the client log path comes from storage.
            _storage.Configure(Environment.ExpandEnvironmentVariables(Setting("MediaFolder")), true);
            GlobalContext.Properties["LogFile"] = _storage.GetClientLogFilePath();
            XmlConfigurator.Configure();
            // Monitor and Options cast the scope to PluginDomain, which is valid only while this
            // builder is the one registered.
            PluginScopeFactory.RegisterBuilder(new PluginDomainBuilder());
        }

        public override object InitializeLifetimeService()
        {
            // Returning a null lease means the proxy that the plug-in domain holds for this
            // object's event handlers never expires.
            return null;
        }

        /// <summary>
        /// Signs in, collects what the media managers played, syncs with the service, brings the
        /// library up to the new playlist and hands it to the media managers.
        /// </summary>
        public bool Sync()
        {
            // If SetSyncOn fails, another sync is already marked as running. Returning before the
            // try block keeps the finally step from clearing that other sync's state.
            if (!_model.SetSyncOn())
            {
                Console.WriteLine("A sync is already running");
                return false;
            }
            _model.SetSyncStartProperties();
            try
            {
                // TrashDays is read as whole days; for example, 7 gives a trash period of seven
                // days. A missing or non-numeric value throws, and the catch below handles it.
                var library = new SyncLibrary(_storage, TimeSpan.FromDays(int.Parse(Setting("TrashDays"))));
                library.Load();

                var authentication = new Authentication2Connector(Setting("ServiceUrl"), Setting("AuthenticationServicePath"), false);
                var challenge = authentication.GetChallenge(Setting("UserName"), Setting("ClientId"));
                if (challenge.Status != ChallengeResponseStatus.OK)
                {
                    Console.WriteLine("Sign-in failed: " + challenge.Status);
                    return false;
                }
                // The service's challenge is combined with the password locally, so only the
                // digest is sent. The connector's Token is used later for the sync call.
                var signIn = authentication.Authenticate(Setting("ClientId"), Digest(challenge.Challenge, Setting("Password")));
                Console.WriteLine("Sign-in: " + signIn.Status);
                if (signIn.Status != AuthenticateResponseStatus.OK)
                    return false;

                // The handlers are attached before Initialize, so no plug-in progress is missed.
                using (var scope = PluginScopeFactory.GetPluginScope())
                {
                    scope.MediaManagerInterfaceStarted += OnMediaManagerEvent;
                    scope.MediaManagerProcessLibraryStarted += OnMediaManagerEvent;
                    scope.MediaManagerProcessLibraryCompleted += OnMediaManagerEvent;
                    scope.MediaManagerUpdateLibraryStarted += OnMediaManagerEvent;
                    scope.MediaManagerUpdateLibraryCompleted += OnMediaManagerEvent;
                    // Status updates go through a filter instead of the common printer.
                    scope.MediaManagerUpdateLibraryStatus += OnMediaManagerStatus;
                    scope.MediaDeviceUpdateStarted += OnMediaDeviceUpdateStarted;
                    scope.MediaDeviceUpdateCompleted += OnMediaDeviceUpdateCompleted;
                    scope.Initialize();
                    scope.InitializeMediaManager();

                    var experienced = scope.GetExperiencedItems(library);
                    Console.WriteLine("Experienced items sent: " + experienced.Length);
                    var playlist = new SyncServiceConnector(Setting("ServiceUrl"), Setting("SyncServicePath"))
                        .SyncByEmail(Setting("UserName"), new Playlist { Items = experienced }, authentication.Token, Setting("ClientId"));
                    // The playlist is saved before the library update, so it is kept even if a
                    // download fails.
                    _storage.SavePlaylist(playlist);
                    UpdateLibrary(library, playlist);

                    // ItemOrder follows the playlist's item order. Channels lists each lower-cased
                    // genre once; for example, News, news and Tech give news and tech.
                    scope.UpdateMediaManager(new SyncContext
                        {
                            SyncLibrary = library,
                            ItemOrder = playlist.Items.Select(i => i.FeedItemId).ToList(),
                            Channels = playlist.Items.Select(i => i.Genre.ToLower()).Distinct().ToList()
                        });
                    scope.DoPostSync();
                    // The errors are read before the using block ends, because disposing the scope
                    // unloads the plug-in domain.
                    foreach (var error in scope.PluginErrors)
                        Console.WriteLine("Plug-in error: " + OneLine(error.Message));
                }
                Console.WriteLine("Sync finished: {0} items in the library, {1} in the trash", library.Items.Length, library.Trash.Length);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Sync failed", ex);
                Console.WriteLine("Sync failed: " + ex.Message);
                SubmitException(ex);
                return false;
            }
            finally
            {
                // This runs on every path once SetSyncOn has succeeded, including the early
                // sign-in returns and failures.
                _model.SetSyncFinishProperties();
            }
        }

        /// <summary>
        /// Feeds and items of the playlist are added (media downloaded to a temp file first) or
        /// updated; items no longer in it go to the trash, and the trash is emptied of what expired.
        /// </summary>
        private void UpdateLibrary(SyncLibrary library, Playlist playlist)
        {
            for (int f = 0; f < playlist.Feeds.Length; f++)
            {
                var feed = playlist.Feeds[f];
                Console.WriteLine("Feed {0} of {1}: {2}", f + 1, playlist.Feeds.Length, feed.Title);
                library.AddFeed(feed);
                // Items are grouped by feed and sorted with FeedItemComparer. An item whose feed
                // is missing from Feeds is never added here, but if it is already in the library
                // it is kept, because its id is still in the playlist.
                var items = Array.FindAll(playlist.Items, i => i.FeedId == feed.Id);
                Array.Sort(items, new FeedItemComparer());
                for (int i = 0; i < items.Length; i++)
                {
                    var known = library.GetItem(items[i].FeedItemId);
                    string result;
                    if (known != null)
                    {
                        // A known item that was in the trash is restored, and in every case it is
                        // then updated from the playlist entry.
                        result = library.Restore(known.ItemId) ? "restored" : "in library";
                        library.UpdateItem(known, items[i]);
                    }
                    else
                    {
                        // A new item is downloaded to a fresh temp file that AddItem receives. The
                        // temp file is deleted afterwards whatever AddItem returned.
                        var tempFile = Path.GetTempFileName();
                        using (var client = new WebClient())
                            client.DownloadFile(items[i].Url, tempFile);
                        result = library.AddItem(items[i], tempFile) != null ? "downloaded" : "not added";
                        File.Delete(tempFile);
                    }
                    Console.WriteLine("  Item {0} of {1}: {2} ({3})", i + 1, items.Length, items[i].Title, result);
                }
            }
            // For example, with library items 1, 2 and 3 and playlist items 2 and 3, only item 1
            // is deleted.
            var itemIds = playlist.Items.Select(i => i.FeedItemId).ToList();
            foreach (var item in library.Items.Where(i => !itemIds.Contains(i.ItemId)))
            {
                library.DeleteItem(item.ItemId);
                Console.WriteLine("Removed: " + item.Title);
            }
            library.EmptyTrash();
        }

        /// <summary>
        /// Runs a sync whenever a plug-in's target monitor asks for one, until Enter is pressed.
        /// </summary>
        public void Monitor()
        {
            // Each NotifySync runs a full Sync, which opens its own plug-in scope. Pressing Enter
            // ends the using block and unloads this scope's domain.
            using (var scope = (PluginDomain)PluginScopeFactory.GetPluginScope())
            {
                scope.NotifySync += OnNotifySync;
                scope.StartMonitors();
                Console.WriteLine("Monitoring; press Enter to stop");
                Console.ReadLine();
            }
        }

        public void Options()
        {
            using (var scope = (PluginDomain)PluginScopeFactory.GetPluginScope())
                scope.ShowOptions();
        }

        /// <summary>
        /// Sends the client's log file, gzipped, to the error service.
        /// </summary>
        public bool Report()
        {
            var logFile = _storage.GetClientLogFilePath();
            // The whole log file is read into memory and compressed before it is sent.
            var data = new CompressUtility().CompressData(File.ReadAllBytes(logFile));
            var sent = new ErrorServiceConnector(Setting("ServiceUrl"), Setting("ErrorServicePath"))
                .SubmitLogFile(Setting("UserName"), Path.GetFileName(logFile), data, _model.VersionInfo.Version, false);
            Console.WriteLine(sent ? "Log file sent" : "Log file refused");
            return sent;
        }

        private void SubmitException(Exception ex)
        {
            // Errors while reporting are only logged, so the original sync failure is still
            // reported to the console and the caller.
            try
            {
                new ErrorServiceConnector(Setting("ServiceUrl"), Setting("ErrorServicePath"))
                    .SubmitException(Setting("UserName"), "exception.txt", Encoding.UTF8.GetBytes(ex.ToString()), _model.VersionInfo.Version);
            }
            catch (Exception submitFailure)
            {
                _log.Error("Could not send the failure to the error service", submitFailure);
            }
        }

        private static string Digest(string challenge, string password)
        {
            // The challenge and password are joined as UTF-8 text, hashed with MD5 and
            // Base64-encoded. The 16-byte hash always gives a 24-character string.
            using (var md5 = MD5.Create())
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(challenge + password)));
        }

        private static string OneLine(string text)
        {
            // For example, "a\r\nb" becomes "a b": carriage returns are removed and line feeds
            // become spaces.
            return text.Replace("\r", "").Replace("\n", " ");
        }

        private static string Setting(string name)
        {
            // A key missing from appSettings gives null.
            return ConfigurationManager.AppSettings[name];
        }

        #region Plug-in event handlers

        private void OnMediaManagerEvent(object sender, MediaManagerEventArgs e)
        {
            // The count suffix appears only when ItemTotal is positive; for example, 3 of 10 gives
            // " (3 of 10)".
            var count = e.ItemTotal > 0 ? string.Format(" ({0} of {1})", e.ItemCount, e.ItemTotal) : "";
            Console.WriteLine("{0}: {1}{2}", e.MediaManagerName, OneLine(e.Status), count);
        }

        /// <summary>
        /// Copy progress comes in many steps; only a finished copy is printed.
        /// </summary>
        private void OnMediaManagerStatus(object sender, MediaManagerEventArgs e)
        {
            // Only a finished copy is printed, for example when the position is 10 of 10. A status
            // where both values are zero also prints.
            if (e.ProgressPosition == e.ProgressTotal)
                OnMediaManagerEvent(sender, e);
        }

        private void OnMediaDeviceUpdateStarted(object sender, UpdateMediaDeviceEventArgs e)
        {
            Console.WriteLine("{0}: updating {1}", e.DeviceType, e.DeviceName);
        }

        private void OnMediaDeviceUpdateCompleted(object sender, UpdateMediaDeviceEventArgs e)
        {
            Console.WriteLine("{0}: {1} updated", e.DeviceType, e.DeviceName);
        }

        private void OnNotifySync(object sender, EventArgs e)
        {
            // A request that arrives while another sync is marked running is refused by SetSyncOn
            // and only printed.
            Sync();
        }

        #endregion
    }
}

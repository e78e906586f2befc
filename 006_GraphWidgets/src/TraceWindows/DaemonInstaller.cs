namespace TraceWindows
{
    using App.StringTables;
    using AppKit;
    using AppShell;
    using Callbacks;
    using Foundation;
    using GraphWidgets;
    using HubServer;
    using IxdaRex.Mac;
    using Security;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    public static class DaemonInstaller
    {
        private const string ServiceFileName = "com.zennonex.ixdarex.mac_service.plist";
        private const string ServicePath = "/Library/LaunchDaemons/";
        private const string ServiceFullPath = "/Library/LaunchDaemons/com.zennonex.ixdarex.mac_service.plist";
        public const string ServiceDisplayName = "IxdaRex Service";
        private const string InstallerBundleId = "com.zennonex.ixdarex.mac";

        public static Action BeforeRemoveCallback;

        private static string ServiceToolPath = StringResources.Resolve(StringCache.CachedString390());

        public static Func<string> AppNameProvider
        {
            get
            {
                return () => string.Format(StringCache.CachedString792(), NSBundle.MainBundle.InfoDictionary[StringCache.CachedString793()]);
            }
        }

        public static string GetInstalledAppPath
        {
            get
            {
                return AppNameProvider() + StringCache.CachedString353();
            }
        }

        public static bool IsPlistInstalled
        {
            get
            {
                return NSFileManager.DefaultManager.FileExists(StringCache.CachedString354());
            }
        }

        public static bool IsRunningFromInstallLocation
        {
            get
            {
                return NSBundle.MainBundle.BundlePath == AppNameProvider();
            }
        }

        private static string ApplicationsFolderPath
        {
            get
            {
                var paths = NSSearchPath.GetDirectories(NSSearchPathDirectory.ApplicationDirectory, NSSearchPathDomain.Local, true);
                var pathsFixed = ((NSString)paths.Last()).ResolveSymlinksInPath();
                return pathsFixed;
            }
        }

        public static void ShowErrorAlert(string message, Exception error)
        {
            AlertPresenter.Show(message, StringCache.CachedString355(), NSAlertStyle.Critical, new[]
            {
                DialogButton.Create(StringCache.CachedString356(), null),
                DialogButton.Create(StringCache.CachedString357(), async () => await SupportReporter.SendExceptionReport(error))
            });
        }

        public static async Task<bool> RunInstallAsync(bool deleteSourceOnSuccess = true, bool showLoadingSheet = true)
        {
            var result = await HelperClient.AuthorizeAsync();
            var authorization = result.GetAuthorization();

            if (result.GetStatus() == AuthorizationStatus.Canceled)
            {
                AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString794());
                return false;
            }

            if (result.GetStatus() != AuthorizationStatus.Success)
            {
                ShowErrorAlert(StringCache.CachedString795(), new Exception(StringCache.CachedString796() + result.GetStatus().ToString()));
                return false;
            }

            try
            {
                if (!UnloadService(authorization))
                {
                    AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString797());
                    return false;
                }
            }
            catch (Exception ex)
            {
                ShowErrorAlert(StringCache.CachedString798(), new Exception(StringCache.CachedString799(), ex));
                return false;
            }

            if (!IsRunningFromInstallLocation)
            {
                try
                {
                    var currentDirectory = Path.GetDirectoryName(NSBundle.MainBundle.BundlePath);
                    var alert = new NSAlert
                    {
                        MessageText = StringCache.CachedString355(),
                        InformativeText = StringCache.CachedString800() + currentDirectory + StringCache.CachedString801() + AppNameProvider() + StringCache.CachedString802()
                    };
                    alert.AddButton(StringCache.CachedString20());
                    alert.AddButton(StringCache.CachedString803());
                    if (alert.RunModal() == (int)NSAlertButtonReturn.First)
                    {
                        return false;
                    }

                    var moveResult = LetsMove.ForceMove(AppNameProvider(), authorization, false, false, false);
                    if (moveResult == LetsMove.MoveResult.Failed)
                    {
                        AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString804() + AppNameProvider() + StringCache.CachedString805());
                        return false;
                    }

                    if (moveResult == LetsMove.MoveResult.Cancelled)
                    {
                        AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString794());
                        return false;
                    }

                    if (moveResult != LetsMove.MoveResult.Moved)
                    {
                        throw new Exception(StringCache.CachedString806());
                    }
                }
                catch (Exception ex)
                {
                    ShowErrorAlert(StringCache.CachedString807(), new Exception(StringCache.CachedString808(), ex));
                    return false;
                }
            }

            try
            {
                if (!SetSupportDirectoryPermissions(authorization))
                {
                    AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString794());
                    return false;
                }
            }
            catch (Exception ex)
            {
                ShowErrorAlert(StringCache.CachedString809(), new Exception(StringCache.CachedString810(), ex));
                return false;
            }

            MigrateHelperFiles(authorization);

            try
            {
                var supportDirectory = DirectoryLocator.GetSupportDirectory(true);
                var helperFiles = new[] { HelperFiles.PrimaryFile(), HelperFiles.SecondaryFile(), HelperFiles.TertiaryFile() };
                foreach (var source in helperFiles)
                {
                    var target = Path.Combine(supportDirectory, Path.GetFileName(source));
                    if (NSFileManager.DefaultManager.FileExists(source) && !NSFileManager.DefaultManager.FileExists(target))
                    {
                        File.Copy(source, target, true);
                        ErrorSource.SetMode(target, 493);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorAlert(StringCache.CachedString811(), new Exception(StringCache.CachedString812(), ex));
                return false;
            }

            try
            {
                if (!InstallPlistFile(authorization))
                {
                    AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString794());
                    return false;
                }
            }
            catch (Exception ex)
            {
                ShowErrorAlert(StringCache.CachedString813(), new Exception(StringCache.CachedString814(), ex));
                return false;
            }

            try
            {
                if (!LoadService(authorization))
                {
                    AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString815());
                    return false;
                }
            }
            catch (Exception ex)
            {
                ShowErrorAlert(StringCache.CachedString816(), new Exception(StringCache.CachedString817(), ex));
                return false;
            }

            if (showLoadingSheet && !await WaitForServiceWithLoadingSheetAsync())
            {
                return false;
            }

            if (!IsRunningFromInstallLocation && deleteSourceOnSuccess)
            {
                LetsMove.DeleteOrTrash(NSBundle.MainBundle.BundlePath);
            }

            return true;
        }

        private static void MigrateHelperFiles(Authorization authorization)
        {
            try
            {
                var groups = new PathGroups<string[], string[], string[]>(
                    new[] { StringCache.CachedString358(), StringCache.CachedString359(), StringCache.CachedString360() },
                    new[] { StringCache.CachedString361(), StringCache.CachedString362(), StringCache.CachedString363(), StringCache.CachedString364(), StringCache.CachedString365(), StringCache.CachedString366() },
                    new[] { StringCache.CachedString201(), StringCache.CachedString200(), StringCache.CachedString202() });

                var fileNames = new List<string>();
                fileNames.AddRange(groups.First());
                fileNames.AddRange(groups.Second());
                fileNames.AddRange(groups.Third());

                string sourceDirectory = DirectoryLocator.GetOldSupportDirectory(false);
                string destinationDirectory = DirectoryLocator.GetSupportDirectory(true);

                if (fileNames.Select(name => Path.Combine(destinationDirectory, name)).Any(path => File.Exists(path) || Directory.Exists(path)))
                {
                    return;
                }

                if (sourceDirectory == destinationDirectory)
                {
                    return;
                }

                foreach (var name in fileNames)
                {
                    try
                    {
                        var source = Path.Combine(sourceDirectory, name);
                        var target = Path.Combine(destinationDirectory, name);
                        if (File.Exists(source))
                        {
                            try
                            {
                                if (groups.Third().Contains(name))
                                {
                                    CommandRunner.Run(authorization, StringCache.CachedString367(), new[] { StringCache.CachedString368(), source, target });
                                }
                                else
                                {
                                    CommandRunner.Run(authorization, StringCache.CachedString369(), new[] { StringCache.CachedString368(), source, target });
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString370());
                                return;
                            }
                            catch (Exception ex)
                            {
                                ShowErrorAlert(StringCache.CachedString371() + source + StringCache.CachedString372() + target + StringCache.CachedString205(), ex);
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                CommandRunner.Run(authorization, StringCache.CachedString367(), new[]
                {
                    StringCache.CachedString373(),
                    Path.Combine(sourceDirectory, StringCache.CachedString374()),
                    Path.Combine(destinationDirectory, StringCache.CachedString374())
                });
            }
            catch
            {
            }
        }

        private static async Task<bool> WaitForServiceWithLoadingSheetAsync()
        {
            var loadingSheet = LoadingSheet.Show(true, StringCache.CachedString818(), null);
            var timeout = Task.Delay(TimeSpan.FromSeconds(100));
            try
            {
                var helperTask = WaitForHelperAsync(loadingSheet.CancelToken.Token);
                if (await Task.WhenAny(timeout, helperTask) != helperTask)
                {
                    throw new OperationCanceledException();
                }
                await helperTask;
                loadingSheet.CancelToken.Cancel();
            }
            catch (OperationCanceledException)
            {
                loadingSheet.CancelToken.Cancel();
                bool timedOut = timeout.Status == TaskStatus.RanToCompletion;
                if (timedOut)
                {
                    ShowErrorAlert(StringCache.CachedString819(), new Exception(StringCache.CachedString820()));
                }
                else
                {
                    AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString821());
                }
                return false;
            }
            catch (Exception ex)
            {
                loadingSheet.CancelToken.Cancel();
                ShowErrorAlert(StringCache.CachedString822(), new Exception(StringCache.CachedString823(), ex));
                return false;
            }

            return true;
        }

        private static async Task WaitForHelperAsync(CancellationToken cancelToken)
        {
            while (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    var client = await HelperConnector.ConnectAsync(true);
                    client.Dispose();
                    return;
                }
                catch (SocketException)
                {
                    await Delays.Wait(TimeSpan.FromMilliseconds(300));
                }
            }

            cancelToken.ThrowIfCancellationRequested();
        }

        public static async Task RemoveServiceAsync()
        {
            var result = await HelperClient.AuthorizeAsync();
            var authorization = result.GetAuthorization();

            if (result.GetStatus() == AuthorizationStatus.Canceled)
            {
                AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString824());
                return;
            }

            if (result.GetStatus() != AuthorizationStatus.Success)
            {
                ShowErrorAlert(StringCache.CachedString825(), new Exception(StringCache.CachedString826() + result?.ToString()));
                return;
            }

            try
            {
                UnloadService(authorization);
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowException(ex, true, null, null, null);
            }

            try
            {
                CommandRunner.Run(authorization, StringCache.CachedString382(), new[] { StringCache.CachedString368(), StringCache.CachedString354() });
            }
            catch (OperationCanceledException)
            {
                AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString827());
                return;
            }
            catch (Exception ex)
            {
                if (IsPlistInstalled)
                {
                    ShowErrorAlert(StringCache.CachedString828(), ex);
                }
            }

            try
            {
                CommandRunner.Run(authorization, ServiceToolPath, new[] { StringCache.CachedString375(), StringCache.CachedString829(), StringCache.CachedString377() }, false);
            }
            catch (OperationCanceledException)
            {
                AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString827());
                return;
            }
            catch (AuthExecuteBadReturnCodeException ex) when (ex.ReturnCode == 3)
            {
                return;
            }
            catch (Exception ex)
            {
                ShowErrorAlert(StringCache.CachedString830(), ex);
            }
        }

        private static bool QueryServiceFailed(Authorization authorization)
        {
            int exitCode = CommandRunner.Run(authorization, ServiceToolPath, new[] { StringCache.CachedString375(), StringCache.CachedString376(), StringCache.CachedString377() }, false);
            return exitCode != 0;
        }

        public static async Task<bool> InstallServiceAsync(Authorization authorization = null)
        {
            if (authorization == null)
            {
                var result = await HelperClient.AuthorizeAsync();
                authorization = result.GetAuthorization();

                if (result.GetStatus() == AuthorizationStatus.Canceled)
                {
                    AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString831());
                    return false;
                }

                if (result.GetStatus() != AuthorizationStatus.Success)
                {
                    ShowErrorAlert(StringCache.CachedString832(), new Exception(StringCache.CachedString833() + result?.ToString()));
                    return false;
                }
            }

            try
            {
                UnloadService(authorization);
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowException(ex, true, null, null, null);
            }

            try
            {
                if (!LoadService(authorization))
                {
                    AlertPresenter.ShowMessage(StringCache.CachedString355(), StringCache.CachedString834());
                }
            }
            catch (Exception ex)
            {
                ShowErrorAlert(StringCache.CachedString816(), new Exception(StringCache.CachedString835(), ex));
                return false;
            }

            if (!await WaitForServiceWithLoadingSheetAsync())
            {
                return false;
            }

            return true;
        }

        private static bool SetSupportDirectoryPermissions(Authorization authorization)
        {
            string supportDirectory = DirectoryLocator.GetSupportDirectory(true);
            try
            {
                CommandRunner.Run(authorization, StringCache.CachedString378(), new[] { StringCache.CachedString379(), supportDirectory }, false);
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            try
            {
                CommandRunner.Run(authorization, StringCache.CachedString380(), new[] { StringCache.CachedString381(), supportDirectory }, false);
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            return true;
        }

        private static bool RemovePlistFile(Authorization authorization)
        {
            try
            {
                CommandRunner.Run(authorization, StringCache.CachedString382(), new[] { StringCache.CachedString368(), StringCache.CachedString354() });
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            return true;
        }

        private static bool InstallPlistFile(Authorization authorization)
        {
            try
            {
                CommandRunner.Run(authorization, StringCache.CachedString367(), new[] { StringCache.CachedString368(), GetInstalledAppPath, StringCache.CachedString354() });
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            try
            {
                CommandRunner.Run(authorization, StringCache.CachedString383(), new[] { StringCache.CachedString384(), StringCache.CachedString354() });
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            try
            {
                CommandRunner.Run(authorization, StringCache.CachedString380(), new[] { StringCache.CachedString385(), StringCache.CachedString354() });
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            return true;
        }

        private static bool UnloadService(Authorization authorization)
        {
            try
            {
                BeforeRemoveCallback?.Invoke();
            }
            catch
            {
            }

            try
            {
                CommandRunner.Run(authorization, ServiceToolPath, new[] { StringCache.CachedString375(), StringCache.CachedString386(), StringCache.CachedString354() });
            }
            catch (OperationCanceledException)
            {
                return false;
            }

            Thread.Sleep(200);
            return true;
        }

        private static bool LoadService(Authorization authorization)
        {
            try
            {
                CommandRunner.Run(authorization, ServiceToolPath, new[] { StringCache.CachedString375(), StringCache.CachedString387(), StringCache.CachedString388(), StringCache.CachedString354() });
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception(StringCache.CachedString389(), ex);
            }

            return true;
        }
    }
}

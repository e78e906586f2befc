using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.ExceptionManagement;
using AppKit;
using Newtonsoft.Json;
using LocalizationResources;
using App.StringTables;
using AppShell;
using TraceWindows;
namespace Callbacks
{
    public static class SupportReporter
    {
        public static async Task SendTextReport(string message)
        {
            try
            {
                var bundle = ExceptionReporter.CreateBundle(new Exception(StringCache.fO()));
                await SendBundle(bundle, default(CancellationToken), StringCache.fo() + message, StringCache.q(),
                    StringCache.q());
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ReportSilently(ex);
            }
        }

        public static async Task SendBundleReport(global::D.DV source)
        {
            var bundle = ExceptionReporter.CreateBundle(new Exception(source.C()));
            bundle.WebLog = source.b();
            await SendBundle(bundle, CancellationToken.None, source.A(), source.a(), source.B());
        }

        public static async Task SendExceptionReport(Exception exception)
        {
            try
            {
                await SubmitTicket(ExceptionReporter.CreateBundle(exception), StringCache.q());
            }
            catch (OperationCanceledException)
            {
            }
        }

        public static async Task SubmitTicket(ExceptionBundle exception, string description = "")
        {
            var view = new TicketFormView(exception);

            if (!string.IsNullOrEmpty(description))
            {
                view.A().B().StringValue = description;
            }

            var sendTicketDialog = new ChoiceDialog<Action>(null, view, StringCache.q());

            Action logBundle = () => PasteboardHelper.CopyToPasteboard(exception.ToJson(Formatting.Indented));

            while (true)
            {
                var action = await sendTicketDialog.A(Strings.DialogCancelButton, false,
                    new[]
                    {
                        ActionButton<Action>.A(StringCache.fP(), logBundle),
                        ActionButton<Action>.A(Strings.SupportTicketDialogSendNow, null)
                    });

                if (action != null)
                {
                    action();
                    continue;
                }

                view.c();

                string name = view.A().A().StringValue;
                if (string.IsNullOrWhiteSpace(name))
                {
                    HC.A(Strings.SupportTicketDialogNameRequired, view.A().A());
                    continue;
                }

                string email = view.A().a().StringValue;
                if (string.IsNullOrWhiteSpace(email))
                {
                    HC.A(Strings.SupportTicketDialogEmailRequired, view.A().a());
                    continue;
                }

                if (!new EmailAddressAttribute().IsValid(email))
                {
                    HC.A(
                        Strings.SupportTicketDialogEmailInvalid,
                        view.A().a());
                    continue;
                }

                var shortDisplayMessage = view.A().B().StringValue;

                if (exception.Screenshot != null)
                {
                    var sendScreenshot = view.C().A().State == NSCellStateValue.On;

                    AppDelegate.h().SupportTicketSendImage = sendScreenshot;
                }

                if (AppDelegate.h() != null)
                {
                    AppDelegate.h().SupportTicketEmail = email;
                    AppDelegate.h().SupportTicketName = name;
                    AppDelegate.SaveSettings();
                }

                var loadingMessage =
                    IxdaRex.Mac.LoadingSheet.Show(true, Strings.SupportTicketDialogSending, null);

                var cancellationToken = loadingMessage.CancelToken.Token;

                cancellationToken.Register(() => { sendTicketDialog.E(); });

                await Task.Run(() => SendBundle(exception, cancellationToken, name, email,
                    shortDisplayMessage));

                loadingMessage.CancelToken.Cancel();
                AlertPresenter.A(Strings.SupportTicketDialogSent);

                break;
            }
        }

        public static async Task SendBundle(ExceptionBundle exception, CancellationToken cancellationToken, string userName = "", string userEmail = "", string userMessage = "")
        {
            var info = exception.SystemState ?? new List<string>();

            try
            {
                if (AppDelegate.b() != null)
                {
                    info.AddRange(await global::C.Cu.A(AppDelegate.b(), cancellationToken));
                }
            }
            catch
            {
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                if (AppDelegate.B() != null)
                {
                    info.Add(await global::C.Cu.a(AppDelegate.B(), cancellationToken));
                }
            }
            catch
            {
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                if (AppDelegate.B() != null)
                {
                    var serverString = await global::f.fb.a(DirectoryLocator.A(AppDelegate.J()), cancellationToken);
                    if (!string.IsNullOrEmpty(serverString))
                    {
                        info.Add(serverString);
                    }
                }
            }
            catch
            {
            }

            try
            {
                if (AppDelegate.B() != null)
                {
                    var serverString = await global::f.fb.B(DirectoryLocator.A(AppDelegate.J()), cancellationToken);
                    if (!string.IsNullOrEmpty(serverString))
                    {
                        info.Add(serverString);
                    }
                }
            }
            catch
            {
            }

            try
            {
                var entries = new List<global::C.Cu.FileEntry>();

                var persistentEntry = new global::C.Cu.FileEntry();
                persistentEntry.a(StringCache.fQ());
                persistentEntry.A(Path.Combine(DirectoryLocator.A(false), StringCache.dA()));
                entries.Add(persistentEntry);

                var temporaryEntry = new global::C.Cu.FileEntry();
                temporaryEntry.a(StringCache.fq());
                temporaryEntry.A(Path.Combine(DirectoryLocator.A(true), StringCache.dA()));
                entries.Add(temporaryEntry);

                try
                {
                    var customFolder = AppDelegate.B().GetCustomDataFolder();
                    if (!string.IsNullOrEmpty(customFolder))
                    {
                        var customEntry = new global::C.Cu.FileEntry();
                        customEntry.a(StringCache.fR());
                        customEntry.A(Path.Combine(customFolder, StringCache.dA()));
                        entries.Add(customEntry);
                    }
                }
                catch
                {
                }

                var entriesString = await global::C.Cu.A(entries, cancellationToken);
                if (!string.IsNullOrEmpty(entriesString))
                {
                    info.Add(entriesString);
                }
            }
            catch
            {
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var customFolder = AppDelegate.B().GetCustomDataFolder();
                if (!string.IsNullOrEmpty(customFolder))
                {
                    info.Add(StringCache.fr() + customFolder);
                }
            }
            catch (Exception ex)
            {
                info.Add(StringCache.fS() + ex.Message);
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                if (AppDelegate.B() != null)
                {
                    var settingsString = await global::C.Cu.A(AppDelegate.B(), cancellationToken);
                    if (!string.IsNullOrEmpty(settingsString))
                    {
                        info.Add(settingsString);
                    }
                }
            }
            catch
            {
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                info.Add(string.Format(StringCache.fs(), DaemonInstaller.IsPlistInstalled, AppDelegate.J()));
            }
            catch
            {
            }

            cancellationToken.ThrowIfCancellationRequested();

            var lines = new[]
                {
                    StringCache.fT() + global::c.ApplicationVersion.A().a().A() + StringCache.ft() +
                    global::c.ApplicationVersion.A().a().c()
                }
                .Concat(info)
                .ToList();
            lines = lines.Select(line => StringCache.fp() + line).ToList();

            exception.CloudConnectInfo = await global::C.Cu.A(DirectoryLocator.A(AppDelegate.J()), AppDelegate.B(),
                cancellationToken);

            var files = new List<global::D.DG.ReportAttachment>();

            if (exception.Screenshot != null)
            {
                files.Add(new global::D.DG.ReportAttachment(exception.Screenshot, StringCache.fU(),
                    exception.Id + StringCache.fu()));
            }

            files.Add(new global::D.DG.ReportAttachment(exception.ToZip(), StringCache.fV(), StringCache.fV()));

            var systemFiles = new[]
            {
                new global::C.AttachmentFile(StringCache.fv() + ExceptionReporter.LogFileName,
                    Path.Combine(DirectoryLocator.B(false), ExceptionReporter.LogFileName)),
                new global::C.AttachmentFile(StringCache.fW(),
                    Path.Combine(DirectoryLocator.A(false), StringCache.fw())),
                new global::C.AttachmentFile(StringCache.fX(),
                    Path.Combine(DirectoryLocator.A(false), StringCache.Dx())),
                new global::C.AttachmentFile(StringCache.fx(),
                    Path.Combine(DirectoryLocator.B(false), StringCache.C()))
            };

            var userFiles = new[]
            {
                new global::C.AttachmentFile(StringCache.fY() + ExceptionReporter.LogFileName,
                    Path.Combine(DirectoryLocator.B(true), ExceptionReporter.LogFileName)),
                new global::C.AttachmentFile(StringCache.fy(),
                    Path.Combine(DirectoryLocator.A(true), StringCache.fw())),
                new global::C.AttachmentFile(StringCache.fZ(),
                    Path.Combine(DirectoryLocator.A(true), StringCache.Dx())),
                new global::C.AttachmentFile(StringCache.fz(),
                    Path.Combine(DirectoryLocator.B(true), StringCache.C()))
            };

            var archive = await Task.Run(() =>
                ExceptionReporter.Instance.Reporter.A(systemFiles.Concat(userFiles)));

            if (archive != null)
            {
                files.Add(new global::D.DG.ReportAttachment(archive.A(), StringCache.GA(), StringCache.GA()));
            }

            if (exception.ZippedMasterFile != null)
            {
                files.Add(new global::D.DG.ReportAttachment(exception.ZippedMasterFile, StringCache.Ga(),
                    StringCache.Ga()));
            }

            if (!string.IsNullOrEmpty(exception.WebLog))
            {
                using (var streamWriter = new MemoryStream())
                {
                    using (var stream = new StreamWriter(streamWriter))
                    {
                        await stream.WriteAsync(exception.WebLog);
                        await stream.FlushAsync();
                        streamWriter.Position = 0;
                        files.Add(new global::D.DG.ReportAttachment(streamWriter.ToArray(), StringCache.GB(),
                            StringCache.GB()));
                    }
                }
            }

            await global::D.DG.A(
                global::c.ApplicationVersion.A().a(), VersionInfo.J(),
                userName, userEmail, exception.ShortDisplayMessage, userMessage,
                lines.ToArray(), files.ToArray(), cancellationToken);
        }
    }
}

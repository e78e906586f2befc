using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;
using App.Core;
using Events2;
using Newtonsoft.Json.Linq;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Sends an e-mail through the SMTP server of the alert system's e-mail settings. The subject and
    /// body are templates (the body an HTML one, with the alert's history data); a screenshot and a
    /// trace file of the last minutes can go with it. A mail that can't be sent is retried every
    /// <see cref="RetrySeconds"/> by the retry queue, which reports each failure in the alert log.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SendEmail : AlertAction
    {
        private static readonly Lazy<Sessions.RetryQueue> retryQueue = new Lazy<Sessions.RetryQueue>(() => new Sessions.RetryQueue());

        private readonly ConcurrentQueue<MailMessage> _outbox = new ConcurrentQueue<MailMessage>();

        /// <summary>When the retry queue next sends this action's pending mail.</summary>
        internal DateTime _nextRetry;

        public override string TypeID => nameof(SendEmail);

        public override string TypeName => "Send Email";

        public override bool CloudAccessible => true;

        [Setting]
        public string To { get; set; }

        [Setting("Alert on {{Host.PreferredName}}", ProductOS.NotSpecified, true)]
        public string Subject { get; set; }

        [Setting("<p>{{AlertName}}: {{Host.FullDisplayName}} ({{DestinationHost.PreferredName}}) at {{Now}}</p>{{Image}}{{{HistoryData}}}", ProductOS.NotSpecified, true)]
        public string Body { get; set; }

        [Setting(false)]
        public bool IncludeImage { get; set; }

        [Setting(false)]
        public bool IncludePP2 { get; set; }

        [Setting(3600)]
        public double SecondsToInclude { get; set; }

        [Setting(60)]
        public int RetrySeconds { get; set; }

        [MetaUI.MetaSettingIgnore]
        public SaveImage.CreatePlatformCanvasDelegate CreatePlatformCanvas { get; set; }

        [MetaUI.MetaSettingIgnore]
        public SaveImage.PP2ExportPlatformInfoDelegate PP2ExportPlatformInfo { get; set; }

        /// <summary>The inline parts of the last mail built (their template token and content id).</summary>
        [MetaUI.MetaSettingIgnore]
        public List<AttachToken> AttachTokens { get; } = new List<AttachToken>();

        public override async Task PerformActionAsync(AlertState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            MailMessage message = await BuildMessageAsync();
            _outbox.Enqueue(message);
            _nextRetry = global::Utils.Clock.Now;
            retryQueue.Value.AddEmail(this);
            LastPerformResultDescription = "Email queued to " + To;
        }

        public override async Task<string> PerformTestAlertAsync()
        {
            MailMessage message = await BuildMessageAsync();
            _outbox.Enqueue(message);
            await SendEmailAsync();
            var result = new JObject();
            result["To"] = To;
            result["Subject"] = message.Subject;
            return result.ToString();
        }

        protected override Task PerformStopAsync()
        {
            if (retryQueue.IsValueCreated)
                retryQueue.Value.RemoveEmail(this);
            return Task.CompletedTask;
        }

        /// <summary>Sends the pending mail, oldest first; a failure leaves the rest pending and is thrown.</summary>
        internal async Task SendEmailAsync()
        {
            var settings = AlertSystem?.EmailSettings;
            if (settings == null || string.IsNullOrWhiteSpace(settings.SmtpServer))
                throw new ConfigurationException("No SMTP server is set for alert e-mail.");

            using (var client = new SmtpClient(settings.SmtpServer, settings.SmtpPort > 0 ? settings.SmtpPort : 25))
            {
                client.EnableSsl = settings.UseSsl;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                if (!string.IsNullOrEmpty(settings.UserName))
                    client.Credentials = new NetworkCredential(settings.UserName, settings.Password);

                while (_outbox.TryPeek(out MailMessage message))
                {
                    if (message.From == null)
                        message.From = new MailAddress(string.IsNullOrWhiteSpace(settings.FromAddress) ? FirstRecipient() : settings.FromAddress);
                    await client.SendMailAsync(message);
                    _outbox.TryDequeue(out _);
                    message.Dispose();
                }
            }
        }

        private string FirstRecipient()
        {
            foreach (string part in (To ?? string.Empty).Split(',', ';'))
            {
                if (!string.IsNullOrWhiteSpace(part))
                    return part.Trim();
            }
            throw new ConfigurationException("No recipient is set for the e-mail action.");
        }

        private async Task<MailMessage> BuildMessageAsync()
        {
            if (string.IsNullOrWhiteSpace(To))
                throw new ConfigurationException("No recipient is set for the e-mail action.");

            AlertTemplateDataSource defaults = CreateDefaultTemplateDataSource();
            AlertConditionConfig conditionConfig = Alert?.Condition?.GetConfig() ?? new AlertConditionConfig { ConfigData = new JObject() };
            var dataSource = EmailAlertTemplateDataSource.Create(defaults, conditionConfig);

            var message = new MailMessage();
            foreach (string part in To.Split(',', ';'))
            {
                if (!string.IsNullOrWhiteSpace(part))
                    message.To.Add(new MailAddress(part.Trim()));
            }

            var extra = new Dictionary<string, object> { ["Image"] = string.Empty };
            AttachTokens.Clear();
            Attachment image = IncludeImage ? await CreateImageAttachmentAsync() : null;
            if (image != null)
            {
                var token = new AttachToken
                {
                    Token = "Image",
                    ContentId = image.ContentId,
                    Params = new Dictionary<string, object> { ["width"] = 1400 },
                };
                AttachTokens.Add(token);
                extra[token.Token] = "<img src=\"cid:" + token.ContentId + "\"/>";
                message.Attachments.Add(image);
            }
            if (IncludePP2)
            {
                Attachment trace = await CreateTraceAttachmentAsync();
                if (trace != null)
                    message.Attachments.Add(trace);
            }

            dataSource.IsHtml = false;
            message.Subject = (await RenderTemplateAsync(Subject, dataSource, null, false)).Replace('\r', ' ').Replace('\n', ' ');
            dataSource.IsHtml = true;
            message.Body = await RenderTemplateAsync(Body, dataSource, extra, true);
            message.IsBodyHtml = true;
            return message;
        }

        private async Task<Attachment> CreateImageAttachmentAsync()
        {
            if (CreatePlatformCanvas == null || Collector == null)
                return null;
            var shooter = new SaveImage { CreatePlatformCanvas = CreatePlatformCanvas, PP2ExportPlatformInfo = PP2ExportPlatformInfo };
            var canvas = await shooter.GetScreenshotAsync(TimeSpan.FromSeconds(SecondsToInclude), 1400, 400, PingServer, LicenseService,
                Collector, Host ?? Collector.GetTargetHost(), true, false, null);
            if (canvas == null)
                return null;
            var stream = new MemoryStream();
            canvas.GetImage().SaveAsPng(stream);
            stream.Position = 0;
            var attachment = new Attachment(stream, "screenshot.png", "image/png");
            attachment.ContentId = Guid.NewGuid().ToString("N");
            attachment.ContentDisposition.Inline = true;
            return attachment;
        }

        private async Task<Attachment> CreateTraceAttachmentAsync()
        {
            if (!(AlertSystem is AlertSystem alertSystem) || alertSystem.PingServer == null || Collector == null)
                return null;
            var range = await Collector.GetDataTemporalsAsync();
            DateTime start = range.Start > range.End - TimeSpan.FromSeconds(SecondsToInclude) ? range.Start : range.End - TimeSpan.FromSeconds(SecondsToInclude);
            byte[] bytes = await alertSystem.PingServer.SavePP2Async(Collector.CollectorID, start, range.End, 10000,
                alertSystem.LicenseService.GetCurrent().EffectiveMode);
            string name = A.PathFormatter.FilenameEncode((Host ?? Collector.TargetHost)?.PreferredName ?? Collector.CollectorID, null, false) + ".pp2";
            return new Attachment(new MemoryStream(bytes), name, "application/octet-stream");
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;
using Caching;

namespace Seldevel.Licensing
{
    /// <summary>
    /// The licence service the program creates. It keeps the licence state in a settings file
    /// (<see cref="LicenseSettings"/>) and asks the licence server named there for every decision a key
    /// needs: key validation, power-up links, overuse and refreshes. An install with no key accepted by
    /// the server is Unlicensed and runs in Free mode; a mode is only applied when the licence entitles it.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class LicenseManager : ILicenseService
    {
        public const string FileName = "License.json";

        private static readonly TimeSpan ServerTimeout = TimeSpan.FromSeconds(15);

        private readonly object gate = new object();
        private readonly string path;
        private LicenseSettings settings;
        private LicenseRecord current;
        private AppShell.SummaryCollector summaryCollector;

        public event LicenseChangedHandler LicenseApplied;
        public event LicenseChangedHandler RemoteLicenseApplied;

        /// <param name="settingsFolder">The folder the licence settings file is kept in.</param>
        public LicenseManager(string settingsFolder)
        {
            path = Path.Combine(settingsFolder, FileName);
            settings = Load(path);
            current = Evaluate(settings, false);
        }

        public LicenseSettings Settings { get { lock (gate) return settings.Clone(); } }

        /// <summary>Points the manager at a licence server and saves the setting.</summary>
        public void SetServerUrl(string url)
        {
            lock (gate)
            {
                settings.ServerUrl = url;
                Save();
            }
        }

        public void SetSummaryCollector(AppShell.SummaryCollector collector) => summaryCollector = collector;

        public AppShell.SummaryCollector GetSummaryCollector() => summaryCollector;

        public ILicense GetCurrent() { lock (gate) return current; }

        public Task<ILicense> GetCurrentLicenseAsync() => Task.FromResult(GetCurrent());

        public LicenseStatusMode GetMode() => GetCurrent().EffectiveMode;

        public EntitlementSource GetEntitlementSource() => current.Source;

        public bool IsFreeMode() => GetCurrent().IsFreeMode();

        public LicenseStatusMode GetStoredEffectiveMode()
        {
            lock (gate) return IsMode(settings.EffectiveMode) ? settings.EffectiveMode : LicenseStatusMode.Free;
        }

        /// <summary>Re-reads the stored state and evaluates it again (nothing stored is trusted as valid).</summary>
        public ILicense ValidateLicense()
        {
            lock (gate)
            {
                settings = Load(path);
                current = Evaluate(settings, current?.Applied ?? false);
                return current;
            }
        }

        /// <summary>
        /// A local check of the key's form only: whether it can be sent for validation. Every key must then
        /// be checked with the licence server.
        /// </summary>
        public bool CanApplyLicenseKey(string licenseKey, out KeyApplyResult parsedKey, out string error)
        {
            parsedKey = null;
            error = null;
            string key = NormaliseKey(licenseKey);
            if (key == null)
            {
                error = InvalidReason.InvalidKeyString.ToString();
                return false;
            }
            parsedKey = new KeyApplyResult(key, true);
            return true;
        }

        public async Task<ILicense> ValidateLicenseKeyAsync(string licenseKeyString, string iConsentPassword, string iConsentID, string contactAddress = null)
        {
            if (!CanApplyLicenseKey(licenseKeyString, out KeyApplyResult parsed, out string error))
                return Refused(InvalidReason.InvalidKeyString, error, null, licenseKeyString, iConsentPassword, iConsentID, contactAddress);

            var request = new LicenseServerRequest
            {
                Action = nameof(ValidateLicenseKeyAsync),
                Key = parsed.Key,
                Username = iConsentPassword,
                Email = iConsentID,
                Contact = contactAddress,
                MachineName = Environment.MachineName
            };
            return await AskServerAsync(request, parsed.Key, iConsentPassword, iConsentID, contactAddress).ConfigureAwait(false);
        }

        public async Task<ILicense> HandlePowerUpUrlAsync(Uri uri)
        {
            var request = new LicenseServerRequest
            {
                Action = nameof(HandlePowerUpUrlAsync),
                Url = uri?.ToString(),
                MachineName = Environment.MachineName
            };
            return await AskServerAsync(request, null, null, null, null).ConfigureAwait(false);
        }

        /// <summary>Stores the key and the chosen mode, then applies the licence they give.</summary>
        public void ApplyLicense(string licenseID, LicenseStatusMode effectiveMode)
        {
            LicenseRecord applied;
            lock (gate)
            {
                if (!string.IsNullOrEmpty(licenseID))
                    settings.Key = NormaliseKey(licenseID) ?? settings.Key;
                if (IsMode(effectiveMode))
                    settings.EffectiveMode = effectiveMode;
                Save();
                current = Evaluate(settings, true);
                applied = current;
            }
            LicenseApplied?.Invoke(applied);
        }

        /// <summary>Stores the key and mode to be used at the next start; the running licence stays.</summary>
        public void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode)
        {
            lock (gate)
            {
                if (!string.IsNullOrEmpty(licenseID))
                    settings.Key = NormaliseKey(licenseID) ?? settings.Key;
                if (IsMode(mode))
                    settings.EffectiveMode = mode;
                Save();
            }
        }

        /// <summary>
        /// Runs in another mode when the licence entitles it; otherwise the current licence stays and the
        /// answer carries EffectiveModeNotEntitled.
        /// </summary>
        public ILicense ChangeEffectiveMode(LicenseStatusMode mode)
        {
            LicenseRecord changed;
            lock (gate)
            {
                if (!IsEntitled(current, mode))
                    return current.WithFault(InvalidReason.EffectiveModeNotEntitled, null).With(current.EffectiveMode, current.Applied);
                settings.EffectiveMode = mode;
                Save();
                current = current.With(mode, true);
                changed = current;
            }
            LicenseApplied?.Invoke(changed);
            return changed;
        }

        public void ContinueOveruse(string licenseID) => RefreshAsync(nameof(ContinueOveruse), licenseID).GetAwaiter().GetResult();

        public void RefreshFromServer(string licenseID) => RefreshAsync(nameof(RefreshFromServer), licenseID).GetAwaiter().GetResult();

        public string[] GetDebugInfo(bool incBundleValues, bool includeKey)
        {
            LicenseRecord license = (LicenseRecord)GetCurrent();
            var lines = new List<string>
            {
                nameof(ILicense.Status) + "=" + license.Status,
                nameof(ILicense.EffectiveMode) + "=" + license.EffectiveMode,
                nameof(ILicense.Edition) + "=" + license.Edition,
                nameof(InvalidReason) + "=" + license.Reason,
                nameof(EntitlementSource) + "=" + license.Source,
                nameof(LicenseSettings.ServerUrl) + "=" + Settings.ServerUrl
            };
            if (incBundleValues && license.Error != null)
                lines.Add(nameof(ExceptionBundle) + "=" + license.Error.ExceptionType);
            if (includeKey)
                lines.Add(nameof(LicenseSettings.Key) + "=" + license.Key);
            return lines.ToArray();
        }

        /// <summary>Locks the licence: the program can no longer run until a key is accepted.</summary>
        internal void Lock()
        {
            LicenseRecord locked;
            lock (gate)
            {
                settings.Locked = true;
                Save();
                current = Evaluate(settings, current.Applied);
                locked = current;
            }
            LicenseApplied?.Invoke(locked);
        }

        /// <summary>Applies a licence record in a mode; a mode it does not entitle gives its own default mode.</summary>
        internal void Apply(LicenseRecord license, LicenseStatusMode mode)
        {
            LicenseRecord applied;
            lock (gate)
            {
                LicenseStatusMode effective = IsEntitled(license, mode) ? mode : DefaultMode(license);
                if (license.IsValid() && !string.IsNullOrEmpty(license.Key))
                    settings.Key = license.Key;
                if (IsMode(effective))
                    settings.EffectiveMode = effective;
                Save();
                current = license.With(effective, true);
                applied = current;
            }
            LicenseApplied?.Invoke(applied);
        }

        private async Task RefreshAsync(string action, string licenseID)
        {
            var request = new LicenseServerRequest { Action = action, Key = NormaliseKey(licenseID), MachineName = Environment.MachineName };
            LicenseRecord answer = await AskServerAsync(request, request.Key, null, null, null).ConfigureAwait(false);
            LicenseRecord refreshed;
            lock (gate)
            {
                // The answer never makes the running licence better than the server says; a refusal keeps
                // the current status and records the server's fault.
                current = answer.IsValid() ? answer.With(DefaultMode(answer), true) : current.WithFault(current.Reason, answer.Error);
                refreshed = current;
            }
            RemoteLicenseApplied?.Invoke(refreshed);
        }

        /// <summary>Sends a request to the licence server and turns its answer into a licence record.</summary>
        private async Task<LicenseRecord> AskServerAsync(LicenseServerRequest request, string key, string username, string email, string contact)
        {
            string url;
            lock (gate) url = settings.ServerUrl;

            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out Uri serverUri))
                return Refused(InvalidReason.VERIFICATION_SERVICE_UNREACHABLE, null, null, key, username, email, contact);

            string body;
            try
            {
                using (var client = new HttpClient { Timeout = ServerTimeout })
                using (var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await client.PostAsync(serverUri, content).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is IOException)
            {
                return Refused(InvalidReason.VERIFICATION_SERVICE_UNREACHABLE, ex.Message, ex, key, username, email, contact);
            }

            LicenseServerAnswer answer;
            try
            {
                answer = JsonConvert.DeserializeObject<LicenseServerAnswer>(body);
            }
            catch (JsonException ex)
            {
                return Refused(InvalidReason.VERIFICATION_SERVICE_RESPONSE_INVALID, ex.Message, ex, key, username, email, contact);
            }
            if (answer == null)
                return Refused(InvalidReason.VERIFICATION_SERVICE_RESPONSE_INVALID, null, null, key, username, email, contact);

            if (answer.Valid)
            {
                // A positive answer is only good when it is signed with the vendor's key, which this build
                // does not have; an unsigned "valid" cannot be told from a forged one.
                return Refused(InvalidReason.InvalidSignature, answer.Message, null, key, username, email, contact);
            }

            InvalidReason reason = Enum.TryParse(answer.Reason, true, out InvalidReason parsed) && parsed != InvalidReason.None
                ? parsed
                : InvalidReason.KeyNotOK;
            return Refused(reason, answer.Message, null, key, username, email, contact);
        }

        /// <summary>A licence the server did not accept: Unlicensed, Free mode, with the fault and its report.</summary>
        private LicenseRecord Refused(InvalidReason reason, string message, Exception cause, string key, string username, string email, string contact)
        {
            var refusal = new LicenseRefusedException(reason, message, cause);
            return new LicenseRecord(this, LicenseStatusMode.Unlicensed, LicenseStatusMode.Free, LicenseStatusMode.Free, reason,
                message, new ExceptionBundle(refusal), key, username, email, contact, EntitlementSource.None, false);
        }

        /// <summary>
        /// The licence the stored state gives. Nothing stored makes a licence valid: a key counts only once
        /// the licence server has accepted it, so a stored key still waits for the server's check.
        /// </summary>
        private LicenseRecord Evaluate(LicenseSettings stored, bool applied)
        {
            InvalidReason reason;
            if (stored.Locked)
                reason = InvalidReason.LOCKED;
            else if (string.IsNullOrEmpty(stored.Key))
                reason = InvalidReason.NOT_ACTIVATED;
            else
                reason = InvalidReason.ServerCheckRequired;

            LicenseStatusMode status = stored.Locked ? LicenseStatusMode.Restricted : LicenseStatusMode.Unlicensed;
            return new LicenseRecord(this, status, LicenseStatusMode.Free, LicenseStatusMode.Free, reason, null, null,
                stored.Key, stored.Username, stored.Email, stored.Contact, stored.Source, applied);
        }

        private static bool IsMode(LicenseStatusMode mode) =>
            mode == LicenseStatusMode.Free || mode == LicenseStatusMode.Standard ||
            mode == LicenseStatusMode.Professional || mode == LicenseStatusMode.Sidekick;

        private static int Rank(LicenseStatusMode mode)
        {
            switch (mode)
            {
                case LicenseStatusMode.Free: return 1;
                case LicenseStatusMode.Standard: return 2;
                case LicenseStatusMode.Professional: return 3;
                default: return 0;
            }
        }

        /// <summary>Free is always allowed; a valid licence allows its edition and the modes below it.</summary>
        private static bool IsEntitled(LicenseRecord license, LicenseStatusMode mode)
        {
            if (mode == LicenseStatusMode.Free)
                return true;
            if (!IsMode(mode) || !license.IsValid())
                return false;
            if (mode == LicenseStatusMode.Sidekick || license.Edition == LicenseStatusMode.Sidekick)
                return mode == license.Edition;
            return Rank(mode) <= Rank(license.Edition);
        }

        private static LicenseStatusMode DefaultMode(LicenseRecord license) =>
            license.IsValid() && IsMode(license.Edition) ? license.Edition : LicenseStatusMode.Free;

        /// <summary>The key without spaces; null when it is empty or holds anything but letters, digits and dashes.</summary>
        private static string NormaliseKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return null;
            var builder = new StringBuilder();
            foreach (char ch in key.Trim())
            {
                if (char.IsWhiteSpace(ch))
                    continue;
                if (!char.IsLetterOrDigit(ch) && ch != '-')
                    return null;
                builder.Append(char.ToUpperInvariant(ch));
            }
            return builder.Length == 0 ? null : builder.ToString();
        }

        private static LicenseSettings Load(string file)
        {
            try
            {
                if (File.Exists(file))
                    return JsonConvert.DeserializeObject<LicenseSettings>(File.ReadAllText(file)) ?? new LicenseSettings();
            }
            catch (JsonException)
            {
            }
            return new LicenseSettings();
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        /// <summary>What the manager sends the licence server.</summary>
        private sealed class LicenseServerRequest
        {
            public string Action { get; set; }
            public string Key { get; set; }
            public string Username { get; set; }
            public string Email { get; set; }
            public string Contact { get; set; }
            public string Url { get; set; }
            public string MachineName { get; set; }
        }

        /// <summary>What the licence server answers.</summary>
        private sealed class LicenseServerAnswer
        {
            public bool Valid { get; set; }
            public string Reason { get; set; }
            public string Message { get; set; }
        }
    }

    /// <summary>The licence server refused a key or request (or could not be asked).</summary>
    public class LicenseRefusedException : Exception
    {
        public LicenseRefusedException(InvalidReason reason, string message, Exception inner)
            : base(string.IsNullOrEmpty(message) ? reason.ToString() : message, inner)
        {
            Reason = reason;
        }

        public InvalidReason Reason { get; }
    }
}

/*
 * Finds license packages of three kinds by their packagePath and turns each one licensed for the
 * current mode into a packet generator, a column definition or an alert action. All three methods
 * read the same lazily built Packages sequence, skip packages that
 * LicensePackageExtensions.IsLicensedFor rejects, and read further files relative to each
 * package's packageName using file names taken from its manifest. Alert actions are also served
 * through screenServer.ResourceLoader handlers registered here. Their script is loaded through
 * that loader and kept in the manifest, and they are built later on demand through
 * AlertActionType.Constructor.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using App.StringTables;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Seldevel.Licensing;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace GraphWidgets {
    public static partial class AlertPackageLoader {
        private const string PublicKey = "-----BEGIN PUBLIC KEY-----\nMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnVOY9CXFlzDNSy+EmWek\n8AUzbo7/9WwIUn4nITX35X6AI2W5HJm5dzVaXOaP3oN8Dbei0zqwZOyqgmYxUdCV\nV3pAZqPekodDMa+eQxo59zuDNDCAjp2xb8qwG5l0OWA8rU8GsVcED6H2SguXt+1E\nQNwOxRLoszilgvjUze8Q8WxpVz1ihwYiv7dv/RoAqPkULkiayvZZxo5FLhsRmGWn\nzmqbzzh8Lkg4B8jJf8uKhVxBNNNAQYJtJBV3uqHIWHUvybfl3tRpOTsHwMLIP/N4\nbhU+ee+J9chS5sQqjJfv8mcJcDeoGdNm2i96M+C8FFq3CaZ13mIkpcn1cvip1U1V\neQIDAQAB\n-----END PUBLIC KEY-----";

        public static IEnumerable<PacketGenInfo> EnumeratePacketGenerators(LicenseStatusMode mode) {
            if (mode == LicenseStatusMode.Expired || mode == LicenseStatusMode.None) {
                yield return null;
            }

            // Reading Packages.Value runs EnumeratePackages on the first access only; this method
            // and the two registration methods share that result.
            var packages = Packages.Value.Where(x => x.packagePath == StringCache.CachedString948());

            foreach (var package in packages) {
                if (!LicensePackageExtensions.IsLicensedFor(package, mode)) {
                    continue;
                }
                var manifest = package.manifest;

                // The lambdas capture package, so no files are read while enumerating. Each file
                // is read only when a generator, settings object or meta object is created, and
                // GetEngineJavascriptCode reads the script again on every call.
                Func<PacketGenInfo, JavascriptPacketGen> createGenerator = info => {
                    var generator = new JavascriptPacketGen(info);
                    // The true argument makes disposing the HttpClient also dispose its handler.
                    generator.PlatformHttpClientFactory = () => new HttpClient(new HttpClientHandler(), true);

                    generator.GetEngineJavascriptCode = () => {
                        var path = Path.Combine(package.packageName, info.OtherParameters.Value<string>(StringCache.Fb()));
                        var script = File.ReadAllText(path, Encoding.UTF8);
                        return script;
                    };

                    return generator;
                };

                // ExpandoObjectConverter makes nested JSON objects come out as ExpandoObjects
                // instead of JObjects, so Settings can be used dynamically.
                Func<PacketGenInfo, JavascriptPacketGenSettings> createSettings = info => {
                    var generatorSettings = new JavascriptPacketGenSettings();
                    var path = Path.Combine(package.packageName, info.OtherParameters.Value<string>(StringCache.CachedString946()));
                    var json = File.ReadAllText(path, Encoding.UTF8);
                    generatorSettings.Settings = JsonConvert.DeserializeObject<ExpandoObject>(json, new ExpandoObjectConverter());
                    return generatorSettings;
                };

                // Builds the editor metadata from two text files named in the manifest, plus the
                // given settings serialized through MetaSettings.
                App.Networking.MetaStuffFactory metaFactory = (info, settings) => {
                    var traitsPath = Path.Combine(package.packageName, info.OtherParameters.Value<string>(StringCache.CachedString947()));
                    var templatePath = Path.Combine(package.packageName, info.OtherParameters.Value<string>(StringCache.EA()));

                    return new MetaStuff() {
                        Traits = File.ReadAllText(traitsPath, Encoding.UTF8),
                        Template = File.ReadAllText(templatePath, Encoding.UTF8),
                        Settings = new MetaUI.MetaSettings(settings).Serialize(false)
                    };
                };

                // OtherParameters is the manifest itself. When the factories receive this same
                // PacketGenInfo, info.OtherParameters resolves their file names from the package's
                // own manifest.
                yield return new PacketGenInfo() {
                    ID = manifest.Value<string>(StringCache.ez()),
                    Name = manifest.Value<string>(StringCache.eY()),
                    CreateGenerator = info => createGenerator(info),
                    CreateSettings = info => createSettings(info),
                    SettingMetaFactory = metaFactory,
                    OtherParameters = manifest
                };
            }
        }

        /// <summary>
        /// Each licensed column package contributes a JSON definition file plus a second file whose
        /// text is stored inside the definition before ColumnDefJs is built. A missing definition
        /// file skips the package. Only that file is checked: if the second file is missing,
        /// File.ReadAllText throws FileNotFoundException and the remaining packages are not
        /// registered.
        /// </summary>
        public static void RegisterLicensedColumns(LicenseStatusMode mode) {
            var packages = Packages.Value.Where(x => x.packagePath == StringCache.CachedString949());

            foreach (var package in packages) {
                if (!LicensePackageExtensions.IsLicensedFor(package, mode)) {
                    continue;
                }
                var packageName = package.packageName;
                var item = package.manifest;
                // A null packageName falls back to a fixed base folder, so Path.Combine never
                // receives null here.
                var path = Path.Combine(packageName ?? StringCache.q(), item.Value<string>(StringCache.ex()));

                if (!File.Exists(path)) {
                    continue;
                }
                var FileContents = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path));
                // The second file's name is the manifest's name value with a fixed suffix
                // appended.
                var fileName = Path.Combine(packageName ?? StringCache.q(), item.Value<string>(StringCache.eY()) + StringCache.ey());
                var fileContents = File.ReadAllText(fileName);
                FileContents[StringCache.eZ()] = fileContents;
                var col = new Seldevel.ColumnDefJs(FileContents);
                Seldevel.Common.UserDataManager.AddColumn(col);
            }
        }

        public static void RegisterCustomColumns(SettingStorage storage) {
            var names = storage.GetCustomColumnNames();
            // Empty names are dropped. Duplicate names are not filtered here, so each occurrence
            // is passed to AddColumn.
            var columns = names.Where(x => x.Length > 0).Select(x => new Seldevel.CustomValueColumnDef(x));
            foreach (var col in columns) {
                Seldevel.Common.UserDataManager.AddColumn(col);
            }
        }

        public static void RegisterAlertActions(ScreenService.ScreenServer screenServer, global::e.ApplicationContext context, Seldevel.Alerts.AlertSystem alertSystem, Seldevel.Licensing.ILicenseService licenseService) {
            // The ?? keeps a ModulePath that is already set.
            App.Common.HtmlDocument.ModulePath = App.Common.HtmlDocument.ModulePath ?? PackagesRoot; // the scripts' module folder: the packages
            LicenseStatusMode mode = licenseService.GetCurrent().D();

            var packages = Packages.Value.Where(x => x.packagePath == StringCache.CachedString950());

            foreach (var package in packages) {
                if (!LicensePackageExtensions.IsLicensedFor(package, mode)) {
                    continue;
                }
                var NewAction = package.manifest;

                var AlertAction = new Seldevel.Alerts.AlertActionType();
                AlertAction.ID = NewAction.Value<string>(StringCache.ez());
                AlertAction.Name = NewAction.Value<string>(StringCache.eY());
                // The first package with a given ID wins, and this check keeps the final
                // AlertActions.Add from hitting a key that is already there.
                if (alertSystem.AlertActions.ContainsKey(AlertAction.ID)) {
                    continue;
                }
                var enabledInTrial = NewAction.Value<bool>(StringCache.FA());

                // In Trial mode, only actions whose manifest flag allows trial use are registered.
                if (mode == LicenseStatusMode.Trial && !enabledInTrial) {
                    continue;
                }
                // A virtual resource prefix built from a fixed head, the manifest's folder value
                // and a separator; for a folder value "x" it is head + "x" + separator. All of the
                // action's resources are requested under it.
                var InternalActionResPath = StringCache.Fa() + NewAction.Value<string>(StringCache.FB()) + Path.DirectorySeparatorChar.ToString();

                // A package unpacked on disk gets a handler only in Restricted mode; an archived
                // package always gets one.
                if (package.archive == null)
                {
                    if (mode == LicenseStatusMode.Restricted)
                    {
                        // The handler returns early once e.el is set and sets e.el only after
                        // filling e.eL. It only answers paths that start with the prefix and carry
                        // a non-blank remainder.
                        screenServer.ResourceLoader.A(new EventHandler<ScreenService.ResourceRequestEventArgs>((sender, e) => {
                            if (e.el) {
                                return;
                            }
                            if (!e.ek.StartsWith(InternalActionResPath, StringComparison.Ordinal)) {
                                return;
                            }
                            var innerPath = e.ek.Substring(InternalActionResPath.Length);

                            if (string.IsNullOrWhiteSpace(innerPath)) {
                                return;
                            }
                            var newPath = Path.Combine(package.packageName, innerPath);
                            // e.ek is replaced with the real file path under packageName before
                            // the bytes are read from it.
                            e.ek = newPath;
                            e.eL = File.ReadAllBytes(e.ek);
                            e.el = true;
                        }));
                    }
                } else {
                    screenServer.ResourceLoader.A(new EventHandler<ScreenService.ResourceRequestEventArgs>((sender, e) => {
                        if (e.el) {
                            return;
                        }
                        if (!e.ek.StartsWith(InternalActionResPath, StringComparison.Ordinal)) {
                            return;
                        }
                        var innerPath = e.ek.Substring(InternalActionResPath.Length);

                        if (string.IsNullOrWhiteSpace(innerPath)) {
                            return;
                        }
                        // package is captured and read each time a request arrives, so archive is
                        // checked again here.
                        if (null == package.archive) {
                            return;
                        }
                        e.eL = ReadEntry(package.archive, innerPath);
                        e.el = true;
                    }));
                }

                // The handler is added before this load so that it can serve the request for the
                // script.
                var script = screenServer.ResourceLoader.c(InternalActionResPath + NewAction.Value<string>(StringCache.Fb()));

                // The script text is kept in the manifest, and CreateAlert reads it back from
                // there for every alert it builds.
                NewAction[StringCache.eZ()] = script;

                // Each call returns a new ScriptedAlertAction tied to this action's ID and the
                // shared context, alert system and license service, and loads its settings JSON
                // again through the resource loader.
                Seldevel.Alerts.AlertAction CreateAlert() {
                    var alert = new Seldevel.Alerts.Actions.ScriptedAlertAction();
                    alert.ActionType = AlertAction.ID;
                    alert.PingServer = context;
                    alert.AlertSystem = alertSystem;
                    alert.LicenseService = licenseService;
                    alert.Engine.A(StringCache.CachedString951() + AlertAction.Name);

                    // Only the action with this one ID gets a callback to
                    // LaunchAlertSettings.IsLaunchExecutableAlertEnabled, and it is added before
                    // the script text is passed in.
                    if (AlertAction.ID == StringCache.CachedString952()) {
                        alert.Engine.A(StringCache.CachedString881(), new Func<bool>(LaunchAlertSettings.IsLaunchExecutableAlertEnabled));
                    }

                    alert.Engine.a(NewAction.Value<string>(StringCache.eZ()));

                    var settingsJson = screenServer.ResourceLoader.c(InternalActionResPath + NewAction.Value<string>(StringCache.CachedString946()));

                    var converter = new ExpandoObjectConverter();
                    var settings = JsonConvert.DeserializeObject<ExpandoObject>(settingsJson, converter);

                    alert.Settings = settings;
                    return alert;
                }

                AlertAction.Constructor = CreateAlert;

                var EditorIncludeFilename = NewAction.Value<string>(StringCache.EA());
                var MetaAdditionalPackages = NewAction.Value<string>(StringCache.Ea());
                var ClientJSFilename = NewAction.Value<string>(StringCache.EB());

                AlertAction.Path = InternalActionResPath;
                AlertAction.Package = NewAction;
                // Optional file names get the resource prefix, so "editor.js" becomes prefix +
                // "editor.js"; a missing or empty value becomes string.Empty.
                AlertAction.EditorIncludeFilename = !string.IsNullOrEmpty(EditorIncludeFilename) ? InternalActionResPath + EditorIncludeFilename : string.Empty;
                AlertAction.MetaIncludeFilename = !string.IsNullOrEmpty(MetaAdditionalPackages) ? InternalActionResPath + MetaAdditionalPackages : string.Empty;
                AlertAction.ClientJSFilename = !string.IsNullOrEmpty(ClientJSFilename) ? InternalActionResPath + ClientJSFilename : string.Empty;

                alertSystem.AlertActions.Add(AlertAction.ID, AlertAction);
            }
        }

        private static readonly string PackagesRoot = StringResources.A(Path.Combine(StringCache.FC()), true);

        /// <summary>
        /// Lazy's default thread-safe mode runs EnumeratePackages once even when several threads
        /// read Value at the same time.
        /// </summary>
        private static Lazy<IEnumerable<LicensePackage>> Packages = new Lazy<IEnumerable<LicensePackage>>(() => EnumeratePackages());
    }
}

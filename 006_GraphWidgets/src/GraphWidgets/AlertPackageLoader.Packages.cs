using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GraphWidgets {
    public static partial class AlertPackageLoader {
        /// <summary>
        /// The packages in the application's package folder (<see cref="PackagesRoot"/>): each folder
        /// under it is a kind of package (packet generators, columns, alert actions) and holds the
        /// packages of that kind, each a folder or a zip archive whose top-level JSON file is its manifest.
        /// A package without a readable manifest is left out.
        /// </summary>
        private static IEnumerable<LicensePackage> EnumeratePackages() {
            var packages = new List<LicensePackage>();
            if (string.IsNullOrEmpty(PackagesRoot) || !Directory.Exists(PackagesRoot)) {
                return packages;
            }
            foreach (var kindFolder in Directory.GetDirectories(PackagesRoot).OrderBy(x => x, StringComparer.Ordinal)) {
                var kind = Path.GetFileName(kindFolder);
                foreach (var folder in Directory.GetDirectories(kindFolder).OrderBy(x => x, StringComparer.Ordinal)) {
                    var manifest = ReadManifest(Directory.GetFiles(folder, "*.json").OrderBy(x => x, StringComparer.Ordinal).Select(File.ReadAllText));
                    if (manifest != null) {
                        packages.Add(new LicensePackage { manifest = manifest, packageName = folder, packagePath = kind });
                    }
                }
                foreach (var file in Directory.GetFiles(kindFolder).OrderBy(x => x, StringComparer.Ordinal)) {
                    ZipArchive archive;
                    try {
                        archive = ZipFile.OpenRead(file);
                    } catch (InvalidDataException) {
                        continue;
                    } catch (IOException) {
                        continue;
                    }
                    var manifest = ReadManifest(archive.Entries
                        .Where(e => !e.FullName.Contains('/') && e.Name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                        .OrderBy(e => e.Name, StringComparer.Ordinal)
                        .Select(e => Utf8Text(ReadEntry(archive, e.FullName))));
                    if (manifest == null) {
                        archive.Dispose();
                        continue;
                    }
                    packages.Add(new LicensePackage {
                        manifest = manifest,
                        packageName = Path.Combine(kindFolder, Path.GetFileNameWithoutExtension(file)),
                        packagePath = kind,
                        archive = archive
                    });
                }
            }
            return packages;
        }

        /// <summary>The first of the texts that is a JSON object; null when none is.</summary>
        private static JObject ReadManifest(IEnumerable<string> texts) {
            foreach (var text in texts) {
                try {
                    return JObject.Parse(text);
                } catch (Newtonsoft.Json.JsonReaderException) {
                }
            }
            return null;
        }

        private static string Utf8Text(byte[] bytes) => bytes == null ? string.Empty : System.Text.Encoding.UTF8.GetString(bytes);

        /// <summary>The bytes of a file in a package archive; null when the archive has no such file.</summary>
        public static byte[] ReadEntry(ZipArchive archive, string innerPath) {
            if (archive == null || string.IsNullOrEmpty(innerPath)) {
                return null;
            }
            var name = innerPath.Replace('\\', '/').TrimStart('/');
            lock (archive) {
                var entry = archive.GetEntry(name);
                if (entry == null) {
                    return null;
                }
                using (var stream = entry.Open())
                using (var memory = new MemoryStream()) {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}

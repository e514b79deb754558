/*
 * Tests FileManager backup and rollback, zip installs into the common folder, VesselInstallInfo
 * parsing and Global's JSON and text helpers. Each test instance makes a random temp folder and
 * makes it the working folder in the constructor. Dispose switches back before deleting it, so
 * relative paths used by the tests and by the code under test land in that folder only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using FenlaVel;
using FenlaVel.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CallaNor.Tests
{
    // Global.RootFolder is the working folder: each test works in a new one.
    public class FenlaVelTests : IDisposable
    {
        /// <summary>
        /// Captured by a field initializer, which runs before the constructor changes the working
        /// folder.
        /// </summary>
        readonly string previous = Environment.CurrentDirectory;
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Also built by a field initializer, so it exists before the constructor switches folders.
        /// </summary>
        readonly FileManager fm = new FileManager();

        public FenlaVelTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            // Restored first so the process is no longer in the folder that is deleted next.
            Environment.CurrentDirectory = previous;
            Directory.Delete(folder, true);
        }

        static void Write(string path, string text)
        {
            // Creates every missing parent folder so nested paths like a/b/f.txt can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        [Fact]
        public void BackupAndRollBackRestoreFilesAtTheirOwnPaths()
        {
            var root = Global.RootFolder + "/app/";
            Write(root + "a/b/f.txt", "anidado");
            Write(root + "top.txt", "raiz");

            // Backs up both files under id "1", then overwrites them so the rollback has something
            // to undo.
            Assert.True(fm.BackupFiles("1", root, new[] { root + "a/b/f.txt", root + "top.txt" }));
            File.WriteAllText(root + "a/b/f.txt", "cambiado");
            File.WriteAllText(root + "top.txt", "cambiado");

            Assert.True(fm.RollBackFiles("1", root));
            Assert.Equal("anidado", File.ReadAllText(root + "a/b/f.txt"));
            Assert.Equal("raiz", File.ReadAllText(root + "top.txt"));
            // The nested file must come back at a/b, not under a doubled a/a path.
            Assert.False(Directory.Exists(root + "a/a"));
            // An id that was never backed up makes the rollback return false.
            Assert.False(fm.RollBackFiles("2", root));
        }

        void Package(string version)
        {
            // The package file is named only by the version, with no extension, in the downloading
            // folder.
            using (var zip = ZipFile.Open(fm.downloadingFolder + "/" + version, ZipArchiveMode.Create))
            {
                foreach (var name in new[] { "top.txt", "datos/notas.txt" })
                {
                    // Each entry holds its own name as text, so the asserts can check each file
                    // landed at its matching path.
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open())) writer.Write(name);
                }
            }
        }

        [Fact]
        public void InstallFilesExtractsIntoTheCommonFolder()
        {
            Package("1");
            Assert.True(fm.InstallFiles("demo", "1", vesselPackegeType.zip, null));
            Assert.Equal("datos/notas.txt", File.ReadAllText(fm.commonFolder + "/demo/datos/notas.txt"));
            Assert.Equal("top.txt", File.ReadAllText(fm.commonFolder + "/demo/top.txt"));

            Package("2");
            var entries = new List<string>();
            // The optional fifth argument is called once per extracted entry, so two entries give
            // two calls.
            Assert.True(fm.InstallFiles("otra", "2", vesselPackegeType.zip, null, entries.Add));
            Assert.Equal(2, entries.Count);
            Assert.Contains(entries, e => e.EndsWith("datos/notas.txt"));
            Assert.Contains(entries, e => e.EndsWith("top.txt"));
            Assert.True(File.Exists(fm.commonFolder + "/otra/datos/notas.txt"));
            // The downloaded package is gone after a successful install.
            Assert.False(File.Exists(fm.downloadingFolder + "/2"));

            // The custom package type is not installed and returns false.
            Assert.False(fm.InstallFiles("demo", "1", vesselPackegeType.custom, null));
        }

        [Fact]
        public void ParseDecodesSplashImageAndScripts()
        {
            var scripts = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"paso\": \"instalar\"}"));
            // The splash image is a data URI: the base64 text after the comma becomes data_image,
            // and vessel_scripts is base64 JSON read back through getVesselScripts.
            var info = VesselInstallInfo.Parse("{\"key_version\": \"2.1.0\", \"splash_image\": \"data:image/png;base64,AQID\", \"vessel_scripts\": \"" + scripts + "\"}");
            Assert.Equal("2.1.0", info.key_version);
            Assert.Equal(new byte[] { 1, 2, 3 }, info.data_image);
            Assert.Equal("instalar", (string)info.getVesselScripts()["paso"]);

            // A plain link is not decoded, and a missing vessel_scripts makes getVesselScripts
            // return null.
            var plain = VesselInstallInfo.Parse("{\"splash_image\": \"https://valdevia.example/splash.png\"}");
            Assert.Null(plain.data_image);
            Assert.Null(plain.getVesselScripts());
        }

        [Fact]
        public void AddOrUpdateAppSettingWritesNestedKeysAndKeepsTheOthers()
        {
            File.WriteAllText("svc.json", "{\"Version\": \"1\", \"Proxy\": {\"UseProxy\": true}}");
            // A colon separates nested keys: Puerto is added inside the existing Proxy object, and
            // the second call creates the missing Nuevo object.
            Global.AddOrUpdateAppSetting("svc.json", "Proxy:Puerto", 8080);
            Global.AddOrUpdateAppSetting("svc.json", "Nuevo:Clave", "valor");

            var json = JObject.Parse(File.ReadAllText("svc.json"));
            Assert.Equal(8080, (int)json["Proxy"]["Puerto"]);
            Assert.True((bool)json["Proxy"]["UseProxy"]);
            Assert.Equal("1", (string)json["Version"]);
            Assert.Equal("valor", (string)json["Nuevo"]["Clave"]);
            // The bytes are read as Windows-1252, where 0xF3 and 0xF1 are single-byte ó and ñ.
            Assert.Equal("óñ", Global.FromBase64Windows1252(Convert.ToBase64String(new byte[] { 0xF3, 0xF1 })));
        }
    }
}

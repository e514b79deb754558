/*
 * Downloads a versioned archive into a working folder under the program root, extracts it into an
 * install folder, and copies files into and back out of a per-version backup folder. DownloadFiles
 * saves the server file as downloading/<version>, and InstallFiles later opens that same path. The
 * download must therefore have completed before install is called with the same version string.
 * The folder properties build their paths from Global.RootFolder and create the directory on every
 * read. Download and install errors are shown in a message box and reported as false instead of
 * being thrown.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace FenlaVel
{
    /// <summary>
    /// custom is given the explicit value 3, so rar is 0 and zip is 1. Both InstallFiles overloads
    /// check only for custom.
    /// </summary>
    public enum vesselPackegeType
    { rar, zip,custom = 3 }
    public class FileManager
    {

        /// <summary>
        /// Returns true once the asynchronous download has been started, not when it finishes;
        /// completion and download errors arrive through downloadComplete. If Global.CreateClient
        /// returns null, the first event subscription throws, and the catch shows the message and
        /// returns false.
        /// </summary>
        public bool DownloadFiles(string repository, string version, Action<object, AsyncCompletedEventArgs> downloadComplete, Action<object, DownloadProgressChangedEventArgs> downloadProgress)
        {
            try
            {
                var client = Global.CreateClient();  

                client.DownloadProgressChanged += (sender, args) =>
                {
                    downloadProgress?.Invoke(sender,args);
                };
                // The client is disposed only after the caller's completion callback has returned.
                client.DownloadFileCompleted += (sender, args) =>
                {
                    downloadComplete?.Invoke(sender,args);
                    client.Dispose();
                };
                client.DownloadFileAsync(new Uri(repository + "/api/versions/"+version), downloadingFolder+"/"+ version);
                return true;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); Console.WriteLine(ex.Message); }
            return false;
        }

        /// <summary>
        /// Extracts downloading/&lt;version&gt; into rootFolder, which defaults to
        /// common/&lt;appName&gt;, and keeps the archive afterwards. ReaderFactory picks the reader
        /// from the archive content, so rar and zip follow the same path. custom returns false
        /// before anything is opened.
        /// </summary>
        public bool InstallFiles(string appName,string version, vesselPackegeType packegeType = vesselPackegeType.rar, string rootFolder = null)
        {
            try
            {
                if (string.IsNullOrEmpty(rootFolder)) rootFolder = commonFolder+"/"+appName;
                if (!Directory.Exists(rootFolder)) Directory.CreateDirectory(rootFolder);
                if (packegeType == vesselPackegeType.custom)
                {
                    //Instalación manual
                    return false;
                }
                using (Stream stream = File.OpenRead(downloadingFolder + "/" + version))
                {
                    using (var reader = ReaderFactory.Open(stream))
                    {
                        while (reader.MoveToNextEntry())
                        {
                            if (!reader.Entry.IsDirectory)
                            {
                                Console.WriteLine(reader.Entry.Key);
                                // ExtractFullPath keeps each entry's folder structure under
                                // rootFolder, and Overwrite replaces existing files, so
                                // reinstalling the same version rewrites every file.
                                reader.WriteEntryToDirectory(rootFolder, new ExtractionOptions()
                                {
                                    ExtractFullPath = true,
                                    Overwrite = true
                                });
                            }
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Console.WriteLine(ex.Message); }
            return false;
        }

        /// <summary>
        /// Does the same extraction as the overload above, with two differences. entryName receives
        /// rootFolder concatenated with each file entry's key before that entry is written, and
        /// exceptions from the callback are ignored. For example, ".../app/" and "bin/a.dll" give
        /// ".../app/bin/a.dll". The downloaded archive is also deleted after both success and
        /// failure.
        /// </summary>
        public bool InstallFiles(string appName, string version, vesselPackegeType packegeType = vesselPackegeType.rar, string rootFolder = null, Action<string> entryName = null)
        {
            try
            {
                if (string.IsNullOrEmpty(rootFolder)) rootFolder = commonFolder + "/" + appName;
                if (!Directory.Exists(rootFolder)) Directory.CreateDirectory(rootFolder);
                // Returning here skips the deletion below, so a custom package's archive stays in
                // place.
                if (packegeType == vesselPackegeType.custom)
                {
                    //Instalación manual
                    return false;
                }
                using (Stream stream = File.OpenRead(downloadingFolder + "/" + version))
                {
                    using (var reader = ReaderFactory.Open(stream))
                    {
                        while (reader.MoveToNextEntry())
                        {
                            if (!reader.Entry.IsDirectory)
                            {
                                Console.WriteLine(reader.Entry.Key);
                                if (entryName != null) {
                                    try { entryName(rootFolder+reader.Entry.Key); } catch { } }
                                reader.WriteEntryToDirectory(rootFolder, new ExtractionOptions()
                                {
                                    ExtractFullPath = true,
                                    Overwrite = true
                                });
                            }
                        }
                    }
                }
                if (File.Exists(downloadingFolder + "/" + version)) 
                {
                    // A failed deletion is ignored, so a successful extraction still returns true.
                    try { File.Delete(downloadingFolder + "/" + version); } catch { }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Console.WriteLine(ex.Message);
                if (File.Exists(downloadingFolder + "/" + version))
                {
                    // The archive is removed on failure too, so a retry has to download it again.
                    try { File.Delete(downloadingFolder + "/" + version); } catch { }
                }
            }
            return false;
        }

        /// <summary>
        /// Copies each listed file that exists into backup/&lt;version&gt;/, keeping its path below
        /// rootFolder by string replacement. For example, rootFolder "C:/x/app/" and file
        /// "C:/x/app/bin/a.dll" go to backup/&lt;version&gt;/bin/a.dll. Missing files are skipped.
        /// The first exception returns false and leaves the copies already made in place.
        /// </summary>
        public bool BackupFiles(string version, string rootFolder, string[] fileList)
        {
            try
            {
                foreach (var fileName in fileList)
                {
                    if (File.Exists(fileName))
                    {
                        var newFile = fileName.Replace(rootFolder, bakupFolder+ "/" + version + "/");
                        FileInfo fInfo = new FileInfo(newFile);
                        if (!Directory.Exists(fInfo.Directory.FullName)) Directory.CreateDirectory(fInfo.Directory.FullName);
                        File.Copy(fileName, newFile, true);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the files at this level of backup/&lt;version&gt;/ over rootFolder, overwriting
        /// existing ones. Each subfolder is then handled by a recursive call whose subFolder
        /// accumulates the relative path, for example "" then "bin" then "bin/x". Returns false
        /// when that level's backup folder is absent or any recursive call fails. Copy exceptions
        /// are not caught.
        /// </summary>
        public bool RollBackFiles( string version, string rootFolder, string subFolder ="")
        {
           
            var bakuppath = bakupFolder+"/" + version + "/";
            if (!string.IsNullOrEmpty(subFolder)) bakuppath = bakuppath + subFolder + "/";
            var targetFolder = string.IsNullOrEmpty(subFolder) ? rootFolder : rootFolder + subFolder + "/";
            if (Directory.Exists(bakuppath))
            {

                foreach (var fileName in Directory.GetFiles(bakuppath))
                {

                        var newFile = fileName.Replace(bakuppath, targetFolder);
                        FileInfo fInfo = new FileInfo(newFile);
                        if (!Directory.Exists(fInfo.Directory.FullName)) Directory.CreateDirectory(fInfo.Directory.FullName);
                        File.Copy(fileName, newFile, true);
                }

                //Recursividad de carpetas
                foreach (var subDir in Directory.GetDirectories(bakuppath))
                {
                    if (!RollBackFiles(version, rootFolder, (!string.IsNullOrEmpty(subFolder)?subFolder + "/":"") + new DirectoryInfo(subDir).Name)) return false;
                }



                return true;
            }
            else return false;
               
        }

        public string downloadingFolder {
            get {
                var rootFolder = Global.RootFolder;
                if (!Directory.Exists(rootFolder+"/vesselapps/downloading")) Directory.CreateDirectory(rootFolder + "/vesselapps/downloading");
                return rootFolder + "/vesselapps/downloading";
            }
        }
        public string commonFolder
        {
            get
            {
                var rootFolder = Global.RootFolder;
                if (!Directory.Exists(rootFolder + "/vesselapps/common")) Directory.CreateDirectory(rootFolder + "/vesselapps/common");
                return rootFolder + "/vesselapps/common";
            }
        }

        public static string GetRootFolder
        {
            get
            {

                // FileInfo resolves the relative name against the current directory, so this gives
                // the working directory; the file does not need to exist.
                return new FileInfo("sample.txt").DirectoryName;
            }
        }

        public string bakupFolder
        {
            get
            {
                var rootFolder = Global.RootFolder;
                if (!Directory.Exists(rootFolder + "/vesselapps/backup")) Directory.CreateDirectory(rootFolder + "/vesselapps/backup");
                return rootFolder + "/vesselapps/backup";
            }
        }
    }
}

/*
 * Decides at startup whether to install a new release or to launch the installed client. Main
 * compares the key_version the server reports with the Version in the local appsettings.json. When
 * an install is needed, it shows InstallWindow, and once the window is shown a background task
 * kills running client processes and calls instalar. instalar receives the decoded install data
 * that GetVesselLastVersion returned through its out parameter. It starts an asynchronous
 * download, and the download's completion callback extracts the archive, records the new versions,
 * starts the client and ends this process. Otherwise Main starts the installed client directly and
 * forwards its own arguments.
 */
using FenlaVel;
using FenlaVel.Models;
using FenlaVelNetcore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CallaNor
{
    static class Program
    {
        /// <summary>
        /// Shared by Main, the background task and the download callbacks. It is assigned before
        /// Application.Run so that instalar can update the splash text, image, version, footer and
        /// progress.
        /// </summary>
        static InstallWindow installWindow = null;
        [STAThread]
        static void Main(string[] args)
        {
            string installInfo;
            var lastVersion = GetVesselLastVersion(out installInfo);
            var currentVersion = GetVesselCurrentVersion();
            Console.WriteLine("Last Version :" + lastVersion);
            Console.WriteLine("Current Version :" + currentVersion);

            // An empty current version means appsettings.json is missing, unreadable or has no
            // Version, so an install is forced. Otherwise an install happens only when the server
            // returned a non-empty version that differs. For example, current "1.2" with latest
            // "1.3" installs, while latest "" (no usable answer) with current "1.2" launches the
            // existing client.
            if (currentVersion == "" || (!string.IsNullOrEmpty(lastVersion) && lastVersion != currentVersion))
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                installWindow = new InstallWindow();
                // The work is started from Shown so the window is already visible before the
                // blocking kill-and-wait loop and the download begin.
                installWindow.Shown += (sender, e) =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        //Matar procesos
                        var processes = Process.GetProcesses();
                        List<Process> pList = new List<Process>();
                        foreach (var processItem in processes)
                        {

                            if (processItem.ProcessName.Contains("FenlaVelNetcore"))
                                pList.Add(processItem);
                        }

                        // Repeats until a fresh scan finds no process whose name contains
                        // FenlaVelNetcore. Each pass tries to kill every match, ignores kill
                        // failures, waits three seconds and rescans, so instalar runs only once no
                        // such process remains.
                        while (pList.Count > 0)
                        {
                            installWindow.version = "";
                            installWindow.Footer = "Finalizando el proceso cliente";
                            foreach (var item in pList)
                            {
                                try
                                {
                                    item.Kill();

                                }
                                catch (Exception)
                                {

                                }
                            }
                            Task.Delay(3000).Wait();
                            //Verificar si finalizaron todos los procesos
                            processes = Process.GetProcesses();
                            pList = new List<Process>();
                            foreach (var processItem in processes)
                            {

                                if (processItem.ProcessName.Contains("FenlaVelNetcore"))
                                    pList.Add(processItem);
                            }
                        }

                        instalar(installInfo);
                    }).ContinueWith(tarea =>
                    {
                        // Runs only when the task faulted. It shows the inner exception's message,
                        // then terminates this process.
                        Global.ShowError("No es posible instalar la versión : " + tarea.Exception.InnerException.Message);
                        Process.GetCurrentProcess().Kill();
                    }, TaskContinuationOptions.OnlyOnFaulted);
                };
                Application.Run(installWindow);
            }
            else
            {
                    var appFolder = Global.RootFolder+ "app/";

                    // Starts the installed client from the app subfolder of the working directory
                    // and passes this program's arguments joined with spaces. Main then returns
                    // without running a message loop.
                    Process proc = new Process();
                    proc.StartInfo = new ProcessStartInfo
                    {
                        UseShellExecute = true,
                        Arguments = string.Join(" ", args),
                        FileName = appFolder + "FenlaVelNetcore.exe",
                        WorkingDirectory = appFolder
                    };
                    proc.Start();
            }
        }


        /// <summary>
        /// Runs on the background task with the decoded install JSON. It fills the window from the
        /// parsed data. Only when files_scripts is non-blank does it start downloading sys_version;
        /// when files_scripts is blank, the process ends at once.
        /// </summary>
        static void instalar(string installInfo)
        {
            VesselInstallInfo installInfoData = VesselInstallInfo.Parse(installInfo);
            var scripts = installInfoData.getVesselScripts();
            installWindow.TextDisclaimer = installInfoData.splash_text;
            installWindow.imagen = installInfoData.data_image;
            installWindow.nextversion = installWindow.version = installInfoData.key_version;
            installWindow.Footer = "Recopilando información";
            if (!string.IsNullOrWhiteSpace(installInfoData.files_scripts))
            {

                FileManager fm = new FileManager();
                var appFolder = Global.RootFolder + "app/";
                // Starts at -1 so the first progress event always differs and is shown. Later
                // events update the window only when the whole percentage changes; for example,
                // ten events at 42 cause one update.
                int preProgressPercentage = -1;
                // DownloadFiles returns true as soon as the download starts, so the install
                // happens in the completion callback below. A false result means the download
                // could not start, and the process ends.
                if (!fm.DownloadFiles(Global.EndPoint,
                    installInfoData.sys_version, (webClient, downloadArgs) =>
                    {
                        if (downloadArgs.Cancelled)
                        {
                            Console.WriteLine("Cancelada");
                            return;
                        }
                        // ShowError blocks until the dialog is dismissed, then Kill ends the
                        // process, so the install steps below are not reached.
                        if (downloadArgs.Error != null)
                        {
                            Global.ShowError("No es posible descargar la versión : " + downloadArgs.Error.Message);
                            Process.GetCurrentProcess().Kill();
                        }
                        Console.WriteLine("Termino descarga version:" + installInfoData.sys_version);
                        installWindow.marqueeText = "Instalando componentes";
                        installWindow.showProgressBar = false;

                        Application.DoEvents();
                        // The five-argument call selects the InstallFiles overload that reports
                        // each extracted path, shown here as the footer. That overload also
                        // deletes the downloaded archive afterwards.
                        if (fm.InstallFiles(installInfoData.keyname, installInfoData.sys_version, vesselPackegeType.rar, appFolder, (str) => {
                            installWindow.Footer = str;
                            Application.DoEvents();
                        }))
                        {

                            try {
                                // Both versions are written only after a successful extraction, so
                                // a failed extraction leaves the stored Version unchanged.
                                var path = string.Format("{0}appsettings.json", Global.RootFolder);
                                Global.AddOrUpdateAppSetting(path, "Version", installInfoData.key_version);
                                Global.AddOrUpdateAppSetting(path, "Sys_Version", installInfoData.sys_version);
                                Process proc = new Process();
                                proc.StartInfo = new ProcessStartInfo
                                {
                                    UseShellExecute = true,
                                    Arguments = "",
                                    FileName = appFolder + "FenlaVelNetcore.exe",
                                    WorkingDirectory = appFolder
                                };
                                proc.Start();
                                // The new client is started before this process kills itself. If
                                // saving the settings or starting the client throws, the error is
                                // shown and this process keeps running.
                                Process.GetCurrentProcess().Kill();
                            }
                            catch(Exception ex)
                            {
                                Global.ShowError("No es posible iniciar el motor Vessel : "+ex.Message);
                            }
                        }
                    }, (webClient, progressArgs) =>
                    {
                        if (preProgressPercentage != progressArgs.ProgressPercentage)
                        {
                            preProgressPercentage = progressArgs.ProgressPercentage;
                            installWindow.Progress = preProgressPercentage;
                            installWindow.Footer = "Descargando Componentes";
                            Application.DoEvents();
                            Console.WriteLine("Porcentaje:" + preProgressPercentage);
                        }
                    }))
                {
                    Process.GetCurrentProcess().Kill();
                }
            }
            else Process.GetCurrentProcess().Kill();

        }


        /// <summary>
        /// Reads Version from appsettings.json under the working directory. A missing file, a
        /// missing key or a parse error all yield "", which Main treats as not installed.
        /// </summary>
        static string GetVesselCurrentVersion()
        {
            try
            {
                var path = string.Format("{0}appsettings.json", Global.RootFolder);
                if (File.Exists(path)) {
                    var jsonData = File.ReadAllText(path);
                    var json = JToken.Parse(jsonData);

                    return json["Version"].ToString();
                }
               

            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// The response is a JSON string literal whose content is Base64 of Windows-1252 text
        /// holding the install JSON. installInfo ends up as that decoded JSON, and the method
        /// returns its key_version. An empty body or an empty JSON string returns "", as does any
        /// exception, which is only written to the console.
        /// </summary>
        static string GetVesselLastVersion(out string installInfo)
        {
            installInfo = "";
            try
            {
                var endPoint = Global.EndPoint;
                WebClient webClient = Global.CreateClient();
                if (webClient != null)
                {
                    installInfo = webClient.DownloadString(new Uri(endPoint + "/api/Versions/InstallInfo/valdevia/latest?type=2&sub_version="));

                    if (!string.IsNullOrEmpty(installInfo) && installInfo != "\"\"")
                    {
                        installInfo = Newtonsoft.Json.Linq.JToken.Parse(installInfo).ToObject<string>();
                        installInfo = Global.FromBase64Windows1252(installInfo);
                        var installInfoData = Newtonsoft.Json.Linq.JToken.Parse(installInfo);
                        return installInfoData["key_version"].ToString();
                    }
                    else return "";
                }
            }
            catch (Exception ex) { Console.WriteLine(ex); }
            return "";
        }   }
}

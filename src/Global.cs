/*
 * Static helpers shared by the installer: web clients configured from svc_appsettings.json,
 * key-path updates to a JSON settings file, error dialogs, Base64 decoding and paths based on the
 * working directory. CreateClient and EndPoint reread the settings file on every call.
 */
using System;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;
using System.Net;
using System.IO;
using System.Text;

public static class Global
{
    /// <summary>
    /// An explicit proxy built from Direccion and Puerto is used only when Proxy.UseProxy is true
    /// and Proxy.UseDefault is present and false. Every other case, including a missing file or a
    /// missing UseDefault, uses the system default proxy with default credentials. On any error the
    /// message is shown and null is returned.
    /// </summary>
    public static WebClient CreateClient()
    {
        try
        {
            var settingsFile = "svc_appsettings.json";
            var jsonData = File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : "{}";
            var json = JToken.Parse(jsonData);

            var proxyConfig = json["Proxy"];

            if (proxyConfig != null && proxyConfig["UseProxy"] != null && proxyConfig["UseProxy"].ToObject<bool>())
            {
                if (proxyConfig["UseDefault"] != null && !proxyConfig["UseDefault"].ToObject<bool>())
                {
                    var client = new WebClient();
                    var proxyServer = new WebProxy(proxyConfig["Direccion"].ToObject<string>(), proxyConfig["Puerto"].ToObject<int>());
                    proxyServer.UseDefaultCredentials = true;
                    client.UseDefaultCredentials = true;
                    client.Proxy = proxyServer;
                    return client;
                }
                else
                {
                    var client = new WebClient();
                    client.UseDefaultCredentials = true;
                    client.Proxy = WebRequest.DefaultWebProxy;
                    client.Proxy.Credentials = CredentialCache.DefaultCredentials;
                    return client;
                }
            }
            else
            {
                var client = new WebClient();
                client.UseDefaultCredentials = true;
                client.Proxy = WebRequest.DefaultWebProxy;
                client.Proxy.Credentials = CredentialCache.DefaultCredentials;
                return client;
            }
        }
        catch (Exception ex)
        {
            ShowError("Error al leer el archivo de configuración :" + ex.Message); return null;
        }
    }

    public static void AddOrUpdateAppSetting<T>(string filePath, string key, T value)
    {
        try
        {
            var jsonData = File.Exists(filePath) ? File.ReadAllText(filePath) : "{}";
            var json = JToken.Parse(jsonData);

            // The key is a colon-separated path. For example, "Proxy:Puerto" walks to or creates
            // json["Proxy"] and sets its Puerto. Empty middle segments, as in "a::b", are skipped,
            // and the last segment is always set on the node that was reached.
            string[] keys = key.Split(':');
            if (keys.Length > 0)
            {
                JToken c = json;
                for (int i = 0; i < keys.Length - 1; i++)
                {

                    if (!string.IsNullOrEmpty(keys[i]))
                    {
                        // The indexer's target is evaluated before the right-hand assignment runs.
                        // The new object is therefore stored under the old node and then becomes
                        // the current node.
                        if (c[keys[i]] == null) c[keys[i]] = c = new JObject();
                        else c = c[keys[i]];
                    }
                }
                c[keys[keys.Length - 1]] = JToken.FromObject(value);
                var output = json.ToString();
                File.WriteAllText(filePath, output);
            }
        }
        catch (Exception)
        {
            ShowError("Error al escribir en el archivo de configuracion");
            System.Console.WriteLine("Error writing app settings"); }
    }

    public static void ShowError(string error) {

        // The dialog is modal and blocks the calling thread until it is dismissed.
        MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static string FromBase64Windows1252(string text)
    {
        var Windows1252 = Encoding.GetEncoding("Windows-1252");
        return Windows1252.GetString(Convert.FromBase64String(text));
    }


    public static string EndPoint
    {
        get
        {
            var settingsFile = "svc_appsettings.json";
            var json = JToken.Parse(File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : "{}");
            // Falls back to a fixed address when the file or its EndPoint key is missing.
            return json["EndPoint"] != null ? json["EndPoint"].ToObject<string>() : "https://valdevia.example";
        }
    }

    public static string RootFolder {
        // Resolved against the current directory, so it follows the working directory, and it
        // always ends with a slash.
        get { return new FileInfo("test.txt").DirectoryName + "/"; }
    }

    

}

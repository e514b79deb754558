/*
 * Holds the install description sent by the server. Newtonsoft fills it from JSON properties that
 * match the public field names, and two helpers decode its encoded members.
 */
using System;
using Newtonsoft.Json.Linq;

namespace FenlaVel.Models
{
    public class VesselInstallInfo
    {
        public string idapp; 
        public string appid ;
        public string keyname ;
        public string nombre ;
        public string descripcion ;
        public string sys_version ;
        public string key_version ;
        public int type ;
        public string sub_version ;
        public string pre_version ;
        public string documentacion ;
        public string vessel_scripts ;
        public string sql_scripts ;
        public string files_scripts ;
        public string splash_image;
        public string splash_text;
        public byte[] data_image = null;

        public static VesselInstallInfo Parse(string data)
        {
            VesselInstallInfo output = JObject.Parse(data).ToObject<VesselInstallInfo>();
            // A data-URI splash_image is converted to bytes by decoding the part after the first
            // comma. Any other value, or a decoding error, leaves data_image null.
            if (output.splash_image != null && output.splash_image.StartsWith("data:")) {
                try
                {
                    output.data_image = Convert.FromBase64String(output.splash_image.Split(',')[1]);

                }
                catch { }
            }
            return output;
        }
        /// <summary>
        /// Decodes vessel_scripts from Base64 into UTF-8 JSON. It returns null when the field is
        /// absent, and malformed content throws to the caller.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject getVesselScripts() {
            Newtonsoft.Json.Linq.JObject output = null;
            if (vessel_scripts != null)
                output = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(vessel_scripts)));
            
            return output;
        }
        
    }
}

/*
 * Defines one SharePoint server entry, matched by name either as a plain string or as a .NET
 * regular expression. It has an optional port field in which the value SSL selects https. getXtp
 * and getPortNumber turn the port field into a scheme and a port suffix. ToJson and the string
 * constructor round-trip the entry as JSON, and the built-in SharePoint Online entry is created
 * the same way.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Resources;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Media;
using System.Windows.Threading;

namespace PathUrlSharePoint_Launcher
{
    [Serializable]
    [DisplayName("SharePoint Server Definition")]
    [TypeConverter(typeof(LocalizablePropertyConverter))]
    [DefaultProperty("ServerName")]
    [DataContract]
    public class SharePointServer
    {
        [DataMember]
        [PropertyOrder(10)]
        [DisplayName("Title")]
        public string Title { get; set; }

        [DataMember]
        [PropertyOrder(20)]
        [DisplayName("RegExp (.Net)")]
        [DefaultValue(false)]
        [TypeConverter(typeof(LocalizableBooleanConverter<YesNo>))]
        [Editor(typeof(CheckBoxEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public bool RegExp { get; set; }

        [DataMember]
        [PropertyOrder(30)]
        [DisplayName("Server Name (Ex: www.example.com)")]
        public string ServerName { get; set; }

        [DataMember]
        [PropertyOrder(40)]
        [DisplayName("Port Number (Blank when not required)")]
        public string PortNumber { get; set; }

        /// <summary>
        /// Returns the prefix plus PortNumber, or empty when PortNumber is null or empty. With ':'
        /// and SSL it returns empty, leaving the port to the https scheme from getXtp. Example:
        /// "10000" with ':' gives ":10000", while SSL with any other prefix gives that prefix
        /// followed by SSL.
        /// </summary>
        public string getPortNumber(char prefix)
        {
            if (!string.IsNullOrEmpty(this.PortNumber))
            {
                if (prefix == ':' && this.PortNumber == "SSL")
                {
                    return string.Empty;
                }

                return prefix.ToString() + this.PortNumber;
            }

            return string.Empty;
        }

        public string getXtp()
        {
            // Only the exact, case-sensitive text SSL selects https, and any other value,
            // including null, gives http.
            if (this.PortNumber == "SSL")
            {
                return "https";
            }

            return "http";
        }


        public override string ToString()
        {
            return (string.IsNullOrEmpty(this.Title) ? "" : this.Title + "= ") + ((this.RegExp) ? "RegExp" : "String").localized() + "(\"" + this.ServerName + "\")" + ((string.IsNullOrEmpty(this.PortNumber) ? "" : ":" + this.PortNumber));
        }

        public string ToJson()
        {
            var dcs = new DataContractJsonSerializer(typeof(SharePointServer));
            var ms = new MemoryStream();
            dcs.WriteObject(ms, this);
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }

        public SharePointServer()
        { }

        public SharePointServer(string JsonString)
        {
            var dcs = new DataContractJsonSerializer(typeof(SharePointServer));
            var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(JsonString));
            // Copies from a deserialized object and turns missing strings into empty ones, so
            // ServerName and PortNumber are not null after this constructor.
            var restoreObj = (SharePointServer)dcs.ReadObject(ms);
            this.Title = (restoreObj.Title == null) ? string.Empty : restoreObj.Title;
            this.RegExp = restoreObj.RegExp;
            this.ServerName = (restoreObj.ServerName == null) ? string.Empty : restoreObj.ServerName;
            this.PortNumber = (restoreObj.PortNumber == null) ? string.Empty : restoreObj.PortNumber;
        }

        public static string jsonServerOnline = @"{""Title"":""SharePoint Online(Cloud)"",""RegExp"":true,""ServerName"":""[a-z0-9\\-\\._]+\\.sharepoint\\.com"",""PortNumber"":""SSL""}";
        /// <summary>
        /// Static fields initialize in declaration order, so jsonServerOnline must stay above this
        /// line, or the constructor would receive null.
        /// </summary>
        public static SharePointServer spServerOnline = new SharePointServer(jsonServerOnline);

        public static string jsonSample()
        {
            return "{\"Title\":\"" + "Sample".localized() + "\",\"RegExp\":false,\"ServerName\":\"www.example.com\",\"PortNumber\":\"10000\"}";
        }
    }
}

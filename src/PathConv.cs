/*
 * Defines one path-conversion rule made of a title, an enable flag, whether Source is a .NET
 * regular expression, and the source and destination strings. Its attributes drive how a property
 * grid shows it through LocalizablePropertyConverter and PropertyOrderAttribute. DataContract
 * attributes let ToJson and the string constructor round-trip it as JSON.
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
    [DisplayName("Path Convert Definition")]
    [TypeConverter(typeof(LocalizablePropertyConverter))]
    [DefaultProperty("Source")]
    [DataContract]
    public class PathConv
    {
        [DataMember]
        [PropertyOrder(10)]
        [DisplayName("Title")]
        public string Title { get; set; }

        [DataMember]
        [PropertyOrder(20)]
        [DisplayName("Path Convertion")]
        [DefaultValue(true)]
        [TypeConverter(typeof(LocalizableBooleanConverter<DoDoNot>))]
        [Editor(typeof(CheckBoxEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public bool Enable { get; set; }

        [DataMember]
        [PropertyOrder(30)]
        [DisplayName("RegExp (.Net)")]
        [DefaultValue(false)]
        [TypeConverter(typeof(LocalizableBooleanConverter<YesNo>))]
        [Editor(typeof(CheckBoxEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public bool RegExp { get; set; }

        [DataMember]
        [PropertyOrder(40)]
        [DisplayName("Source (String/RegExp)")]
        public string Source { get; set; }

        [DataMember]
        [PropertyOrder(50)]
        [DisplayName("Destination (String/RegExp)")]
        public string Destination { get; set; }

        public override string ToString()
        {
            // Example: Enable true, Title "A", RegExp false, Source "x" and Destination "y" give ✔
            // A= String("x") => "y", with only the RegExp/String word run through localized().
            return (this.Enable ? "✔ " : string.Empty) + (string.IsNullOrEmpty(this.Title) ? "" : this.Title + "= ") + ((this.RegExp) ? "RegExp" : "String").localized() + "(\"" + this.Source + "\") => \"" + this.Destination + "\"";
        }

        public string ToJson()
        {
            var dcs = new DataContractJsonSerializer(typeof(PathConv));
            var ms = new MemoryStream();
            dcs.WriteObject(ms, this);
            // DataContractJsonSerializer writes UTF-8 by default, so the bytes are decoded the
            // same way.
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }

        public PathConv()
        {
            // Matches the DefaultValue(true) on Enable. JSON deserialization does not run this
            // constructor.
            this.Enable = true;
        }

        public PathConv(string JsonString)
        {
            var dcs = new DataContractJsonSerializer(typeof(PathConv));
            var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(JsonString));
            // Deserializes into a separate object and copies its fields, since a constructor
            // cannot replace this. Null strings become empty. JSON lacking Enable leaves it false,
            // because the serializer skips constructors.
            var restoreObj = (PathConv)dcs.ReadObject(ms);
            this.Title = (restoreObj.Title == null) ? string.Empty : restoreObj.Title;
            this.Enable = restoreObj.Enable;
            this.RegExp = restoreObj.RegExp;
            this.Source = (restoreObj.Source == null) ? string.Empty : restoreObj.Source;
            this.Destination = (restoreObj.Destination == null) ? string.Empty : restoreObj.Destination;
        }

        public static string jsonSample()
        {
            // Builds a sample rule with Enable false and RegExp true. Its Source captures a named
            // group url, and its Destination refers back to it as ${url}. The title is the
            // localized word Sample.
            return "{\"Title\":\"" + "Sample".localized() + "\",\"Destination\":\"<a href=\\\"${url}\\\">${url}<\\/a>\",\"Enable\":false,\"RegExp\":true,\"Source\":\"(?<url>https?\\\\:\\\\\\/\\\\\\/[\\\\-_\\\\.\\\\!\\\\~\\\\*\\\\'\\\\(\\\\)a-zA-Z0-9\\\\;\\\\\\/\\\\?\\\\:\\\\@\\\\&\\\\=\\\\+\\\\$\\\\,\\\\%\\\\#]+)\"}";
        }
    }
}

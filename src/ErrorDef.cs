/*
 * Holds an error code and its text as a record that round-trips through JSON with
 * DataContractJsonSerializer and can be edited in a property grid. ToJson writes the two data
 * members as UTF-8 JSON, and the string constructor reads such JSON back into a new instance.
 * Defaults builds the starter list by passing each string from jsonDefaults through that same
 * constructor, so built-in and saved entries are parsed the same way.
 */
namespace PathUrlSharePoint_Launcher
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;
    [Serializable]
    [DataContract]
    [DisplayName("Error Definition")]
    [DefaultProperty(nameof(HResult))]
    [TypeConverter(typeof(LocalizablePropertyConverter))]
    public class ErrorDef
    {
        [DataMember]
        [PropertyOrder(10)]
        [DefaultValue(0)]
        [DisplayName(nameof(HResult))]
        public long HResult { get; set; }

        [DataMember]
        [PropertyOrder(20)]
        [DisplayName(nameof(Description))]
        public string Description { get; set; }

        public override string ToString()
        {
            // Formats HResult as at least eight lowercase hex digits before the text; for example
            // HResult 255 with Description "x" gives "000000ff : x".
            return $"{this.HResult:x8} : {Description}";
        }
        public string ToJson()
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ErrorDef));
            var stream = new MemoryStream();
            ser.WriteObject(stream, this);
            // The buffer is decoded as UTF-8, the same encoding the string constructor uses to
            // read JSON back.
            return Encoding.UTF8.GetString(stream.ToArray());
        }
        public ErrorDef()
        {
            HResult = 0;
        }
        public ErrorDef(string JsonString)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ErrorDef));
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonString));
            // The parsed object is a temporary whose values are copied onto this instance;
            // malformed JSON makes ReadObject throw, so no half-filled entry is produced.
            ErrorDef e = (ErrorDef)ser.ReadObject(stream);
            HResult = e.HResult;
            // A missing or null Description becomes an empty string, so the entry never carries
            // null text.
            Description = (e.Description == null) ? string.Empty : e.Description;
        }
        public static string[] jsonDefaults()
        {
            // Each entry uses exactly the member names HResult and Description that the string
            // constructor reads, with the code written as a signed decimal.
            string[] defaults = new string[]
            {
                @"{""HResult"":-2147467259,""Description"":""0x80004005 (The specified item was not found)""}",
                @"{""HResult"":-2147221404,""Description"":""0x80040064 (DV_E_FORMATETC)""}",
                @"{""HResult"":-2147221040,""Description"":""0x800401D0 (CLIPBRD_E_CANT_OPEN)""}",
                @"{""HResult"":-2147221037,""Description"":""0x800401D3 (CLIPBRD_E_BAD_DATA)""}",
                @"{""HResult"":-2147221036,""Description"":""0x800401D4 (CLIPBRD_E_CANT_CLOSE)""}",
                @"{""HResult"":-2147024893,""Description"":""0x80070003 (DirectoryNotFoundException:COR_E_DIRECTORYNOTFOUND)""}",
                @"{""HResult"":-2147024864,""Description"":""0x80070020 (IOException:ERROR_SHARING_VIOLATION)""}",
                @"{""HResult"":-2147024843,""Description"":""0x80070035 (IOException:BAD_NETPATH)""}",
                @"{""HResult"":-2147024809,""Description"":""0x80070057 (ArgumentException)""}",
                @"{""HResult"":-2147024690,""Description"":""0x800700ce (PathTooLongException:COR_E_PATHTOOLONG)""}",
                @"{""HResult"":-2146233079,""Description"":""0x80131509 (COR_E_INVALIDOPERATION)""}",
                @"{""HResult"":-2146233067,""Description"":""0x80131515 (COR_E_NOTSUPPORTED)""}",
                @"{""HResult"":-2146233033,""Description"":""0x80131537 (COR_E_FORMAT)""}",
            };
            return defaults;
        }
        public static ErrorDef[] Defaults()
        {
            // jsonDefaults is called once for the size and again for the loop; both calls return
            // the same fixed list, so the index stays inside the array.
            ErrorDef[] e = new ErrorDef[jsonDefaults().Length];
            int i = 0;
            foreach (string json in jsonDefaults())
            {
                e[i++] = new ErrorDef(json);
            }

            return e;
        }
    }
}

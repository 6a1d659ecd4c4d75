using System;
using Newtonsoft.Json.Linq;
using Lansaren.WorldModeler.Services.Client;

namespace Lansaren.WorldModeler.Web.Lib
{
    public static class WMTypes
    {
        private const string _JsonFunctionReferenceToken = "<<*_WM_JsonFunctionReference>>";
        public static string encodeJSONObjectRef(object val)
        {
            return val == null ? null : _JsonFunctionReferenceToken + val.ToString();
        }
        public static string decodeJSONObjectRef(object val)
        {
            return val == null ? null
                : val.ToString().Replace(_JsonFunctionReferenceToken, "");
        }

        /// <summary>
        /// Method for boolean translation throwing an error for invalid input.
        /// <br/>
        /// Input considered 'True': (case insensitive):
        ///   "true"; "y"; "t"; "yes"; or "1"; or any numeric object that test as true in C#
        /// <br/>
        /// Input considered 'False': (case insensitive)
        ///   "false"; "n"; "f"; "no"; or "0"; or any numeric object that test as false in C#
        /// <br/>
        /// Other input: Throws a "bool failure mandatory exception"
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool ToBool(object val)
        {
            bool retval;
            string s;
            if (val == null) ErrorCode.ThrowException("WM000088", new string[] { "ToBool()" });
            if (val is bool)
                return (bool)val;
            if (val is int)
                return ((int)val) != 0;
            retval = false;
            s = val.ToString().Trim().ToLower();
            if (bool.TryParse(s, out retval))
                return retval;
            if (s == "y" || s == "t" || s == "yes" || s == "1")
                return true;
            if (s == "n" || s == "f" || s == "no" || s == "0") 
                return false;
            ErrorCode.ThrowException("WM000089", new string[] { val.ToString(), "Boolean", "WMTypes.ToBool()" });
            return false;
        }

        /// <summary>
        /// Changes a JSON object's property to a data type specified in a ValueType field.
        /// Except for JSON handling routines, this method should not be called with the
        /// stringEncode parameter true.
        /// <br/>jObj: The parent container within which the property 'key' is a member.
        /// <br/>key: Name of the property that will be assigned the value.
        /// <br/>val: The value to be encoded into the data type specified by ValueType.
        /// <br/>valueType: Raw (ie not preceded with 'ValueType' or ending with ')' 
        /// <br/>Recognized types are:
        /// <br/>ObjectRef: a string encoding that provides an efficient way to encode
        /// a reference to a function defined in code.
        /// <br/>Boolean: Value is recognized as a boolean using WMTypes.ToBool(val),
        /// and stored as an actual boolean.
        /// <br/>stringEncode: Ignored unless valueType is "ObjectRef", Boolean. Modifies
        /// how 'val' is encoded  to make it ready for evaluation. eg, if valueType is
        /// "ObjectRef" and stringEncode is true, then val is stored as plain text; if false,
        /// then val is stored as text, ready for decoding into an object reference.
        /// </summary>
        /// <param name="jObj"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <param name="dataType"></param>
        /// <param name="stringEncode"></param>
        public static void SetJObjProperty(JObject jObj, string key, object val, string dataType = null, 
            bool stringEncode = false)
        {
            if (val == null || string.IsNullOrEmpty(val.ToString()))
                return;
            JTokenWriter jOut = new JTokenWriter();
            if (!string.IsNullOrEmpty(dataType))
                switch (dataType.Trim().ToLower())
                {
                    case "objectref":
                        if (stringEncode)
                            jOut.WriteValue(WMTypes.decodeJSONObjectRef(val));
                        else
                            jOut.WriteValue(WMTypes.encodeJSONObjectRef(val));
                        break;
                    case "bool":
                    case "boolean":
                        if (stringEncode)
                            jOut.WriteValue(val != null && (val as JToken).Value<bool>() ? "Y" : "N");
                        else
                            jOut.WriteValue(ToBool(val));
                        break;
                    default:
                        jOut.WriteValue(val);
                        break;
                }
            else
                jOut.WriteValue(val);
            jObj[key] = jOut.Token;
        }

    }
}

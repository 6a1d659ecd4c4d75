/*
 * Holds the web layer's error texts under codes made of "WMW" and six digits. It builds a code
 * from an integer index, turns an index into an Exception with up to two format arguments, or
 * lists all texts as a JSON array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lansaren.WorldModeler.Web.Lib
{
    public class WMErrors
    {
        /// <summary>
        /// Compared against ServiceResult.Code to detect a successful service call.
        /// </summary>
        public static string Success = "Success";
        
        #region --- ERROR DESCRIPTIONS --------------------------------

        /// <summary>
        /// Filled once by its static initializer before any member of the class is used.
        /// </summary>
        private static Dictionary<string, string> m_WMErrorMessages = LoadErrorMessages();

        private static Dictionary<string, string> LoadErrorMessages()
        {
            return new Dictionary<string, string>
            {
                {"WMW000000", "System Error."},
                {"WMW000001", "Username and password cannot be empty"},
                {"WMW000002", "Configuration variable {0} not found."},
                {"WMW000003", "Login authentication was successful but could not establish a WMServices client session."},
                {"WMW000004", "Login request returned a response, but the <i>Success</i> code was not set."},
                {"WMW000005", "Unknown AJAX action request '{0}'."},
                {"WMW000006", "Tried to call the method '{0}' when no '{1}' defined."},
                {"WMW000007", "WMSession failed to create a SOAP client for the {0} service."},
                {"WMW000008", "No current session exists. A session must be created with a valid user before {0} can be called."},
                {"WMW000009", "Ajax call to CreateEntity has no attribute list in the data."},
                {"WMW000010", "Entity definition not found when trying to create entity."},
                {"WMW000011", "Element containing AJAX form inputs does not have data-wm-entity attribute set."},
                {"WMW000012", "Error response is not in a recognized format so cannot show error message." },
                {"WMW000013", "This page is for internal system use and should not be displayed." },
                {"WMW000014", "AJAX message not specified." },
                {"WMW000015", "Services client returned a null result." },
                {"WMW000016", "Unable to parse AJAX response." }
            };
        }

        /// <summary>
        /// Each field holds its code's index as text without leading zeros; for example WMW000014
        /// is "14".
        /// </summary>
        public static string WMW000000 = "0";
        public static string WMW000001 = "1";
        public static string WMW000002 = "2";
        public static string WMW000003 = "3";
        public static string WMW000004 = "4";
        public static string WMW000005 = "5";
        public static string WMW000006 = "6";
        public static string WMW000007 = "7";
        public static string WMW000008 = "8";
        public static string WMW000009 = "9";
        public static string WMW000010 = "10";
        public static string WMW000011 = "11";
        public static string WMW000012 = "12";
        public static string WMW000013 = "13";
        public static string WMW000014 = "14";
        public static string WMW000015 = "15";
        public static string WMW000016 = "16";

        #endregion -----------------------------

        /// <summary>
        /// D6 pads the index to six digits: 14 gives "WMW000014" and 123 gives "WMW000123".
        /// </summary>
        public static string Code(int index) {return "WMW" + index.ToString("D6");}
        /// <summary>
        /// An index with no entry, such as 17, throws KeyNotFoundException.
        /// </summary>
        public static string Message(int index){return m_WMErrorMessages[Code(index)];}
        public static Exception Exception(int index, string arg1 = null, string arg2 = null)
        {
            // arg1 and arg2 fill {0} and {1}; a null argument formats as empty text, and texts
            // without placeholders ignore the arguments.
            return new Exception(string.Format(Message(index), arg1, arg2));
        }
        /// <summary>
        /// Inverse of Code: "WMW000014" yields 14; a remainder that isn't an integer throws
        /// FormatException.
        /// </summary>
        public static int Index(string code) { return int.Parse(code.Replace("WMW", "")); }
        public static string ErrorsToJSON()
        {
            System.Text.StringBuilder sb = new StringBuilder("[");
            foreach(string key in m_WMErrorMessages.Keys)
            {
                // Only "[" is in the builder before the first entry, so the comma goes before
                // every later entry.
                if (sb.Length > 1) sb.Append(",");
           		// Messages are JSON-encoded and keys are written as they are; entries follow the
           		// dictionary's enumeration order.
           		sb.Append("{\"code\":\"" + key + "\", \"message\":" + Newtonsoft.Json.JsonConvert.SerializeObject(m_WMErrorMessages[key]) + "}");
            }
        	sb.Append("]");
        	return sb.ToString();
        }
    }
}

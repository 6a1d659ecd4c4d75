/*
 * Small shared helpers: a day-first date string, an empty method, culture-aware digit grouping
 * used by DataTextFormat, loading an assembly by file name, and a form-encoded HTTP POST that
 * returns decoded text. The methods are independent and keep no state.
 */
using System;
using System.Text;
using System.Globalization;
using System.Reflection;

namespace Lansaren.Common
{
    public static class Utils
    {
        public static string DateString(DateTime DT, string Separator="/")
        {
            // Day, month and year are joined without zero padding, so single-digit days and months
            // stay one digit.
            return "" + DT.Day + Separator + DT.Month + Separator + DT.Year;
        }

        /// <summary>
        /// Does nothing; UserCredentials calls it in a branch whose work is already done inside the
        /// condition.
        /// </summary>
        public static void NoOp() { }

        /// <summary>
        /// Groups the integer part with the current culture's separator: in en-US 1234567.89
        /// becomes 1,234,567.89 and -1234 becomes -1,234. Only the first group size is used.
        /// </summary>
        public static string FormatNumberSeparators(string numString)
        {
            if (numString == null) return null;

            string decSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string numSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
            int[] sizes = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSizes;

            StringBuilder sb = new StringBuilder();
            bool hasDecimals = numString.Contains(decSep);
           
            string[] parts = numString.Split(new string[] { decSep }, StringSplitOptions.None);
            if (parts.Length > 0 && sizes.Length > 0)  // Integer part
            {
                char[] chars = parts[0].ToCharArray();
                int cnt = 0;
                for (int i = chars.Length - 1; i >= 0; i--)
                {
                    char c = chars[i];
                    // A non-digit other than the group separator is kept only at index 0, as a
                    // sign; anywhere else the input is returned unchanged.
                    if (!Char.IsDigit(c) && c.ToString() != numSep)
                    {
                        if (i == 0)
                        {
                            sb.Insert(0, c);
                            break;
                        }
                        else
                          return numString;
                    }

                    // Already grouped input stays the same: in 1,234 the existing comma is
                    // inserted once at the fourth position and skipped by continue, and the next
                    // digit finds it at the front, so no second comma appears.
                    if (cnt != 0 && (cnt % sizes[0]) == 0)
                    { 
                        if((Char.IsDigit(c) || c.ToString() == numSep) && sb[0] != numSep[0])
                            sb.Insert(0, numSep);
                        if (c.ToString() == numSep) continue;
                    }
                    
                    sb.Insert(0, c);
                    cnt++;
                }
            }

            // Every part after the first is re-joined with the decimal separator and left
            // ungrouped.
            if (hasDecimals)
            {
                for (int i = 1; i < parts.Length;i++)
                {
                    sb.Append(decSep);
                    if (i < parts.Length) sb.Append(parts[i]);
                }
            }

            return sb.ToString();
        }

        public static Assembly FindAssemblyFromDLL(string dllName, string dllSubdir)
        {
            try
            {
                string thisLoc = System.Reflection.Assembly.GetExecutingAssembly().Location;

                // First, see if its in the same directory as the executing assembly

                string fileName;
                fileName = System.IO.Path.GetDirectoryName(thisLoc) + "\\" + dllName;

                // A file beside the executing assembly is used in preference to the subdirectory
                // path.
                if (System.IO.File.Exists(fileName))
                    return System.Reflection.Assembly.LoadFrom(fileName);

                // Try a relative path from this execution directory

                fileName = (System.AppDomain.CurrentDomain.BaseDirectory + (dllSubdir ?? "") + "\\" + dllName).Replace("\\\\", "\\");

                // Any failure, including a missing file at this path, turns into a null return.
                return System.Reflection.Assembly.LoadFrom(fileName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string HttpPost(string url, string data)
        {
            // Data is sent as ASCII, so it must already be form-encoded; any other character
            // becomes a question mark.
            ASCIIEncoding encoding = new ASCIIEncoding();

            // Convert command string to byte array
            byte[] formBytes = encoding.GetBytes(data);

            // Prepare web request
            System.Net.WebRequest myWebRequest = System.Net.WebRequest.Create(url);
            myWebRequest.Method = "POST";
            myWebRequest.ContentType = "application/x-www-form-urlencoded";
            // The length must be set before the request stream is opened.
            myWebRequest.ContentLength = formBytes.Length;
            System.IO.Stream newStream = myWebRequest.GetRequestStream();
            newStream.Write(formBytes, 0, formBytes.Length);  // Write
            // Closing the request stream completes the body before GetResponse is called.
            newStream.Close();

            // Get Response; disposing it hands the connection back for the next request
            using (System.Net.WebResponse response = myWebRequest.GetResponse())
            using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                return System.Web.HttpUtility.HtmlDecode(sr.ReadToEnd());
        }

    }
}

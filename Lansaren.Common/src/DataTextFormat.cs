/*
 * Turns a value into display text according to an XML format spec whose FormatSpec root holds
 * FormatType, FormatPrecision, FormatDecimalPlaces, FormatShowSeparator, FormatPrefix and
 * FormatSuffix elements. FormatValue parses the spec on every call and picks a branch by the
 * two-letter type code. It builds the text with .NET standard format strings and then passes it
 * through Utils.FormatNumberSeparators unless separators are switched off. FormatValue does not
 * add the prefix or suffix; FormatPrefix and FormatSuffix return them separately. Codes starting
 * with N are the numeric ones, and only they read precision and decimal places.
 */
using System;
using System.Xml;

namespace Lansaren.Common
{
    public static class DataTextFormat
    {
        // Allowed values for FormatType
        public const string DefaultXML = "<FormatSpec><FormatType>XD</FormatType></FormatSpec>";
        public const string Default = "XD";
        public const string NumericGeneral = "NG";
        public const string NumericFixedPoint = "NF";
        public const string NumericScientific = "NS";
        public const string NumericPercentage = "NP";
        public const string DateTimeGeneral = "DG";
        public const string DateTimeDate = "DD";
        public const string DateTimeTime = "DT";
        public const string TextOther = "XT";
        public const string Custom = "XC";

        public static string FormatValue(string xmlFormat, object value, string nullString = "null")
        {
            // A null value returns nullString before the spec is parsed, so malformed XML raises
            // nothing in that case.
            if (value == null) return nullString;
            // With no spec the plain ToString result is returned, without separator grouping.
            if (xmlFormat == null || xmlFormat.Length == 0) return value.ToString();

            XmlDocument doc = new XmlDocument();
            // No resolver is set, so DTDs or external entities named in the spec are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xmlFormat);

            // Get tags
            XmlNodeList precisionNode = doc.SelectNodes("FormatSpec/FormatPrecision");
            XmlNodeList decimalPlacesNode = doc.SelectNodes("FormatSpec/FormatDecimalPlaces");
            XmlNodeList showSeparatorsNode = doc.SelectNodes("FormatSpec/FormatShowSeparator");

            // Read attributes
            string precisionString = null;
            string decimalPlaceString = null;
            // Separators are on by default and turned off only when the first FormatShowSeparator
            // element's text is N in either case.
            bool showSeparators = !(showSeparatorsNode != null && showSeparatorsNode.Count > 0 && showSeparatorsNode[0].InnerText.ToUpper() == "N");

            // Determine format type (Default when the spec has none, e.g. only a prefix or suffix)
            string formatType = doc.SelectSingleNode("FormatSpec/FormatType")?.InnerText ?? Default;
            string retString = "";

            // Extract parameters
            if (IsFormatNumeric(formatType))
            {
                if (precisionNode != null && precisionNode.Count > 0)
                    precisionString = precisionNode[0].InnerText;

                if (decimalPlacesNode != null && decimalPlacesNode.Count > 0)
                    decimalPlaceString = decimalPlacesNode[0].InnerText;
            }

            // Format string based on type
            switch (formatType)
            {
                case Default:
                    // Whole-valued floating numbers print without decimals, so 5.0 gives 5; zero
                    // also lands here, which keeps Log10 below from ever seeing 0.
                    if ((value is double || value is float) && !double.IsNaN(Convert.ToDouble(value)) && !double.IsInfinity(Convert.ToDouble(value))
                        && (Convert.ToDouble(value) == Math.Floor(Convert.ToDouble(value))))
                        retString = value.ToString();

                    else if ((value is double || value is float) && !(value is int))
                    {
                        int decimalPlaces;

                        // For magnitudes under 1 the decimals grow with the leading zeros: 0.0123
                        // gives Log10 of -1.91, so 1.91 - 0.5 = 1.41 rounds to 1, plus 4 makes N5
                        // and the text 0.01230.
                        if (Math.Abs(Convert.ToDouble(value)) < 1)
                        {
                            decimalPlaces = System.Convert.ToInt32(-Math.Log10(Math.Abs(Convert.ToDouble(value))) - 0.5) + 4;
                            decimalPlaceString = decimalPlaces.ToString();
                        }

                        // Larger values such as 3.7 use the culture's default decimal digits,
                        // giving 3.70 where that default is 2.
                        string decPlaces = decimalPlaceString ?? System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits.ToString();
                        retString = string.Format("{0:N" + decPlaces + "}", value);
                    }
                    else
                        retString = value.ToString();
                    break;

                // An empty precision leaves plain G; a precision of 3 turns 1234.5 into 1.23E+03.
                case NumericGeneral:
                    if (value is double || value is int || value is float || value is decimal || value is long)
                        retString = string.Format("{0:G" + precisionString + "}", value);
                    else
                        retString = value.ToString();
                    break;

                // F with decimal places of 2 turns 3.14159 into 3.14; non-numeric types, including
                // strings that hold numbers, fall back to ToString.
                case NumericFixedPoint:
                    if (value is double || value is int || value is float || value is decimal || value is long)
                        retString = string.Format("{0:F" + decimalPlaceString + "}", value);
                    else
                        retString = value.ToString();
                    break;

                case NumericScientific:
                    if (value is double || value is int || value is float || value is decimal || value is long)
                        retString = string.Format("{0:E" + decimalPlaceString + "}", value);
                    else
                        retString = value.ToString();
                    break;

                case NumericPercentage:
                    if (value is double || value is int || value is float || value is decimal || value is long)
                        retString = string.Format("{0:P" + decimalPlaceString + "}", value);
                    else
                        retString = value.ToString();
                    break;

                case DateTimeGeneral:
                    retString = value.ToString();
                    break;

                // Values that are not DateTime are parsed from their text with the current
                // culture; text that fails to parse is returned as it is.
                case DateTimeDate:
                    if (value is DateTime)
                        retString = ((DateTime)value).ToShortDateString();
                    else
                    {
                        DateTime dt;
                        if (DateTime.TryParse(value.ToString(), out dt))
                            retString = dt.ToShortDateString();
                        else
                            retString = value.ToString();
                    }
                    break;

                case DateTimeTime:
                    if (value is DateTime)
                        retString = ((DateTime)value).ToShortTimeString();
                    else
                    {
                        DateTime dt;
                        if (DateTime.TryParse(value.ToString(), out dt))
                            retString = dt.ToShortTimeString();
                        else
                            retString = value.ToString();
                    }
                    break;

                case TextOther:
                    retString = value.ToString();
                    break;

                case Custom:
                    retString = value.ToString();
                    break;

                // Any code outside the constants above, including a misspelt one, throws instead
                // of falling back to a default.
                default:            // Unknown format
                    throw new FormatException("Unknown format type \"" + formatType + "\" in DataTextFormatControl.FormatValue");
            }

            // Runs for every type; text with a non-digit beyond a leading sign, such as a date or
            // a percentage, comes back unchanged from FormatNumberSeparators.
            return showSeparators ? Utils.FormatNumberSeparators(retString) : retString;
        }

        public static bool IsFormatNumeric(string formatType)
        {
            // Only the first character is tested, so any code beginning with N counts as numeric.
            return (formatType != null && formatType.Length > 0 && formatType.Substring(0, 1) == "N");
        }

        public static string FormatPrefix(string xmlFormat)
        {
            return GetFormatPart(xmlFormat,"FormatPrefix");
        }

        public static string FormatSuffix(string xmlFormat)
        {
            return GetFormatPart(xmlFormat, "FormatSuffix");
        }

        private static string GetFormatPart(string xmlFormat, string partName)
        {
            // A missing spec and a missing element both give an empty string, never null.
            if (xmlFormat == null  || xmlFormat.Length == 0) return "";

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlFormat);

            // The element name is appended to the path unescaped, so partName must be a plain
            // element name.
            XmlNode formatFragment = doc.SelectSingleNode("FormatSpec/" + partName);

            if (formatFragment != null)
                return formatFragment.InnerText;
            else
                return "";
        }

    }
}

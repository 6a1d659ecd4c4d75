/*
 * Converts table data carried in a ServiceResult's string Value between DataTable and two text
 * forms. One is a wmtable XML envelope: column definitions plus DataTable.WriteXml output. The
 * other is JSON with tablename, columns and data. ReadTableValue chooses the parser from the first
 * character of the Value, and ValueToJSON re-emits the parsed table as name/keyAttribute/instances
 * JSON. The other helpers render rows as grid XML, render a ServiceResult as XML or plain text,
 * and set one property inside a JSON string.
 */
using System;
using System.Data;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Net;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Lansaren.Common;
using Lansaren.WorldModeler.Services.Client.SOAP;

namespace Lansaren.WorldModeler.Services.Client
{
	public static class ServiceResultUtils
	{
		/// <summary>
		/// Builds the envelope that XMLToDataTable reads back: a tabledefinition holding key column
		/// names and each column's name and full type name, then the table's own XML inside
		/// tabledata.
		/// </summary>
		public static string TableToXML(DataTable dt, object colSpec = null)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<wmtable tablename=\"" + dt.TableName + "\">");

			sb.Append("<tabledefinition>");
			if (dt.PrimaryKey != null && dt.PrimaryKey.Length > 0)
			{
				sb.Append("<KeyColumns>");
				foreach (DataColumn keyCol in dt.PrimaryKey)
					sb.Append("<KeyColumn>" + WebUtility.HtmlEncode(keyCol.ColumnName) + "</KeyColumn>");
				sb.Append("</KeyColumns>");
			}
			// The columns and their types, so a table without rows keeps its shape.
			sb.Append("<tablecolumns>");
			foreach (DataColumn col in dt.Columns)
				sb.Append("<tablecolumn><name>" + WebUtility.HtmlEncode(col.ColumnName) + "</name><type>" + col.DataType.FullName + "</type></tablecolumn>");
			sb.Append("</tablecolumns>");
			sb.Append("</tabledefinition>");

			// WriteXml writes to a memory stream, which is rewound and read back as text, so the
			// table's XML is embedded as markup rather than escaped.
			StreamReader sr = new StreamReader(new MemoryStream());
			dt.WriteXml(sr.BaseStream);
			sr.BaseStream.Seek(0, SeekOrigin.Begin);
			sb.Append("<tabledata>" + sr.ReadToEnd() + "</tabledata>");
			sr.Close();
			sb.Append("</wmtable>");
			return sb.ToString();
		}

		public static DataTable ReadTableValue(ServiceResult svcResult)
		{
			if (svcResult.Value == null)
				return null;
			// Leading whitespace is trimmed before the test. Text starting with "<" is read as the
			// wmtable XML with "ID" as the fallback key column; anything else is read as the JSON
			// table form, where an empty string gives null.
			if (svcResult.Value.ToString().Trim().StartsWith("<"))
				return ServiceResultUtils.XMLToDataTable(svcResult.Value.ToString(), "ID");
			return ServiceResultUtils.JSONToDataTable(svcResult.Value.ToString());
		}

		//--------------------------------------------------------------------
		// ValueToJSON
		// The ServiceResult.Value of a table is XML to work well with SOAP serialization.
		// This method returns a JSON version of it.
		//--------------------------------------------------------------------
		public static string ValueToJSON(ServiceResult svcResult)
		{
			// A null Value gives a null table here, and the method then returns the empty object
			// "{}".
			DataTable dt = ReadTableValue(svcResult);
			StringBuilder jsb = new StringBuilder("{");
			if (dt != null)
			{
				// Only the first key column is reported, and a table with no key leaves
				// keyAttribute out. Example: table "Orders" keyed on ID with one row gives
				// {"name":"Orders","keyAttribute":"ID","instances":[{"ID":1,...}]}.
				String keyMbr = dt.PrimaryKey.Length > 0 ? "\"keyAttribute\":" + JsonConvert.SerializeObject(dt.PrimaryKey[0].ColumnName) + "," : "";
				jsb.Append("\"name\":" + JsonConvert.SerializeObject(dt.TableName) + "," + keyMbr + 
									"\"instances\":[");
				bool first = true;
				foreach (DataRow dr in dt.Rows)
				{
					if (!first) jsb.Append(",");
					first = false;
					jsb.Append("{");
					for (int i = 0; i < dt.Columns.Count; i++)
					{
						if (i > 0) jsb.Append(",");
						// Names and cells go through Json.NET so strings are quoted and escaped and
						// DBNull becomes null.
						jsb.Append(JsonConvert.SerializeObject(dt.Columns[i].ColumnName) + ":" + JsonConvert.SerializeObject(dr[dt.Columns[i].ColumnName]));
					}
					jsb.Append("}");
				}
				jsb.Append("]");
			}
			jsb.Append("}");
			return jsb.ToString();
		}

		public static DataTable XMLToDataTable(string tableXML, string idCol = "ID")
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, DTD and external references in the text are not fetched.
			doc.XmlResolver = null;
			doc.LoadXml(tableXML);
			XmlNode root = doc.SelectSingleNode("wmtable");
			if (root == null)
				throw new Exception("ServiceResult value is not a Table");
			string tableData = root.SelectSingleNode("tabledata").InnerXml;
			DataSet readTable = new DataSet();
			MemoryStream reader = new MemoryStream(Encoding.UTF8.GetBytes(tableData));
			reader.Seek(0, SeekOrigin.Begin);
			// DataSet.ReadXml infers the table and its columns from the tabledata markup alone, so
			// the inferred columns are string-typed.
			readTable.ReadXml(reader);
			reader.Close();
            //Add Columns where necessary and set Primary Key
			// Data without rows infers no table: it is then made empty under the table's name.
			if (readTable.Tables.Count == 0)
				readTable.Tables.Add(root.Attributes["tablename"]?.Value);
			XmlNodeList cols = root.SelectNodes("tabledefinition/tablecolumns/tablecolumn");
			if (cols != null)
				foreach (XmlNode col in cols)
				{
					string colName = col.SelectSingleNode("name").InnerText;
					// Columns already inferred from the data keep their inferred type; the stored
					// type is applied only to columns added here. A definition without a type
					// element adds a string column.
					if (!readTable.Tables[0].Columns.Contains(colName))
					{
						XmlNode colType = col.SelectSingleNode("type");
						if (colType == null) readTable.Tables[0].Columns.Add(colName);
						else readTable.Tables[0].Columns.Add(colName, Type.GetType(colType.InnerText));
					}
				}
			// Key columns listed in the envelope take precedence. Otherwise idCol (default "ID")
			// becomes the key when such a column exists, and a null idCol leaves the table
			// unkeyed.
			XmlNodeList pkCols = root.SelectNodes("tabledefinition/KeyColumns/KeyColumn");
			if (pkCols != null && pkCols.Count > 0)
			{
				List<DataColumn> pk = new List<DataColumn>();
				foreach (XmlNode n in pkCols)
					pk.Add(readTable.Tables[0].Columns[n.InnerText]);
				readTable.Tables[0].PrimaryKey = pk.ToArray();
			}
			else if (idCol != null && readTable.Tables[0].Columns.Contains(idCol))
				readTable.Tables[0].PrimaryKey = new DataColumn[] { readTable.Tables[0].Columns[idCol] };
			// Only the first table of the data set is returned.
			return readTable.Tables[0];
		}

        //--------------------------------------------------------------------
        // JSONToDataTable
        // Converts the JSON table to a DataTable.  The JSON must be in the format
        //	{"tablename":"name", columns:[ {"name":"col1", "key":true, "type":"System.Double"}, ... ]
        //	 "data":[ {"col1":1, "col2":2, ... }, ... ] }
        // "key" and "type" are optional, default type is string
        //--------------------------------------------------------------------
        public static DataTable JSONToDataTable(string jsonTable)
		{
			if (string.IsNullOrEmpty(jsonTable))
				return null;
			
			// Top-level members arrive as Json.NET values, so "columns" and "data" are read as
			// JArray and must be present.
			Dictionary<string, object> jTable = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonTable);

            DataTable dt = new DataTable(jTable["tablename"] as string);
			List<DataColumn> keyColumns = new List<DataColumn>();
			foreach (JObject jColumn in jTable["columns"] as JArray)
			{
				DataColumn dc = new DataColumn(jColumn["name"].Value<string>());
				if (jColumn["type"] != null)
					dc.DataType = Type.GetType(jColumn["type"].Value<string>(), true);
				dt.Columns.Add(dc);
				// Every column with "key": true joins the primary key.
				if (jColumn["key"] != null && jColumn["key"].Value<bool>())
					keyColumns.Add(dc);
			}
			dt.PrimaryKey = keyColumns.ToArray();

			foreach (JObject jDataRow in jTable["data"] as JArray)
			{
				DataRow dr = dt.NewRow();
				foreach (JProperty jDataItem in jDataRow.Properties())
					dr[jDataItem.Name] = jDataItem.Value.Value<object>();
				dt.Rows.Add(dr);
			}
			return dt;
        }

		/// <summary>
		/// Emits rows/row/cell XML for a DataTable and an empty rows element for any other source.
		/// A row's id comes from its first primary key column, or else from its zero-based
		/// position.
		/// </summary>
		public static string GetWebGridXML(object dataSource, string[] columnOrder = null, string[] formatSpec = null)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<rows>");
			if (dataSource is DataTable)
			{
				DataTable dt = dataSource as DataTable;
				int iRow = 0;
				foreach (DataRow dr in dt.Rows)
				{
					object rowID = (dt.PrimaryKey != null && dt.PrimaryKey.Length>0) ? dr[dt.PrimaryKey[0].ColumnName] : iRow;
					sb.Append("<row id=\"" + WebUtility.HtmlEncode(rowID.ToString()) + "\">");
					if (columnOrder != null)	// Use the specified order of columns
					{
						// Cells follow columnOrder. When formatSpec is given it is matched to
						// columnOrder by index and passed to DataTextFormat.FormatValue; without
						// it, a name missing from the table yields an empty cell.
						for (int iCol = 0; iCol < columnOrder.Length; iCol++)
						{
							string cell = null;
							if (formatSpec != null)
								cell = DataTextFormat.FormatValue(formatSpec[iCol], dr[columnOrder[iCol]], "");
							else
								cell = dr.Table.Columns.Contains(columnOrder[iCol]) ? dr[columnOrder[iCol]].ToString() : "";
							sb.Append("<cell>" + WebUtility.HtmlEncode(cell) + "</cell>");
						}
					}
					else	// Or use the order of the columns in the data table
					{
						foreach (DataColumn dc in dt.Columns)
							sb.Append("<cell>" + WebUtility.HtmlEncode(dr[dc.ColumnName].ToString()) + "</cell>");
					}

					iRow++;
					sb.Append("</row>");
				}
			}
			sb.Append("</rows>");
			return sb.ToString();
		}

		/// <summary>
		/// ServiceUrl and FullyQualifiedName are not written into this XML.
		/// </summary>
		public static string ToXMLString(ServiceResult svcResult)
		{
			// Every member is HTML-encoded, so the text of any of them keeps the XML well formed.
			return "<serviceresult xmlns=\"http://www.lansaren.com/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"
					+ "<code>" + WebUtility.HtmlEncode(svcResult.Code) + "</code>"
					+ "<message>" + WebUtility.HtmlEncode(svcResult.Message)
					+ "</message>"
					+ "<authtoken>" + WebUtility.HtmlEncode(svcResult.AuthorizationToken)
					+ "</authtoken>"
					+ "<servicename>" + WebUtility.HtmlEncode(svcResult.ServiceName) + "</servicename>"
					+ "<userkey>" + WebUtility.HtmlEncode(svcResult.UserKey) + "</userkey>"
					+ "<value>" + WebUtility.HtmlEncode(svcResult.Value) + "</value>"
					+ "</serviceresult>";
		}

		/// <summary>
		/// Null members print as empty text, and each member sits on its own line after its label.
		/// </summary>
		public static string ToString(ServiceResult svcResult)
		{
			return "Code: " + svcResult.Code +
					"\nMessage: " + (svcResult.Message ?? "") +
					"\nAuthToken: " + (svcResult.AuthorizationToken ?? "") +
					"\nServiceName: " + (svcResult.ServiceName ?? "") +
					"\nValue: " + (svcResult.Value != null ? svcResult.Value.ToString() : "") +
					"\nUserKey: " + (svcResult.UserKey ?? "");
		}

        /// <summary>
        /// The text must parse as a JSON object. propName is added or replaced with propValue
        /// converted to a token by JTokenWriter, and the indented JObject text is returned.
        /// Example: ("{\"a\":1}", "b", true) gives an object with a:1 and b:true.
        /// </summary>
        public static string SetJsonProperty(string jsonString, string propName, object propValue)
        {
			var jsonObject = JObject.Parse(jsonString);
			JTokenWriter jtw = new JTokenWriter();
			jtw.WriteValue(propValue);
			jsonObject[propName] = jtw.Token;
            return jsonObject.ToString();
        }
	}
}

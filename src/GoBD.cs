/*
 * Parses an XML index file into a GobdDataSet. Supplier name, location and comment come from the
 * first DataSet element, and each Media/Table entry becomes a GobdTable with its file URL,
 * delimiter, number symbols and first data row. AddFields then turns the column elements under the
 * table's VariableLength or FixedLength element into GobdField objects with their type, numeric
 * accuracy, date format and fixed position. Optional values go through xml_value, so absent or
 * empty elements fall back to the default given at each call.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Data.OleDb;

namespace GoBD_Importer {
	public class GoBD {
		/// <summary>
		/// Returns the default when the node is missing or empty.
		/// </summary>
		public static string xml_value(XmlNode rootnode, string nodename,string defaultValue="") {
			// The node name is an XPath relative to rootnode, so paths such as "DataSupplier/Name"
			// reach nested elements.
			XmlNode xnode = rootnode.SelectSingleNode(nodename);
			if (xnode == null) {
				return defaultValue;
			}
			string r=xnode.InnerText;
			// Only an empty string falls back to the default; text made of spaces is returned as
			// it is.
			if(r==null || r=="") {
				return defaultValue;
			} else {
				return r;
			}
		}

		public GobdDataSet read(string fn) {
			GobdDataSet ds = new GobdDataSet();
			ds.IndexFileName = fn;

            // XmlResolver        Gets or sets a value that indicates whether to resolve DTD references.[Kontext] https://msdn.microsoft.com/de-de/library/system.xml.xmlreadersettings.xmlresolver(v=vs.110).aspx
            // PreserveWhitespace Gets or sets a value indicating whether to preserve white space in element content[Kontext][1]https://msdn.microsoft.com/de-de/library/system.xml.xmldocument.preservewhitespace(v=vs.110).aspx
            XmlDocument doc = new XmlDocument { XmlResolver = null, PreserveWhitespace = true };
			doc.Load(fn);
			XmlNode dataset = doc.SelectSingleNode("//DataSet");

			ds.Name = xml_value(dataset, "DataSupplier/Name");
			ds.Location = xml_value(dataset, "DataSupplier/Location");
			ds.Comment = xml_value(dataset, "DataSupplier/Comment");

			foreach (XmlNode xctbldef in dataset.SelectNodes("Media/Table")) {
				GobdTable tbl = new GobdTable();
				tbl.ds = ds;
				tbl.Name = xml_value(xctbldef, "Name");
				tbl.Url = xml_value(xctbldef, "URL");
				tbl.Description = xml_value(xctbldef, "Description");
				tbl.Delimiter = xml_value(xctbldef, "VariableLength/ColumnDelimiter", ";");
				// The grouping symbol is set first, so that the DecimalSymbol setter clears one equal to it.
				tbl.DigitGroupingSymbol = xml_value(xctbldef, "DigitGroupingSymbol", ".");
				tbl.DecimalSymbol = xml_value(xctbldef, "DecimalSymbol", ",");
				// If From is not a number, TryParse sets RangeFrom to 0, which FileOpen treats
				// like 1, so no lines are skipped.
				int.TryParse(xml_value(xctbldef, "Range/From", "1"), out tbl.RangeFrom);
				ds.Tables.Add(tbl);

				// VariableLength is tried first. When it is absent the table is marked fixed even
				// if FixedLength is missing too, and in that case the table gets no fields.
				XmlNode xtbl = xctbldef.SelectSingleNode("VariableLength");
				if (xtbl == null) {
					xtbl = xctbldef.SelectSingleNode("FixedLength");
					tbl.isFixed = true;
				}
				if (xtbl != null) {
					AddFields(xtbl, tbl);
				}
			}
			return ds;
		}

		private void AddFields(XmlNode xtbldef, GobdTable tbl) {
			int i;
			// Children are taken in document order, which becomes the index order of Fields and so
			// the order of the cells FileReadRow returns.
			foreach (XmlNode xitem in xtbldef.ChildNodes) {
				string name = xitem.Name;
				if (name == "VariablePrimaryKey" || name == "VariableColumn" || name == "FixedPrimaryKey" || name == "FixedColumn") {
					GobdField fld = tbl.AddField(xitem.SelectSingleNode("Name").InnerText);
					fld.Description = xml_value(xitem, "Description");
					fld.Type = GobdField.DataTypeEnum.Text;
					if (xitem.SelectSingleNode("Numeric") != null) {
						fld.Type = GobdField.DataTypeEnum.Numeric;
						XmlNode xnum = xitem.SelectSingleNode("Numeric/Accuracy");
						if (xnum != null && int.TryParse(xnum.InnerText, out i)) {
							fld.NumericAccuracy = i;
						}
					}
					// This check runs after the Numeric one, so a column with both child elements
					// ends up as Date.
					if (xitem.SelectSingleNode("Date") != null) {
						fld.Type = GobdField.DataTypeEnum.Date;
						fld.DateFormat = xml_value(xitem, "Date/Format","DD.MM.YYYY");
					}
					XmlNode xto;
					XmlNode xnode = xitem.SelectSingleNode("FixedRange/From");
					if (xnode != null) {
						if (int.TryParse(xnode.InnerText, out i)) {
							fld.FixedPos = i;
						}
						xto = xitem.SelectSingleNode("FixedRange/Length");
						if (xto != null) {
							if (int.TryParse(xto.InnerText, out i)) {
								fld.FixedLength = i;
							}
						} else {
							xto = xitem.SelectSingleNode("FixedRange/To");
							if (xto != null && int.TryParse(xto.InnerText, out i)) {
								// To is inclusive, so From 5 and To 12 give a length of 8. When
								// Length is present it takes precedence over To.
								fld.FixedLength = i - fld.FixedPos + 1;
							}
						}
					}
				}
			}
		}
	}
}

/*
 * Describes one column of a table and converts its raw text values into typed values or
 * reformatted CSV text, using the owning table's decimal and grouping symbols. Setting
 * NumericAccuracy rebuilds NumericFormat, and setting DateFormat derives DateFormat_parse, which
 * both date converters need.
 */
using System;
using System.Globalization;

namespace GoBD_Importer {
	public class GobdField {
		public GobdTable tbl;
		public string Name;
		public string Description;
		public enum DataTypeEnum { Numeric, Date, Text };
		public DataTypeEnum Type;
		public int FixedPos;
		public int FixedLength;
		private int _NumericAccuracy;
		public int NumericAccuracy {
			get { return _NumericAccuracy; }
			set {
				_NumericAccuracy = value;
				_NumericFormat = "#,##0";
				// An accuracy of 2 gives "#,##0.00"; 0 or less keeps "#,##0".
				if (_NumericAccuracy > 0) {
					_NumericFormat += "." + new string('0', _NumericAccuracy);
				}
			}
		}

		private string _NumericFormat = "#,##0";
		public string NumericFormat {
			get { return _NumericFormat; }
		}

		private string _DateFormat;

		private string _DateFormat_parse;
		public string DateFormat_parse {
			get { return _DateFormat_parse; }
		}

		public bool DateFormatError {
			get { return Type == DataTypeEnum.Date && _DateFormat_parse == null; }
		}

		public string DateFormat {
			get { return _DateFormat; }
			set {
				_DateFormat = value;
				int cd=0, cm=0, cy=0;
				for(int i=0; i<_DateFormat.Length; i++) {
					if (_DateFormat[i] == 'D') { cd++; }
					if (_DateFormat[i] == 'M') { cm++; }
					if (_DateFormat[i] == 'Y') { cy++; }
				}
				// Only exactly two adjacent D, two adjacent M, and two or four adjacent Y are
				// accepted: "DD.MM.YYYY" becomes "dd.MM.yyyy", while "D.M.YYYY" yields null and so
				// sets DateFormatError. M stays uppercase because lowercase m means minutes in
				// .NET patterns.
				if (cd == 2 && _DateFormat.Contains("DD") && cm == 2 && _DateFormat.Contains("MM") 
					&& ((cy == 2 && _DateFormat.Contains("YY")) || (cy == 4 && _DateFormat.Contains("YYYY")))) {
					_DateFormat_parse = _DateFormat.Replace("D", "d").Replace("Y", "y");
				} else {
					_DateFormat_parse = null;
				}
			}
		}

		public string ConvertString(string s) {
			if (s == null || s.Length == 0) {
				return null;
			} else {
				return s;
			}
		}

		public object ConvertNumeric(string s) {
			if (s == null || s.Trim() == "") {
				return null;
			}
			string ss = s;
			// With grouping "." and decimal ",", "1.234,56" becomes "1234.56" and parses to
			// 1234.56.
			if (tbl.DigitGroupingSymbol != "") {
				ss = ss.Replace(tbl.DigitGroupingSymbol, "");
			}
			ss = ss.Replace(tbl.DecimalSymbol, ".");
			decimal d;
			if(!decimal.TryParse(ss, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) {
				// The fallback keeps digits, minus signs and the first character of the decimal
				// symbol, so "EUR 12,50" with decimal "," becomes "12.50".
				ss = "";
				foreach (char c in s) {
					if ((c >= '0' && c <= '9') || c == '-') {
						ss += c;
					} else if (c == tbl.DecimalSymbol[0]) {
						ss += ".";
					}
				}
				if (!decimal.TryParse(ss, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) {
					return null;
				}
			}
			return Convert.ToDouble(d);
		}

		public object ConvertDate(string s) {
			if (s == null || s.Trim() == "") {
				return null;
			}
			DateTime dt;
			if (DateTime.TryParseExact(s, DateFormat_parse, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) {
				return dt;
			}
			return null;
		}

		public string CsvConvertNumeric(string s, string decmark) {
			if (s == null || s.Trim() == "") {
				return "";
			}
			if (tbl.DigitGroupingSymbol != "") {
				s = s.Replace(tbl.DigitGroupingSymbol, "");
			}
			// No check is made that the result is a number; "1.234,56" with decmark "." gives
			// "1234.56".
			s = s.Replace(tbl.DecimalSymbol, decmark);
			return s;
		}
		public string CsvConvertDate(string s, string dateformat) {
			if (s == null || s.Trim() == "") {
				return "";
			}
			DateTime dt;
			if (DateTime.TryParseExact(s, DateFormat_parse, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) {
				return dt.ToString(dateformat);
			}
			// Text that does not match the format is passed through unchanged.
			return s;
		}
	}
}

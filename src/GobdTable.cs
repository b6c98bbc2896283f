using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvHelper;

namespace GoBD_Importer {
	public class GobdTable {
		public bool isFixed { get; set; }
		public GobdDataSet ds;
		public string Name { get; set; }
		public string Url { get; set; }
		public string Description { get; set; }
		public string Delimiter;
		public int RangeFrom = 1;
		private string _DecimalSymbol = ".";
		public string DecimalSymbol {
			get { return _DecimalSymbol; }
			set {
				_DecimalSymbol = value;
				// A decimal symbol equal to the grouping symbol clears grouping, so stripping
				// grouping never removes the decimal mark; GoBD.read sets the grouping symbol first.
				if (_DigitGroupingSymbol == _DecimalSymbol) {
					_DigitGroupingSymbol = "";
				}
			}
		}
		private string _DigitGroupingSymbol=",";
		public string DigitGroupingSymbol {
			get { return _DigitGroupingSymbol; }
			set { _DigitGroupingSymbol = value; }
		}
		public List<GobdField> Fields = new List<GobdField>();

		public GobdField AddField(string name) {
			GobdField f = new GobdField();
			f.tbl = this;
			f.Name = name;
			Fields.Add(f);
			return f;
		}

		#region Read data
		private StreamReader textreader;
		private CsvParser parser;
		public bool FileOpen() {
			// Reopening closes any earlier reader first, so the read always starts at the top of
			// the file.
			FileClose();

			string fn = ds.Path + "\\" + Url;
			if (!File.Exists(fn)) {
				return false;
			}
			// Data files are read as Windows-1252.
			textreader = new StreamReader(fn, Encoding.GetEncoding(1252));
			parser = new CsvParser(textreader);
			parser.Configuration.Delimiter = Delimiter;
			parser.Configuration.BadDataFound = null;

			// RangeFrom is 1-based: RangeFrom 3 skips two records before the first one returned.
			for (int i = 1; i < RangeFrom; i++) {
				parser.Read();
			}
			return true;
		}

		public bool FileReadRow(out string[] row) {
			if (parser == null) {
				row = null;
				return false;
			}
			row = parser.Read();
			// For fixed-width tables the parsed fields are discarded and the raw line, without its
			// line end, is cut by position; fields with no position, or one past the line end, stay null.
			if (isFixed) {
				string rr = row == null ? null : parser.Context.RawRecord.TrimEnd('\r', '\n');
				if (rr != null) {
					int l = rr.Length;
					row = new string[Fields.Count];
					for (int i = 0; i < Fields.Count; i++) {
						GobdField fld = Fields[i];
						if (fld.FixedPos > 0 && fld.FixedLength > 0&& fld.FixedPos<=l) {
							// FixedPos is 1-based and the length is clipped at line end: pos 8,
							// length 5 on a 10-char line gives chars 8 to 10.
							row[i] = rr.Substring(fld.FixedPos - 1, Math.Min(fld.FixedLength, l - (fld.FixedPos - 1)));
						}
					}
				}
			}
			if (row == null) {
				return false;
			} else {
				return true;
			}
		}

		public void FileClose() {
			parser = null;
			if (textreader != null) {
				textreader.Close();
			}
			textreader = null;
		}
		#endregion

		public bool selected { get; set; } = true;
	}
}

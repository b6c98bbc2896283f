/*
 * Holds the supplier data and table list read from an index file. Path is the directory of
 * IndexFileName, against which each table's Url is resolved, and SelectedTables returns a new list
 * of the tables whose selected flag is set.
 */
using System.IO;
using System.Collections.Generic;

namespace GoBD_Importer {
	public class GobdDataSet {
		public string IndexFileName;
		public string Name;
		public string Location;
		public string Comment;
		public enum CellErrorEnum { Empty = 1, Text, Error };
		public CellErrorEnum ShowCellError = CellErrorEnum.Error;
		public bool ShowTableName;
		public bool ShowFieldDescription;
		public string Path {
			get { return new FileInfo(IndexFileName).Directory.FullName; }
		}
		public List<GobdTable> Tables = new List<GobdTable>();
		public List<GobdTable> SelectedTables {
			get {
				List<GobdTable> ret = new List<GobdTable>();
				foreach (GobdTable tbl in Tables) {
					if (tbl.selected) {
						ret.Add(tbl);
					}
				}
				return ret;
			}
		}
	}
}

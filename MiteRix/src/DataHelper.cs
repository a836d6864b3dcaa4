using System;
using System.Data.Common;
using Newtonsoft.Json;

namespace MiteRix {

	/// <summary>
	/// Builds the JSON envelope that every MiteRix call returns and reads column details from a reader.
	/// </summary>
	public static class DataHelper {
		public enum ReturnState { Success, Fail, Error }

		public static String FormatJsonData(ReturnState state, String message, String data) {
			return JsonConvert.SerializeObject (new { status = (int)state, message = message, data = data });
		}

		public static int GetColumnIndex(DbDataReader reader, String col) {
			return reader.GetOrdinal (col);
		}

		public static String GetColumnNames(DbDataReader reader, int colNum) {
			String[] names = new String[colNum];
			for (int i = 0; i < colNum; i++) {
				names [i] = reader.GetName (i);
			}
			return String.Join (",", names);
		}
	}
}

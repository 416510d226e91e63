using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One data document: rows of column name to value.
/// </summary>
public class InfoDoc {
	List<Dictionary<string, object>> rows;

	public InfoDoc(List<Dictionary<string, object>> rows) {
		this.rows = rows;
	}

	public int GetRowCount() {
		return rows.Count;
	}

	/// <summary>
	/// Converts the cell to T (see GHTool.TryConvert). Fails, giving T's default, when the row or
	/// column is missing, the cell is empty or can't be converted; with requireNoDefaultArg also
	/// when the value equals T's default (0, false, the enum's first value).
	/// </summary>
	public bool TryGetCell<T>(int row, string column, out T result, bool requireNoDefaultArg = true) {
		object value = GetCell(row, column);
		if (value == null || !GHTool.TryConvert(value, out result)) {
			result = default(T);
			return false;
		}
		if (requireNoDefaultArg && EqualityComparer<T>.Default.Equals(result, default(T))) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// The cell as text; "" when the row, column or value is missing.
	/// </summary>
	public string GetCellString(int row, string column) {
		object value = GetCell(row, column);
		return value == null ? string.Empty : System.Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	object GetCell(int row, string column) {
		object value;
		if (row < 0 || row >= rows.Count || !rows[row].TryGetValue(column, out value)) {
			return null;
		}
		return value;
	}
}

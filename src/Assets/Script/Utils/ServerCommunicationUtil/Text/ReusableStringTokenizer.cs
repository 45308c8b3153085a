using System.Collections.Generic;

namespace CyteTec.Text
{
	/// <summary>
	/// Joins values with a delimiter (the backend's comma lists); the source text is the one to split.
	/// </summary>
	public class ReusableStringTokenizer
	{
		private readonly string delimiter;

		public ReusableStringTokenizer(string source, string delimiter) {
			this.delimiter = delimiter;
		}

		public string toString(List<int> values) {
			return values == null ? string.Empty : StringUtil.Join(delimiter, values);
		}
	}
}

// Stands in for TinyCsvParser (not served by any registry here).
using System.Linq;

namespace TinyCsvParser.Tokenizer
{
	public interface ITokenizer
	{
		/// <summary>Les valeurs de la ligne, ou null si la ligne ne se découpe pas.</summary>
		string[] Tokenize(string input);
	}

	public class StringSplitTokenizer : ITokenizer
	{
		private readonly char[] fieldsSeparator;
		private readonly bool trimValues;

		public StringSplitTokenizer(char[] fieldsSeparator, bool trimValues)
		{
			this.fieldsSeparator = fieldsSeparator;
			this.trimValues = trimValues;
		}

		public string[] Tokenize(string input)
		{
			var tokens = input.Split(fieldsSeparator);
			return trimValues ? tokens.Select(o => o.Trim()).ToArray() : tokens;
		}
	}

	public class FixedLengthTokenizer : ITokenizer
	{
		public class ColumnDefinition
		{
			public ColumnDefinition(int start, int end)
			{
				Start = start;
				End = end;
			}

			public int Start { get; }

			public int End { get; }
		}

		private readonly ColumnDefinition[] columns;
		private readonly bool trim;

		public FixedLengthTokenizer(params ColumnDefinition[] columns)
			: this(columns, false)
		{
		}

		public FixedLengthTokenizer(ColumnDefinition[] columns, bool trim)
		{
			this.columns = columns;
			this.trim = trim;
		}

		public string[] Tokenize(string input)
		{
			// A line too short for any column gives null here, whereas TinyCsvParser's tokenizer
			// has no such check, so its Substring call throws.
			if (columns.Any(o => o.End > input.Length))
			{
				return null;
			}
			return columns.Select(o => input.Substring(o.Start, o.End - o.Start))
				.Select(o => trim ? o.Trim() : o)
				.ToArray();
		}
	}
}

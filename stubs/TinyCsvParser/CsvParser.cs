// Stands in for TinyCsvParser (not served by any registry here).
using System;
using System.Collections.Generic;
using System.Linq;
using TinyCsvParser.Mapping;
using TinyCsvParser.Tokenizer;

namespace TinyCsvParser
{
	public class CsvParserOptions
	{
		public CsvParserOptions(bool csvHasHeader, ITokenizer tokenizer)
		{
			CsvHasHeader = csvHasHeader;
			Tokenizer = tokenizer;
		}

		public bool CsvHasHeader { get; }

		public ITokenizer Tokenizer { get; }
	}

	public class CsvReaderOptions
	{
		public CsvReaderOptions(string[] newLine)
		{
			NewLine = newLine;
		}

		public string[] NewLine { get; }
	}

	/// <summary>
	/// Lit un texte ligne à ligne, dans l'ordre : lignes vides ignorées, une ligne qui ne se lit pas donne un résultat non valide.
	/// </summary>
	public class CsvParser<TEntity> where TEntity : class, new()
	{
		private readonly CsvParserOptions options;
		private readonly CsvMapping<TEntity> mapping;

		public CsvParser(CsvParserOptions options, CsvMapping<TEntity> mapping)
		{
			this.options = options;
			this.mapping = mapping;
		}

		public IEnumerable<CsvMappingResult<TEntity>> ReadFromString(CsvReaderOptions csvReaderOptions, string csvData)
		{
			return csvData.Split(csvReaderOptions.NewLine, StringSplitOptions.None)
				.Skip(options.CsvHasHeader ? 1 : 0)
				.Where(line => !string.IsNullOrWhiteSpace(line))
				.Select(line => mapping.Map(options.Tokenizer.Tokenize(line)));
		}
	}
}

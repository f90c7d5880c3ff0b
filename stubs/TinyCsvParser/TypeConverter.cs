// Stands in for TinyCsvParser (not served by any registry here).
using System;
using System.Globalization;

namespace TinyCsvParser.TypeConverter
{
	public interface ITypeConverter<TTargetType>
	{
		bool TryConvert(string value, out TTargetType result);
	}

	/// <summary>
	/// Conversions utilisées quand le mapping n'en donne pas : les seuls types lus sans convertisseur (string, DateTime, bool).
	/// </summary>
	internal static class DefaultConverters
	{
		public static ITypeConverter<T> For<T>()
		{
			object converter = typeof(T) == typeof(string) ? new Converter<string>(Text)
				: typeof(T) == typeof(DateTime) ? new Converter<DateTime>(Date)
				: typeof(T) == typeof(bool) ? new Converter<bool>(bool.TryParse)
				: null;

			return (ITypeConverter<T>)converter ?? throw new NotSupportedException($"Pas de conversion par défaut vers {typeof(T)}.");
		}

		private static bool Text(string value, out string result)
		{
			result = value;
			return true;
		}

		private static bool Date(string value, out DateTime result)
		{
			return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
		}

		private delegate bool TryParse<T>(string value, out T result);

		private class Converter<T> : ITypeConverter<T>
		{
			private readonly TryParse<T> tryParse;

			public Converter(TryParse<T> tryParse)
			{
				this.tryParse = tryParse;
			}

			public bool TryConvert(string value, out T result) => tryParse(value, out result);
		}
	}
}

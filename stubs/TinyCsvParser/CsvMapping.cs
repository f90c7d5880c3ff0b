// Stands in for TinyCsvParser (not served by any registry here).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using TinyCsvParser.TypeConverter;

namespace TinyCsvParser.Mapping
{
	public class CsvMappingResult<TEntity>
	{
		public bool IsValid { get; internal set; }

		public TEntity Result { get; internal set; }
	}

	public abstract class CsvMapping<TEntity> where TEntity : class, new()
	{
		private readonly List<Func<string[], TEntity, bool>> columns = new List<Func<string[], TEntity, bool>>();

		protected void MapProperty<TProperty>(int columnIndex, Expression<Func<TEntity, TProperty>> property)
		{
			MapProperty(columnIndex, property, DefaultConverters.For<TProperty>());
		}

		protected void MapProperty<TProperty>(int columnIndex, Expression<Func<TEntity, TProperty>> property, ITypeConverter<TProperty> converter)
		{
			var propertyInfo = (PropertyInfo)((MemberExpression)property.Body).Member;

			columns.Add((tokens, entity) =>
			{
				if (columnIndex >= tokens.Length || !converter.TryConvert(tokens[columnIndex], out TProperty value))
				{
					return false;
				}
				propertyInfo.SetValue(entity, value);
				return true;
			});
		}

		internal CsvMappingResult<TEntity> Map(string[] tokens)
		{
			var entity = new TEntity();

			foreach (var column in columns)
			{
				if (tokens == null || !column(tokens, entity))
				{
					// Only IsValid is set here, whereas TinyCsvParser's result also carries an
					// error that describes the failed column and its value.
					return new CsvMappingResult<TEntity> { IsValid = false };
				}
			}

			return new CsvMappingResult<TEntity> { IsValid = true, Result = entity };
		}
	}
}

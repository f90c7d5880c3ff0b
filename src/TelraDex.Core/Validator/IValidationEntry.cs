/*
 * Validation setup for one view-model property: its rules, the rules currently failing, linked
 * properties and where errors are published; LinkTo and WithErrorProperty return the entry so
 * calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using MvvmCross.ViewModels;

namespace TelraDex.Core.Validator
{
	public interface IValidationEntry
	{
		List<IValidationRule> Rules { get; }
		List<IValidationRule> Errors { get; }
		List<String> LinkedTo { get; }
		String FullName { get; }
		MvxNotifyPropertyChanged ViewModel { get; }
		PropertyInfo Property { get; }
		Func<object> Selector { get; }
		PropertyInfo ErrorProperty { get; }
		MvxNotifyPropertyChanged ErrorViewModel { get; }

		void AddRule(IValidationRule rule);

		IValidationEntry LinkTo<T>(Expression<Func<T>> property);

		IValidationEntry WithErrorProperty(Expression<Func<IValidationErrors>> errorProperty);
	}
}

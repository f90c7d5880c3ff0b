/*
 * Holds one validated property: where its value comes from, its rules, and the rules that failed
 * on the last check. It also records which other properties trigger its revalidation and where its
 * errors are published. ViewModelValidator fills Errors and matches change events to entries
 * through FullName.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using MvvmCross.ViewModels;

namespace TelraDex.Core.Validator
{
    internal class ValidationEntry : IValidationEntry
	{
		public List<IValidationRule> Rules { get; private set; }
		/// <summary>
		/// Filled and cleared by ViewModelValidator. It holds the failing rules from the most
		/// recent check.
		/// </summary>
		public List<IValidationRule> Errors { get; private set; }
		/// <summary>
		/// Keys, in FullName format, of other properties whose changes also revalidate this entry.
		/// </summary>
		public List<String> LinkedTo { get; private set; }


		public String FullName
		{
			// The key is the view model's hash code, a dot and the property name.
			// ViewModelValidator builds the same string from PropertyChanged events to find the
			// entry.
			get { return ViewModel.GetHashCode().ToString() + "." + PropertyName; }
		}
		public MvxNotifyPropertyChanged ViewModel { 
			get;
			private set;
		}
		public String PropertyName { 
			get;
			private set;
		}
		public PropertyInfo Property { 
			get; 
			private set; 
		}
		/// <summary>
		/// Reads the property's current value each time it is called.
		/// </summary>
		public Func<object> Selector { 
			get; 
			private set; 
		}
		/// <summary>
		/// When set, ViewModelValidator writes this entry's errors into this property of
		/// ErrorViewModel after each check, or null when there are none.
		/// </summary>
		public PropertyInfo ErrorProperty { 
			get; 
			private set; 
		}
		public MvxNotifyPropertyChanged ErrorViewModel { 
			get; 
			private set; 
		}

		internal ValidationEntry(MvxNotifyPropertyChanged viewModel, PropertyInfo property, Func<object> selector)
		{
			LinkedTo = new List<string>();
			ViewModel = viewModel;
			Property = property;
			PropertyName = property.Name;
			Selector = selector;

			Rules = new List<IValidationRule>();
			Errors = new List<IValidationRule>();
		}

		public void AddRule(IValidationRule rule)
		{
			Rules.Add(rule);
		}

		public IValidationEntry LinkTo<T>(Expression<Func<T>> property)
		{
			// The expression body must be a direct member access. The key uses this entry's own
			// view model, not the one the expression reads from.
			LinkedTo.Add(ViewModel.GetHashCode().ToString() + "." + ((MemberExpression) property.Body).Member.Name);
			return this;
		}

		public IValidationEntry LinkTo<TViewModel, T>(TViewModel viewModel, Expression<Func<TViewModel, T>> property) 
			where TViewModel : MvxNotifyPropertyChanged
		{
			LinkedTo.Add(viewModel.GetHashCode().ToString() + "." + ((MemberExpression) property.Body).Member.Name);
			return this;
		}

		public IValidationEntry WithErrorProperty(Expression<Func<IValidationErrors>> errorProperty)
		{
			// The error property is taken from the same view model as the validated property.
			ErrorViewModel = ViewModel;
			ErrorProperty = ((MemberExpression) errorProperty.Body).Member as PropertyInfo;
			return this;
		}

		public IValidationEntry WithErrorProperty<T>(T viewModel, Expression<Func<T, IValidationErrors>> errorProperty)
			where T : MvxNotifyPropertyChanged
		{
			ErrorViewModel = viewModel;
			ErrorProperty = ((MemberExpression) errorProperty.Body).Member as PropertyInfo;
			return this;
		}
	}
}

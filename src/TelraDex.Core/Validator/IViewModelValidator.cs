/*
 * Registers a validation entry per property with For, tracks errors and the enabled state, and can
 * save state so later changes are detected; OnHasErrorChanged is a callback hook.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MvvmCross.ViewModels;

namespace TelraDex.Core.Validator
{
	public interface IViewModelValidator
	{
		Action OnHasErrorChanged { get; set; }

		IValidationEntry For<T>(Expression<Func<T>> property);

		IValidationEntry For<TViewModel, T>(TViewModel viewModel, Expression<Func<TViewModel, T>> property)
			where TViewModel : MvxNotifyPropertyChanged;

		void ClearAll();

		void ClearErrors();

		void ClearSavedState();

		bool Enabled { get; set; }

		bool HasError { get; }

		List<IValidationEntry> AllErrors { get; }

		bool IsSateChanged { get; }

		void SaveState();

		bool IsSateSaved { get; }
	}
}

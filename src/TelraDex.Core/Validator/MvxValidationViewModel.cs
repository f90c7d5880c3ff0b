/*
 * Gives view models declarative property validation by handing all work to one ViewModelValidator,
 * created on first access. The validator's error-state callback is wired to raise HasError and
 * then call OnHasErrorChanged, so bindings follow the overall error state. Validation stays off
 * until EnableValidation is called. Start resets errors and any saved snapshot each time the view
 * model starts, if a validator exists.
 */
using MvvmCross.ViewModels;
using MvvmCross.Logging;

namespace TelraDex.Core.Validator
{
    using System;
   using System.Collections.Generic;
   using System.Linq.Expressions;

   public abstract class MvxValidationViewModel: MvxViewModel
	{
		private IViewModelValidator _Validator;

	   /// <summary>
	   /// Hook for subclasses. It runs after HasError has been raised, each time the validator's
	   /// overall error state flips.
	   /// </summary>
	   protected virtual void OnHasErrorChanged()
	   {
	   }

		private IViewModelValidator Validator
		{
			get
			{
				// The validator is created lazily, so a view model that never validates never
				// subscribes to its own PropertyChanged. Reading HasError, AllErrors or
				// IsStateChanged creates it.
				if (_Validator == null)
				{
					_Validator = new ViewModelValidator(this);
					_Validator.OnHasErrorChanged = () =>
					{
						RaisePropertyChanged(() => HasError);
                  OnHasErrorChanged();
					};
				}
				return _Validator;
			}
		}

		protected IValidationEntry AddValidationFor<T>(Expression<Func<T>> property)
		{
			return Validator.For(property);
		}

		protected IValidationEntry AddValidationFor<TViewModel, T>(TViewModel viewModel, Expression<Func<TViewModel, T>> property)
			where TViewModel : MvxNotifyPropertyChanged
		{
			return Validator.For(viewModel,property);
		}

		public  Boolean HasError
		{
			get { return Validator.HasError; }
		}

		public List<IValidationEntry> AllErrors 
		{
			get { return Validator.AllErrors; }
		}

		protected void EnableValidation()
		{
			Validator.Enabled = true;
		}

		protected void DisableValidation()
		{
			Validator.Enabled = false;
		}

		public bool IsStateChanged
		{
			get { return Validator.IsSateChanged;}
		}

		protected void SaveValidationState()
		{
			Validator.SaveState();
		}

		/// <summary>
		/// Reads the field instead of Validator, so checking it never creates a validator.
		/// </summary>
		protected bool IsValidatorUsed
		{
			get { return _Validator != null; }
		}

		protected bool IsStateSaved
		{
			get { return IsValidatorUsed && _Validator.IsSateSaved; }
		}

		public override void Start()
		{
			base.Start();
			// Clear validator on view load
			if (_Validator != null)
			{
				_Validator.ClearErrors();
				_Validator.ClearSavedState();
				// Raised because errors were cleared directly, which bypasses the validator's own
				// error-state callback.
				RaisePropertyChanged(() => HasError);
			}
		}

		protected void ClearAllValidation()
		{
			if (_Validator != null)
			{
				_Validator.ClearAll();
			}
		}
	}
}

/*
 * Keeps validation entries for properties of a main view model and of any other view models
 * registered through For, listening to each one's PropertyChanged. While enabled, a property
 * change reruns the rules of its entry and of every entry linked to it. The failing rules are
 * published to the entry's error property, and OnHasErrorChanged fires when the overall error
 * state flips. SaveState snapshots current values, and IsSateChanged later reports whether any
 * differ.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MvvmCross.ViewModels;

namespace TelraDex.Core.Validator
{
    public class ViewModelValidator : IViewModelValidator
	{
		private Dictionary<String, Object> savedState;
		private List<IValidationEntry> entries;
		private MvxNotifyPropertyChanged viewModel;
		private bool _Enabled;
		/// <summary>
		/// Guards the entries list during bulk passes and insertion. The event handler and HasError
		/// read the list without taking it.
		/// </summary>
		private object locker = new object();
		/// <summary>
		/// Last HasError value reported through OnHasErrorChanged. It starts false, which matches
		/// an empty error set.
		/// </summary>
		private bool _previousHasError;

		public Action OnHasErrorChanged { get; set; }

		public ViewModelValidator(MvxNotifyPropertyChanged viewModel)
		{
			this.viewModel = viewModel;
			this.entries = new List<IValidationEntry>();
			this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!_Enabled)
			{
				return;
			}

			// Uses the same key format as ValidationEntry.FullName, so the lookup finds the entry
			// for the sender's changed property.
			var fullName = sender.GetHashCode().ToString() + "." + e.PropertyName;
			var entry = entries.FirstOrDefault(ent => ent.FullName == fullName);

			if (entry != null)
			{
				validateEntry(entry);
			}

			// Entries linked to the changed property are revalidated too, such as a confirmation
			// field linked to the password it must equal.
			var linked = entries.Where(ent => ent.LinkedTo.Any(l => l == fullName));
			foreach (var entryLinked in linked)
			{
				validateEntry(entryLinked);
			}
		}

		void raiseErrorPropertyChanded(IValidationEntry entry, bool silent = false)
		{
			if (entry.ErrorProperty != null)
			{
				// ErrorsFor returns null when the entry has no errors, so the bound property is
				// cleared rather than set to an empty list.
				entry.ErrorProperty.SetValue(entry.ErrorViewModel, this.ErrorsFor(entry.FullName));
				if (!silent)
				{
					entry.ErrorViewModel.RaisePropertyChanged(entry.ErrorProperty.Name);
				}
			}

			// Example: the first error appears, HasError turns true while _previousHasError is
			// false, so the flag flips and the callback runs once. Later checks that leave
			// HasError true do not fire it again.
			if (OnHasErrorChanged != null && _previousHasError != HasError)
			{
				_previousHasError = !_previousHasError;
				OnHasErrorChanged.Invoke();
			}
		}

		private void validateEntry(IValidationEntry entry)
		{
			// Every rule runs against a single read of the value, so Errors can hold several
			// failing rules at once.
			entry.Errors.Clear();
			var value = entry.Selector();
			foreach (var rule in entry.Rules)
			{
				if (!rule.Validate(value))
				{
					entry.Errors.Add(rule);
				}
			}
			raiseErrorPropertyChanded(entry);
		}

		private void validateAllEntries()
		{
			lock (locker)
			{
				foreach (var entry in entries)
				{
					if (!_Enabled)
					{
						entry.Errors.Clear();
						raiseErrorPropertyChanded(entry);
					}
					else
					{
						validateEntry(entry);
					}
				}
			}
		}

		private Object getStateValue(IValidationEntry entry)
		{
			var value = entry.Selector();
			// A null string is saved and compared as "", so switching between null and empty does
			// not count as a change.
			if (value == null && entry.Property.PropertyType == typeof(string))
			{
				return string.Empty;
			}
			return value;
		}

		private void saveState()
		{
			savedState = new Dictionary<string, object>();
			lock (locker)
			{
				foreach (var entry in entries)
				{
					// Only the first entry for a given key is recorded.
					if (!savedState.ContainsKey(entry.FullName))
					{
						savedState.Add(entry.FullName, getStateValue(entry));
					}
				}
			}
		}


		private bool isStatechanged()
		{
			// Without a snapshot, nothing is reported as changed.
			if (savedState == null)
			{
				return false;
			}
			foreach (var entry in entries)
			{
				if (savedState.ContainsKey(entry.FullName))
				{
					if (Object.Equals(getStateValue(entry), savedState[entry.FullName]))
					{
						continue;
					}
					return true;
				}
				else
				{
					// An entry added after the snapshot counts as a change.
					return true;
				}
			}
			return false;
		}

		public IValidationEntry For<T>(Expression<Func<T>> property)
		{
			return For(((MemberExpression)property.Body).Member as PropertyInfo);
		}

		public IValidationEntry For(String propertyName)
		{
			// Looks the property up by name on the main view model's runtime type.
			return For(viewModel.GetType().GetRuntimeProperty(propertyName));
		}

		public IValidationEntry For(PropertyInfo pInfo)
		{
			return For(viewModel, pInfo);
		}

		public IValidationEntry For<TViewModel, T>(TViewModel viewModel, Expression<Func<TViewModel, T>> property)
			where TViewModel : MvxNotifyPropertyChanged
		{
			return For(viewModel, ((MemberExpression)property.Body).Member as PropertyInfo);
		}

		public IValidationEntry For(MvxNotifyPropertyChanged viewModel, PropertyInfo pInfo)
		{
			// A foreign view model is subscribed only while it has no entries yet, so each one is
			// hooked once.
			if (viewModel != this.viewModel)
			{
				if (!entries.Any(e => e.ViewModel == viewModel))
				{
					viewModel.PropertyChanged += ViewModel_PropertyChanged;
				}
			}
			var viewModelHash = viewModel.GetHashCode().ToString();
			// Asking again for the same property returns the existing entry, so further rules
			// accumulate on it.
			var entry = entries.FirstOrDefault(e => e.FullName == viewModelHash + "." + pInfo.Name);
			if (entry == null)
			{
				// The getter is invoked on every read, so rules always see the current value.
				Func<object> selector = () => pInfo.GetMethod.Invoke(viewModel, new object[] { });
				entry = new ValidationEntry(viewModel, pInfo, () => selector());
				lock (locker)
				{
					{
						entries.Add(entry);
					}
				}
			}
			return entry;
		}

		public void ClearAll()
		{
			lock (locker)
			{
				foreach (var entry in entries)
				{
					entry.Errors.Clear();
					// Silent mode resets error properties to null without raising change
					// notifications.
					raiseErrorPropertyChanded(entry, true);
				}
				// Foreign view models are unsubscribed. The main view model's subscription from
				// the constructor stays in place.
				foreach (var autre in entries.Select(e => e.ViewModel).Where(o => o != viewModel).Distinct())
				{
					autre.PropertyChanged -= ViewModel_PropertyChanged;
				}
				entries.Clear();
				ClearSavedState();
			}
		}

		public void ClearErrors()
		{
			lock (locker)
			{
				foreach (var entry in entries)
				{
					if (entry.Errors.Any())
					{
						entry.Errors.Clear();
						raiseErrorPropertyChanded(entry);
					}
				}
			}
		}

		public void ClearSavedState()
		{
			savedState = null;
		}

		public IValidationErrors ErrorsFor(String fullName)
		{
			var entry = entries.FirstOrDefault(ent => ent.FullName == fullName);
			if (entry != null && entry.Errors.Any())
			{
				return new ValidationErrors(entry.Errors);
			}
			return null;
		}

		public bool Enabled
		{
			get { return _Enabled; }
			set
			{
				// Setting the same value does nothing, so enabling twice does not revalidate.
				if (_Enabled == value)
				{
					return;
				}

				_Enabled = value;
				if (!_Enabled)
				{
					lock (locker)
					{
						foreach (var entry in entries)
						{
							if (entry.Errors.Any())
							{
								entry.Errors.Clear();
								raiseErrorPropertyChanded(entry);
							}
						}
					}
				}
				else
				{
					// Turning validation on checks every entry immediately, not only those changed
					// afterwards.
					validateAllEntries();
				}
			}
		}

		public bool HasError 
		{
			get { return entries.Any(e => e.Errors.Any());}
		}

		public List<IValidationEntry> AllErrors
		{
			get { return entries.Where(e => e.Errors.Any()).ToList(); }
		}

		public bool IsSateChanged
		{
			get { return isStatechanged(); }
		}

		public void SaveState()
		{
			saveState();
		}

		public bool IsSateSaved
		{
			get { return savedState != null;}
		}
	}
}

// Stand-in for Acr.UserDialogs (not served by any registry here): dialog configurations and results.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Only Black is defined in this stub; Acr.UserDialogs's MaskType also has Gradient, Clear and
    /// None.
    /// </summary>
    public enum MaskType
    {
        Black
    }

    /// <summary>
    /// Only Default is defined in this stub; the library's InputType also has kinds such as Email,
    /// Number and Password.
    /// </summary>
    public enum InputType
    {
        Default
    }

    public enum ToastPosition
    {
        Top,
        Bottom
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    public class ToastConfig
    {
        public static Color? DefaultBackgroundColor { get; set; }
        public static Color? DefaultMessageTextColor { get; set; }

        public ToastConfig(string message) => Message = message;

        public string Message { get; set; }
        public ToastPosition? Position { get; set; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public string Text { get; set; }
        public InputType InputType { get; set; } = InputType.Default;
        public int? MaxLength { get; set; }
        public Action<PromptResult> OnAction { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    public class DatePromptConfig
    {
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public bool IsCancellable { get; set; } = true;
        public DateTime? SelectedDate { get; set; }
        public Action<DatePromptResult> OnAction { get; set; }
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }
        public DateTime SelectedDate { get; }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; }
        public Action Action { get; }
    }

    public class ActionSheetConfig
    {
        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();
        public ActionSheetOption Destructive { get; private set; }
        public ActionSheetOption Cancel { get; private set; }

        /// <summary>
        /// The icon argument is ignored in this stub, unlike the library, which keeps it on the
        /// option it adds.
        /// </summary>
        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action));
            return this;
        }

        public ActionSheetConfig SetDestructive(string text = null, Action action = null, string icon = null)
        {
            Destructive = new ActionSheetOption(text ?? "Remove", action);
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action);
            return this;
        }
    }
}

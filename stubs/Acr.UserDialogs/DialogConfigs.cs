// Replaces Acr.UserDialogs 6.x config/result classes and enums as the callers and WpfUserDialogs use them.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public enum InputType { Default, EmailAddress, Name, Number, DecimalNumber, Password, NumericPassword, Phone, Url, Decimal }

    public enum MaskType { None, Clear, Black, Gradient }

    public interface IStandardDialogConfig
    {
        string Title { get; set; }
        string Message { get; set; }
        string OkText { get; set; }
        string CancelText { get; set; }
    }

    public interface IAndroidStyleDialogConfig
    {
        int? AndroidStyleId { get; set; }
    }

    public abstract class AbstractStandardDialogResult<T>
    {
        protected AbstractStandardDialogResult(bool ok, T value)
        {
            Ok = ok;
            Value = value;
        }

        public bool Ok { get; }
        public T Value { get; }
    }

    public class PromptTextChangedArgs
    {
        public string Value { get; set; }
        public bool IsValid { get; set; } = true;
    }

    /// <summary>
    /// AlertConfig has no members in this stub, while the library's carries the alert's title,
    /// message and OK text.
    /// </summary>
    public class AlertConfig { }

    /// <summary>
    /// Unlike the library's ConfirmConfig, this one has no OnAction callback.
    /// </summary>
    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null)
        {
            Text = text;
            Action = action ?? (() => { });
        }

        public string Text { get; set; }
        public Action Action { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public ActionSheetOption Cancel { get; set; }
        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        public ActionSheetConfig SetCancel(string text, Action action = null)
        {
            Cancel = new ActionSheetOption(text, action);
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null)
        {
            Options.Add(new ActionSheetOption(text, action));
            return this;
        }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public string Placeholder { get; set; }
        public string Text { get; set; }
        public int? MaxLength { get; set; }
        public bool IsCancellable { get; set; } = true;
        public InputType InputType { get; set; } = InputType.Default;
        public Action<PromptTextChangedArgs> OnTextChanged { get; set; }
    }

    public class PromptResult : AbstractStandardDialogResult<string>
    {
        public PromptResult(bool ok, string text) : base(ok, text) { }
        public string Text => Value;
    }

    public class LoginConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public string LoginValue { get; set; }
        public string LoginPlaceholder { get; set; }
        public string PasswordPlaceholder { get; set; }
    }

    public class LoginResult : AbstractStandardDialogResult<Credentials>
    {
        public LoginResult(bool ok, string login, string password) : base(ok, new Credentials(login, password)) { }
        public string LoginText => Value.UserName;
        public string Password => Value.Password;
    }

    public class Credentials
    {
        public Credentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public string Password { get; }
    }

    /// <summary>
    /// Empty in this stub; the library's date prompt config carries a title and a selected date.
    /// </summary>
    public class DatePromptConfig { }

    public class DatePromptResult : AbstractStandardDialogResult<DateTime>
    {
        public DatePromptResult(bool ok, DateTime selectedDate) : base(ok, selectedDate) { }
    }

    /// <summary>
    /// Likewise empty, where the library's holds a title and a selected time.
    /// </summary>
    public class TimePromptConfig { }

    public class TimePromptResult : AbstractStandardDialogResult<TimeSpan>
    {
        public TimePromptResult(bool ok, TimeSpan selectedTime) : base(ok, selectedTime) { }
    }

    public class ProgressDialogConfig { }

    /// <summary>
    /// Empty, unlike the library's toast config, which carries the message to show.
    /// </summary>
    public class ToastConfig { }
}

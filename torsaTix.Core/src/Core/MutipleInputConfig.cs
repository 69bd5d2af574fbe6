/*
 * Configures and returns the result of a dialog that asks for four strings labelled by default as
 * X3, X2, X1 and C. MutipleInputConfig is built with fluent setters that each assign one property
 * and return the same instance, so calls can be chained. It implements the Acr.UserDialogs
 * standard and Android-style dialog config interfaces, which supply the title, message, button
 * texts and style id. The dialog reports back through OnAction with a MutipleInputResult, which
 * wraps a MutipleParameter carrying the four strings exactly as entered.
 */
using System;
using Acr.UserDialogs;

namespace torsaTix.Core {
    public class MutipleInputConfig : IStandardDialogConfig, IAndroidStyleDialogConfig
    {
        /// <summary>
        /// Static defaults are copied into instance properties when a config is constructed, so
        /// changing a default affects only configs created after the change.
        /// </summary>
        public static int? DefaultAndroidStyleId { get; set; }

        /// <summary>
        /// These defaults are fixed literal strings and are not localised.
        /// </summary>
        public static string DefaultTitle { get; set; } = "MutipleParameterInput";
        public static string DefaultOkText { get; set; } = "Ok";
        public static string DefaultCancelText { get; set; } = "Cancel";
        public static string DefaultThirdOrderPlaceholderText { get; set; } = "X3";
        public static string DefaultSecondOrderPlaceholderText { get; set; } = "X2";
        public static string DefaultOneOrderPlaceholderText { get; set; } = "X1";
        public static string DefaultConstantPlaceholderText { get; set; } = "C";

        /// <summary>
        /// Initial input values, separate from the X3/X2/X1/C labels: with the defaults the four
        /// inputs hold "0", "0", "0" and "1".
        /// </summary>
        public static string DefaultThirdOrderPlaceholder { get; set; } = "0";
        public static string DefaultSecondOrderPlaceholder { get; set; } = "0";
        public static string DefaultOneOrderPlaceholder { get; set; } = "0";
        public static string DefaultConstantPlaceholder { get; set; } = "1";

        /// <summary>
        /// Each property starts from its static default and can be changed per instance through the
        /// matching Set method.
        /// </summary>
        public string Title { get; set; } = DefaultTitle;
        public string Message { get; set; }
        public string OkText { get; set; } = DefaultOkText;
        public string CancelText { get; set; } = DefaultCancelText;
        public string ThirdOrderPlaceholder { get; set; } = DefaultThirdOrderPlaceholder;
        public string SecondOrderPlaceholder { get; set; } = DefaultSecondOrderPlaceholder;
        public string OneOrderPlaceholder { get; set; } = DefaultOneOrderPlaceholder;
        public string ConstantPlaceholder { get; set; } = DefaultConstantPlaceholder;

        /// <summary>
        /// The label texts set through the *PlaceholderText setters, as distinct from the initial
        /// values above.
        /// </summary>
        public string ThirdOrderPlaceholderText { get; set; } = DefaultThirdOrderPlaceholderText;
        public string SecondOrderPlaceholderText { get; set; } = DefaultSecondOrderPlaceholderText;
        public string OneOrderPlaceholderText { get; set; } = DefaultOneOrderPlaceholderText;
        public string ConstantPlaceholderText { get; set; } = DefaultConstantPlaceholderText;

        public int? AndroidStyleId { get; set; } = DefaultAndroidStyleId;

        /// <summary>
        /// Called with the dialog result; when it is left null, nothing receives the values.
        /// </summary>
        public Action<MutipleInputResult> OnAction { get; set; }

        /// <summary>
        /// Every setter below follows this pattern: assign one property and return this, so a
        /// config can be built in a single expression.
        /// </summary>
        public MutipleInputConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MutipleInputConfig SetMessage(string msg)
        {
            Message = msg;
            return this;
        }

        public MutipleInputConfig SetOkText(string ok)
        {
            OkText = ok;
            return this;
        }

        public MutipleInputConfig SetCancelText(string cancel)
        {
            CancelText = cancel;
            return this;
        }

        public MutipleInputConfig SetThirdOrderPlaceholder(string txt)
        {
            ThirdOrderPlaceholder = txt;
            return this;
        }

        public MutipleInputConfig SetThirdOrderPlaceholderText(string txt)
        {
            ThirdOrderPlaceholderText = txt;
            return this;
        }

        public MutipleInputConfig SetSecondOrderPlaceholder(string txt)
        {
            SecondOrderPlaceholder = txt;
            return this;
        }

        public MutipleInputConfig SetSecondOrderPlaceholderText(string txt)
        {
            SecondOrderPlaceholderText = txt;
            return this;
        }

        public MutipleInputConfig SetOneOrderPlaceholder(string txt)
        {
            OneOrderPlaceholder = txt;
            return this;
        }

        public MutipleInputConfig SetOneOrderPlaceholderText(string txt)
        {
            OneOrderPlaceholderText = txt;
            return this;
        }

        public MutipleInputConfig SetConstantPlaceholder(string txt)
        {
            ConstantPlaceholder = txt;
            return this;
        }

        public MutipleInputConfig SetConstantPlaceholderText(string txt)
        {
            ConstantPlaceholderText = txt;
            return this;
        }

        /// <summary>
        /// Replaces any earlier callback rather than adding to it.
        /// </summary>
        public MutipleInputConfig SetAction(Action<MutipleInputResult> action)
        {
            OnAction = action;
            return this;
        }
    }


    /// <summary>
    /// Passes the ok flag and a new MutipleParameter to the library's base result, which exposes
    /// the parameter as Value.
    /// </summary>
    public class MutipleInputResult : AbstractStandardDialogResult<MutipleParameter> {
        public MutipleInputResult(bool ok, string third_order, string second_order,string one_order , string constant) : base(ok,new MutipleParameter( third_order,  second_order, one_order, constant)) { }

        /// <summary>
        /// These accessors read through Value; the strings are not parsed, so callers must convert
        /// and validate the numbers themselves.
        /// </summary>
        public string Third_Order => Value.Third_Order;

        public string Second_Order => Value.Second_Order;

        public string One_Order => Value.One_Order;

        public string Constant => Value.Constant;
    }

    /// <summary>
    /// Immutable holder: its four get-only properties are set once in the constructor.
    /// </summary>
    public class MutipleParameter {
        public MutipleParameter(string third_order , string second_order, string one_order , string constant) {
            Third_Order= third_order;
            Second_Order= second_order;
            One_Order = one_order;
            Constant= constant;
        }

        public string Third_Order { get; }

        public string Second_Order { get; }

        public string One_Order { get; }

        public string Constant { get;  }
    }
}

/*
 * Holds the settings for a custom dialog with Brix and Custom input fields, using the
 * Acr.UserDialogs standard and Android-style config interfaces. Static Default* properties supply
 * the starting values: each instance property reads its default once, at construction. Fluent Set*
 * methods let callers adjust a config in one chained expression. The dialog reports back through
 * OnAction with a CoefficientFormulationResult, which pairs the base result's ok flag with an
 * int-keyed dictionary of strings wrapped in CoefficientFormulationParameter.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Acr.UserDialogs.Infrastructure;

namespace torsaTix.Core
{
    public class CoefficientFormulationConfig : IStandardDialogConfig, IAndroidStyleDialogConfig
    {
        /// <summary>
        /// Defaults are read only by the instance initializers below. Changing one affects configs
        /// created afterwards, while existing configs keep the values they started with.
        /// </summary>
        public static string DefaultTitle { get; set; } = "CoefficientFormulation";
        public static string DefaultOkText { get; set; } = "Ok";
        public static string DefaultCancelText { get; set; } = "Cancel";
        public static string DefaultAddText { get; set; } = "Add...";
        public static string DefaultBrixText { get; set; } = "Brix(%)";
        public static string DefaultCustomText { get; set; } = "Custom(%)";
        /// <summary>
        /// These fourteen placeholder defaults pair one to one with the instance placeholder
        /// properties below: seven for Brix fields and seven for Custom fields. The first-field
        /// names use the spelling Frist in both places.
        /// </summary>
        public static string DefaultFristBrixPlaceholderText { get; set; } = "";
        public static string DefaultSecondBrixPlaceholderText { get; set; } = "";
        public static string DefaultThirdBrixPlaceholderText { get; set; } = "";
        public static string DefaultFourthBrixPlaceholderText { get; set; } = "";
        public static string DefaultFifthBrixPlaceholderText { get; set; } = "";
        public static string DefaultSixthBrixPlaceholderText { get; set; } = "";
        public static string DefaultSeventhBrixPlaceholderText { get; set; } = "";
        public static string DefaultFristCustomPlaceholderText { get; set; } = "";
        public static string DefaultSecondCustomPlaceholderText { get; set; } = "";
        public static string DefaultThirdCustomPlaceholderText { get; set; } = "";
        public static string DefaultFourthCustomPlaceholderText { get; set; } = "";
        public static string DefaultFifthCustomPlaceholderText { get; set; } = "";
        public static string DefaultSixthCustomPlaceholderText { get; set; } = "";
        public static string DefaultSeventhCustomPlaceholderText { get; set; } = "";
        /// <summary>
        /// This default is null unless assigned, so AndroidStyleId is null on every config built
        /// before a style id is set here.
        /// </summary>
        public static int? DefaultAndroidStyleId { get; set; }
        /// <summary>
        /// Unlike the other settings, these two visibility values have no static default and are
        /// strings, not bools. Every new config starts with both set to "Hidden".
        /// </summary>
        public string SixthInputVisible { get; set; } = "Hidden";
        public string SeventhInputVisible { get; set; } = "Hidden";
        /// <summary>
        /// Message has no default and stays null until SetMessage or the property setter assigns
        /// it.
        /// </summary>
        public string Message { get; set; }
        public string Title { get; set; } = DefaultTitle;
        public string OkText { get; set; } = DefaultOkText;
        public string CancelText { get; set; } = DefaultCancelText;
        public string AddText { get; set; } = DefaultAddText;
        public string BrixText { get; set; } = DefaultBrixText;
        public string CustomText { get; set; } = DefaultCustomText;
        public string FristBrixPlaceholderText { get; set; } = DefaultFristBrixPlaceholderText;
        public string SecondBrixPlaceholderText { get; set; } = DefaultSecondBrixPlaceholderText;
        public string ThirdBrixPlaceholderText { get; set; } = DefaultThirdBrixPlaceholderText;
        public string FourthBrixPlaceholderText { get; set; } = DefaultFourthBrixPlaceholderText;
        public string FifthBrixPlaceholderText { get; set; } = DefaultFifthBrixPlaceholderText;
        public string SixthBrixPlaceholderText { get; set; } = DefaultSixthBrixPlaceholderText;
        public string SeventhBrixPlaceholderText { get; set; } = DefaultSeventhBrixPlaceholderText;
        public string FristCustomPlaceholderText { get; set; } = DefaultFristCustomPlaceholderText;
        public string SecondCustomPlaceholderText { get; set; } = DefaultSecondCustomPlaceholderText;
        public string ThirdCustomPlaceholderText { get; set; } = DefaultThirdCustomPlaceholderText;
        public string FourthCustomPlaceholderText { get; set; } = DefaultFourthCustomPlaceholderText;
        public string FifthCustomPlaceholderText { get; set; } = DefaultFifthCustomPlaceholderText;
        public string SixthCustomPlaceholderText { get; set; } = DefaultSixthCustomPlaceholderText;
        public string SeventhCustomPlaceholderText { get; set; } = DefaultSeventhCustomPlaceholderText;
        public int? AndroidStyleId { get; set; } = DefaultAndroidStyleId;

        /// <summary>
        /// OnTextChanged takes Acr's PromptTextChangedArgs. OnAction takes the final result
        /// carrying the ok flag and the dictionary.
        /// </summary>
        public Action<PromptTextChangedArgs> OnTextChanged { get; set; }

        public Action<CoefficientFormulationResult> OnAction { get; set; }

        /// <summary>
        /// Each Set* method assigns one property and returns the same instance so that calls chain,
        /// e.g. new CoefficientFormulationConfig().SetTitle(t).SetOkText(o).SetAction(a). Only
        /// title, message, ok, cancel, add and action have setters; the placeholders and visibility
        /// strings are assigned directly.
        /// </summary>
        public CoefficientFormulationConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public CoefficientFormulationConfig SetMessage(string msg)
        {
            Message = msg;
            return this;
        }

        public CoefficientFormulationConfig SetOkText(string ok)
        {
            OkText = ok;
            return this;
        }

        public CoefficientFormulationConfig SetCancelText(string cancel)
        {
            CancelText = cancel;
            return this;
        }

        public CoefficientFormulationConfig SetAddText(string add)
        {
            AddText = add;
            return this;
        }

        public CoefficientFormulationConfig SetAction(Action<CoefficientFormulationResult> action)
        {
            OnAction = action;
            return this;
        }
    }

    public class CoefficientFormulationParameter
    {
        /// <summary>
        /// The dictionary reference is stored as given, not copied, so later changes to the
        /// caller's dictionary show through dictionnary.
        /// </summary>
        public CoefficientFormulationParameter(Dictionary<int, string> _dictionnary)
        {
            dictionnary = _dictionnary;
        }
        public Dictionary<int, string> dictionnary { get; }
    }

    public class CoefficientFormulationResult : AbstractStandardDialogResult<CoefficientFormulationParameter>
    {
        /// <summary>
        /// ok goes to the Acr base result unchanged, and the dictionary is wrapped in a new
        /// CoefficientFormulationParameter that becomes Value.
        /// </summary>
        public CoefficientFormulationResult(bool ok, Dictionary<int, string> dictionnary) : base(ok, new CoefficientFormulationParameter(dictionnary)) { }

        /// <summary>
        /// This is a shortcut to Value.dictionnary, returning the same dictionary object passed to
        /// the constructor.
        /// </summary>
        public Dictionary<int, string> dictionnary => Value.dictionnary;
    }
}

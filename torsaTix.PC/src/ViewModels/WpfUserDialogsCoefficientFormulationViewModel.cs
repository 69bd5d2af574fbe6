/*
 * A WPF modal dialog view model that collects up to seven pairs of numbers, one Brix value and one
 * custom value per row, and keeps each valid pair in a dictionary keyed by row number. The
 * constructor copies texts and starting values from a CoefficientFormulationConfig and builds
 * ReactiveUI commands. The view triggers one command per row when that row changes. Each row
 * command checks its two texts, updates the row's valid flag and dictionary entry, then recomputes
 * whether OK may be pressed. The add command reveals the sixth and then the seventh row. The OK
 * command sets DialogResult, which the IModalDialogViewModel interface exposes as the dialog's
 * result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reactive;
using System.Windows;
using Acr.UserDialogs;
using MvvmCross.Localization;
using MvvmDialogs;
using ReactiveUI;
using torsaTix.Core;
using torsaTix.PC.Properties;
using System.Reactive.Linq;
using System.Windows.Controls;
using torsaTix.Model;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// The view model derives from MvxViewModel, so the RaisePropertyChanged calls in its setters
    /// are the ones MvvmCross provides. The bound view reads the texts, flags and visibility
    /// strings. Resultdictionnary is the outcome the caller can read once DialogResult is true.
    /// </summary>
    internal class WpfUserDialogsCoefficientFormulationViewModel : MvxViewModel, IModalDialogViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// These label and button texts are copied once from the config in the constructor. Nothing
        /// in this class changes them after that.
        /// </summary>
        private string _message;
        private string _title;
        private string _customText;
        private string _brixText;
        private string _okText;
        private string _cancelText;
        private string _addText;
        /// <summary>
        /// The constructor never sets this flag, so it stays false unless something outside the
        /// constructor assigns EnableInput.
        /// </summary>
        private bool _enableInput;
        /// <summary>
        /// These hold the Brix text for each of the seven rows. Rows one to five start from the
        /// config, while rows six and seven start null because the constructor does not assign
        /// them. The row commands parse these values.
        /// </summary>
        private string _fristBrixPlaceholderText;
        private string _secondBrixPlaceholderText;
        private string _thirdBrixPlaceholderText;
        private string _fourthBrixPlaceholderText;
        private string _fifthBrixPlaceholderText;
        private string _sixthBrixPlaceholderText;
        private string _seventhBrixPlaceholderText;
        /// <summary>
        /// These hold the custom text for each row, paired with the Brix text of the same row. As
        /// with the Brix fields, only rows one to five are filled from the config.
        /// </summary>
        private string _fristCustomPlaceholderText;
        private string _secondCustomPlaceholderText;
        private string _thirdCustomPlaceholderText;
        private string _fourthCustomPlaceholderText;
        private string _fifthCustomPlaceholderText;
        private string _sixthCustomPlaceholderText;
        private string _seventhCustomPlaceholderText;
        /// <summary>
        /// Row visibility is kept as a string. The row commands compare it against "Hidden", and
        /// AddCommand sets it to "Visible". These strings match the names of WPF Visibility values.
        /// </summary>
        private string _sixthInputVisible;
        private string _seventhInputVisible;

        /// <summary>
        /// There is one flag per row, set by that row's command. Rows one to five are also set true
        /// by the constructor when all five starting Brix texts are non-empty. All seven flags
        /// together decide OkButtonEnable.
        /// </summary>
        private bool _firstValid;
        private bool _secondValid;
        private bool _thirdValid;
        private bool _fourthValid;
        private bool _fifthValid;
        private bool _sixthValid;
        private bool _seventhValid;
        /// <summary>
        /// The dialog result starts null. OkCommand sets it to true, and nothing in this class sets
        /// it to false.
        /// </summary>
        private bool? _dialogResult;
        /// <summary>
        /// OkButtonEnable is recomputed at the end of every row command, using the same three-step
        /// check each time.
        /// </summary>
        private bool _okButtonEnable;
        /// <summary>
        /// Each command is assigned once in the constructor through a protected setter.
        /// </summary>
        private ReactiveCommand _okCommand;
        private ReactiveCommand _addCommand;
        private ReactiveCommand _fristRowChangedCommand;
        private ReactiveCommand _secondRowChangedCommand;
        private ReactiveCommand _thirdRowChangedCommand;
        private ReactiveCommand _fourthRowChangedCommand;
        private ReactiveCommand _fifthRowChangedCommand;
        private ReactiveCommand _sixthRowChangedCommand;
        private ReactiveCommand _seventhRowChangedCommand;
        /// <summary>
        /// Keys 1 to 7 are row numbers. Each value is the row's Brix text and custom text joined by
        /// "-", for example "12.5-3". A key is present only after the constructor or a row command
        /// has added it, and only rows six and seven are ever removed.
        /// </summary>
        private Dictionary<int, string> _resultdictionnary = new Dictionary<int, string>();
        /// <summary>
        /// The order matters here. Texts are copied first, because the starting check and the
        /// prefilled entries read the properties just assigned. The commands are built last, and
        /// their closures capture config so AddCommand can later compare against its starting
        /// visibility.
        /// </summary>
        public WpfUserDialogsCoefficientFormulationViewModel(CoefficientFormulationConfig config)
        {
            Message = config.Message;
            Title = config.Title;
            BrixText = config.BrixText;
            CustomText = config.CustomText;
            OkText = config.OkText;
            CancelText = config.CancelText;
            AddText = config.AddText;
            FristBrixPlaceholderText = config.FristBrixPlaceholderText;
            SecondBrixPlaceholderText = config.SecondBrixPlaceholderText;
            ThirdBrixPlaceholderText = config.ThirdBrixPlaceholderText;
            FourthBrixPlaceholderText = config.FourthBrixPlaceholderText;
            FifthBrixPlaceholderText = config.FifthBrixPlaceholderText;
            FristCustomPlaceholderText = config.FristCustomPlaceholderText;
            SecondCustomPlaceholderText = config.SecondCustomPlaceholderText;
            ThirdCustomPlaceholderText = config.ThirdCustomPlaceholderText;
            FourthCustomPlaceholderText = config.FourthCustomPlaceholderText;
            FifthCustomPlaceholderText = config.FifthCustomPlaceholderText;
            // The config supplies the starting visibility of the two extra rows. AddCommand treats
            // a sixth-row value still equal to this starting value as the sign that the sixth row
            // has not been revealed yet.
            SixthInputVisible = config.SixthInputVisible;
            SeventhInputVisible = config.SeventhInputVisible;
            // Only the five Brix texts are compared against the empty string here, not the custom
            // texts. A null Brix text is not equal to "", so it also passes this test.
            if (FristBrixPlaceholderText != ""
             && SecondBrixPlaceholderText != ""
             && ThirdBrixPlaceholderText != ""
             && FourthBrixPlaceholderText != ""
             && FifthBrixPlaceholderText != "")
            {
                var value = FristBrixPlaceholderText;
                var value2 = FristCustomPlaceholderText;
                // The texts are stored as given, without parsing. With Brix "20" and custom "" the
                // entry for key 1 becomes "20-".
                Resultdictionnary.Add(1,value +"-"+ value2);
                value = SecondBrixPlaceholderText;
                value2 = SecondCustomPlaceholderText;
                Resultdictionnary.Add(2,value +"-" + value2);
                value = ThirdBrixPlaceholderText;
                value2 = ThirdCustomPlaceholderText;
                Resultdictionnary.Add(3,value +"-" + value2);
                value = FourthBrixPlaceholderText;
                value2 = FourthCustomPlaceholderText;
                Resultdictionnary.Add(4,value +"-" + value2);
                value = FifthBrixPlaceholderText;
                value2 = FifthCustomPlaceholderText;
                Resultdictionnary.Add(5,value +"-" + value2);
                // The starting valid flags are set directly, not through the row commands, so no
                // range or parse check has run on these prefilled values.
                FirstValid= SecondValid = ThirdValid = FourthValid = FifthValid = true;
            // Rows six and seven are not checked here. OK is enabled even if the config made those
            // rows visible.
            OkButtonEnable= true;
            }
            else
            {
                // The flags for rows one to five stay at their default of false, so OK stays
                // disabled until every one of those rows passes its own command.
                OkButtonEnable = false;
            }

            // The first press reveals the sixth row. After that, the sixth row's value differs
            // from the config value, so later presses set the seventh row to "Visible", and once
            // it already is, the setter's equality check makes that a no-op. This command does not
            // recompute OkButtonEnable, so the button state only changes when a row command runs.
            AddCommand = ReactiveCommand.Create(() =>
            {
                if (SixthInputVisible == config.SixthInputVisible)
                {
                    SixthInputVisible = "Visible";
                }
                else
                {
                    SeventhInputVisible = "Visible";
                }
            });
            // Setting DialogResult raises PropertyChanged. IModalDialogViewModel exposes this
            // value as the modal dialog's result.
            OkCommand = ReactiveCommand.Create(() =>
            {
                        this.DialogResult=true;
            });
            // This command validates row one and updates entry 1, then recomputes the OK button
            // state from all seven flags. Commands two to five repeat the same steps for their own
            // row and key.
            FristRowChangedCommand = ReactiveCommand.Create(() =>
            {
                float _tryfloat;
                float _tryfoliar;
                string brixplaceholdertext = FristBrixPlaceholderText;
                string cuspleceholdertext = FristCustomPlaceholderText;
                // float.TryParse returns false for null, empty or non-numeric text and uses the
                // current culture. So "12,5" parses only under a culture whose decimal separator
                // is a comma. Both texts must parse before the range test is reached.
                if(float.TryParse(brixplaceholdertext,out _tryfloat) == true && float.TryParse(cuspleceholdertext,out _tryfoliar) == true)
                {
                    // The only bound is an upper limit of 100, and it includes 100 itself. For
                    // example, "100" and "0" pass, "-5" also passes, and "100.1" fails.
                    if (_tryfloat<=100 && _tryfoliar <= 100)
                    {
                        // The entry is inserted or overwritten so that a row edited many times
                        // keeps one current entry. Calling Add on an existing key would throw.
                        if (Resultdictionnary.ContainsKey(1))
                        {
                            Resultdictionnary[1] = brixplaceholdertext+"-"+ cuspleceholdertext;
                        }
                        else
                        {
                            Resultdictionnary.Add(1, brixplaceholdertext + "-" + cuspleceholdertext);
                        }

                        FirstValid = true;
                    }
                    else
                    {
                        // The row is marked invalid, but its earlier entry stays in the
                        // dictionary. For example, changing a valid "50" to "150" keeps the old
                        // "50-..." entry, while the false flag holds OK disabled.
                        FirstValid = false;
                    }
                }
                else
                {
                    // Parse failure has the same effect as a range failure: the flag becomes false
                    // and the earlier entry is kept.
                    FirstValid = false;

                }
                // Rows one to five must all be valid. A row that has not passed its own command
                // since construction stays false unless the constructor prefilled it.
                if(FirstValid == true && SecondValid == true && ThirdValid == true && FourthValid == true && FifthValid == true)
                {
                    // An optional row blocks OK only when it is not "Hidden" and not valid. For
                    // example, a visible sixth row whose SixthValid is false disables OK even when
                    // rows one to five and row seven are fine.
                    if(SixthInputVisible=="Hidden"||SixthValid==true)
                    {
                        if (SeventhInputVisible == "Hidden" || SeventhValid == true)
                        {
                            OkButtonEnable = true;
                        }
                        else
                        {
                            OkButtonEnable = false;
                        }
                    }
                    else
                    {
                        OkButtonEnable = false;
                    }
                }
                else
                {
                    OkButtonEnable = false;

                }

            });
            // This is the same as the first row command, applied to the second row's texts,
            // SecondValid and key 2.
            SecondRowChangedCommand = ReactiveCommand.Create(() =>
            {
                float _tryfloat;
                float _tryfoliar;
                string brixplaceholdertext = SecondBrixPlaceholderText;
                string cuspleceholdertext = SecondCustomPlaceholderText;
                if(float.TryParse(brixplaceholdertext,out _tryfloat) == true && float.TryParse(cuspleceholdertext,out _tryfoliar) == true)
                {
                    if (_tryfloat<=100 && _tryfoliar <= 100)
                    {
                        if (Resultdictionnary.ContainsKey(2))
                        {
                            Resultdictionnary[2] = brixplaceholdertext+"-"+ cuspleceholdertext;
                        }
                        else
                        {
                            Resultdictionnary.Add(2, brixplaceholdertext + "-" + cuspleceholdertext);
                        }

                        SecondValid = true;
                    }
                    else
                    {
                        SecondValid = false;
                    }
                }
                else
                {
                    SecondValid = false;

                }
                                // This is the same seven-flag check used by every row command, so
                                // the OK state is correct whichever row changed last.
                                if(FirstValid == true && SecondValid == true && ThirdValid == true && FourthValid == true && FifthValid == true)
                {
                    if(SixthInputVisible=="Hidden"||SixthValid==true)
                    {
                        if (SeventhInputVisible == "Hidden" || SeventhValid == true)
                        {
                            OkButtonEnable = true;
                        }
                        else
                        {
                            OkButtonEnable = false;
                        }
                    }
                    else
                    {
                        OkButtonEnable = false;
                    }
                }
                else
                {
                    OkButtonEnable = false;

                }
            });
            // This applies the row one steps to the third row, ThirdValid and key 3.
            ThirdRowChangedCommand = ReactiveCommand.Create(() =>
            {
                float _tryfloat;
                float _tryfoliar;
                string brixplaceholdertext = ThirdBrixPlaceholderText;
                string cuspleceholdertext = ThirdCustomPlaceholderText;
                if (float.TryParse(brixplaceholdertext, out _tryfloat) == true && float.TryParse(cuspleceholdertext, out _tryfoliar) == true)
                {
                    if (_tryfloat <= 100 && _tryfoliar <= 100)
                    {
                        if (Resultdictionnary.ContainsKey(3))
                        {
                            Resultdictionnary[3] = brixplaceholdertext + "-" + cuspleceholdertext;
                        }
                        else
                        {
                            Resultdictionnary.Add(3, brixplaceholdertext + "-" + cuspleceholdertext);
                        }

                        ThirdValid = true;
                    }
                    else
                    {
                        ThirdValid = false;
                    }
                }
                else
                {
                    ThirdValid = false;

                }
                if (FirstValid == true && SecondValid == true && ThirdValid == true && FourthValid == true && FifthValid == true)
                {
                    if (SixthInputVisible == "Hidden" || SixthValid == true)
                    {
                        if (SeventhInputVisible == "Hidden" || SeventhValid == true)
                        {
                            OkButtonEnable = true;
                        }
                        else
                        {
                            OkButtonEnable = false;
                        }
                    }
                    else
                    {
                        OkButtonEnable = false;
                    }
                }
                else
                {
                    OkButtonEnable = false;

                }
            });
            // This applies the row one steps to the fourth row, FourthValid and key 4.
            FourthRowChangedCommand = ReactiveCommand.Create(() =>
            {
                float _tryfloat;
                float _tryfoliar;
                string brixplaceholdertext = FourthBrixPlaceholderText;
                string cuspleceholdertext = FourthCustomPlaceholderText;
                if(float.TryParse(brixplaceholdertext,out _tryfloat) == true && float.TryParse(cuspleceholdertext,out _tryfoliar) == true)
                {
                    if (_tryfloat<=100 && _tryfoliar <= 100)
                    {
                        if (Resultdictionnary.ContainsKey(4))
                        {
                            Resultdictionnary[4] = brixplaceholdertext+"-"+ cuspleceholdertext;
                        }
                        else
                        {
                            Resultdictionnary.Add(4, brixplaceholdertext + "-" + cuspleceholdertext);
                        }

                        FourthValid = true;
                    }
                    else
                    {
                        FourthValid = false;
                    }
                }
                else
                {
                    FourthValid = false;

                }
                                                if(FirstValid == true && SecondValid == true && ThirdValid == true && FourthValid == true && FifthValid == true)
                {
                    if(SixthInputVisible=="Hidden"||SixthValid==true)
                    {
                        if (SeventhInputVisible == "Hidden" || SeventhValid == true)
                        {
                            OkButtonEnable = true;
                        }
                        else
                        {
                            OkButtonEnable = false;
                        }
                    }
                    else
                    {
                        OkButtonEnable = false;
                    }
                }
                else
                {
                    OkButtonEnable = false;

                }
            });
            // This applies the row one steps to the fifth row, FifthValid and key 5.
            FifthRowChangedCommand = ReactiveCommand.Create(() =>
            {
                float _tryfloat;
                float _tryfoliar;
                string brixplaceholdertext = FifthBrixPlaceholderText;
                string cuspleceholdertext = FifthCustomPlaceholderText;
                if(float.TryParse(brixplaceholdertext,out _tryfloat) == true && float.TryParse(cuspleceholdertext,out _tryfoliar) == true)
                {
                    if (_tryfloat<=100 && _tryfoliar <= 100)
                    {
                        if (Resultdictionnary.ContainsKey(5))
                        {
                            Resultdictionnary[5] = brixplaceholdertext+"-"+ cuspleceholdertext;
                        }
                        else
                        {
                            Resultdictionnary.Add(5, brixplaceholdertext + "-" + cuspleceholdertext);
                        }

                        FifthValid = true;
                    }
                    else
                    {
                        FifthValid = false;
                    }
                }
                else
                {
                    FifthValid = false;

                }
                                if(FirstValid == true && SecondValid == true && ThirdValid == true && FourthValid == true && FifthValid == true)
                {
                    if(SixthInputVisible=="Hidden"||SixthValid==true)
                    {
                        if (SeventhInputVisible == "Hidden" || SeventhValid == true)
                        {
                            OkButtonEnable = true;
                        }
                        else
                        {
                            OkButtonEnable = false;
                        }
                    }
                    else
                    {
                        OkButtonEnable = false;
                    }
                }
                else
                {
                    OkButtonEnable = false;

                }
            });
            // The sixth row works like rows one to five with one addition: leaving both texts
            // empty counts as valid and removes the row's entry. That makes the row optional once
            // revealed.
            SixthRowChangedCommand = ReactiveCommand.Create(() =>
            {
                float _tryfloat;
                float _tryfoliar;
                string brixplaceholdertext = SixthBrixPlaceholderText;
                string cuspleceholdertext = SixthCustomPlaceholderText;
                if(float.TryParse(brixplaceholdertext,out _tryfloat) == true && float.TryParse(cuspleceholdertext,out _tryfoliar) == true)
                {
                   
                    if (_tryfloat<=100 && _tryfoliar <= 100)
                    {
                        if (Resultdictionnary.ContainsKey(6))
                        {
                            Resultdictionnary[6] = brixplaceholdertext+"-"+ cuspleceholdertext;
                        }
                        else
                        {
                            Resultdictionnary.Add(6, brixplaceholdertext + "-" + cuspleceholdertext);
                        }

                        SixthValid = true;
                    }
                    else
                    {
                        SixthValid = false;
                    }
                }
                else
                {
                   // This branch runs only when parsing failed. If both texts are null or "", the
                   // row is treated as intentionally blank. If only one is blank, or either holds
                   // non-numeric text, the row is invalid.
                   if((brixplaceholdertext==null||brixplaceholdertext=="")&&(cuspleceholdertext==null||cuspleceholdertext==""))
                    {
                        SixthValid = true;
                        // Removing a key that is not present returns false without throwing, so
                        // clearing a row that never held a value is harmless.
                        Resultdictionnary.Remove(6);
                    }
                    else
                    {
                        SixthValid = false;
                    }

                }
                                // Because a blank sixth row sets SixthValid true, a revealed but
                                // empty row no longer blocks OK after this command runs.
                                if(FirstValid == true && SecondValid == true && ThirdValid == true && FourthValid == true && FifthValid == true)
                {
                    if(SixthInputVisible=="Hidden"||SixthValid==true)
                    {
                        if (SeventhInputVisible == "Hidden" || SeventhValid == true)
                        {
                            OkButtonEnable = true;
                        }
                        else
                        {
                            OkButtonEnable = false;
                        }
                    }
                    else
                    {
                        OkButtonEnable = false;
                    }
                }
                else
                {
                    OkButtonEnable = false;

                }

            });
            // This is the same as the sixth row command, for the seventh row's texts, SeventhValid
            // and key 7.
            SeventhRowChangedCommand = ReactiveCommand.Create(() =>
            {
                float _tryfloat;
                float _tryfoliar;
                string brixplaceholdertext = SeventhBrixPlaceholderText;
                string cuspleceholdertext = SeventhCustomPlaceholderText;
                if(float.TryParse(brixplaceholdertext,out _tryfloat) == true && float.TryParse(cuspleceholdertext,out _tryfoliar) == true)
                {
                    if (_tryfloat<=100 && _tryfoliar <= 100)
                    {
                        if (Resultdictionnary.ContainsKey(7))
                        {
                            Resultdictionnary[7] = brixplaceholdertext+"-"+ cuspleceholdertext;
                        }
                        else
                        {
                            Resultdictionnary.Add(7, brixplaceholdertext + "-" + cuspleceholdertext);
                        }
                        SeventhValid = true;
                    }
                    else
                    {
                        SeventhValid = false;
                    }
                }
                else
                {
                    // Both texts must be null or "" for the blank row to count as valid. For
                    // example, Brix "" with custom "4" gives SeventhValid false.
                    if((brixplaceholdertext==null||brixplaceholdertext=="")&&(cuspleceholdertext==null||cuspleceholdertext==""))
                    {
                        SeventhValid = true;
                        // Clearing a previously valid seventh row drops key 7, so the result holds
                        // only rows that currently have values.
                        Resultdictionnary.Remove(7);
                    }
                    else
                    {
                        SeventhValid = false;
                    }

                }
                                if(FirstValid == true && SecondValid == true && ThirdValid == true && FourthValid == true && FifthValid == true)
                {
                    if(SixthInputVisible=="Hidden"||SixthValid==true)
                    {
                        if (SeventhInputVisible == "Hidden" || SeventhValid == true)
                        {
                            OkButtonEnable = true;
                        }
                        else
                        {
                            OkButtonEnable = false;
                        }
                    }
                    else
                    {
                        OkButtonEnable = false;
                    }
                }
                else
                {
                    OkButtonEnable = false;

                }

            });
        }
        /// <summary>
        /// Every string property uses the same pattern. An ordinal-equal value returns early, so no
        /// PropertyChanged is raised and bindings are not refreshed needlessly.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        /// <summary>
        /// Calling this.RaisePropertyChanged behaves the same as the unqualified calls in the other
        /// setters.
        /// </summary>
        public string CustomText
        {
            get { return _customText; }
            set
            {
                if (string.Equals(_customText, value, StringComparison.Ordinal))
                    return;
                _customText = value;
                this.RaisePropertyChanged(() => CustomText);
            }
        }
        public string BrixText
        {
            get { return _brixText; }
            set
            {
                if (string.Equals(_brixText, value, StringComparison.Ordinal))
                    return;
                _brixText = value;
                this.RaisePropertyChanged(() => BrixText);
            }
        }

        public string OkText
        {
            get { return _okText; }
            set
            {
                if (string.Equals(_okText, value, StringComparison.Ordinal))
                    return;
                _okText = value;
                RaisePropertyChanged(() => OkText);
            }
        }
        public string CancelText
        {
            get { return _cancelText; }
            set
            {
                if (string.Equals(_cancelText, value, StringComparison.Ordinal))
                    return;
                _cancelText = value;
                RaisePropertyChanged(() => CancelText);
            }
        }
        public string AddText
        {
            get { return _addText; }
            set
            {
                if (string.Equals(_addText, value, StringComparison.Ordinal))
                    return;
                _addText = value;
                RaisePropertyChanged(() => AddText);
            }
        }
        /// <summary>
        /// No command or check in this class reads this flag. It exists only for binding.
        /// </summary>
        public bool EnableInput
        {
            get { return _enableInput; }
            set
            {
                if (_enableInput == value)
                    return;
                _enableInput = value;
                RaisePropertyChanged(() => EnableInput);
            }
        }
        /// <summary>
        /// The first row command reads this value when it runs. Setting it does not revalidate the
        /// row by itself, so the view must invoke FristRowChangedCommand after editing for the flag
        /// and dictionary to follow.
        /// </summary>
        public string FristBrixPlaceholderText
        {
            get { return _fristBrixPlaceholderText; }
            set
            {
                if (string.Equals(_fristBrixPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _fristBrixPlaceholderText = value;
                RaisePropertyChanged(() => FristBrixPlaceholderText);
            }
        }
        
        public string SecondBrixPlaceholderText
        {
            get { return _secondBrixPlaceholderText; }
            set
            {
                if (string.Equals(_secondBrixPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _secondBrixPlaceholderText = value;
                RaisePropertyChanged(() => SecondBrixPlaceholderText);
            }
        }
        public string ThirdBrixPlaceholderText
        {
            get { return _thirdBrixPlaceholderText; }
            set
            {
                if (string.Equals(_thirdBrixPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _thirdBrixPlaceholderText = value;
                RaisePropertyChanged(() => ThirdBrixPlaceholderText);
            }
        }
        public string FourthBrixPlaceholderText
        {
            get { return _fourthBrixPlaceholderText; }
            set
            {
                if (string.Equals(_fourthBrixPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _fourthBrixPlaceholderText = value;
                RaisePropertyChanged(() => FourthBrixPlaceholderText);
            }
        }
        public string FifthBrixPlaceholderText
        {
            get { return _fifthBrixPlaceholderText; }
            set
            {
                if (string.Equals(_fifthBrixPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _fifthBrixPlaceholderText = value;
                RaisePropertyChanged(() => FifthBrixPlaceholderText);
            }
        }
        /// <summary>
        /// This is not filled from the config, so it starts null. If the sixth row command runs
        /// before anything is typed, both texts are null and the row counts as valid and blank.
        /// </summary>
        public string SixthBrixPlaceholderText
        {
            get { return _sixthBrixPlaceholderText; }
            set
            {
                if (string.Equals(_sixthBrixPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _sixthBrixPlaceholderText = value;
                RaisePropertyChanged(() => SixthBrixPlaceholderText);
            }
        }
        public string SeventhBrixPlaceholderText
        {
            get { return _seventhBrixPlaceholderText; }
            set
            {
                if (string.Equals(_seventhBrixPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _seventhBrixPlaceholderText = value;
                RaisePropertyChanged(() => SeventhBrixPlaceholderText);
            }
        }
        public string FristCustomPlaceholderText
        {
            get { return _fristCustomPlaceholderText; }
            set
            {
                if (string.Equals(_fristCustomPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _fristCustomPlaceholderText = value;
                RaisePropertyChanged(() => FristCustomPlaceholderText);
            }
        }
        public string SecondCustomPlaceholderText
        {
            get { return _secondCustomPlaceholderText; }
            set
            {
                if (string.Equals(_secondCustomPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _secondCustomPlaceholderText = value;
                RaisePropertyChanged(() => SecondCustomPlaceholderText);
            }
        }
        public string ThirdCustomPlaceholderText
        {
            get { return _thirdCustomPlaceholderText; }
            set
            {
                if (string.Equals(_thirdCustomPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _thirdCustomPlaceholderText = value;
                RaisePropertyChanged(() => ThirdCustomPlaceholderText);
            }
        }
        public string FourthCustomPlaceholderText
        {
            get { return _fourthCustomPlaceholderText; }
            set
            {
                if (string.Equals(_fourthCustomPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _fourthCustomPlaceholderText = value;
                RaisePropertyChanged(() => FourthCustomPlaceholderText);
            }
        }
        public string FifthCustomPlaceholderText
        {
            get { return _fifthCustomPlaceholderText; }
            set
            {
                if (string.Equals(_fifthCustomPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _fifthCustomPlaceholderText = value;
                RaisePropertyChanged(() => FifthCustomPlaceholderText);
            }
        }
        /// <summary>
        /// This is paired with SixthBrixPlaceholderText, and both must be blank or both valid
        /// numbers for the sixth row to be valid.
        /// </summary>
        public string SixthCustomPlaceholderText
        {
            get { return _sixthCustomPlaceholderText; }
            set
            {
                if (string.Equals(_sixthCustomPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _sixthCustomPlaceholderText = value;
                RaisePropertyChanged(() => SixthCustomPlaceholderText);
            }
        }
        public string SeventhCustomPlaceholderText
        {
            get { return _seventhCustomPlaceholderText; }
            set
            {
                if (string.Equals(_seventhCustomPlaceholderText, value, StringComparison.Ordinal))
                    return;
                _seventhCustomPlaceholderText = value;
                RaisePropertyChanged(() => SeventhCustomPlaceholderText);
            }
        }

        /// <summary>
        /// The starting value comes from the config, and AddCommand changes it to "Visible". The
        /// row commands treat only the exact string "Hidden" as hidden, so any other value, such as
        /// "Collapsed", makes the row count toward the OK check.
        /// </summary>
        public string SixthInputVisible
        {
            get { return _sixthInputVisible; }
            set
            {
                if (string.Equals(_sixthInputVisible, value, StringComparison.Ordinal))
                    return;
                _sixthInputVisible = value;
                RaisePropertyChanged(() => SixthInputVisible);
            }
        }
        public string SeventhInputVisible
        {
            get { return _seventhInputVisible; }
            set
            {
                if (string.Equals(_seventhInputVisible, value, StringComparison.Ordinal))
                    return;
                _seventhInputVisible = value;
                RaisePropertyChanged(() => SeventhInputVisible);
            }
        }
        /// <summary>
        /// Each valid flag raises PropertyChanged only when it actually flips, so the view can bind
        /// row highlighting to it.
        /// </summary>
        public bool FirstValid
        {
            get { return _firstValid; }
            set
            {
                if (_firstValid == value)
                    return;
                _firstValid = value;
                RaisePropertyChanged(() => FirstValid);
            }
        }
        public bool SecondValid
        {
            get { return _secondValid; }
            set
            {
                if (_secondValid == value)
                    return;
                _secondValid = value;
                RaisePropertyChanged(() => SecondValid);
            }
        }
        public bool ThirdValid
        {
            get { return _thirdValid; }
            set
            {
                if (_thirdValid == value)
                    return;
                _thirdValid = value;
                RaisePropertyChanged(() => ThirdValid);
            }
        }
        public bool FourthValid
        {
            get { return _fourthValid; }
            set
            {
                if (_fourthValid == value)
                    return;
                _fourthValid = value;
                RaisePropertyChanged(() => FourthValid);
            }
        }
        public bool FifthValid
        {
            get { return _fifthValid; }
            set
            {
                if (_fifthValid == value)
                    return;
                _fifthValid = value;
                RaisePropertyChanged(() => FifthValid);
            }
        }
        /// <summary>
        /// This starts false. While the sixth row is visible and its command has not yet run
        /// successfully, OK stays disabled.
        /// </summary>
        public bool SixthValid
        {
            get { return _sixthValid; }
            set
            {
                if (_sixthValid == value)
                    return;
                _sixthValid = value;
                RaisePropertyChanged(() => SixthValid);
            }
        }
        public bool SeventhValid
        {
            get { return _seventhValid; }
            set
            {
                if (_seventhValid == value)
                    return;
                _seventhValid = value;
                RaisePropertyChanged(() => SeventhValid);
            }
        }

        /// <summary>
        /// The setter is protected, so within this class only OkCommand changes the result.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            protected set
            {
                // Nullable.Equals treats two nulls as equal and compares values otherwise, so
                // setting true twice raises only one notification.
                if (Nullable.Equals(DialogResult, value))
                    return;
                _dialogResult = value;
                RaisePropertyChanged(() => DialogResult);
            }
        }
        /// <summary>
        /// Only the row commands and the constructor assign this. It is the value the OK button's
        /// enabled state can bind to.
        /// </summary>
        public  bool OkButtonEnable
        {
            get { return _okButtonEnable; }
            set
            {
                if (_okButtonEnable == value)
                    return;
                _okButtonEnable = value;
                RaisePropertyChanged(() => OkButtonEnable);
            }
        }

        /// <summary>
        /// The row commands access the dictionary through this property, so assigning a new
        /// dictionary makes later commands update the new instance. Entries already in the old
        /// dictionary are not carried over.
        /// </summary>
        public Dictionary<int, string> Resultdictionnary
        {
            get { return _resultdictionnary; }
            set
            {
                // Dictionary does not override Equals, so this check compares references.
                // Assigning the same instance again does nothing.
                if (Equals(_resultdictionnary, value))
                    return;
                _resultdictionnary= value;
                RaisePropertyChanged(() => Resultdictionnary);
            }
        }
        /// <summary>
        /// The view binds to this command to accept the dialog. OkCommand does not check
        /// OkButtonEnable itself, so disabling OK depends on the binding.
        /// </summary>
        public ReactiveCommand OkCommand
        {
            get { return _okCommand; }
            protected set
            {
                if (Equals(_okCommand, value))
                    return;
                _okCommand = value;
                RaisePropertyChanged(() => OkCommand);
            }
        }
        public ReactiveCommand AddCommand
        {
            get { return _addCommand; }
            protected set
            {
                if (Equals(_addCommand, value))
                    return;
                _addCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }
        /// <summary>
        /// The view invokes these row commands when a row changes. Each one reads that row's
        /// current Brix and custom properties at the moment it runs.
        /// </summary>
        public ReactiveCommand FristRowChangedCommand
        {
            get { return _fristRowChangedCommand; }
            protected set
            {
                if (Equals(_fristRowChangedCommand, value))
                    return;
                _fristRowChangedCommand = value;
                RaisePropertyChanged(() => FristRowChangedCommand);
            }
        }
        public ReactiveCommand SecondRowChangedCommand
        {
            get { return _secondRowChangedCommand; }
            protected set
            {
                if (Equals(_secondRowChangedCommand, value))
                    return;
                _secondRowChangedCommand = value;
                RaisePropertyChanged(() => SecondRowChangedCommand);
            }
        }
        public ReactiveCommand ThirdRowChangedCommand
        {
            get { return _thirdRowChangedCommand; }
            protected set
            {
                if (Equals(_thirdRowChangedCommand, value))
                    return;
                _thirdRowChangedCommand = value;
                RaisePropertyChanged(() => ThirdRowChangedCommand);
            }
        }
        public ReactiveCommand FourthRowChangedCommand
        {
            get { return _fourthRowChangedCommand; }
            protected set
            {
                if (Equals(_fourthRowChangedCommand, value))
                    return;
                _fourthRowChangedCommand = value;
                RaisePropertyChanged(() => FourthRowChangedCommand);
            }
        }
        public ReactiveCommand FifthRowChangedCommand
        {
            get { return _fifthRowChangedCommand; }
            protected set
            {
                if (Equals(_fifthRowChangedCommand, value))
                    return;
                _fifthRowChangedCommand = value;
                RaisePropertyChanged(() => FifthRowChangedCommand);
            }
        }
        public ReactiveCommand SixthRowChangedCommand
        {
            get { return _sixthRowChangedCommand; }
            protected set
            {
                if (Equals(_sixthRowChangedCommand, value))
                    return;
                _sixthRowChangedCommand = value;
                RaisePropertyChanged(() => SixthRowChangedCommand);
            }
        }
        public ReactiveCommand SeventhRowChangedCommand
        {
            get { return _seventhRowChangedCommand; }
            protected set
            {
                if (Equals(_seventhRowChangedCommand, value))
                    return;
                _seventhRowChangedCommand = value;
                RaisePropertyChanged(() => SeventhRowChangedCommand);
            }
        }
        /// <summary>
        /// These two properties are static, so a single value is shared by every instance of the
        /// view model. The constructor does not use them, since OkText and CancelText come from the
        /// config.
        /// </summary>
        public static string DefaultCancelText { get; set; }
        public static string DefaultOkText { get; set; }
    }

}

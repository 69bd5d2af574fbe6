/*
 * Represents one product row in a bindable list: a name, a factor, two extra floats, a position
 * index and a checked state. Each setter compares the new value with its backing field and calls
 * RaisePropertyChanged only on a real change, so assigning the same value again raises nothing.
 * ClJson groups such rows into one object holding a list.
 */
using System;
using System.Collections.Generic;
using PropertyChanged;
using MvvmCross.ViewModels;


namespace torsaTix.Model.Solrario
{
    /// <inheritdoc />
    /// <summary>
    /// 产品自定义配比显示列表项名称
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ClFile : MvxViewModel
    {
        private int _index;
        private float _factor;
        private float _p1;
        private float _p2;

        /// <summary>
        /// Starts as an empty string, so a row built without arguments reads Pn as empty rather
        /// than null.
        /// </summary>
        private string _pn = "";

        private bool _isChecked;

        /// <summary>
        /// Assigns through the property setters, so both assignments raise change notifications;
        /// percent is stored as Factor.
        /// </summary>
        public ClFile(string productName, float percent)
        {
            Pn = productName;
            Factor = percent;
        }


        public ClFile()
        {
        }

        public int Index
        {
            get => _index;
            set
            {
                if (_index == value)
                {
                    return;
                }

                _index = value;
                RaisePropertyChanged(nameof(Index));
            }
        }

        public string Pn
        {
            get => _pn;
            set
            {
                // Ordinal comparison is case-sensitive: changing "ab" to "AB" notifies, while
                // assigning null over null returns early.
                if (string.Equals(_pn, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pn = value;
                RaisePropertyChanged(nameof(Pn));
            }
        }

        public float P1
        {
            get => _p1;
            set
            {
                // Exact float comparison; NaN never equals itself, so each NaN assignment raises a
                // notification.
                if (_p1 == value)
                {
                    return;
                }

                _p1 = value;
                RaisePropertyChanged(nameof(P1));
            }
        }

        public float P2
        {
            get => _p2;
            set
            {
                if (_p2 == value)
                {
                    return;
                }

                _p2 = value;
                RaisePropertyChanged(nameof(P2));
            }
        }

        public float Factor
        {
            get => _factor;
            set
            {
                if (_factor == value)
                {
                    return;
                }

                _factor = value;
                RaisePropertyChanged(nameof(Factor));
            }
        }


        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }
    }


    /// <summary>
    /// ClFileList stays null until assigned.
    /// </summary>
    public class ClJson
    {
        public List<ClFile> ClFileList { get; set; }
    }
}

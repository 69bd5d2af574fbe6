/*
 * Base tab page with a header that notifies on change, plus start and stop hooks for subclasses;
 * StartTab only yields and StopTab does nothing.
 */
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;

namespace torsaTix.Core.ViewModels
{
    public class TabViewModel : MvxViewModel, ITabViewModel
    {
        string header;

        public TabViewModel()
        {
        }

        public TabViewModel(string title)
        {
            Header = title;
        }

        public string Header
        {
            get
            {
                return header;
            }
            set
            {
                if (string.Equals(header, value, StringComparison.Ordinal))
                    return;
                header = value;
                this.RaisePropertyChanged(nameof(Header));
            }
        }

        /// <summary>
        /// Always throws NotSupportedException, so callers cannot rely on it for this class.
        /// </summary>
        public string ReceiveDataCommand(string param)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Task.Yield makes the default start return asynchronously instead of finishing
        /// synchronously.
        /// </summary>
        public virtual async Task StartTab()
        {
            await Task.Yield();
        }

        public virtual void StopTab()
        {
        }
    }
}

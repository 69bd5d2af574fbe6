/*
 * Backs a modal login dialog that holds a user name and password. Ok stores the password and then
 * sets DialogResult to true, which marks the dialog as confirmed for whatever hosts it.
 */
using MvvmCross.ViewModels;
using MvvmDialogs;

namespace torsaTix.PC.ViewModels
{
	public class SolraRioLoginViewModel : MvxViewModel, IModalDialogViewModel
	{
		private bool? _dialogResult;
		private string _userName;
		private string _password;

		public SolraRioLoginViewModel()
		{
		}

		public bool? DialogResult
		{
			get => _dialogResult;
			set
			{
				// The comparison is on nullable bools, so null, false and true are each distinct,
				// and setting the current value again raises no notification.
				if (DialogResult == value)
					return;
				_dialogResult = value;
			

				RaisePropertyChanged((nameof(DialogResult)));
			}
		}

		public string UserName
		{
			get => _userName;
			set
			{
				if (string.Equals(_userName, value))
					return;
				_userName = value;
				RaisePropertyChanged(nameof(UserName));
			}
		}

		public string Password
		{
			get => _password;
			set
			{
				if (string.Equals(_password, value))
					return;

				_password = value;
				RaisePropertyChanged(nameof(Password));
			}
		}


		public void Ok(string password)
		{
			Password = password;
			DialogResult = true;
		}
	}
}

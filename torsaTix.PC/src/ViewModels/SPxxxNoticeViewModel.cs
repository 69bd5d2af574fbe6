/*
 * Tab view model that shows a translated firmware notice, loaded from the "firmware_Notice"
 * resource key when the tab is created, as a bindable string.
 */
using System;
using System.Text;
using torsaTix.Core.ViewModels;
using torsaTix.PC.Helpers;

namespace torsaTix.PC.ViewModels
{
    public class SPxxxNoticeViewModel : TabViewModel
    {
        string _noticeStr = TranslateHelper.GetString("firmware_Notice");
        public SPxxxNoticeViewModel() : base("Notice") { }
        public string Notice
        {
            get { return _noticeStr; }
            // Uses an ordinal-by-default String.Equals, so assigning the same text raises no
            // PropertyChanged.
            set { if (!String.Equals(_noticeStr, value)) { _noticeStr = value; RaisePropertyChanged(nameof(Notice)); } }
        }
    }
}

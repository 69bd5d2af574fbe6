using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using torsaTix.Core.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>Comment and upload of a probe's diagnosis (opened by the Upload button of the diagnosis controls).</summary>
    [MvxWindowPresentation(Identifier = nameof(UploadCommentWindow), Modal = true)]
    public partial class UploadCommentWindow : MvxWindow<UploadCommentXFViewModel>
    {
        public UploadCommentWindow()
        {
            InitializeComponent();
        }
    }
}

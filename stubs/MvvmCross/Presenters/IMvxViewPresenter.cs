// Stand-in for MvvmCross (not served by any registry here): the presenter contract the navigation service calls.
// A platform registers its presenter as IMvxViewPresenter in the IoC container; it shows the view for
// request.ViewModelInstance and drives the View* lifecycle of the view model.
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

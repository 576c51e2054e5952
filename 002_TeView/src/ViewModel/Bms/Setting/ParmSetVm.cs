/*
 * Adds nothing to BaseViewModel; it only gives its view a view model type.
 */
using TeView.ViewModel.Base;

namespace TeView.ViewModel.Bms.Setting
{
    public class ParmSetVm : BaseViewModel
    {
    }
}

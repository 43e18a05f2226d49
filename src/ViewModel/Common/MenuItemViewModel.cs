/*
 * Plain data holder that pairs a menu caption with the command it runs and an arbitrary source
 * object.
 */
using System.Windows.Input;

namespace RenvaRen.ViewModel.Common
{
    internal class MenuItemViewModel
    {
        public string DisplayName { get; set; }
        public ICommand Command { get; set; }
        public object Source { get; set; }
    }
}

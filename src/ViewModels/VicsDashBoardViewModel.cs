/*
 * Holds the list of challenge view models shown on a dashboard, plus a busy flag.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class VicsDashBoardViewModel : BindableBase
    {
        public bool IsBusy { get; set; }

        /// <summary>
        /// Starts as an empty collection, so bindings see a non-null list before any data is
        /// assigned. IsBusy raises no change notification.
        /// </summary>
        private ObservableCollection<VicViewModel> vics = new ObservableCollection<VicViewModel>();
        public ObservableCollection<VicViewModel> Vics
        {
            get { return vics; }
            set
            {
                SetProperty(ref vics, value);
            }
        }
    }
}

/*
 * Presents one kit with its previous, current and next demo assignment as AffectationDemoViewModel
 * instances built from an AffectationKitDto, each tagged with the demo id being assigned.
 */
using Prism.Mvvm;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.ViewModels.Common.Demos
{
    public class AffectationKitViewModel: BindableBase
    {
        private AffectationDemoViewModel currentAffectation;

        public int DemoIdToBeAffected { get; set; }
        public string Kit { get; set; }
        public AffectationDemoViewModel PreviousAffectation { get; set; }
        /// <summary>
        /// Only this property raises change notification, so replacing CurrentAffectation updates
        /// bound views, while changes to the other properties do not notify.
        /// </summary>
        public AffectationDemoViewModel CurrentAffectation
        {
            get => currentAffectation;
            set => SetProperty(ref currentAffectation, value);
        }
        public AffectationDemoViewModel NextAffectation { get; set; }

        public AffectationKitViewModel() { }

        public AffectationKitViewModel(AffectationKitDto dto, int demoIdToBeAffected)
        {
            DemoIdToBeAffected = demoIdToBeAffected;
            UpdateWithDto(dto);
        }

        /// <summary>
        /// A null dto leaves the object unchanged. Otherwise all three slots are rebuilt, and a
        /// null location in the dto is still passed to a new AffectationDemoViewModel.
        /// DemoIdToBeAffected must be set before this runs, as the constructor ensures.
        /// </summary>
        public void UpdateWithDto(AffectationKitDto dto)
        {
            if (dto == null)
                return;
            this.Kit = dto.Kit;
            this.PreviousAffectation = new AffectationDemoViewModel(dto.PreviousAffectation, this.DemoIdToBeAffected);
            this.CurrentAffectation = new AffectationDemoViewModel(dto.CurrentAffectation, this.DemoIdToBeAffected);
            this.NextAffectation = new AffectationDemoViewModel(dto.NextAffectation, this.DemoIdToBeAffected);
        }
    }
}

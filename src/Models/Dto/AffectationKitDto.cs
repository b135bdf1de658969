/*
 * Pairs a kit name with three demo locations: the previous, current and next one.
 */
namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class AffectationKitDto
    {
        public string Kit { get; set; }
        public DemoLocationDto PreviousAffectation { get; set; }
        public DemoLocationDto CurrentAffectation { get; set; }
        public DemoLocationDto NextAffectation { get; set; }
    }
}

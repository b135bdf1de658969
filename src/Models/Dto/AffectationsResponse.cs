/*
 * Wraps a list of kit affectations; the constructor sets Kits to an empty list so it is never null
 * before filling.
 */
using System.Collections.Generic;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class AffectationsResponse
    {
        public List<AffectationKitDto> Kits { get; set; }

        public AffectationsResponse()
        {
            Kits = new List<AffectationKitDto>();
        }
    }
}

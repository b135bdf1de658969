using System.Collections.Generic;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    /// <summary>
    /// Days without an entry in Data have every kit free. WarningRatio, when set, replaces the
    /// page's own ratio.
    /// </summary>
    public class KitsAvailabilitiesResponse
    {
        public short KitsCount { get; set; }
        public double? WarningRatio { get; set; }
        public List<KitAvailabilityDto> Data { get; set; }

        public KitsAvailabilitiesResponse()
        {
            Data = new List<KitAvailabilityDto>();
        }
    }
}

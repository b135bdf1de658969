using System;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    /// <summary>
    /// Kits taken on one day: Type1 in the morning, Type2 in the afternoon, Type3 in the evening.
    /// </summary>
    public class KitAvailabilityDto
    {
        public DateTime Date { get; set; }
        public short KitsCount { get; set; }
        public short Type1Count { get; set; }
        public short Type2Count { get; set; }
        public short Type3Count { get; set; }
    }
}

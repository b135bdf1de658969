/*
 * Extends PersonBaseDto with a DelegateType and two separate flags, IsActive and IsBlocked.
 */
using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class DelegateDto : PersonBaseDto
    {
        public DelegateType Type { get; set; }
        public bool IsActive { get; set; }
        public bool IsBlocked { get; set; }
    }
}

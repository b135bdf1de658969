using System.Collections.Generic;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    /// <summary>
    /// A month's figures (Period is yyyyMM), one entry per delegate type. Data starts empty.
    /// </summary>
    public class DashboardDataResponse
    {
        public int Period { get; set; }
        public List<DashboardDataDto> Data { get; set; }

        public DashboardDataResponse()
        {
            Data = new List<DashboardDataDto>();
        }
    }
}

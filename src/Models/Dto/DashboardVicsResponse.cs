/*
 * Wraps a list of VicDataDto; the constructor starts Data empty rather than null.
 */
using System.Collections.Generic;
using Victoria.DelegateApp.Portable.Dtos;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class DashboardVicsResponse
    {
        public List<VicDataDto> Data { get; set; }

        public DashboardVicsResponse()
        {
            Data = new List<VicDataDto>();
        }
    }
}

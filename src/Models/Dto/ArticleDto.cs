/*
 * Groups article variants under one group code; here Price is a string, unlike the numeric detail
 * price, and Details starts as an empty list so items can be added at once.
 */
using System.Collections.Generic;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class ArticleDto
    {
        public string GroupCode { get; set; }
        public string Label { get; set; }
        public string Price { get; set; }
        public string PictureRef { get; set; }
        public bool IsTemporary { get; set; }
        public bool IsEngravable { get; set; }
        public List<ArticleDetailDto> Details { get; set; }

        public ArticleDto()
        {
            Details = new List<ArticleDetailDto>();
        }
    }
}

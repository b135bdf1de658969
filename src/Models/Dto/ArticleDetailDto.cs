/*
 * Describes one article variant with code, label, numeric price, stock, catalogue page and flags;
 * ETA is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
 */
using System;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class ArticleDetailDto
    {
        public string Code { get; set; }
        public string Label { get; set; }
        public double Price { get; set; }
        public int Stock { get; set; }
        public string CatalogPage { get; set; }
        public bool IsLSC { get; set; }
        public bool IsInCatalog { get; set; }
        public bool IsInCollection { get; set; }
        public bool IsSales { get; set; }
        public DateTime ETA { get; set; }
    }
}

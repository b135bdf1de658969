/*
 * Holds bindable view models for a catalog screen, built on Prism's BindableBase: selectable
 * categories, articles with picture paths, and detail lines for each article. Most setters go
 * through SetProperty, which raises a change notice only when the value actually differs. An
 * article owns a list of details and tracks one selected detail. Its two picture paths are
 * computed, so the setters of Code, PictureRef and PicturePath also raise change notices for them.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class ArticleCategoryViewModel : BindableBase
    {
        /// <summary>
        /// IsSelected is the only category property that notifies; Index, Id and DisplayName are
        /// plain auto-properties, so changing them after binding does not update the view.
        /// </summary>
        bool isSelected;

        public short Index { get; set; }

        public short Id { get; set; }

        public string DisplayName { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }

        /// <summary>
        /// A category counts as new only when Id is exactly 100; Index and DisplayName play no
        /// part.
        /// </summary>
        public bool IsNew => Id == 100;

        public ArticleCategoryViewModel()
        {
        }

        /// <summary>
        /// The arguments come id first, then index; both are short, so swapping them at a call site
        /// still compiles.
        /// </summary>
        public ArticleCategoryViewModel(short id, short index, string displayName)
        {
            Index = index;
            Id = id;
            DisplayName = displayName;
        }
    }

    public class ArticleDetailViewModel : BindableBase
    {
        string code;
        string label;
        double price;
        int stock;
        bool isLsc;
        bool isInCatalog;
        bool isInCollection;
        bool isSales;
        string catalogPage;
        DateTime eta;

        public string Code
        {
            get { return code; }
            set { SetProperty(ref code, value); }
        }

        public string Label
        {
            get { return label; }
            set { SetProperty(ref label, value); }
        }

        public double Price
        {
            get { return price; }
            set { SetProperty(ref price, value); }
        }

        public int Stock
        {
            get { return stock; }
            set { SetProperty(ref stock, value); }
        }

        public bool IsLsc
        {
            get { return isLsc; }
            set { SetProperty(ref isLsc, value); }
        }

        public bool IsInCatalog
        {
            get { return isInCatalog; }
            set { SetProperty(ref isInCatalog, value); }
        }

        public bool IsInCollection
        {
            get { return isInCollection; }
            set { SetProperty(ref isInCollection, value); }
        }

        public bool IsSales
        {
            get { return isSales; }
            set { SetProperty(ref isSales, value); }
        }

        public string CatalogPage
        {
            get { return catalogPage; }
            set { SetProperty(ref catalogPage, value); }
        }

        public DateTime ETA
        {
            get { return eta; }
            set { SetProperty(ref eta, value); }
        }

        /// <summary>
        /// StockDisplay and Comments raise no change notice, so a bound view only shows the values
        /// they had when it read them.
        /// </summary>
        public string StockDisplay { get; set; }

        public string Comments { get; set; }

        public ArticleDetailViewModel()
        {
        }
    }

    public class ArticleViewModel : BindableBase
    {
        string code;
        string label;
        string pictureRef;
        string picturePath;
        string price;
        bool isTemporary;
        bool isEngravable;
        bool mustShowDetails;
        ArticleDetailViewModel selectedDetail;
        public string Code
        {
            get
            {
                return code;
            }
            set
            {
                SetProperty(ref code, value);
                RaisePropertyChanged(nameof(PictureSourceLow));
                RaisePropertyChanged(nameof(PictureSourceHigh));
            }
        }

        public int CategoryId { get; set; }

        public string Label
        {
            get { return label; }
            set { SetProperty(ref label, value); }
        }

        public string PictureRef
        {
            get { return pictureRef; }
            // The picture paths have no setters or backing fields, so these explicit raises are
            // what refresh a bound image when either input changes.
            set { SetProperty(ref pictureRef, value); RaisePropertyChanged(nameof(PictureSourceLow)); RaisePropertyChanged(nameof(PictureSourceHigh)); }
        }

        public string PicturePath
        {
            get { return picturePath; }
            set { SetProperty(ref picturePath, value); RaisePropertyChanged(nameof(PictureSourceLow)); RaisePropertyChanged(nameof(PictureSourceHigh)); }
        }

        public string PictureSourceLow
        {
            get
            {
                // Builds the path as folder, "low", reference; for example PicturePath "pics" and
                // PictureRef "a.jpg" give "pics/low/a.jpg", using the platform's separator.
                // Path.Combine throws on a null argument, so both must be set before this is read.
                return Path.Combine(PicturePath, "low", PictureRef);
            }
        }

        public string PictureSourceHigh
        {
            get
            {
                return Path.Combine(PicturePath, "high", PictureRef);
            }
        }

        /// <summary>
        /// Price is held as text here, unlike the numeric Price of a detail, so it must be
        /// formatted before it is assigned.
        /// </summary>
        public string Price
        {
            get { return price; }
            set { SetProperty(ref price, value); }
        }

        public bool IsTemporary
        {
            get { return isTemporary; }
            set { SetProperty(ref isTemporary, value); }
        }

        public bool IsEngravable
        {
            get { return isEngravable; }
            set { SetProperty(ref isEngravable, value); }
        }

        public bool MustShowDetails
        {
            get { return mustShowDetails; }
            set { SetProperty(ref mustShowDetails, value); }
        }

        public ArticleDetailViewModel SelectedDetail
        {
            get { return selectedDetail; }
            // Null is ignored, so once a detail is selected this property cannot be cleared back
            // to null.
            set { if (value != null) SetProperty(ref selectedDetail, value); }
        }

        public List<ArticleDetailViewModel> Details { get; set; }

        public ArticleViewModel()
        {
            // Details starts empty rather than null. It is a plain List, so adding or removing
            // items raises no notice to a bound view.
            Details = new List<ArticleDetailViewModel>();
        }
    }
}

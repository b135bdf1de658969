/*
 * Two bindable bases that wrap one page of items for binding. HasMoreCollectionViewModelBase is
 * built from a plain list and a page index, while PagedViewModelBase copies index, size and total
 * from a PagedResponse. Both copy the items into a new ObservableCollection, so later adds and
 * removes raise change notifications.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Victoria.DelegateApp.Portable.Models.Common;

namespace Victoria.DelegateApp.Portable.ViewModels.Common
{
    public class HasMoreCollectionViewModelBase<T> : BindableBase where T : class
    {
        int pageIndex;
        int pageSize;
        ObservableCollection<T> data;


        public int PageIndex { get => pageIndex; set => SetProperty(ref pageIndex, value); }
        public int PageSize { get => pageSize; set => SetProperty(ref pageSize, value); }
        public ObservableCollection<T> Data { get => data; set => SetProperty(ref data, value); }

        public HasMoreCollectionViewModelBase()
        {

        }

        public HasMoreCollectionViewModelBase(List<T> data, int pageIndex = 0)
        {
            // The list is copied, not wrapped, and PageSize stays 0 in this constructor; a null
            // list throws from the ObservableCollection constructor.
            Data = new ObservableCollection<T>(data);
            PageIndex = pageIndex;
        }

    }

    public class PagedViewModelBase<T> : BindableBase where T : class
    {
        int pageIndex;
        int pageSize;
        ObservableCollection<T> data;
        int total;


        public int PageIndex { get => pageIndex; set => SetProperty(ref pageIndex, value); }
        public int PageSize { get => pageSize; set => SetProperty(ref pageSize, value); }
        public ObservableCollection<T> Data { get => data; set => SetProperty(ref data, value); }
        public int Total { get => total; set => SetProperty(ref total, value); }

        public PagedViewModelBase()
        {

        }

        public PagedViewModelBase(PagedResponse<T> pagedInput)
        {
            // pagedInput and its Data must be non-null, or this line throws.
            Data = new ObservableCollection<T>(pagedInput.Data);
            PageIndex = pagedInput.PageIndex;
            PageSize = pagedInput.PageSize;
            Total = pagedInput.Total;
        }
    }
}

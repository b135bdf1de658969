/*
 * Bindable state for one entry of a category bar. It switches between two source strings depending
 * on whether the entry is selected, and it exposes a count of new items with a flag that tells
 * whether to show that count.
 */
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using System;

using Prism.Mvvm;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class PostCategoryBarViewModel : BindableBase
    {
        /// <summary>
        /// Index, Name, Source and SelectedSource are plain auto-properties with no change
        /// notification, so bindings do not see later changes to them.
        /// </summary>
        public int Index { get; set; }
        public string Name { get; set; }
        public string Source { get; set; }

        public string SelectedSource { get; set; }

        /// <summary>
        /// Computed with no backing field, so the IsSelected setter raises the change for it.
        /// </summary>
        public string ResolvedSource { get { return IsSelected ? SelectedSource : Source; } }

        PostItemCategory category;
        public PostItemCategory Category
        {
            get { return category; }
            set { SetProperty(ref category, value); }
        }

        bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                SetProperty(ref isSelected, value);
                RaisePropertyChanged("ResolvedSource");
            }
        }

        int newItemsCount;
        public int NewItemsCount
        {
            get { return newItemsCount; }
            set
            {
                SetProperty(ref newItemsCount, value);
                RaisePropertyChanged("HasCount");
            }
        }

        /// <summary>
        /// Computed from NewItemsCount, whose setter raises HasCount; e.g. a count of 0 gives false
        /// and a count of 3 gives true.
        /// </summary>
        public bool HasCount { get { return NewItemsCount > 0; } }
    }
}

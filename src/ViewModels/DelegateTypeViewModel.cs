/*
 * Holds one selectable delegate type entry for a list, with an image source that switches between
 * a normal and a selected variant.
 */
using Prism.Mvvm;
using System;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class DelegateTypeViewModel : BindableBase
    {
        private DelegateType delegateType;
        private bool isSelected;
        private bool isVisible;

        public int Index { get; set; }
        public string Source { get; set; }
        public string SelectedSource { get; set; }

        /// <summary>
        /// Follows IsSelected, so the IsSelected setter also raises a change for this property.
        /// Setting Source or SelectedSource raises nothing.
        /// </summary>
        public string ResolvedSource => IsSelected ? SelectedSource : Source;

        public DelegateType DelegateType
        {
            get { return delegateType; }
            set
            {
                SetProperty(ref delegateType, value);
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                SetProperty(ref isSelected, value);
                RaisePropertyChanged("ResolvedSource");
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                SetProperty(ref isVisible, value);
            }
        }

        /// <summary>
        /// Announces IsVisible and IsSelected again without changing them. ResolvedSource is not
        /// raised here.
        /// </summary>
        public void RaiseUpdate()
        {
            RaisePropertyChanged("IsVisible");
            RaisePropertyChanged("IsSelected");
        }
    }
}

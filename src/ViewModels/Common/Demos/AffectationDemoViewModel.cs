/*
 * Holds a bindable snapshot of one demo, filled from either a DemoLocationDto or a DemoDto and
 * emptied again by Clear. Both UpdateWithDto overloads copy the same fields and build two display
 * strings from the demo's delegate. IsSameAsDemoToBeAffected compares the loaded Id with
 * DemoIdToBeAffected, which only the DemoLocationDto constructor sets.
 */
using Prism.Mvvm;
using System;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.ViewModels.Common.Demos
{
    public class AffectationDemoViewModel : BindableBase
    {
        bool isSet;

        public bool IsSet { get => isSet; set => SetProperty(ref isSet, value); }

        int id;
        /// <summary>
        /// Setting Id also notifies IsSameAsDemoToBeAffected, because that computed property
        /// depends on Id.
        /// </summary>
        public int Id { get => id; set { SetProperty(ref id, value); RaisePropertyChanged(nameof(IsSameAsDemoToBeAffected)); } }

        public int DemoIdToBeAffected { get; set; }


        DateTime demoDate;
        public DateTime DemoDate { get => demoDate; set => SetProperty(ref demoDate, value); }

        string displayName;
        public string DisplayName { get => displayName; set => SetProperty(ref displayName, value); }

        string displayLocation;
        public string DisplayLocation { get => displayLocation; set => SetProperty(ref displayLocation, value); }



        public bool IsSameAsDemoToBeAffected => Id == DemoIdToBeAffected;


        public AffectationDemoViewModel()
        {

        }

        public AffectationDemoViewModel(DemoLocationDto dto, int demoIdToBeAffected)
        {
            // Assigned before UpdateWithDto, so the IsSameAsDemoToBeAffected notification raised
            // when Id is set already compares against the target id.
            DemoIdToBeAffected = demoIdToBeAffected;
            UpdateWithDto(dto);
        }

        /// <summary>
        /// DemoIdToBeAffected stays 0 here.
        /// </summary>
        public AffectationDemoViewModel(DemoDto dto)
        {
            UpdateWithDto(dto);
        }

        public void UpdateWithDto(DemoLocationDto dto)
        {
            // A null dto leaves every property unchanged, IsSet included.
            if (dto == null)
            {
                return;
            }

            IsSet = true;
            Id = dto.Id;
            DemoDate = dto.DemoDate;
            // With FirstName "Ana" and LastName "Roy" this gives "Ana Roy"; with no delegate, both
            // display strings become null.
            DisplayName = (dto.Delegate != null) ? dto.Delegate.FirstName + " " + dto.Delegate.LastName : null;
            DisplayLocation = (dto.Delegate != null) ? dto.Delegate.ZipCode + " " + dto.Delegate.City : null;
        }

        public void UpdateWithDto(DemoDto dto)
        {
            if (dto == null)
            {
                return;
            }

            IsSet = true;
            Id = dto.Id;
            DemoDate = dto.DemoDate;
            DisplayName = (dto.Delegate != null) ? dto.Delegate.FirstName + " " + dto.Delegate.LastName : null;
            DisplayLocation = (dto.Delegate != null) ? dto.Delegate.ZipCode + " " + dto.Delegate.City : null;
        }

        /// <summary>
        /// Returns every field to its unset value, so IsSet reads false again.
        /// </summary>
        internal void Clear()
        {
            IsSet = false;
            Id = 0;
            DemoDate = DateTime.MinValue;
            DisplayName = null;
            DisplayLocation = null;
        }
    }
}

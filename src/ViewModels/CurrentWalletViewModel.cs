/*
 * Holds wallet totals and point counters for the dashboard and copies them from a list of
 * dashboard records. UpdateWithDtos reads the first Delegate record for totals and points, and the
 * first Cdg record for the delegate count. Callers set NextChallenge and History, and
 * UpdateWithDtos leaves them untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models.Dto;
using Prism.Mvvm;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class CurrentWalletViewModel : BindableBase
    {
        private ChallengeViewModel nextChallenge;
        public ChallengeViewModel NextChallenge
        {
            get { return nextChallenge; }
            set { SetProperty(ref nextChallenge, value); }
        }

        private int starPoints;
        public int StarPoints
        {
            get { return starPoints; }
            set { SetProperty(ref starPoints, value); }
        }

        private int sunPoints;
        public int SunPoints
        {
            get { return sunPoints; }
            set { SetProperty(ref sunPoints, value); }
        }

        private int samplePoints;
        public int SamplePoints
        {
            get { return samplePoints; }
            set { SetProperty(ref samplePoints, value); }
        }

        private int drageePoints;
        public int DrageePoints
        {
            get { return drageePoints; }
            set { SetProperty(ref drageePoints, value); }
        }

        private int turnoverCumulated;
        public int TurnoverCumulated
        {
            get { return turnoverCumulated; }
            set { SetProperty(ref turnoverCumulated, value); }
        }

        private int earningsCumulated;
        public int EarningsCumulated
        {
            get { return earningsCumulated; }
            set { SetProperty(ref earningsCumulated, value); }
        }

        private int vipCumulated;
        public int VipCumulated
        {
            get { return vipCumulated; }
            set { SetProperty(ref vipCumulated, value); }
        }

        private int delegatesCountAsCdg;
        public int DelegatesCountAsCdg
        {
            get { return delegatesCountAsCdg; }
            set { SetProperty(ref delegatesCountAsCdg, value); }
        }

        private int godDaughterCount;
        public int GodDaughterCount
        {
            get { return godDaughterCount; }
            set { SetProperty(ref godDaughterCount, value); }
        }

        private double turnoverCumulatedAsDelegate;
        public double TurnoverCumulatedAsDelegate
        {
            get { return turnoverCumulatedAsDelegate; }
            set { SetProperty(ref turnoverCumulatedAsDelegate, value); }
        }

        /// <summary>
        /// Starts as an empty collection, so bindings see no null unless a caller assigns one.
        /// </summary>
        ObservableCollection<TurnoverViewModel> history = new ObservableCollection<TurnoverViewModel>();
        public ObservableCollection<TurnoverViewModel> History
        {
            get { return history; }
            set { SetProperty(ref history, value); }
        }

        /// <summary>
        /// dtos must not be null. Records beyond the first of each delegate type are ignored. When
        /// a type is absent, its properties keep their previous values.
        /// </summary>
        public void UpdateWithDtos(List<DashboardDataDto> dtos)
        {
            var dashboardData = dtos.FirstOrDefault(f => f.DelegateType == DelegateType.Delegate);
            if (dashboardData != null)
            {
                // Amounts are floored before the cast, which drops the fraction, so 1234.99
                // becomes 1234.
                TurnoverCumulated = (int)Math.Floor(dashboardData.TurnoverCumulated);
                EarningsCumulated = (int)Math.Floor(dashboardData.EarningsCumulated);
                VipCumulated = (int)Math.Floor(dashboardData.VipCumulated);

                // The property is a double, but the value is cast through int, so it also holds
                // only whole numbers.
                TurnoverCumulatedAsDelegate = (int)Math.Floor(dashboardData.TurnoverCumulatedAsDelegate);
                // Point counters and the god-daughter count are copied as they are, with no
                // rounding.
                SunPoints = dashboardData.SunPoints;
                SamplePoints = dashboardData.SamplePoints;
                DrageePoints = dashboardData.DrageePoints;
                StarPoints = dashboardData.StarPoints;
                GodDaughterCount = dashboardData.GodDaughterCount;
            }

            // Only the delegate count is taken from the Cdg record.
            var dashboardCdgData = dtos.FirstOrDefault(f => f.DelegateType == DelegateType.Cdg);
            if (dashboardCdgData != null)
            {
                DelegatesCountAsCdg = dashboardCdgData.DelegatesCount;
            }
        }

    }
}

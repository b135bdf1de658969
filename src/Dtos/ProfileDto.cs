/*
 * Groups a signed-in delegate's profile data into plain holders. ProfileDto bundles the app
 * configuration, the user's identity data, a dashboard response and the current period number. Its
 * constructor creates empty UserData and AppConfig objects, so those two are never null on a fresh
 * instance, while DashboardResponse stays null until it is assigned. UserDataDto starts with an
 * empty Roles list, and VicDataDto holds dated figures with no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.Dtos
{
    public class ProfileDto
    {
        public AppConfigDto AppConfig { get; set; }
        public UserDataDto UserData { get; set; }
        public DashboardDataResponse DashboardResponse { get; set; }
        public int CurrentPeriod { get; set; }
        public ProfileDto()
        {
            UserData = new UserDataDto();
            AppConfig = new AppConfigDto();
        }
    }

    public class UserDataDto
    {
        public string UserId { get; set; }
        public int DelegateId { get; set; }
        public DelegateType DelegateType { get; set; }
        public string FullName { get; set; }
        public string ProfileImage { get; set; }
        public bool IsPerformingVics { get; set; }
        public string Language { get; set; }
        public int CdgId { get; set; }
        public int RsId { get; set; }
        public int CompanyId { get; set; }
        public bool IsActive { get; set; }
        public int LastChallengeId { get; set; }
        public IList<string> Roles { get; set; }
        public UserDataDto()
        {
            // Roles starts as an empty list so callers can read it or add to it without a null
            // check.
            Roles = new List<string>();
        }
    }

    public class VicDataDto
    {
        public int VicNumber { get; set; }
        public DateTime Date { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// CompletionDate is the only nullable date here, so an incomplete entry can be stored as
        /// null.
        /// </summary>
        public DateTime? CompletionDate { get; set; }
        public double Turnover { get; set; }
        public double Target { get; set; }
        public double Forecast { get; set; }
        public int Status { get; set; }
        public double DemoTurnoverAverage { get; set; }
        public int ConfirmedDemos { get; set; }
    }
}

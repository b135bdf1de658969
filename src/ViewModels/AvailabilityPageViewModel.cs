/*
 * Turns kit availability data into calendar events for the month the calendar shows. A month
 * change records the visible date range, with its start moved up to today, builds a year-month
 * period and asks the demos service to fetch availabilities. The results come back through a
 * MessagingCenter subscription, not as a return value. The message handler builds three time-slot
 * events for each visible day and swaps the whole collection into Events. Refresh reloads the
 * stored period, and Destroy removes the subscription.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;
using Victoria.DelegateApp.Portable.Infrastructure.Messages;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class AvailabilityPageViewModel : ViewModelBase
    {
        private readonly IAppState _appState;
        private readonly ILogger _logger;
        private readonly IDemosServices _demosServices;

        public DateTime FirstVisibleDate { get; set; }
        public DateTime LastVisibleDate { get; set; }
        /// <summary>
        /// Year times 100 plus month, so month 7 of year 2000 gives 200007; the refresh reload
        /// reuses it.
        /// </summary>
        public int CurrentPeriod { get; set; }
        /// <summary>
        /// Fraction of kits in use at which a slot turns orange. It starts at 0.8 and is replaced
        /// whenever a response carries its own ratio.
        /// </summary>
        public double WarningRatio { get; set; }

        private CalendarEventCollection events = new CalendarEventCollection();
        public CalendarEventCollection Events
        {
            get { return events; }
            set { SetProperty(ref events, value); }
        }

        private ICommand monthChangedCommand;
        public ICommand MonthChangedCommand
        {
            get { return monthChangedCommand; }
            set { SetProperty(ref monthChangedCommand, value); }
        }

        private ICommand refreshCommand;
        public ICommand RefreshCommand
        {
            get { return refreshCommand; }
            set { SetProperty(ref refreshCommand, value); }
        }

        private DateTime selectedDate;
        public DateTime SelectedDate
        {
            get => selectedDate;
            set
            {
                // Skips the SetProperty call when the date is unchanged.
                if (value != selectedDate)
                {
                    SetProperty(ref selectedDate, value);
                }
            }
        }

        public AvailabilityPageViewModel(
            INavigationService navigationService,
            ILocalisationManager locManager,
            IAppState appState,
            ILogger logger,
            IDemosServices demosServices)
            : base(navigationService, locManager)
        {
            _appState = appState;
            _logger = logger;
            _demosServices = demosServices;

            IsConnected = _appState.IsConnected;
            WarningRatio = 0.8;

            MonthChangedCommand = new Command<object>(async (obj) => await OnMonthChangedCommand(obj));

            RefreshCommand = new Command(async () => await OnRefreshCommand());

            // Subscribe to availabilities update
            MessagingCenter.Subscribe<object, DataReceivedMessage<KitsAvailabilitiesResponse>>(this, string.Empty, OnKitsAvailabilitiesDataReceivedMessage);
        }

        private async Task OnMonthChangedCommand(object obj)
        {
            // Any other parameter type is ignored, so nothing loads.
            if (obj is MonthChangedEventArgs m)
            {
                // Define visible dates
                FirstVisibleDate = m.VisibleDates.FirstOrDefault();
                LastVisibleDate = m.VisibleDates.LastOrDefault();

                // Visible days before today get no events, and the selection starts no earlier
                // than today.
                if (FirstVisibleDate < DateTime.Today)
                {
                    FirstVisibleDate = DateTime.Today;
                }

                // Select first date of the month
                SelectedDate = FirstVisibleDate;

                // Define current period: the month shown, whatever days of other months the grid holds
                CurrentPeriod = m.CurrentValue.Year * 100 + m.CurrentValue.Month;

                // Load availabilities by current period
                await LoadKitsAvailabilitiesAsync(_appState.UserInfo.Current.CdgId, CurrentPeriod, true);
            }
        }

        private async Task OnRefreshCommand()
        {
            await LoadKitsAvailabilitiesAsync(_appState.UserInfo.Current.CdgId, CurrentPeriod, true);
        }

        protected override void OnConnectivityChangedMessage(object obj, ConnectivityChangedMessage mess)
        {
            base.OnConnectivityChangedMessage(obj, mess);
        }
        protected override void OnCultureChanged(object obj, CultureChangedMessage mess)
        {
            base.OnCultureChanged(obj, mess);
        }

        /// <summary>
        /// Handles every message sent with the empty key. If Data is null, Events stays as
        /// LoadKitsAvailabilitiesAsync left it, which is cleared.
        /// </summary>
        private async void OnKitsAvailabilitiesDataReceivedMessage(object s, DataReceivedMessage<KitsAvailabilitiesResponse> mess)
        {
            // Total kit count from the response, used for days that have no entry of their own.
            short kitsCount = 0;
            if (mess.Data != null)
            {
                kitsCount = mess.Data.KitsCount;

                if (mess.Data.WarningRatio.HasValue)
                {
                    WarningRatio = mess.Data.WarningRatio.Value;
                }

                var tempEvents = new CalendarEventCollection();

                var firstWeekEndSelected = false;

                // The do-while body runs once even if the clamped first date is already past the
                // last visible date.
                var cursorDate = FirstVisibleDate.Date;
                do
                {
                    // Matches on exact DateTime equality, so an entry whose Date has a time part
                    // never matches the midnight cursor.
                    var dto = mess.Data.Data.FirstOrDefault(e => e.Date == cursorDate);
                    if (dto == null)
                    {
                        // A day with no entry shows every kit free, in green.
                        AddEmptyEvents(tempEvents, cursorDate, kitsCount);
                    }
                    else
                    {
                        AddExistingEvents(tempEvents, dto);
                    }

                    // Select first Saturday for Calendar selection
                    if (!firstWeekEndSelected && cursorDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        // Overrides the selection made on month change; if no Saturday is visible,
                        // the selection stays on the first visible date.
                        SelectedDate = cursorDate;
                        firstWeekEndSelected = true;
                    }

                    cursorDate = cursorDate.AddDays(1);
                }
                while (cursorDate <= LastVisibleDate.Date);

                // Builds the collection off to the side and assigns it once, so bindings are
                // notified a single time rather than per added event.
                Events = tempEvents;
            }
        }

        /// <summary>
        /// Adds three slots, 08:00–11:00, 11:00–17:30 and 17:30–23:59, each paired with its own
        /// type count. Free kits are KitsCount minus that count, floored at zero. For example,
        /// KitsCount 10 and Type2Count 12 show 0 of 10 in red for the middle slot.
        /// </summary>
        private void AddExistingEvents(CalendarEventCollection tempEvents, KitAvailabilityDto dto)
        {
            tempEvents.Add(new CalendarInlineEvent()
            {
                Color = GetAvailabilityColor(dto.KitsCount, dto.Type1Count),
                StartTime = dto.Date.AddHours(8),
                EndTime = dto.Date.AddHours(11),
                Subject = string.Format(Loc["Label_KitsAvailability"], dto.KitsCount - dto.Type1Count >= 0 ? dto.KitsCount - dto.Type1Count : 0, dto.KitsCount)
            });

            tempEvents.Add(new CalendarInlineEvent()
            {
                Color = GetAvailabilityColor(dto.KitsCount, dto.Type2Count),
                StartTime = dto.Date.AddHours(11),
                EndTime = dto.Date.AddHours(17).AddMinutes(30),
                Subject = string.Format(Loc["Label_KitsAvailability"], dto.KitsCount - dto.Type2Count >= 0 ? dto.KitsCount - dto.Type2Count : 0, dto.KitsCount)
            });

            tempEvents.Add(new CalendarInlineEvent()
            {
                Color = GetAvailabilityColor(dto.KitsCount, dto.Type3Count),
                StartTime = dto.Date.AddHours(17).AddMinutes(30),
                EndTime = dto.Date.AddHours(23).AddMinutes(59),
                Subject = string.Format(Loc["Label_KitsAvailability"], dto.KitsCount - dto.Type3Count >= 0 ? dto.KitsCount - dto.Type3Count : 0, dto.KitsCount)
            });
        }

        /// <summary>
        /// GetAvailabilityColor(10, 0) gives green for any positive WarningRatio. Each slot shows
        /// kitsCount of kitsCount free.
        /// </summary>
        private void AddEmptyEvents(CalendarEventCollection tempEvents, DateTime date, short kitsCount)
        {
            tempEvents.Add(new CalendarInlineEvent()
            {
                Color = GetAvailabilityColor(10, 0),
                StartTime = date.AddHours(8),
                EndTime = date.AddHours(11),
                Subject = string.Format(Loc["Label_KitsAvailability"], kitsCount, kitsCount)
            });

            tempEvents.Add(new CalendarInlineEvent()
            {
                Color = GetAvailabilityColor(10, 0),
                StartTime = date.AddHours(11),
                EndTime = date.AddHours(17).AddMinutes(30),
                Subject = string.Format(Loc["Label_KitsAvailability"], kitsCount, kitsCount)
            });

            tempEvents.Add(new CalendarInlineEvent()
            {
                Color = GetAvailabilityColor(10, 0),
                StartTime = date.AddHours(17).AddMinutes(30),
                EndTime = date.AddHours(23).AddMinutes(59),
                Subject = string.Format(Loc["Label_KitsAvailability"], kitsCount, kitsCount)
            });
        }

        /// <summary>
        /// Clears Events first so the previous period vanishes while the fetch runs. The events
        /// themselves arrive later through the message handler, and the result is true whenever the
        /// call returns.
        /// </summary>
        public async Task<bool> LoadKitsAvailabilitiesAsync(int delegateId, int period, bool force = false)
        {
            IsBusy = true;
            Events.Clear();
            await _demosServices.GetKitsAvailabilitiesAsync(delegateId, period, force);
            IsBusy = false;
            return true;
        }

        /// <summary>
        /// Red when usage reaches or passes the kit count, orange from the warning fraction upward,
        /// otherwise green. With 10 kits and ratio 0.8, counts of 10 or more give red, 8–9 give
        /// orange and 0–7 give green. With 0 kits, even a count of 0 gives red.
        /// </summary>
        private Color GetAvailabilityColor(short kitCount, short typeCount)
        {
            if (typeCount >= kitCount)
            {
                return Color.Red;
            }

            if (typeCount >= kitCount * WarningRatio)
            {
                return Color.Orange;
            }

            return Color.Green;
        }

        public override void Destroy()
        {
            base.Destroy();
            // Uses the same empty key as the subscription, so exactly that handler is removed.
            MessagingCenter.Unsubscribe<object, DataReceivedMessage<KitsAvailabilitiesResponse>>(this, string.Empty);
        }
    }
}

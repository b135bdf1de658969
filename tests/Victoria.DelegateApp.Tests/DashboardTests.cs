/*
 * Checks the dashboard against turnover rows edited straight in the backend store, and unit-tests
 * the period, wallet and step view models without a session. Row finds the one store row for a
 * user and a month counted back from today, so a test can set figures before logging in or before
 * a refresh. The screen text is then compared with amounts formatted as currency without decimals
 * in the current culture. The period tests pin how a single number is read as either a month or a
 * year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.ViewModels;
using Xunit;

namespace Victoria.DelegateApp.Tests
{
    public class DashboardTests
    {
        static TurnoverRow Row(PhoneSession session, string userId, int monthsAgo)
        {
            var month = DateTime.Today.AddMonths(-monthsAgo);
            // A period is year times one hundred plus month, so March 2024 is 202403. Single
            // throws if the store has no row, or more than one, for that user and month.
            return BackendHost.StoreOf(session.Backend).Turnovers.Single(t => t.UserId == userId && t.Period == month.Year * 100 + month.Month);
        }

        [Fact]
        public void TheDashboardShowsTheFiguresTheBackendComputesPerTabAndMonth()
        {
            using var session = new PhoneSession();
            Row(session, "FR1006", 0).Turnover = 1234.5;
            Row(session, "FR1006", 0).Forecast = 500;
            Row(session, "FR1006", 1).Turnover = 3100;
            session.LogIn("vera");

            var screen = session.Do("menu", "tap Dashboard");
            Assert.Contains("[Uitdagingen]\n[Portefeuille]\n[Stappenplan]\n[VIC's]", screen);
            // The realised 1234.5 must show as 1234, and the total as 1234.5 plus the 500 forecast
            // with the fraction dropped, which is 1734.
            Assert.Contains($"Gerealiseerd\n{1234:C0}\nVerwacht\n{500:C0}\nTotaal\n{1734:C0}", screen);
            Assert.Contains($"Criterium\n{1500:C0}", screen);

            // Tapping < moves to the previous month, whose title, level label and the 3100
            // turnover set above must appear.
            screen = session.Do("tap <");
            Assert.Contains(DateTime.Today.AddMonths(-1).ToString("MMMM yyyy"), screen);
            Assert.Contains("Ik was\nZilver", screen);
            Assert.Contains($"{3100:C0}", screen);

            screen = session.Do("tap Portefeuille");
            Assert.Contains($"Totaal\n{1734:C0}", screen);

            // The roadmap shows the current year's summed turnover for the user, floored, against
            // a 35000 target.
            var year = BackendHost.StoreOf(session.Backend).Turnovers.Where(t => t.UserId == "FR1006" && t.Period / 100 == DateTime.Today.Year).Sum(t => t.Turnover);
            screen = session.Do("tap Stappenplan");
            Assert.Contains($"Matriarch\n{Math.Floor(year):C0} / {35000:C0}\n🏁", screen);

            screen = session.Do("tap VIC's");
            Assert.Contains("VIC-uitdaging 1 behaald!", screen);
            Assert.Contains("Uitdaging niet gehaald", screen);

            session.Do("menu", "tap Afmelden");
            session.LogIn("charles");
            screen = session.Do("menu", "tap Dashboard");
            // For this user the challenges tab is followed directly by the month navigation, and
            // the wallet tab is missing.
            Assert.Contains("[Uitdagingen]\n[<]", screen);
            Assert.DoesNotContain("[Portefeuille]", screen);
        }

        [Fact]
        public void RefreshReloadsTheSelectedMonthOnChallengesAndTheCurrentMonthOnWallet()
        {
            using var session = new PhoneSession();
            session.LogIn("alice");
            session.Do("menu", "tap Dashboard", "tap <", "tap Portefeuille");
            Row(session, "FR1001", 0).Turnover = 4444;
            Row(session, "FR1001", 1).Turnover = 3333;

            // Figures changed in the store after the page has loaded stay hidden until refresh. On
            // the wallet tab refresh brings in the current month, and back on challenges it brings
            // in the earlier month picked with <.
            Assert.DoesNotContain($"{4444:C0}", session.Screen);
            Assert.Contains($"Gerealiseerd\n{4444:C0}", session.Do("refresh"));

            Assert.DoesNotContain($"{3333:C0}", session.Do("tap Uitdagingen"));
            Assert.Contains($"Gerealiseerd\n{3333:C0}", session.Do("refresh"));
        }

        [Fact]
        public void APeriodAboveThreeThousandIsAMonth()
        {
            var info = new PeriodInfo(202403);

            // Period 202403 covers March 2024, with an end date that is the first of the next
            // month. Month 13 throws an ArgumentException or a subclass of it.
            Assert.Equal(new DateTime(2024, 3, 1), info.StartDate);
            Assert.Equal(new DateTime(2024, 4, 1), info.EndDate);
            Assert.ThrowsAny<ArgumentException>(() => new PeriodInfo(202413));
        }

        [Fact]
        public void APeriodUpToThreeThousandIsAYear()
        {
            // A value of 3000 or less is read as a year, running from January 1 to the next
            // January 1.
            var info = new PeriodInfo(2024);

            Assert.Equal(new DateTime(2024, 1, 1), info.StartDate);
            Assert.Equal(new DateTime(2025, 1, 1), info.EndDate);
        }

        [Fact]
        public void TheWalletTakesTheDelegateFiguresAndTheCdgTeamSize()
        {
            var wallet = new CurrentWalletViewModel();

            // The Cdg entry supplies only the team size, and every other figure comes from the
            // Delegate entry. Those figures are truncated to whole numbers, for example 1500.9 to
            // 1500 and 1200.7 to 1200.
            wallet.UpdateWithDtos(new List<DashboardDataDto>
            {
                new DashboardDataDto { DelegateType = DelegateType.Cdg, TurnoverCumulated = 9999, DelegatesCount = 7 },
                new DashboardDataDto { DelegateType = DelegateType.Delegate, TurnoverCumulated = 1500.9, TurnoverCumulatedAsDelegate = 1200.7, VipCumulated = 150.2, StarPoints = 3, GodDaughterCount = 2 }
            });

            Assert.Equal(1500, wallet.TurnoverCumulated);
            Assert.Equal(1200, wallet.TurnoverCumulatedAsDelegate);
            Assert.Equal(150, wallet.VipCumulated);
            Assert.Equal(3, wallet.StarPoints);
            Assert.Equal(2, wallet.GodDaughterCount);
            Assert.Equal(7, wallet.DelegatesCountAsCdg);
        }

        [Fact]
        public void AStepIsDoneOnceTheCumulatedTurnoverReachesItsTurnoverTarget()
        {
            var step = new DashboardStepsViewModel
            {
                ChallengeInfo = new ChallengeInfoData { Targets = new List<ChallengeTargetData> { new ChallengeTargetData { Type = ChallengeTargetType.Turnover, Value = 10000 } } },
                Done = 9999
            };
            // The target is taken from the turnover target in the challenge info. At 9999, one
            // short, the step is not done, and at exactly 10000 it is.
            Assert.Equal(10000, step.Target);
            Assert.False(step.IsDone);

            step.Done = 10000;
            Assert.True(step.IsDone);
        }
    }
}

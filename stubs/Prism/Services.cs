// Stand-in for Prism's dialog service (Prism.Services.IPageDialogService), written from the app's calls.
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    /// <summary>Shows the alerts through Xamarin.Forms' own alert of the page on top.</summary>
    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            TopPage().DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            TopPage().DisplayAlert(title, message, acceptButton, cancelButton);

        static Page TopPage()
        {
            var main = Application.Current?.MainPage ?? throw new InvalidOperationException("No page is shown.");
            var modal = main.Navigation.ModalStack.LastOrDefault();
            return PageNavigationService.CurrentPage(modal ?? main);
        }
    }
}

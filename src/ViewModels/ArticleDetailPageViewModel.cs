/*
 * Displays one article: the page receives an ArticleViewModel under the "article" navigation key
 * and exposes it through the bindable Article property.
 */
using Prism.Navigation;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Interfaces;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    public class ArticleDetailPageViewModel : ViewModelBase
    {     

        ArticleViewModel article;

        private readonly ILocalisationManager _locManager;
        private readonly IViewModelsFactory _factory;

        public ArticleViewModel Article
        {
            get { return article; }
            set { SetProperty(ref article, value); }
        }      

        public ArticleDetailPageViewModel(INavigationService navigationService, ILocalisationManager locManager, IViewModelsFactory factory)
            :base(navigationService, locManager)
        {
            _locManager = locManager;
            _factory = factory;
        }

        /// <summary>
        /// Empty override that does not call the base, so no culture-change handling runs for this
        /// page.
        /// </summary>
        protected override void OnCultureChanged(object s, Infrastructure.Messages.CultureChangedMessage ccm)
        {
        }


        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // Runs on each navigation to the page and replaces any article shown before.
            Article = parameters.GetValue<ArticleViewModel>("article");
        }

    }
}

/*
 * Shows one news item's image, title, description, category and date, and lets the user share its
 * link through the platform share sheet or open it externally. The constructor stores the item and
 * fills the labels, and both click handlers then use its URL.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorraZo.Models;
using LorraZo.Resources;
using Xamarin.Essentials;

namespace LorraZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsDetailPage : ContentPage
    {
        LoadingPopup loadingPage = new LoadingPopup();
        bool _userTapped;
        string url;
        NewsListTable itemtoshow;

        public NewsDetailPage(NewsListTable itemNewsDetail)
        {
            if (_userTapped)
                return;

            _userTapped = true;

            InitializeComponent();
            itemtoshow = itemNewsDetail;
            // The labels and the url field are set in a queued main-thread action, so url holds a
            // value only after that action has run.
            Device.BeginInvokeOnMainThread(() =>
            {
                imgNews.Source = itemtoshow.Image;
                lblName.Text = itemtoshow.Title;
                lblDescription.Text = itemtoshow.Description;
                lblCategory.Text = itemtoshow.Category;
                lblDate.Text = itemtoshow.Date.ToShortDateString();
                lblSeparator.Text = "|";
                url = itemtoshow.Url;
            });
            _userTapped = false;
        }

        private async void sharebtn_Clicked(object sender, EventArgs e)
        {
            ShareTextRequest shareArticle = new ShareTextRequest()
            {
                Title = AppResources.BusinessManagementPageBtnShare,
                Subject = lblName.Text,
                Uri = url
            };
            await Xamarin.Essentials.Share.RequestAsync(shareArticle);
        }

        private async void BtnDetails_Clicked(object sender, EventArgs e)
        {
            // Reads the URL from the item itself, not from the url field, and it must be an
            // absolute URI string for the Uri constructor.
            await Launcher.OpenAsync(new Uri(itemtoshow.Url));
        }
    }
}

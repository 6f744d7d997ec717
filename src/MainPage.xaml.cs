/*
 * Hosts the Blazor editor in a web view that is rebuilt whenever the page reappears. On appearing,
 * an empty layout gets a new BlazorWebView for wwwroot/edit.html, with the Main component at
 * #blazor-root and a URL-loading handler. On disappearing, that view is removed, so the next
 * appearance creates a fresh one.
 */
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Handlers;
using Midify.Components;
using Midify.Shared.Services;

namespace Midify
{
    public partial class MainPage : ContentPage
    {
        private readonly UrlLoadingPolicy _policy = new();

        public MainPage()
        {
            InitializeComponent();
            blazorWebView.HostPage = "wwwroot/edit.html";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A non-empty layout keeps its current view; only an empty one gets a new view.
            if (stackLayout.Children.Count == 0)
            {
                blazorWebView = new BlazorWebView
                {
                    HostPage = "wwwroot/edit.html",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                var root = new RootComponent
                {
                    Selector = "#blazor-root",
                    ComponentType = typeof(Main)
                };
                blazorWebView.RootComponents.Add(root);
                // Subscribed on each newly built view, since every rebuild produces a different
                // instance.
                blazorWebView.UrlLoading += OnUrlLoading;

              
                stackLayout.Children.Add(blazorWebView);
            }
        }

        // Hosts the policy allows load in the web view; other links open in the device's browser.
        private void OnUrlLoading(object? sender, UrlLoadingEventArgs e)
        {
            if (_policy.ShouldLoadUrlInWebView(e.Url.ToString()))
                e.UrlLoadingStrategy = UrlLoadingStrategy.OpenInWebView;
        }

        protected override void OnDisappearing()
        {
            stackLayout.Children.Remove(blazorWebView);
            base.OnDisappearing();
        }
    }
}

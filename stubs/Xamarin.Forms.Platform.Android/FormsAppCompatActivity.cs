// Stand-in for Xamarin.Forms' FormsAppCompatActivity: shows the application's MainPage without
// drawing it. As the renderers would, it sends Appearing to the page that comes into view and
// Disappearing to the one hidden, writes each alert and answers it with its cancel button, and
// passes the activity's lifecycle to the application.
using System;
using System.Collections.Generic;
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        Page shown;
        readonly HashSet<Page> watched = new HashSet<Page>();
        bool started, stopped;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[{alert.Title}] {alert.Message} ({alert.Cancel})");
                alert.SetResult(false);
            });
            application.ModalPushed += (sender, e) => ShowVisiblePage();
            application.ModalPopped += (sender, e) => ShowVisiblePage();
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowVisiblePage();
            };
            ShowVisiblePage();
        }

        /// <summary>
        /// The page that the user sees: the top modal page, else the main page, down through the
        /// detail of a master-detail page and the current page of a navigation page.
        /// </summary>
        Page VisiblePage()
        {
            var modals = application.NavigationProxy.ModalStack;
            Page page = modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
            while (true)
            {
                page.IsPlatformEnabled = true;
                Watch(page);
                if (page is MasterDetailPage masterDetailPage)
                {
                    masterDetailPage.Master.IsPlatformEnabled = true;
                    page = masterDetailPage.Detail;
                }
                else if (page is NavigationPage navigationPage)
                    page = navigationPage.CurrentPage;
                else
                    return page;
            }
        }

        void Watch(Page page)
        {
            if (!watched.Add(page))
                return;
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed += (sender, e) => ShowVisiblePage();
                navigationPage.Popped += (sender, e) => ShowVisiblePage();
                navigationPage.PoppedToRoot += (sender, e) => ShowVisiblePage();
            }
            else if (page is MasterDetailPage)
            {
                page.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(MasterDetailPage.Detail))
                        ShowVisiblePage();
                };
            }
        }

        /// <summary>
        /// A Disappearing handler may itself navigate; the page it shows then stays shown.
        /// </summary>
        void ShowVisiblePage()
        {
            var page = VisiblePage();
            if (page == shown)
                return;
            var hidden = shown;
            shown = page;
            hidden?.SendDisappearing();
            if (shown == page)
                page.SendAppearing();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
                application.SendStart();
            started = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (stopped)
                application.SendResume();
            stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            application.SendSleep();
            stopped = true;
        }
    }
}

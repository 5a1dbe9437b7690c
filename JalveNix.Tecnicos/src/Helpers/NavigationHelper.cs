/*
 * Wraps the app-wide App.NavigationService to keep its page stack tidy, matching pages by exact
 * runtime type. NavigateAsync first checks IsCurrentPage, then runs RemoveDuplicatedPages before
 * pushing, so a page already on top is not pushed again and earlier copies of its type are
 * dropped. Popups go through the same service.
 */
using JalveNix.Tecnicos.Views.Navigation;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Helpers
{
    public static class NavigationHelper
    {
        public static void RemoveDuplicatedPages(Type requestedPage)
        {
            // Backup the stack
            foreach (Page stackPage in App.NavigationService.NavigationStack.ToList())
            {
                // The loop runs over a ToList copy, so RemovePage can change the stack safely.
                // Every entry of exactly this type is removed; subclasses stay.
                if (stackPage.GetType() == requestedPage)
                {
                    App.NavigationService.RemovePage(stackPage);
                }
            }
        }

        public static bool IsCurrentPage(Type requestedPage)
        {
            var stack = App.NavigationService.NavigationStack;
            // The top page is the last entry of NavigationStack.
            return stack[stack.Count - 1].GetType() == requestedPage;
        }

        public static async void NavigateAsync(Page page)
        {
            Type pageType = page.GetType();

            if (IsCurrentPage(pageType) == false)
            {
                // Older copies are removed first, so after the push the stack holds one page of
                // this type, on top.
                RemoveDuplicatedPages(pageType);
                await App.NavigationService.PushAsync(page);
            }
        }

        public static async void NavigateToHomeAsync()
        {
            // Drops the login page when it is the root, so the page after it becomes the root that
            // PopToRootAsync returns to.
            RemovePageFromRoot(typeof(LoginView));
            await App.NavigationService.PopToRootAsync();
        }

        public static async void NavigateBackAsync(bool checkToOS = false)
        {
            if (checkToOS)
            {
                var current = App.NavigationService.NavigationStack.Last();
                var maxNavigationStack = App.NavigationService.NavigationStack.Count;
                var previous = App.NavigationService.NavigationStack[maxNavigationStack - 2];

                // Matches on type name text. Going back from a PartsView opened over a
                // PendingServiceOrderView pushes a new ServiceOrdersView(true) instead of popping.
                if (current.GetType().ToString().Contains("PartsView") && previous.GetType().ToString().Contains("PendingServiceOrderView"))
                {
                    await App.NavigationService.PushAsync(new Views.Navigation.ServiceOrdersView(true));
                }
                else
                {
                    await App.NavigationService.PopAsync();
                }
            }
            else
            {
                await App.NavigationService.PopAsync();
            }
        }

        public static void RemovePageFromRoot(Type pageType)
        {
            var routeRootStack = App.NavigationService.NavigationStack;
            // Only the root entry is checked; copies of the type higher in the stack stay.
            if (routeRootStack[0].GetType() == pageType)
            {
                App.NavigationService.RemovePage(routeRootStack[0]);
            }
        }

        public static void RemovePageFromStack(Type pageType)
        {
            var stack = App.NavigationService.NavigationStack;
            for (var i = 0; i < stack.Count; i++)
            {
                if (stack[i].GetType() == pageType)
                {
                    App.NavigationService.RemovePage(stack[i]);
                }
            }
        }

        public static async void PushPopupAsync(PopupPage page)
        {
            if(page != null)
            {
                await App.NavigationService.PushPopupAsync(page);
            }
        }
        
        public static async void PopPopupAsync()
        {
            await App.NavigationService.PopPopupAsync();
        }
    }
}

// Stands in for Rg.Plugins.Popup.Services.PopupNavigation of the Rg.Plugins.Popup package.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Keeps the open popups on a stack of their own. A popup is not a page of the NavigationPage,
    /// so the page beneath it is left alone: it neither disappears nor reappears.
    /// </summary>
    public class PopupNavigation
    {
        private readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>
        /// The open popups, the top one last.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_popupStack)
                {
                    return _popupStack.ToList();
                }
            }
        }

        internal Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_popupStack)
            {
                _popupStack.Add(page);
            }

            // Parented to the application, the popup finds the application's resources.
            page.Parent = Application.Current;
            ((IPageController)page).SendAppearing();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes the top popup. With no popup open it does nothing.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_popupStack)
            {
                if (_popupStack.Count == 0)
                {
                    return Task.CompletedTask;
                }

                page = _popupStack[_popupStack.Count - 1];
                _popupStack.RemoveAt(_popupStack.Count - 1);
            }

            ((IPageController)page).SendDisappearing();
            page.Parent = null;

            return Task.CompletedTask;
        }
    }
}

// Stands in for the Android device/platform: the part of Xamarin.Forms.Platform.Android that puts pages on the screen.
// With no screen, it does what the page renderers do for the Xamarin.Forms core: a page that is put on the screen is
// platform-enabled (so its alerts are shown), and the page that comes to the front gets OnAppearing while the one it
// covers gets OnDisappearing (main page, navigation push/pop, current page of a carousel or tabs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Modal pages are not tracked here, so pushing or popping a modal sends no OnAppearing or
    /// OnDisappearing, unlike the Android platform, which sends both.
    /// </summary>
    sealed class HeadlessPlatform : IDisposable
    {
        readonly Application _application;
        readonly HashSet<Page> _attached = new HashSet<Page>();
        readonly Dictionary<Page, Page> _leaving = new Dictionary<Page, Page>();
        Page _root;
        bool _disposed;

        public HeadlessPlatform(Application application)
        {
            _application = application;
            _application.PropertyChanged += OnApplicationPropertyChanged;
        }

        public void Show()
        {
            SetRoot(_application.MainPage);
        }

        public void Dispose()
        {
            _disposed = true;
            _application.PropertyChanged -= OnApplicationPropertyChanged;
            lock (_attached)
            {
                foreach (var page in _attached)
                {
                    page.PropertyChanging -= OnPagePropertyChanging;
                    page.PropertyChanged -= OnPagePropertyChanged;
                    page.ChildAdded -= OnChildAdded;
                }
                _attached.Clear();
            }
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage) && _root != null)
            {
                SetRoot(_application.MainPage);
            }
        }

        void SetRoot(Page page)
        {
            if (_disposed || page == _root)
            {
                return;
            }
            var old = _root;
            _root = page;
            if (old != null)
            {
                ((IPageController)old).SendDisappearing();
            }
            if (page != null)
            {
                Attach(page);
                ((IPageController)page).SendAppearing();
            }
        }

        void Attach(Page page)
        {
            lock (_attached)
            {
                if (_disposed || !_attached.Add(page))
                {
                    return;
                }
            }
            page.IsPlatformEnabled = true;
            page.ChildAdded += OnChildAdded;
            if (page is IPageContainer<Page>)
            {
                page.PropertyChanging += OnPagePropertyChanging;
                page.PropertyChanged += OnPagePropertyChanged;
            }
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>().ToList())
            {
                Attach(child);
            }
        }

        void OnChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is Page page)
            {
                Attach(page);
            }
        }

        void OnPagePropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == "CurrentPage")
            {
                var container = (Page)sender;
                lock (_leaving)
                {
                    _leaving[container] = ((IPageContainer<Page>)container).CurrentPage;
                }
            }
        }

        // The container's front page changed (push, pop, pop to root, carousel or tab switch).
        void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CurrentPage" || _disposed)
            {
                return;
            }
            var container = (Page)sender;
            Page old;
            lock (_leaving)
            {
                _leaving.Remove(container, out old);
            }
            var current = ((IPageContainer<Page>)container).CurrentPage;
            if (current != null)
            {
                Attach(current);
            }
            if (old == current || !IsOnScreen(container))
            {
                return;
            }
            if (old != null)
            {
                ((IPageController)old).SendDisappearing();
            }
            if (current != null)
            {
                ((IPageController)current).SendAppearing();
            }
        }

        bool IsOnScreen(Page page)
        {
            while (page != _root)
            {
                if (!(page?.Parent is IPageContainer<Page> container) || container.CurrentPage != page)
                {
                    return false;
                }
                page = (Page)container;
            }
            return page != null;
        }
    }
}

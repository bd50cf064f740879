// Stand-in for Xamarin.Forms: Application, pages, navigation and alerts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static Application _current;
        Page _mainPage;
        ResourceDictionary _resources;
        List<Page> _visible = new List<Page>();

        public Application() { Current = this; }
        public static Application Current { get => _current; set => _current = value; }
        public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (_mainPage == value) return;
                Release(_mainPage);
                _mainPage = value;
                Adopt(value);
                OnPropertyChanged();
                UpdateVisible();
            }
        }

        protected virtual void OnStart() { }
        public void SendStart() => OnStart();

        internal static void Refresh() => Current?.UpdateVisible();

        /// <summary>
        /// In this stub, Appearing and Disappearing fire synchronously here from the page tree
        /// whenever MainPage, a navigation stack or a flyout's pages change. In Xamarin.Forms the
        /// platform renderers raise them.
        /// </summary>
        void UpdateVisible()
        {
            var now = new List<Page>();
            void Collect(Page p)
            {
                if (p == null || now.Contains(p)) return;
                now.Add(p);
                if (p is NavigationPage np) Collect(np.CurrentPage);
                else if (p is FlyoutPage fp) { Collect(fp.Flyout); Collect(fp.Detail); }
            }
            Collect(_mainPage);
            var old = _visible;
            _visible = now;
            foreach (var p in old.AsEnumerable().Reverse().Where(p => !now.Contains(p))) p.SendDisappearing();
            foreach (var p in now.Where(p => !old.Contains(p))) p.SendAppearing();
        }
    }

    public class Page : VisualElement
    {
        bool _appeared;
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        public void SendAppearing()
        {
            if (_appeared) return;
            _appeared = true;
            OnAppearing();
        }

        public void SendDisappearing()
        {
            if (!_appeared) return;
            _appeared = false;
            OnDisappearing();
        }

        public virtual bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>
        /// Xamarin.Forms shows a platform dialog here. This stub instead queues the request in
        /// Alerts.Pending, and the task stays incomplete until AlertRequest.Answer is called. It
        /// then yields true only when the answer equals the accept text.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var r = new AlertRequest(title, message, accept, cancel);
            Alerts.Add(r);
            return r.Task;
        }
    }

    /// <summary>
    /// This stub has no Text, Command or Activate, so nothing outside the class can raise Clicked.
    /// A Xamarin.Forms ToolbarItem raises Clicked when it is tapped.
    /// </summary>
    public class ToolbarItem : Element
    {
        public event EventHandler Clicked;
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage),
            propertyChanged: (b, o, n) => { var p = (Element)b; p.Release(o as Element); p.Adopt(n as Element); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page
    {
        internal readonly List<Page> Stack = new List<Page>();
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public NavigationPage(Page root) { Stack.Add(root); Adopt(root); }

        public Page CurrentPage => Stack.Count > 0 ? Stack[^1] : null;

        public Task PushAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (Stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            Stack.Add(page);
            Adopt(page);
            OnPropertyChanged(nameof(CurrentPage));
            Application.Refresh();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            if (Stack.Count <= 1) return Task.FromResult<Page>(null);
            var p = Stack[^1];
            Stack.RemoveAt(Stack.Count - 1);
            OnPropertyChanged(nameof(CurrentPage));
            Application.Refresh();
            Release(p);
            return Task.FromResult(p);
        }

        public Task PopToRootAsync(bool animated)
        {
            if (Stack.Count <= 1) return Task.CompletedTask;
            var removed = Stack.Skip(1).ToList();
            Stack.RemoveRange(1, Stack.Count - 1);
            OnPropertyChanged(nameof(CurrentPage));
            Application.Refresh();
            foreach (var p in removed) Release(p);
            return Task.CompletedTask;
        }

        public override bool SendBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (Stack.Count > 1) { _ = PopAsync(); return true; }
            return base.SendBackButtonPressed();
        }
    }

    public class FlyoutPage : Page
    {
        Page _flyout, _detail;
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false);
        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }

        public Page Flyout { get => _flyout; set { if (_flyout == value) return; Release(_flyout); _flyout = value; Adopt(value); OnPropertyChanged(); Application.Refresh(); } }
        public Page Detail { get => _detail; set { if (_detail == value) return; Release(_detail); _detail = value; Adopt(value); OnPropertyChanged(); Application.Refresh(); } }

        public override bool SendBackButtonPressed()
        {
            if (IsPresented) { IsPresented = false; return true; }
            if (Detail?.SendBackButtonPressed() == true) return true;
            return base.SendBackButtonPressed();
        }
    }

    public class MasterDetailPage : FlyoutPage
    {
        public Page Master { get => Flyout; set => Flyout = value; }
    }

    public interface INavigation
    {
        Task<Page> PopAsync();
        Task PopToRootAsync();
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
    }
}

namespace Xamarin.Forms.Internals
{
    public class NavigationProxy : INavigation
    {
        readonly Element _owner;
        public NavigationProxy(Element owner) { _owner = owner; }

        NavigationPage Find()
        {
            Element top = null;
            for (var e = _owner; e != null; e = e.Parent)
            {
                if (e is NavigationPage np) return np;
                if (e is Page) top = e;
            }
            if (top == null) top = Application.Current?.MainPage;
            while (top is FlyoutPage fp) top = fp.Detail;
            return top as NavigationPage;
        }

        NavigationPage Need() => Find() ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        public Task<Page> PopAsync() => Need().PopAsync(true);
        public Task PopToRootAsync() => Need().PopToRootAsync(true);
        public Task PushAsync(Page page) => Need().PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => Need().PushAsync(page, animated);
    }

    public sealed class AlertRequest
    {
        readonly TaskCompletionSource<bool> _tcsBool = new TaskCompletionSource<bool>();
        public AlertRequest(string title, string message, string accept, string cancel) { Title = title; Message = message; Accept = accept; Cancel = cancel; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public Task<bool> Task => _tcsBool.Task;
        public void Answer(string choice)
        {
            if (!Alerts.Remove(this)) return;
            _tcsBool.TrySetResult(choice != null && choice == Accept);
        }
    }

    public static class Alerts
    {
        static readonly List<AlertRequest> _pending = new List<AlertRequest>();
        public static IList<AlertRequest> Pending => _pending;
        internal static void Add(AlertRequest r)
        {
            lock (_pending) _pending.Add(r);
            UiThread.BeginUserWait();
        }
        internal static bool Remove(AlertRequest r)
        {
            lock (_pending) if (!_pending.Remove(r)) return false;
            UiThread.EndUserWait();
            return true;
        }
    }
}

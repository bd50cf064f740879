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
        internal readonly List<Page> Modals = new List<Page>();

        public Application() { Current = this; }
        public static Application Current { get => _current; set => _current = value; }
        public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }
        public event EventHandler<Page> PageAppearing;
        public event EventHandler<Page> PageDisappearing;

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (_mainPage == value) return;
                OnPropertyChanging();
                Release(_mainPage);
                _mainPage = value;
                Adopt(value);
                OnPropertyChanged();
                UpdateVisible();
            }
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        public void SendStart() => OnStart();

        internal void PushModal(Page page)
        {
            Modals.Add(page);
            Adopt(page);
            UpdateVisible();
        }

        internal Page PopModal()
        {
            if (Modals.Count == 0) return null;
            var p = Modals[^1];
            Modals.RemoveAt(Modals.Count - 1);
            UpdateVisible();
            Release(p);
            return p;
        }

        internal static void Refresh() => Current?.UpdateVisible();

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
            Collect(Modals.Count > 0 ? Modals[^1] : _mainPage);
            var old = _visible;
            _visible = now;
            foreach (var p in old.AsEnumerable().Reverse().Where(p => !now.Contains(p))) { p.SendDisappearing(); PageDisappearing?.Invoke(this, p); }
            foreach (var p in now.Where(p => !old.Contains(p))) { p.SendAppearing(); PageAppearing?.Invoke(this, p); }
        }
    }

    public class Page : VisualElement
    {
        bool _appeared;
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page));
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool HasAppeared => _appeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        protected virtual void LayoutChildren(double x, double y, double width, double height) { LayoutChanged?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnSizeAllocated(double width, double height) { }

        public void SendAppearing()
        {
            if (_appeared) return;
            _appeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public void SendDisappearing()
        {
            if (!_appeared) return;
            _appeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var r = new AlertRequest(title, message, accept, cancel);
            Alerts.Add(r);
            return r.Task;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var r = new AlertRequest(title, null, null, cancel) { Destruction = destruction, Buttons = buttons ?? Array.Empty<string>() };
            Alerts.Add(r);
            return r.ChoiceTask;
        }
    }

    public class ToolbarItem : Element
    {
        public string Text { get; set; }
        public ImageSource IconImageSource { get; set; }
        public System.Windows.Input.ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public int Order { get; set; }
        public int Priority { get; set; }
        public event EventHandler Clicked;
        public void Activate() { if (Command?.CanExecute(CommandParameter) != false) Command?.Execute(CommandParameter); Clicked?.Invoke(this, EventArgs.Empty); }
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
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        public NavigationPage() { }
        public NavigationPage(Page root) { Stack.Add(root); Adopt(root); }

        public Page CurrentPage => Stack.Count > 0 ? Stack[^1] : null;
        public Page RootPage => Stack.Count > 0 ? Stack[0] : null;
        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (Stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            Stack.Add(page);
            Adopt(page);
            OnPropertyChanged(nameof(CurrentPage));
            Application.Refresh();
            Pushed?.Invoke(this, new NavigationEventArgs(page));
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
            Popped?.Invoke(this, new NavigationEventArgs(p));
            return Task.FromResult(p);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated)
        {
            if (Stack.Count <= 1) return Task.CompletedTask;
            var removed = Stack.Skip(1).ToList();
            Stack.RemoveRange(1, Stack.Count - 1);
            OnPropertyChanged(nameof(CurrentPage));
            Application.Refresh();
            foreach (var p in removed) Release(p);
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(RootPage));
            return Task.CompletedTask;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            int i = Stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            Stack.Insert(i, page);
            Adopt(page);
        }

        internal void RemovePage(Page page)
        {
            if (!Stack.Contains(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            bool top = page == CurrentPage;
            Stack.Remove(page);
            if (top) { OnPropertyChanged(nameof(CurrentPage)); Application.Refresh(); }
            Release(page);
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
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false,
            propertyChanged: (b, o, n) => ((FlyoutPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty IsGestureEnabledProperty = BindableProperty.Create(nameof(IsGestureEnabled), typeof(bool), typeof(FlyoutPage), true);
        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public bool IsGestureEnabled { get => (bool)GetValue(IsGestureEnabledProperty); set => SetValue(IsGestureEnabledProperty, value); }
        public FlyoutLayoutBehavior FlyoutLayoutBehavior { get; set; }
        public event EventHandler IsPresentedChanged;
        public virtual bool ShouldShowToolbarButton() => true;

        public Page Flyout { get => _flyout; set { if (_flyout == value) return; OnPropertyChanging(); Release(_flyout); _flyout = value; Adopt(value); OnPropertyChanged(); Application.Refresh(); } }
        public Page Detail { get => _detail; set { if (_detail == value) return; OnPropertyChanging(); Release(_detail); _detail = value; Adopt(value); OnPropertyChanged(); Application.Refresh(); } }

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
        public MasterBehavior MasterBehavior { get; set; }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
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
        static Application App => Application.Current ?? throw new InvalidOperationException("No Application");

        public IReadOnlyList<Page> NavigationStack => Find()?.Stack.ToList() ?? new List<Page>();
        public IReadOnlyList<Page> ModalStack => Application.Current?.Modals.ToList() ?? new List<Page>();
        public void InsertPageBefore(Page page, Page before) => Need().InsertPageBefore(page, before);
        public void RemovePage(Page page) => Need().RemovePage(page);
        public Task<Page> PopAsync() => Need().PopAsync(true);
        public Task<Page> PopAsync(bool animated) => Need().PopAsync(animated);
        public Task PopToRootAsync() => Need().PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => Need().PopToRootAsync(animated);
        public Task PushAsync(Page page) => Need().PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => Need().PushAsync(page, animated);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Page page, bool animated) { App.PushModal(page); return Task.CompletedTask; }
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated) => Task.FromResult(App.PopModal());
    }

    public sealed class AlertRequest
    {
        readonly TaskCompletionSource<string> _tcs = new TaskCompletionSource<string>();
        readonly TaskCompletionSource<bool> _tcsBool = new TaskCompletionSource<bool>();
        public AlertRequest(string title, string message, string accept, string cancel) { Title = title; Message = message; Accept = accept; Cancel = cancel; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Destruction { get; set; }
        public IReadOnlyList<string> Buttons { get; set; } = Array.Empty<string>();
        public Task<bool> Task => _tcsBool.Task;
        public Task<string> ChoiceTask => _tcs.Task;
        public bool IsAnswered => _tcs.Task.IsCompleted;
        public void Answer(bool accepted) => Answer(accepted ? Accept : Cancel);
        public void Answer(string choice)
        {
            if (!Alerts.Remove(this)) return;
            _tcsBool.TrySetResult(choice != null && choice == Accept);
            _tcs.TrySetResult(choice);
        }
    }

    public static class Alerts
    {
        static readonly List<AlertRequest> _pending = new List<AlertRequest>();
        public static IList<AlertRequest> Pending => _pending;
        public static event EventHandler Changed;
        internal static void Add(AlertRequest r)
        {
            lock (_pending) _pending.Add(r);
            UiThread.BeginUserWait();
            Changed?.Invoke(null, EventArgs.Empty);
        }
        internal static bool Remove(AlertRequest r)
        {
            lock (_pending) if (!_pending.Remove(r)) return false;
            UiThread.EndUserWait();
            Changed?.Invoke(null, EventArgs.Empty);
            return true;
        }
    }
}

// Stand-in for Rg.Plugins.Popup: PopupNavigation, the stack of popups shown above Application.Current.MainPage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        event EventHandler<PopupPage> Pushed;
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PilaPopups();

        sealed class PilaPopups : IPopupNavigation
        {
            readonly List<PopupPage> pila = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => pila.ToList();
            public event EventHandler<PopupPage> Pushed;

            // The real push animates, so its task is not yet complete when PushAsync returns (the app reads IsCompleted).
            public Task PushAsync(PopupPage page, bool animate = true) => Luego(EnUi(() =>
            {
                if (page == null) throw new ArgumentNullException(nameof(page));
                if (pila.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                page.Parent = Application.Current?.MainPage;
                pila.Add(page);
                page.SendAppearing();
                Pushed?.Invoke(this, page);
            }));

            static async Task Luego(Task hecho)
            {
                await hecho;
                await Task.Yield();
            }

            /// <summary>
            /// The animate argument is ignored here, so the pop completes at once; the real plug-in
            /// plays the page's disappearing animation first when it is true.
            /// </summary>
            public Task PopAsync(bool animate = true) => EnUi(() =>
            {
                if (pila.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
                Quitar(pila[pila.Count - 1]);
            });

            public Task RemovePageAsync(PopupPage page, bool animate = true) => EnUi(() =>
            {
                if (page == null) throw new ArgumentNullException(nameof(page));
                if (!pila.Contains(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                Quitar(page);
            });

            void Quitar(PopupPage page)
            {
                pila.Remove(page);
                page.SendDisappearing();
                page.Parent = null;
            }

            // The stack belongs to the UI thread; a call from another thread is queued there (fire and forget,
            // so a caller that blocks the UI thread waiting for it does not deadlock).
            static Task EnUi(Action accion)
            {
                if (UiThread.IsUiThread)
                {
                    try { accion(); return Task.CompletedTask; }
                    catch (Exception e) { return Task.FromException(e); }
                }
                UiThread.Post(accion);
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PopPopupAsync(this INavigation sender, bool animate = true) =>
            Services.PopupNavigation.Instance.PopAsync(animate);
    }
}

// Stand-in for Xamarin.Forms.Platform.Android's activity and platform (served only for a real Android): it runs the
// Forms application on the activity, shows its current pages and gives their views the registered renderers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Derives from Activity, not AppCompatActivity as in Forms, and sets no content view: the
    /// renderers' views go onto the window's decor view.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        bool started;
        bool paused;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            // The application's modal pages live on the activity; a new main page closes them.
            var navigation = new ModalNavigation();
            ((NavigationProxy)((IVisualElementController)application.MainPage).NavigationProxy.Inner).Inner = navigation;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    navigation.Modals.Clear();
            };
            var shown = new List<Page>();
            // Forms on a device renders pages and sends Appearing as they change; here each idle
            // pass of the main looper compares the visible pages with the last pass and renders
            // any new views.
            Looper.MainLooper.AddIdleHandler(() =>
            {
                Platform.ShowPages(this, application, shown);
                return true;
            });
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
            {
                paused = false;
                application.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application.SendSleep();
        }

        /// <summary>
        /// Back goes to the page on top: a modal page that does not handle it is closed; when the main page
        /// does not handle it the activity finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            var modals = application.MainPage.Navigation.ModalStack;
            Page top = modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
            if (top.SendBackButtonPressed())
                return;
            if (top != application.MainPage)
                application.MainPage.Navigation.PopModalAsync();
            else
                base.OnBackPressed();
        }
    }

    class ModalNavigation : INavigation
    {
        public List<Page> Modals { get; } = new List<Page>();

        public IReadOnlyList<Page> ModalStack => Modals;

        public IReadOnlyList<Page> NavigationStack => new Page[0];

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            // The page is only recorded, whatever animated says; it gets renderers and Appearing
            // at the next idle pass, where Forms would animate it in.
            Modals.Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            Page page = Modals[Modals.Count - 1];
            Modals.RemoveAt(Modals.Count - 1);
            return Task.FromResult(page);
        }

        public void InsertPageBefore(Page page, Page before) => throw NotGlobal();

        public Task<Page> PopAsync() => throw NotGlobal();

        public Task<Page> PopAsync(bool animated) => throw NotGlobal();

        public Task PopToRootAsync() => throw NotGlobal();

        public Task PopToRootAsync(bool animated) => throw NotGlobal();

        public Task PushAsync(Page page) => throw NotGlobal();

        public Task PushAsync(Page page, bool animated) => throw NotGlobal();

        public void RemovePage(Page page) => throw NotGlobal();

        static Exception NotGlobal() => new InvalidOperationException("Page navigation is not supported globally on Android: use a NavigationPage.");
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly ConditionalWeakTable<Cell, CellRenderer> cellRenderers = new ConditionalWeakTable<Cell, CellRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            renderers.AddOrUpdate(element, renderer);
        }

        /// <summary>
        /// Puts the element on the screen: it may show dialogs, and it and the views under it get their
        /// registered renderers. Returns the element's renderer (null when none is registered for it).
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            element.IsPlatformEnabled = true;
            Attach(element, context);
            // Forms on a device falls back to a default renderer where none is registered; here
            // the result stays null.
            return GetRenderer(element);
        }

        // The pages on screen: from the main page, or the modal page on top of it, down to the current page.
        static List<Page> VisiblePages(Application application)
        {
            var pages = new List<Page>();
            Page page = application.MainPage;
            while (page != null)
            {
                pages.Add(page);
                var modals = page.Navigation.ModalStack;
                if (modals.Count > 0 && !pages.Contains(modals[modals.Count - 1]))
                    page = modals[modals.Count - 1];
                else if (page is IPageContainer<Page> container && !pages.Contains(container.CurrentPage))
                    page = container.CurrentPage;
                else
                    page = null;
            }
            return pages;
        }

        internal static void ShowPages(Activity activity, Application application, List<Page> shown)
        {
            var pages = VisiblePages(application);
            for (int i = shown.Count - 1; i >= 0; i--)
                if (!pages.Contains(shown[i]))
                    shown[i].SendDisappearing();
            shown.Clear();
            shown.AddRange(pages);
            foreach (var page in pages)
                CreateRendererWithContext(page, activity);
            foreach (var page in pages)
                page.SendAppearing();
        }

        static void Attach(Element element, Context context)
        {
            if (element is VisualElement visual && GetRenderer(visual) == null)
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(visual, context);
                if (renderer != null)
                {
                    SetRenderer(visual, renderer);
                    ((Activity)context).Window.DecorView.AddView(renderer.View);
                    renderer.SetElement(visual);
                }
            }
            if (element is Cell cell && !cellRenderers.TryGetValue(cell, out _))
            {
                var renderer = Registrar.Registered.GetHandlerForObject<CellRenderer>(cell);
                if (renderer != null)
                {
                    cellRenderers.Add(cell, renderer);
                    renderer.GetCell(cell, null, null, context);
                }
            }
            foreach (var child in Children(element))
                if (!(child is Page))
                    Attach(child, context);
        }

        static IEnumerable<Element> Children(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
                yield return child;
            if (element is ListView list)
                foreach (var cell in list.TemplatedItems)
                    yield return cell;
            if (element is TableView table)
                foreach (var section in table.Root)
                    foreach (var cell in section)
                        yield return cell;
        }
    }
}

// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): pages, navigation (NavigationPage, MasterDetailPage, modal stack) and alerts. Not the real package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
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

    internal sealed class NavigationProxy : INavigation
    {
        readonly Element _owner;

        public NavigationProxy(Element owner)
        {
            _owner = owner;
        }

        NavigationPage FindNavigationPage()
        {
            for (var e = _owner; e != null; e = e.Parent)
            {
                if (e is NavigationPage navigationPage)
                    return navigationPage;
            }
            return null;
        }

        NavigationPage RequireNavigationPage()
        {
            return FindNavigationPage() ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }

        static Application App => Application.Current ?? throw new InvalidOperationException("There is no Application.Current for modal navigation.");

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalPages ?? (IReadOnlyList<Page>)new Page[0];
        public IReadOnlyList<Page> NavigationStack => FindNavigationPage()?.Stack ?? (IReadOnlyList<Page>)new Page[0];

        public void InsertPageBefore(Page page, Page before) => RequireNavigationPage().InsertPageBefore(page, before);
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => RequireNavigationPage().PopAsync(animated);
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated) => App.PopModal();
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => RequireNavigationPage().PopToRootAsync(animated);
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => RequireNavigationPage().PushAsync(page, animated);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Page page, bool animated) => App.PushModal(page);
        public void RemovePage(Page page) => RequireNavigationPage().RemovePage(page);
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);

        readonly ElementCollection<ToolbarItem> _toolbarItems;
        bool _hasAppeared;

        public Page()
        {
            _toolbarItems = new ElementCollection<ToolbarItem>(AddLogicalChild, RemoveLogicalChild);
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

        public IList<ToolbarItem> ToolbarItems => _toolbarItems;

        public bool HasAppeared => _hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed()
        {
            var app = Parent as Application;
            if (app == null || this == app.MainPage)
                return false;
            if (app.ModalPages.Count > 0 && app.ModalPages[app.ModalPages.Count - 1] == this)
            {
                app.PopModal();
                return true;
            }
            return false;
        }

        public bool SendBackButtonPressed()
        {
            var app = Parent as Application;
            if (app != null && app.MainPage == this && app.ModalPages.Count > 0)
                return app.ModalPages[app.ModalPages.Count - 1].OnBackButtonPressed();
            return OnBackButtonPressed();
        }

        public void SendAppearing()
        {
            if (_hasAppeared)
                return;
            _hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var child in VisibleChildPages())
                child.SendAppearing();
            var size = Screen.Size;
            if (_hasAppeared && (Width != size.Width || Height != size.Height))
                Layout(new Rectangle(0, 0, size.Width, size.Height));
        }

        public void SendDisappearing()
        {
            if (!_hasAppeared)
                return;
            _hasAppeared = false;
            foreach (var child in VisibleChildPages())
                child.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        internal virtual IEnumerable<Page> VisibleChildPages()
        {
            return Enumerable.Empty<Page>();
        }

        public void ForceLayout()
        {
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return DisplayAlert(title, message, null, cancel);
        }

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (string.IsNullOrEmpty(cancel))
                throw new ArgumentNullException(nameof(cancel));
            var answer = await Dialogs.Show(new AlertRequest { Title = title, Message = message, Accept = accept, Cancel = cancel, Buttons = new string[0] });
            return accept != null && answer == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return Dialogs.Show(new AlertRequest { Title = title, Cancel = cancel, Destruction = destruction, Buttons = buttons ?? new string[0], IsActionSheet = true });
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) =>
            {
                var self = (ContentPage)b;
                self.RemoveLogicalChild(o as Element);
                self.AddLogicalChild(n as Element);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            if (root == null)
                throw new ArgumentNullException(nameof(root));
            _stack.Add(root);
            AddLogicalChild(root);
        }

        internal IReadOnlyList<Page> Stack => _stack.ToArray();

        public Page CurrentPage => _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
        public Page RootPage => _stack.Count > 0 ? _stack[0] : null;

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        internal override IEnumerable<Page> VisibleChildPages()
        {
            var current = CurrentPage;
            return current == null ? Enumerable.Empty<Page>() : new[] { current };
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("Page must not already have a parent.");
            var previous = CurrentPage;
            bool visible = HasAppeared;
            if (visible)
                previous?.SendDisappearing();
            _stack.Add(page);
            AddLogicalChild(page);
            if (visible)
                page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            bool visible = HasAppeared;
            if (visible)
                page.SendDisappearing();
            _stack.RemoveAt(_stack.Count - 1);
            RemoveLogicalChild(page);
            if (visible)
                CurrentPage.SendAppearing();
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.CompletedTask;
            bool visible = HasAppeared;
            if (visible)
                CurrentPage.SendDisappearing();
            while (_stack.Count > 1)
            {
                var page = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
                RemoveLogicalChild(page);
            }
            if (visible)
                CurrentPage.SendAppearing();
            return Task.CompletedTask;
        }

        public void InsertPageBefore(Page page, Page before)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            int index = _stack.IndexOf(before);
            if (index < 0)
                throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            if (_stack.Contains(page))
                throw new ArgumentException("Cannot insert page which is already in the navigation stack");
            _stack.Insert(index, page);
            AddLogicalChild(page);
        }

        public void RemovePage(Page page)
        {
            if (page == CurrentPage && page == RootPage)
                throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (page == CurrentPage)
            {
                PopAsync();
                return;
            }
            if (!_stack.Remove(page))
                throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            RemoveLogicalChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            var current = CurrentPage;
            if (current != null && current.SendBackButtonPressed())
                return true;
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false,
            propertyChanged: (b, o, n) => ((MasterDetailPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create(nameof(MasterBehavior), typeof(MasterBehavior), typeof(MasterDetailPage), MasterBehavior.Default);

        Page _master;
        Page _detail;

        public Page Master
        {
            get { return _master; }
            set
            {
                if (value != null && value.Title == null)
                    throw new InvalidOperationException("Title property must be set on Master page");
                SwapChild(ref _master, value);
            }
        }

        public Page Detail { get => _detail; set => SwapChild(ref _detail, value); }
        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public MasterBehavior MasterBehavior { get => (MasterBehavior)GetValue(MasterBehaviorProperty); set => SetValue(MasterBehaviorProperty, value); }

        public event EventHandler IsPresentedChanged;

        void SwapChild(ref Page field, Page value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (field == value)
                return;
            if (value == null)
                throw new ArgumentNullException("value", name + " cannot be null");
            OnPropertyChanging(name);
            var old = field;
            bool visible = HasAppeared;
            if (visible)
                old?.SendDisappearing();
            RemoveLogicalChild(old);
            field = value;
            AddLogicalChild(value);
            if (visible)
                value.SendAppearing();
            OnPropertyChanged(name);
        }

        internal override IEnumerable<Page> VisibleChildPages()
        {
            if (_master != null)
                yield return _master;
            if (_detail != null)
                yield return _detail;
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented && _master != null && _master.SendBackButtonPressed())
                return true;
            if (_detail != null && _detail.SendBackButtonPressed())
                return true;
            return base.OnBackButtonPressed();
        }
    }
}

// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): templates, cells, menu items, ListView and CarouselView (one realised cell per item). Not the real package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class ElementTemplate
    {
        internal ElementTemplate()
        {
        }

        internal ElementTemplate(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            LoadTemplate = () => Activator.CreateInstance(type);
        }

        internal ElementTemplate(Func<object> loadTemplate)
        {
            LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        }

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent()
        {
            if (LoadTemplate == null)
                throw new InvalidOperationException("LoadTemplate should not be null");
            if (this is DataTemplateSelector)
                throw new InvalidOperationException("Cannot call CreateContent directly on a DataTemplateSelector");
            return LoadTemplate();
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Type type) : base(type)
        {
        }

        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate)
        {
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector)
                throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
        public FileImageSource Icon { get => (FileImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        public event EventHandler Clicked;

        public void Activate()
        {
            var command = Command;
            if (command != null && IsEnabled && command.CanExecute(CommandParameter))
                command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public static readonly BindableProperty OrderProperty = BindableProperty.Create(nameof(Order), typeof(ToolbarItemOrder), typeof(ToolbarItem), ToolbarItemOrder.Default);
        public static readonly BindableProperty PriorityProperty = BindableProperty.Create(nameof(Priority), typeof(int), typeof(ToolbarItem), 0);

        public ToolbarItem()
        {
        }

        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            if (activated == null)
                throw new ArgumentNullException(nameof(activated));
            Text = name;
            Icon = icon;
            Clicked += (s, e) => activated();
            Order = order;
            Priority = priority;
        }

        public ToolbarItemOrder Order { get => (ToolbarItemOrder)GetValue(OrderProperty); set => SetValue(OrderProperty, value); }
        public int Priority { get => (int)GetValue(PriorityProperty); set => SetValue(PriorityProperty, value); }
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        readonly ElementCollection<MenuItem> _contextActions;

        protected Cell()
        {
            _contextActions = new ElementCollection<MenuItem>(AddLogicalChild, RemoveLogicalChild);
        }

        public IList<MenuItem> ContextActions => _contextActions;

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        public event EventHandler Tapped;

        protected internal virtual void OnTapped()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;

        public View View
        {
            get { return _view; }
            set
            {
                if (_view == value)
                    return;
                OnPropertyChanging();
                RemoveLogicalChild(_view);
                _view = value;
                AddLogicalChild(value);
                OnPropertyChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    internal sealed class TemplatedItems<TVisual> where TVisual : BindableObject
    {
        readonly Element _owner;
        readonly Func<object, TVisual> _create;
        readonly List<TVisual> _items = new List<TVisual>();
        readonly List<object> _sourceItems = new List<object>();
        INotifyCollectionChanged _observed;

        public TemplatedItems(Element owner, Func<object, TVisual> create)
        {
            _owner = owner;
            _create = create;
        }

        public IReadOnlyList<TVisual> Items => _items;

        public int IndexOf(object item) => _sourceItems.IndexOf(item);

        public void Reset(IEnumerable source)
        {
            if (_observed != null)
                _observed.CollectionChanged -= OnCollectionChanged;
            _observed = source as INotifyCollectionChanged;
            if (_observed != null)
                _observed.CollectionChanged += OnCollectionChanged;
            Rebuild(source);
        }

        public void Refresh(IEnumerable source)
        {
            Rebuild(source);
        }

        void Rebuild(IEnumerable source)
        {
            for (int i = _items.Count - 1; i >= 0; i--)
                RemoveAt(i);
            if (source == null)
                return;
            var snapshot = new List<object>();
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    snapshot.Clear();
                    foreach (var item in source)
                        snapshot.Add(item);
                    break;
                }
                catch (InvalidOperationException) when (attempt < 5)
                {
                }
            }
            foreach (var item in snapshot)
                Insert(_items.Count, item);
        }

        void Insert(int index, object item)
        {
            var visual = _create(item);
            visual.BindingContext = item;
            _items.Insert(index, visual);
            _sourceItems.Insert(index, item);
            if (visual is Element element)
                _owner.AddLogicalChild(element);
        }

        void RemoveAt(int index)
        {
            var visual = _items[index];
            _items.RemoveAt(index);
            _sourceItems.RemoveAt(index);
            if (visual is Element element)
                _owner.RemoveLogicalChild(element);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!Internals.MainLoop.IsMainThread)
            {
                Internals.MainLoop.Post(() =>
                {
                    if (sender == _observed)
                        Rebuild((IEnumerable)sender);
                });
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewStartingIndex >= 0 && e.NewStartingIndex <= _items.Count)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                    Insert(e.NewStartingIndex + i, e.NewItems[i]);
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null && e.OldStartingIndex >= 0
                && e.OldStartingIndex + e.OldItems.Count <= _items.Count)
            {
                for (int i = e.OldItems.Count - 1; i >= 0; i--)
                    RemoveAt(e.OldStartingIndex + i);
                return;
            }
            Rebuild((IEnumerable)sender);
        }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b)._templated.Reset((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b)._templated.Refresh(((ItemsView<TVisual>)b).ItemsSource));

        readonly TemplatedItems<TVisual> _templated;

        internal ItemsView()
        {
            _templated = new TemplatedItems<TVisual>(this, CreateVisual);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public IReadOnlyList<TVisual> TemplatedItems => _templated.Items;

        internal int IndexOfItem(object item) => _templated.IndexOf(item);

        TVisual CreateVisual(object item)
        {
            var template = ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            if (template == null)
                return CreateDefault(item);
            var content = template.CreateContent();
            if (content is TVisual visual)
                return visual;
            if (content is View view && typeof(TVisual) == typeof(Cell))
                return (TVisual)(object)new ViewCell { View = view };
            throw new InvalidCastException($"The template content {content?.GetType()} is not a {typeof(TVisual).Name}");
        }

        protected virtual TVisual CreateDefault(object item)
        {
            throw new NotSupportedException();
        }
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, n == null ? -1 : ((ListView)b).IndexOfItem(n))));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler Refreshing;

        protected override Cell CreateDefault(object item)
        {
            return new TextCell { Text = item?.ToString() ?? "null" };
        }

        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        public void BeginRefresh()
        {
            IsRefreshing = true;
            var command = RefreshCommand;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public void EndRefresh()
        {
            IsRefreshing = false;
        }

        public void SendItemTapped(object item)
        {
            int index = IndexOfItem(item);
            var cell = index >= 0 ? TemplatedItems[index] : null;
            if (cell != null && !cell.IsEnabled)
                return;
            SetValueCore(SelectedItemProperty, item, false, true);
            cell?.OnTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }
    }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b)._templated.Reset((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b)._templated.Refresh(((ItemsView)b).ItemsSource));

        readonly TemplatedItems<View> _templated;

        internal ItemsView()
        {
            _templated = new TemplatedItems<View>(this, CreateVisual);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public IReadOnlyList<View> TemplatedItems => _templated.Items;

        View CreateVisual(object item)
        {
            var template = ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            if (template == null)
                return new Label { Text = item?.ToString() };
            return (View)template.CreateContent();
        }
    }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay);

        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
    }
}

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

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool IsDestructive
        {
            get { return (bool)GetValue(IsDestructiveProperty); }
            set { SetValue(IsDestructiveProperty, value); }
        }

        public FileImageSource Icon
        {
            get { return (FileImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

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

        public ToolbarItemOrder Order
        {
            get { return (ToolbarItemOrder)GetValue(OrderProperty); }
            set { SetValue(OrderProperty, value); }
        }

        public int Priority
        {
            get { return (int)GetValue(PriorityProperty); }
            set { SetValue(PriorityProperty, value); }
        }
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
        public bool HasContextActions => _contextActions.Count > 0;
        public double Height { get; set; } = -1;
        public double RenderHeight => Height;

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public void ForceUpdateSize()
        {
        }

        protected internal virtual void OnTapped()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnAppearing()
        {
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDisappearing()
        {
            Disappearing?.Invoke(this, EventArgs.Empty);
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
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Detail
        {
            get { return (string)GetValue(DetailProperty); }
            set { SetValue(DetailProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected internal override void OnTapped()
        {
            base.OnTapped();
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
                command.Execute(CommandParameter);
        }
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
        public IReadOnlyList<object> SourceItems => _sourceItems;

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

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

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
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool HasUnevenRows
        {
            get { return (bool)GetValue(HasUnevenRowsProperty); }
            set { SetValue(HasUnevenRowsProperty, value); }
        }

        public int RowHeight
        {
            get { return (int)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public SeparatorVisibility SeparatorVisibility
        {
            get { return (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); }
            set { SetValue(SeparatorVisibilityProperty, value); }
        }

        public Color SeparatorColor
        {
            get { return (Color)GetValue(SeparatorColorProperty); }
            set { SetValue(SeparatorColorProperty, value); }
        }

        public bool IsPullToRefreshEnabled
        {
            get { return (bool)GetValue(IsPullToRefreshEnabledProperty); }
            set { SetValue(IsPullToRefreshEnabledProperty, value); }
        }

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public ICommand RefreshCommand
        {
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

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
            propertyChanged: (b, o, n) => ((ItemsView)b).OnItemsSourceChanged((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b)._templated.Refresh(((ItemsView)b).ItemsSource));

        readonly TemplatedItems<View> _templated;

        internal ItemsView()
        {
            _templated = new TemplatedItems<View>(this, CreateVisual);
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public IReadOnlyList<View> TemplatedItems => _templated.Items;

        internal IReadOnlyList<object> SourceItems => _templated.SourceItems;

        internal virtual void OnItemsSourceChanged(IEnumerable source)
        {
            _templated.Reset(source);
        }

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
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnPositionChanged((int)o, (int)n));
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnCurrentItemChanged(n));
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselView), true);

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public object CurrentItem
        {
            get { return GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        public bool IsSwipeEnabled
        {
            get { return (bool)GetValue(IsSwipeEnabledProperty); }
            set { SetValue(IsSwipeEnabledProperty, value); }
        }

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        internal override void OnItemsSourceChanged(IEnumerable source)
        {
            base.OnItemsSourceChanged(source);
            var items = SourceItems;
            if (items.Count == 0)
                CurrentItem = null;
            else
                CurrentItem = items[Math.Max(0, Math.Min(Position, items.Count - 1))];
        }

        void OnPositionChanged(int oldPosition, int newPosition)
        {
            var items = SourceItems;
            if (newPosition >= 0 && newPosition < items.Count)
                CurrentItem = items[newPosition];
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(oldPosition, newPosition));
        }

        void OnCurrentItemChanged(object item)
        {
            int index = -1;
            var items = SourceItems;
            for (int i = 0; i < items.Count; i++)
            {
                if (Equals(items[i], item))
                {
                    index = i;
                    break;
                }
            }
            if (index >= 0)
                Position = index;
        }
    }
}

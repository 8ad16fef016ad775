// Stand-in for DLToolkit.Forms.Controls.FlowListView: a ListView that makes one view per item from
// FlowColumnTemplate (BindingContext = item) and raises FlowItemTapped when a test or the host taps one. Not the real package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public enum FlowColumnExpand
    {
        None,
        First,
        Last,
        Proportional,
        ProportionalFirst,
        ProportionalLast
    }

    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null, propertyChanged: OnFlowItemsSourceChanged);
        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null, propertyChanged: (b, o, n) => ((FlowListView)b).Rebuild());
        public static readonly BindableProperty FlowColumnCountProperty = BindableProperty.Create(nameof(FlowColumnCount), typeof(int?), typeof(FlowListView), null);
        public static readonly BindableProperty FlowColumnExpandProperty = BindableProperty.Create(nameof(FlowColumnExpand), typeof(FlowColumnExpand), typeof(FlowListView), FlowColumnExpand.None);
        public static readonly BindableProperty FlowItemTappedCommandProperty = BindableProperty.Create(nameof(FlowItemTappedCommand), typeof(ICommand), typeof(FlowListView), null);
        public static readonly BindableProperty FlowLastTappedItemProperty = BindableProperty.Create(nameof(FlowLastTappedItem), typeof(object), typeof(FlowListView), null);

        private List<View> _FlowViews = new List<View>();

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        public static void Init()
        {
        }

        public IList FlowItemsSource
        {
            get { return (IList)GetValue(FlowItemsSourceProperty); }
            set { SetValue(FlowItemsSourceProperty, value); }
        }

        public DataTemplate FlowColumnTemplate
        {
            get { return (DataTemplate)GetValue(FlowColumnTemplateProperty); }
            set { SetValue(FlowColumnTemplateProperty, value); }
        }

        public int? FlowColumnCount
        {
            get { return (int?)GetValue(FlowColumnCountProperty); }
            set { SetValue(FlowColumnCountProperty, value); }
        }

        public FlowColumnExpand FlowColumnExpand
        {
            get { return (FlowColumnExpand)GetValue(FlowColumnExpandProperty); }
            set { SetValue(FlowColumnExpandProperty, value); }
        }

        public ICommand FlowItemTappedCommand
        {
            get { return (ICommand)GetValue(FlowItemTappedCommandProperty); }
            set { SetValue(FlowItemTappedCommandProperty, value); }
        }

        public object FlowLastTappedItem
        {
            get { return GetValue(FlowLastTappedItemProperty); }
            set { SetValue(FlowLastTappedItemProperty, value); }
        }

        public IReadOnlyList<View> FlowViews => _FlowViews;

        public void SendFlowItemTapped(object item)
        {
            FlowLastTappedItem = item;
            FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
            var command = FlowItemTappedCommand;
            if (command != null && command.CanExecute(item))
            {
                command.Execute(item);
            }
        }

        private static void OnFlowItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (FlowListView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= list.FlowItemsSource_CollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += list.FlowItemsSource_CollectionChanged;
            }
            list.Rebuild();
        }

        private void FlowItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void Rebuild()
        {
            var old = _FlowViews.ToList();
            var views = new List<View>();
            var template = FlowColumnTemplate;
            if (template != null && FlowItemsSource != null)
            {
                foreach (var item in FlowItemsSource.Cast<object>().ToList())
                {
                    var view = old.FirstOrDefault(v => ReferenceEquals(v.BindingContext, item));
                    if (view != null)
                    {
                        old.Remove(view);
                    }
                    else
                    {
                        var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : template;
                        var content = chosen.CreateContent();
                        view = content as View ?? (content as ViewCell)?.View;
                        if (view == null)
                        {
                            continue;
                        }
                        view.BindingContext = item;
                        view.Parent = this;
                    }
                    views.Add(view);
                }
            }
            foreach (var gone in old)
            {
                gone.Parent = null;
            }
            _FlowViews = views;
        }
    }
}

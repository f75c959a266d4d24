// Stand-in for DLToolkit.Forms.Controls (FlowListView, FlowViewCell). A plain ListView with one
// item per row: FlowItemsSource becomes ItemsSource, FlowColumnTemplate's content is shown in a
// ViewCell per row, and a tapped row raises FlowItemTapped with its item.
using System.Collections;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        IList _flowItemsSource;
        DataTemplate _flowColumnTemplate;

        public FlowListView()
        {
            ItemTapped += (sender, e) => FlowItemTapped?.Invoke(this, e);
        }

        public static void Init()
        {
        }

        public event System.EventHandler<ItemTappedEventArgs> FlowItemTapped;

        public int FlowColumnCount { get; set; } = 1;
        public bool FlowIsLoadingInfinite { get; set; }
        public int FlowTappedBackgroundDelay { get; set; }
        public Color FlowTappedBackgroundColor { get; set; }

        public IList FlowItemsSource
        {
            get
            {
                return _flowItemsSource;
            }
            set
            {
                _flowItemsSource = value;
                ItemsSource = value;
            }
        }

        public DataTemplate FlowColumnTemplate
        {
            get
            {
                return _flowColumnTemplate;
            }
            set
            {
                _flowColumnTemplate = value;
                ItemTemplate = value == null ? null : new DataTemplate(() => new ViewCell { View = (View)value.CreateContent() });
            }
        }
    }

    public class FlowViewCell : ContentView
    {
    }
}

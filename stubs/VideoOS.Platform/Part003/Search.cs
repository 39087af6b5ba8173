// Stands in for the host SDK's search framework (VideoOS.Platform.Search and its FilterValues,
// FilterConfigurations, FilterCategories and Results namespaces): the smart client lists each search
// agent's filters, lets the user set filter values, and runs a search through a SearchDefinition over
// the chosen cameras and time span, receiving the results the definition fires. RunSearch and
// SearchResultsReady are that host side here. The WPF controls (edit controls, result controls) derive
// from WPF's own UserControl; they compile here and are not run.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform.Search.FilterConfigurations;
using VideoOS.Platform.Search.FilterValues;
using VideoOS.Platform.Search.Results;

namespace VideoOS.Platform
{
    public abstract partial class PluginDefinition
    {
        public virtual List<Search.SearchAgentPlugin> SearchAgentPlugins => new List<Search.SearchAgentPlugin>();
        public virtual List<Search.SearchUserControlsPlugin> SearchUserControlsPlugins => new List<Search.SearchUserControlsPlugin>();
    }
}

namespace VideoOS.Platform.Search
{
    public enum SearchSortOrder
    {
        LatestFirst,
    }

    /// <summary>What the user searches in; the cameras themselves come with each Search call.</summary>
    public class SearchScope
    {
    }

    public abstract class SearchAgentPlugin
    {
        public abstract Guid Id { get; protected set; }
        public abstract string Name { get; protected set; }
        public abstract SearchFilterCategory SearchFilterCategory { get; protected set; }
        public abstract SearchDefinition CreateSearchDefinition(SearchScope searchScope);
        public abstract void Init();
        public virtual void Close() { }
    }

    public abstract class SearchFilterCategory
    {
        protected SearchFilterCategory(string name, UI.Controls.VideoOSIconSourceBase icon, IEnumerable<SearchFilter> filters)
        {
            Name = name;
            Icon = icon;
            Filters = filters.ToList();
        }

        public string Name { get; }
        public UI.Controls.VideoOSIconSourceBase Icon { get; }
        public IReadOnlyList<SearchFilter> Filters { get; }
    }

    /// <summary>A filter the user sets in the search panel; the host makes its values with CreateValue.</summary>
    public abstract class SearchFilter
    {
        public string Name { get; protected set; }
        public abstract FilterConfigurationBase GetFilterConfiguration();
        public abstract FilterValueBase CreateValue();
        public virtual string GetDisplayValue(FilterValueBase value) => string.Empty;
    }

    /// <summary>The filter values the user set, per filter.</summary>
    public class SearchCriteria
    {
        private readonly Dictionary<SearchFilter, List<FilterValueBase>> _values = new Dictionary<SearchFilter, List<FilterValueBase>>();

        public IEnumerable<FilterValueBase> GetFilterValues(SearchFilter filter)
        {
            lock (_values)
                return _values.TryGetValue(filter, out var list) ? list.ToList() : new List<FilterValueBase>();
        }

        /// <summary>Host side: the user set a value of this filter.</summary>
        public void AddFilterValue(SearchFilter filter, FilterValueBase value)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(filter, out var list))
                    _values[filter] = list = new List<FilterValueBase>();
                list.Add(value);
            }
        }
    }

    public class SearchResultsReadyEventArgs : EventArgs
    {
        public SearchResultsReadyEventArgs(Guid sessionId, IList<SearchResultData> results)
        {
            SessionId = sessionId;
            Results = results;
        }

        public Guid SessionId { get; }
        public IList<SearchResultData> Results { get; }
    }

    public abstract class SearchDefinition
    {
        protected SearchDefinition(SearchScope searchScope)
        {
            SearchScope = searchScope;
        }

        public SearchScope SearchScope { get; }
        public SearchCriteria SearchCriteria { get; } = new SearchCriteria();

        /// <summary>Host side: results as the definition fires them.</summary>
        public event EventHandler<SearchResultsReadyEventArgs> SearchResultsReady;

        public abstract void Init();
        public abstract void Close();
        protected abstract void Search(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, CancellationToken cancellationToken);

        /// <summary>Host side: runs one search session; returns when the definition's Search returns.</summary>
        public void RunSearch(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, CancellationToken cancellationToken)
        {
            Search(sessionId, from, to, items, cancellationToken);
        }

        protected void FireSearchResultsReadyEvent(Guid sessionId, IEnumerable<SearchResultData> searchResults)
        {
            SearchResultsReady?.Invoke(this, new SearchResultsReadyEventArgs(sessionId, searchResults.ToList()));
        }
    }

    public class SearchResultData
    {
        public SearchResultData(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
        public string Title { get; set; }
        public Item Item { get; set; }
        public IEnumerable<Item> RelatedItems { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime TriggerTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>Which result control (SearchUserControlsPlugin.CreateSearchResultUserControl) shows the result.</summary>
        public Guid SearchResultUserControlType { get; protected set; }

        protected virtual Task<ICollection<ResultProperty>> GetPropertiesAsync(CancellationToken token)
            => Task.FromResult<ICollection<ResultProperty>>(new List<ResultProperty>());

        protected virtual Task<ICollection<SearchResultDataMetadataObjects>> GetMetadataObjectsAsync(CancellationToken cancellationToken)
            => Task.FromResult<ICollection<SearchResultDataMetadataObjects>>(new List<SearchResultDataMetadataObjects>());

        protected virtual Task<ICollection<BoundingShape>> GetBoundingShapesAsync(DateTime time, CancellationToken cancellationToken)
            => Task.FromResult<ICollection<BoundingShape>>(new List<BoundingShape>());
    }

    /// <summary>Gives the host the WPF controls for result types and filter configurations.</summary>
    public abstract class SearchUserControlsPlugin
    {
        public abstract Guid Id { get; protected set; }
        public abstract string Name { get; protected set; }
        public abstract IEnumerable<Type> SearchFilterConfigurationTypes { get; protected set; }
        public abstract IEnumerable<Guid> SearchResultUserControlTypes { get; protected set; }
        public virtual SearchFilterEditControl CreateSearchFilterEditControl(FilterConfigurationBase filterConfiguration) => null;
        public virtual SearchResultUserControl CreateSearchResultUserControl(Guid searchResultUserControlType) => null;
    }

    /// <summary>WPF editor of one filter value; the host sets FilterConfiguration and FilterValue, then calls Init.</summary>
    public class SearchFilterEditControl : System.Windows.Controls.UserControl
    {
        public FilterConfigurationBase FilterConfiguration { get; set; }
        public FilterValueBase FilterValue { get; set; }
        public virtual void Init() { }
        public virtual void Close() { }
    }

    /// <summary>WPF tile of one search result.</summary>
    public class SearchResultUserControl : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        private bool _isLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Init(SearchResultData searchResultData) { }
        public virtual void Close() { }
    }
}

namespace VideoOS.Platform.Search.FilterCategories
{
    public class OtherSearchFilterCategory : SearchFilterCategory
    {
        public OtherSearchFilterCategory(string name, UI.Controls.VideoOSIconSourceBase icon, IEnumerable<SearchFilter> filters)
            : base(name, icon, filters)
        {
        }
    }
}

namespace VideoOS.Platform.Search.FilterConfigurations
{
    /// <summary>Tells the host which editor a filter takes.</summary>
    public abstract class FilterConfigurationBase
    {
    }

    /// <summary>Check list of the given items (id, display text).</summary>
    public class SelectionFilterConfiguration : FilterConfigurationBase
    {
        public IDictionary<Guid, string> Items { get; set; } = new Dictionary<Guid, string>();
    }

    /// <summary>Region mask drawn on each selected camera's image.</summary>
    public class RegionSelectionFilterConfiguration : FilterConfigurationBase
    {
    }

    /// <summary>Free text.</summary>
    public class StringFilterConfiguration : FilterConfigurationBase
    {
    }
}

namespace VideoOS.Platform.Search.FilterValues
{
    public abstract class FilterValueBase
    {
        public event EventHandler Changed;

        protected void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class SelectionFilterValue : FilterValueBase
    {
        private List<Guid> _selectedIds = new List<Guid>();

        public IReadOnlyCollection<Guid> SelectedIds => _selectedIds.AsReadOnly();

        public void SetSelectedIds(IEnumerable<Guid> ids)
        {
            _selectedIds = ids.ToList();
            OnChanged();
        }
    }

    public class StringFilterValue : FilterValueBase
    {
        private string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            set { _text = value; OnChanged(); }
        }
    }

    /// <summary>A region drawn on one camera: Size is the mask grid, Mask its cells row by row ('1' = selected).</summary>
    public class RegionSelection
    {
        public RegionSelection(Item item, System.Drawing.Size size, string mask)
        {
            Item = item;
            Size = size;
            Mask = mask;
        }

        public Item Item { get; }
        public System.Drawing.Size Size { get; }
        public string Mask { get; }
    }

    public class RegionSelectionFilterValue : FilterValueBase
    {
        private readonly List<RegionSelection> _selections = new List<RegionSelection>();

        public IEnumerable<RegionSelection> Selections => _selections.ToList();

        /// <summary>Host side: the user drew a region.</summary>
        public void AddSelection(RegionSelection selection)
        {
            _selections.Add(selection);
            OnChanged();
        }
    }
}

namespace VideoOS.Platform.Search.Results
{
    public class ResultProperty
    {
        public ResultProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public class SearchResultDataMetadataObjects
    {
    }

    /// <summary>Overlay drawn on the result's video, in fractions of the frame.</summary>
    public abstract class BoundingShape
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public System.Windows.Media.Color LineColor { get; set; }
    }

    public class RectangleBoundingShape : BoundingShape
    {
    }

    public class EllipseBoundingShape : BoundingShape
    {
        public System.Windows.Media.Color FillColor { get; set; }
    }
}

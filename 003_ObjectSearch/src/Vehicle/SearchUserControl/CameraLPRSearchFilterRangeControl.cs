/*
 * Edits a speed filter for search. The configuration supplies the condition choices, and the
 * filter value holds the chosen condition and the typed speed. The edit control shows both and
 * writes user changes back into the value. Init fills the boxes from the value before subscribing
 * to their change events, and Close unsubscribes, so Init must run before any edit reaches the
 * value.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterConfigurations;
using VideoOS.Platform.Search.FilterValues;

namespace CameraLPR.SearchUserControl
{
    /// <summary>
    /// Configuration of the speed range editor: the conditions ObjectData.ContainSpeed understands.
    /// </summary>
    public class CameraLPRFilterConfigurationRangeControl : FilterConfigurationBase
    {
        public List<string> Conditions { get; } = new List<string> { ">=", "<=" };
    }

    /// <summary>
    /// Value of the speed filter: a condition and a speed in kph.
    /// </summary>
    public class CameraLPRFilterValueRange : FilterValueBase
    {
        /// <summary>
        /// Starts at "&gt;=", the first entry of Conditions, so a new value shows a selected
        /// condition.
        /// </summary>
        private string _condition = ">=";
        /// <summary>
        /// Null until the user types; Speed keeps the raw text, e.g. "80", with no numeric check in
        /// this code.
        /// </summary>
        private string _speed;

        public string Condition
        {
            get { return _condition; }
            set { _condition = value; OnChanged(); }
        }

        public string Speed
        {
            get { return _speed; }
            set { _speed = value; OnChanged(); }
        }
    }

    /// <summary>
    /// Speed range editor: a condition box and a speed box writing to the filter value.
    /// </summary>
    public class CameraLPRSearchFilterRangeControl : SearchFilterEditControl
    {
        private readonly ComboBox _condition;
        private readonly TextBox _speed;

        /// <summary>
        /// Builds the layout only; the boxes stay empty until Init copies the filter value into
        /// them.
        /// </summary>
        public CameraLPRSearchFilterRangeControl(CameraLPRFilterConfigurationRangeControl config)
        {
            _condition = new ComboBox { ItemsSource = config.Conditions, MinWidth = 50 };
            _speed = new TextBox { MinWidth = 60, Margin = new System.Windows.Thickness(4, 0, 4, 0) };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_condition);
            panel.Children.Add(_speed);
            panel.Children.Add(new TextBlock { Text = "kph", VerticalAlignment = System.Windows.VerticalAlignment.Center });
            Content = panel;
        }

        public override void Init()
        {
            var value = (CameraLPRFilterValueRange)FilterValue;
            // A stored condition matches its Conditions entry by string equality.
            _condition.SelectedItem = value.Condition;
            _speed.Text = value.Speed;
            // Handlers are attached only after the boxes are filled, so filling them does not
            // write the same values back and call OnChanged.
            _condition.SelectionChanged += ConditionChanged;
            _speed.TextChanged += SpeedChanged;
        }

        public override void Close()
        {
            // Detaching stops the control from writing into FilterValue after Close.
            _condition.SelectionChanged -= ConditionChanged;
            _speed.TextChanged -= SpeedChanged;
        }

        /// <summary>
        /// A cleared selection writes a null condition, because the as cast yields null.
        /// </summary>
        private void ConditionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((CameraLPRFilterValueRange)FilterValue).Condition = _condition.SelectedItem as string;
        }

        /// <summary>
        /// Each text change stores the whole box text, so Speed mirrors the box while the handler
        /// is attached.
        /// </summary>
        private void SpeedChanged(object sender, TextChangedEventArgs e)
        {
            ((CameraLPRFilterValueRange)FilterValue).Speed = _speed.Text;
        }
    }
}

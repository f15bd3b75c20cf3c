// Stand-in for Syncfusion's SfChart (package Syncfusion.SfChart.XForms): holds its series, axes, legend
// and annotations and shows one label per series with its points (x = y), no drawing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum LabelContent { YValue, Percentage }
    public enum LegendPlacement { Floating }
    public enum ChartLegendOverflowMode { Wrap }
    public enum ChartColorPalette { Custom }
    public enum NumericalPadding { Round }

    public abstract class ChartAxis : BindableObject { public bool OpposedPosition { get; set; } }

    public abstract class RangeAxisBase : ChartAxis { }

    public class CategoryAxis : ChartAxis { }

    public class NumericalAxis : RangeAxisBase
    {
        public NumericalPadding RangePadding { get; set; }
        /// <summary>
        /// Minimum and Maximum never limit the shown points in this stub, whereas Syncfusion's
        /// numerical axis takes its visible range from them.
        /// </summary>
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
    }

    public class DataMarkerLabelStyle { }

    public class ConnectorLineStyle
    {
        public double ConnectorHeight { get; set; }
        public double ConnectorRotationAngle { get; set; }
        public Color StrokeColor { get; set; }
    }

    public class ChartDataMarker : BindableObject
    {
        public LabelContent LabelContent { get; set; }
        public bool ShowLabel { get; set; }
        public DataMarkerLabelStyle LabelStyle { get; set; }
        public ConnectorLineStyle ConnectorLineStyle { get; set; }
    }

    public class ChartLegendLabelStyle
    {
        public Color TextColor { get; set; }
        public Thickness Margin { get; set; }
        public Font Font { get; set; }
    }

    public class ChartLegend : BindableObject
    {
        public bool ToggleSeriesVisibility { get; set; }
        public LegendPlacement DockPosition { get; set; }
        public ChartLegendOverflowMode OverflowMode { get; set; }
        public ChartLegendLabelStyle LabelStyle { get; set; }
    }

    public class ChartColorModel : BindableObject
    {
        public static readonly BindableProperty CustomBrushesProperty = BindableProperty.Create(nameof(CustomBrushes), typeof(IList<Color>), typeof(ChartColorModel));
        public IList<Color> CustomBrushes { get => (IList<Color>)GetValue(CustomBrushesProperty); set => SetValue(CustomBrushesProperty, value); }
        public ChartColorPalette Palette { get; set; }
    }

    public abstract class ChartAnnotation : BindableObject { }

    public class HorizontalLineAnnotation : ChartAnnotation { public double Y1 { get; set; } public bool ShowAxisLabel { get; set; } }

    public class ChartAnnotationCollection : ObservableCollection<ChartAnnotation> { }

    public abstract class ChartSeries : BindableObject
    {
        /// <summary>
        /// Show runs only when the Series collection changes or a series' ItemsSource is replaced.
        /// Items added to an observable ItemsSource leave the labels as they were, whereas
        /// Syncfusion's chart redraws on such collection changes.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(ChartSeries), null, propertyChanged: (b, o, n) => ((ChartSeries)b).Chart?.Show());
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public string Label { get; set; }
        public Color Color { get; set; }
        public ChartDataMarker DataMarker { get; set; }
        public bool EnableTooltip { get; set; }
        public DataTemplate TooltipTemplate { get; set; }
        internal SfChart Chart;

        internal string Points() => string.Join(", ", (ItemsSource as IEnumerable ?? new object[0]).Cast<object>()
            .Select(i => $"{i.GetType().GetProperty(XBindingPath)?.GetValue(i)} = {i.GetType().GetProperty(YBindingPath)?.GetValue(i)}"));
    }

    public abstract class CartesianSeries : ChartSeries { public RangeAxisBase YAxis { get; set; } }

    public class ColumnSeries : CartesianSeries { }

    public class LineSeries : CartesianSeries { public double StrokeWidth { get; set; } }

    public class PieSeries : ChartSeries
    {
        public double CircularCoefficient { get; set; }
        public ChartColorModel ColorModel { get; set; } = new ChartColorModel();
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries> { }

    public class SfChart : ContentView
    {
        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();
        public ChartAnnotationCollection ChartAnnotations { get; } = new ChartAnnotationCollection();
        public ChartLegend Legend { get; set; }
        public ChartAxis PrimaryAxis { get; set; }
        public RangeAxisBase SecondaryAxis { get; set; }

        public SfChart() => Series.CollectionChanged += (s, e) => Show();

        internal void Show()
        {
            var lines = new StackLayout();
            foreach (var s in Series)
            {
                s.Chart = this;
                lines.Children.Add(new Label { Text = $"{s.Label ?? s.GetType().Name}: {s.Points()}" });
            }
            Content = lines;
        }
    }
}

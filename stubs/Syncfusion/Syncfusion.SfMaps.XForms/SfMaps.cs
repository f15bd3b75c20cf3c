// Stand-in for Syncfusion's SfMaps (package Syncfusion.SfMaps.XForms): holds its layers and their
// markers and shows one label per marker (no map tiles).
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfMaps.XForms
{
    public enum LayerType { Bing }

    public enum BingMapStyle { Road }

    public class MapMarker
    {
        public string Label { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }

    public abstract class MapLayer
    {
        public ObservableCollection<MapMarker> Markers { get; } = new ObservableCollection<MapMarker>();
    }

    public class ImageryLayer : MapLayer
    {
        public LayerType LayerType { get; set; }
        public BingMapStyle BingMapStyle { get; set; }
        /// <summary>
        /// BingMapKey is stored but never used, since no imagery is fetched, whereas Syncfusion's
        /// Bing imagery layer needs it to load map tiles.
        /// </summary>
        public string BingMapKey { get; set; }
        public Point GeoCoordinates { get; set; }
    }

    public class SfMaps : ContentView
    {
        public ObservableCollection<MapLayer> Layers { get; } = new ObservableCollection<MapLayer>();
        public double ZoomLevel { get; set; }

        public SfMaps()
        {
            Layers.CollectionChanged += (s, e) =>
            {
                foreach (MapLayer layer in e.NewItems ?? new MapLayer[0])
                    layer.Markers.CollectionChanged += (_, __) => Show();
                Show();
            };
        }

        void Show()
        {
            var markers = new StackLayout();
            foreach (var m in Layers.SelectMany(l => l.Markers))
                markers.Children.Add(new Label { Text = $"{m.Label} ({m.Latitude}, {m.Longitude})" });
            Content = markers;
        }
    }
}

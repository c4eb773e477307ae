using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Genetec.Sdk.Workspace.Components;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.DeepSearch.Client.Components
{
    /// <summary>
    /// The camera overlay of the Deep Search tile: it draws the trace of the selected result over the
    /// video tile, at the size of the video in the tile. The trace is WKT whose coordinates are in
    /// 1/10000 of the frame, as the rule canvases write them.
    /// </summary>
    public class OverlayTileViewBuilder : TileViewBuilder
    {
        private const double FrameScale = 10000;
        private static readonly Regex Coordinates = new Regex(@"(-?[\d.]+)\s+(-?[\d.]+)");

        private readonly Canvas _canvas = new Canvas() { IsHitTestVisible = false };

        public OverlayTileViewBuilder()
        {
            BelvaDorModule.DeepSearchOverlayTileEvents.SetOverlayAction = SetOverlay;
            BelvaDorModule.DeepSearchOverlayTileEvents.ClearOverlayAction = ClearOverlay;
            BelvaDorModule.DeepSearchOverlayTileEvents.SetCanvasSizeAction = SetCanvasSize;
        }

        public override UIElement CreateView()
        {
            return _canvas;
        }

        private void SetOverlay(SearchResultModel searchResultModel)
        {
            ClearOverlay();
            if (searchResultModel?.ObjectTrace == null)
            {
                return;
            }
            var trace = new Polyline() { Stroke = Brushes.Lime, StrokeThickness = 2 };
            foreach (Match match in Coordinates.Matches(searchResultModel.ObjectTrace))
            {
                trace.Points.Add(new Point(
                    double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) / FrameScale * _canvas.Width,
                    double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) / FrameScale * _canvas.Height));
            }
            _canvas.Children.Add(trace);
        }

        private void ClearOverlay()
        {
            _canvas.Children.Clear();
        }

        private void SetCanvasSize(int width, int height)
        {
            _canvas.Width = width;
            _canvas.Height = height;
        }
    }
}

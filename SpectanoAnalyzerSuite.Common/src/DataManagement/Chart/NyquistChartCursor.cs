#region Using Directives

using System;
using System.Linq;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.EventMarkers;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Titles;
using SolbeLor.Spectano.Common;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SpectanoAnalyzerSuite.Common.Extensions;

#endregion

namespace SpectanoAnalyzerSuite.Common.DataManagement.Chart
{
    /// <summary>
    /// A cursor in the Nyquist chart.
    /// </summary>
    public class NyquistChartCursor
    {
        #region Private Fields
        
        /// <summary>
        /// The marker pressed on mouse down; set by Marker_MouseDown and cleared on the next mouse
        /// up, so Chart_MouseUp moves only a marker grabbed since the last release.
        /// </summary>
        private SeriesEventMarker mouseSelectedMarker;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the cursor name.
        /// </summary>
        /// <value>The cursor name.</value>
        public string CursorName { get; }

        /// <summary>
        /// Gets the chart this cursor is part of.
        /// </summary>
        /// <value>The chart this cursor is part of.</value>
        public LightningChartUltimate Chart { get; }

        /// <summary>
        /// Gets the point line series corresponding to this cursor.
        /// </summary>
        /// <value>The point line series corresponding to this cusor.</value>
        public PointLineSeriesBase[] PointLineSeries { get; }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when the position of the cursor marker changed.
        /// </summary>
        public event EventHandler<EventArgs<double>> CursorMarkerChanged;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Initializes a new instance of the <see cref="NyquistChartCursor"/> class.
        /// </summary>
        /// <param name="cursorName">Name of the cursor.</param>
        /// <param name="chart">The <see cref="LightningChartUltimate">chart</see> this cursor is part of.</param>
        /// <param name="pointLineSeries">The corresponding <see cref="PointLineSeriesBase">point line series</see> of this cursor.</param>
        public NyquistChartCursor(string cursorName, LightningChartUltimate chart, PointLineSeriesBase[] pointLineSeries)
        {
            this.CursorName = cursorName;
            this.Chart = chart;
            this.PointLineSeries = pointLineSeries;
            // This subscription is never removed here, so the chart keeps a reference to the
            // cursor while the chart lives.
            Chart.MouseUp += Chart_MouseUp;
        }

        /// <summary>
        /// Hides the cursor.
        /// </summary>
        /// <param name="pointSeriesIndex">Index of the point series.</param>
        public void HideCursor(int pointSeriesIndex)
        {
            // pointSeriesIndex indexes PointLineSeries directly; an index outside the array
            // throws.
            SetCursorVisibility(this.GetLineSeries(pointSeriesIndex), false);
        }

        /// <summary>
        /// Shows the cursor.
        /// </summary>
        /// <param name="frequency">The frequency for the cursor position.</param>
        /// <param name="pointSeriesIndex">Index of the point series.</param>
        /// <param name="isVisible">If true, the cursor will be visible</param>
        /// <param name="recalculateNearestPoint">If true, the nearest point of the line series is calculated.</param>
        public void ShowCursor(double frequency, int pointSeriesIndex, bool isVisible, bool recalculateNearestPoint)
        {
            this.ShowCursor(frequency, this.GetLineSeries(pointSeriesIndex), isVisible, recalculateNearestPoint);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Finds the point in the point series where the frequency value is between the frequency values of the surrounding points.
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        /// <param name="pointSeries">The point series.</param>
        /// <param name="nearestPoint">The nearest point of the point series to the given frequency value or an empty point, if there is no such point.</param>
        /// <returns>True, if a point was found, false otherwise.</returns>
        private static bool FindInterpolatedPoint(double frequency, PointLineSeriesBase pointSeries, out SeriesPoint nearestPoint)
        {
            // Points without a double Tag carry no frequency and are left out, so the search only
            // brackets points that have one.
            nearestPoint = new SeriesPoint();
            var sortedPoints =
                ((FreeformPointLineSeries)pointSeries).Points
                .Where(p => p.Tag is double)
                .OrderBy(p => p.Tag)
                .ToArray();
            // The bracketing uses inclusive bounds, so a frequency equal to a measured one picks
            // that point as both neighbours. SeriesPoint is a struct, so when nothing matches, the
            // default comes back with a null Tag, which the checks below detect.
            var smallerFrequencyPoint = sortedPoints.LastOrDefault(p => (double)p.Tag <= frequency);
            var biggerFrequencyPoint = sortedPoints.FirstOrDefault(p => (double)p.Tag >= frequency);

            if (smallerFrequencyPoint.Tag is double)
            {
                var f0 = (double)smallerFrequencyPoint.Tag;
                if (biggerFrequencyPoint.Tag is double)
                {
                    var f1 = (double)biggerFrequencyPoint.Tag;
                    // Linear interpolation of real and imaginary parts by frequency. For example,
                    // f=150 between (100, X=2) and (200, X=4) gives X=3.
                    var interpolatedRealValue = frequency.Interpolate(f0, f1, smallerFrequencyPoint.X, biggerFrequencyPoint.X);
                    var interpolatedImagValue = frequency.Interpolate(f0, f1, smallerFrequencyPoint.Y, biggerFrequencyPoint.Y);
                    // The frequency asked for is kept in Tag so callers can report it even though
                    // it matches no measured point.
                    nearestPoint = new SeriesPoint(interpolatedRealValue, interpolatedImagValue) { Tag = frequency };
                    return true;
                }
            }

            // A frequency below the lowest or above the highest tagged point has no bracket and
            // yields false.
            return false;
        }

        /// <summary>
        /// Returns distance between two points.
        /// </summary>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        /// <returns>The distance between the two points.</returns>
        private static double Distance(SeriesPoint point1, SeriesPoint point2)
        {
            var dx = point1.X - point2.X;
            var dy = point1.Y - point2.Y;
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        /// <summary>
        /// Gets the cursor of this cursors point line series.
        /// </summary>
        /// <param name="pointSeries">The point line series for which to get the cursor.</param>
        /// <returns>The event marker of this cursor in the given point series.</returns>
        private SeriesEventMarker GetCursor(PointLineSeriesBase pointSeries)
        {
            if (pointSeries == null)
            {
                return null;
            }

            // Cursors are found by their label text, so two cursors sharing a CursorName on one
            // series would find the same marker.
            return pointSeries.SeriesEventMarkers.FirstOrDefault(m => m.Label != null && m.Label.Text == this.CursorName);
        }

        /// <summary>
        /// Sets the visibility of this cursor.
        /// </summary>
        /// <param name="pointSeries">Point series to get the event marker from.</param>
        /// <param name="visible">If true, the cursor will be visible.</param>
        private void SetCursorVisibility(PointLineSeriesBase pointSeries, bool visible)
        {
            var cursor = GetCursor(pointSeries);
            if (cursor == null)
            {
                return;
            }

            cursor.Visible = visible;
        }

        /// <summary>
        /// Shows the cursor.
        /// </summary>
        /// <param name="frequency">The frequency for the cursor position.</param>
        /// <param name="pointSeries">The point series holding the cursor.</param>
        /// <param name="isVisible">The cursor is shown, if true.</param>
        /// <param name="recalculateNearestPoint">If true, the nearest point of the line series is calculated.</param>
        private void ShowCursor(double frequency, PointLineSeriesBase pointSeries, bool isVisible, bool recalculateNearestPoint)
        {
            if (!isVisible)
            {
                SetCursorVisibility(pointSeries, false);
                return;
            }

            // The cast assumes a FreeformPointLineSeries; any other PointLineSeriesBase throws
            // here.
            var freeFormPointLineSeries = (FreeformPointLineSeries)pointSeries;
            if (!freeFormPointLineSeries.Points.Any())
            {
                SetCursorVisibility(pointSeries, false);
                return;
            }

            if (recalculateNearestPoint)
            {
                SeriesPoint nearestPoint;
                if (FindInterpolatedPoint(frequency, freeFormPointLineSeries, out nearestPoint))
                {
                    var xValue = nearestPoint.X;
                    var yValue = nearestPoint.Y;
                    // The interpolated position is shown, not a measured point, and the event
                    // reports the frequency asked for.
                    this.ShowCursor(xValue, yValue, pointSeries, true);
                    this.CursorMarkerChanged?.Invoke(this, new EventArgs<double>((double)nearestPoint.Tag));
                }
                else
                {
                    SetCursorVisibility(pointSeries, false);    
                }
            }
            else
            {
                // The visibility check relies on the first and last points holding double Tags; a
                // point without one makes the cast throw. Passing high and low in either order is
                // accepted by the inclusive range check.
                var highFrequency = (double)freeFormPointLineSeries.LastOrDefault().Tag;
                var lowFrequency = (double)freeFormPointLineSeries.FirstOrDefault().Tag;
                var visible = SimpleMath.IsBetween(frequency, highFrequency, lowFrequency, true, true);

                SetCursorVisibility(pointSeries, visible);
            }
        }

        /// <summary>
        /// Shows the cursor.
        /// </summary>
        /// <param name="xValue">The x value.</param>
        /// <param name="yValue">The y value.</param>
        /// <param name="pointSeries">The point series holding the cursor.</param>
        /// <param name="isVisible">The cursor is shown, if true.</param>
        private void ShowCursor(double xValue, double yValue, PointLineSeriesBase pointSeries, bool isVisible)
        {
            if (!isVisible)
            {
                SetCursorVisibility(pointSeries, false);
                return;
            }

            var cursor = GetCursor(pointSeries);
            if (cursor != null)
            {
                cursor.XValue = xValue;
                cursor.YValue = yValue;
                // The marker follows the series' visibility, so a hidden series never shows its
                // cursor. The border colour is refreshed in case the series colour changed.
                cursor.Visible = pointSeries.Visible;
                cursor.Symbol.BorderColor = pointSeries.LineStyle.Color;
                return;
            }

            // The first call on a series creates the marker and wires its mouse handlers exactly
            // once; later calls reuse it through GetCursor.
            cursor = new SeriesEventMarker(pointSeries)
                     {
                         Label = CreateCursorPointTitle(),
                         XValue = xValue,
                         YValue = yValue,
                         Symbol = CreateCursorPointStyle(pointSeries),
                         VerticalPosition = SeriesEventMarkerVerticalPosition.Bottom,
                         HorizontalPosition = SeriesEventMarkerHorizontalPosition.Right,
                         Visible = pointSeries.Visible,
                         MoveByMouse = false,
                     };
            //Cursor mouse events.
            cursor.MouseOverOff += Marker_MouseOverOff;
            cursor.MouseOverOn += Marker_MouseOverOn;
            cursor.MouseUp += Marker_MouseUp;
            cursor.MouseDown += Marker_MouseDown;

            pointSeries.SeriesEventMarkers.Add(cursor);
        }

        /// <summary>
        /// Creates the cursor point title.
        /// </summary>
        private EventMarkerTitle CreateCursorPointTitle()
        {
            var title = new EventMarkerTitle(this.Chart)
                             {
                                 Text = this.CursorName,
                                 Visible = false
                             };

            return title;
        }

        /// <summary>
        /// Defines a shape for the cursor point.
        /// </summary>
        /// <param name="pointSeries">The point series on which this cursor is shown.</param>
        private SeriesMarkerPointShapeStyle CreateCursorPointStyle(PointLineSeriesBase pointSeries)
        {
            var cursorPointStyle = new SeriesMarkerPointShapeStyle(this.Chart)
                                   {
                                       Shape = SeriesMarkerPointShape.CirclePlus,
                                       Color1 = System.Windows.Media.Colors.Transparent,
                                       Color2 = System.Windows.Media.Colors.Transparent,
                                       Color3 = System.Windows.Media.Colors.Transparent,
                                       BorderColor = pointSeries.LineStyle.Color,
                                       Width = 15,
                                       Height = 15,
                                       BorderWidth = 2f,
                                       Angle = 1,
                                       BodyThickness = 2f,
                                       GradientFill = GradientFillPoint.Linear,
                                       LinearGradientDirection = Direction.TopLeft
                                   };

            return cursorPointStyle;
        }

        /// <summary>
        /// Converts the mouse coordinates from the view coordinates to the chart's coordinates.
        /// </summary>
        /// <param name="mousePoint">The mouse point.</param>
        /// <param name="xAxisIndex">Index of the x axis to be used for conversion.</param>
        /// <param name="yAxisIndex">Index of the y axis to be used for conversion.</param>
        private SeriesPoint ConvertMouseCoordinates(System.Windows.Point mousePoint, int xAxisIndex = 0, int yAxisIndex = 0)
        {
            double xValue;
            // Screen coordinates are cut to whole pixels before conversion, so the result is
            // precise only to one pixel.
            Chart.ViewXY.XAxes[xAxisIndex].CoordToValue((int)mousePoint.X, out xValue, false);

            double yValue;
            Chart.ViewXY.YAxes[yAxisIndex].CoordToValue((int)mousePoint.Y, out yValue, false);

            return new SeriesPoint(xValue, yValue);
        }

        /// <summary>
        /// Gets the line series with the given index or the first line series of this cursor, if none is given.
        /// </summary>
        /// <param name="pointSeriesIndex">Index of the point series.</param>
        /// <returns>The line series with the given index or the first line series of this cursor, if none is given.</returns>
        private PointLineSeriesBase GetLineSeries(int pointSeriesIndex = 0)
        {
            return this.PointLineSeries[pointSeriesIndex];
        }

        /// <summary>
        /// Moves the marker.
        /// </summary>
        /// <param name="point">The point to move the marker to.</param>
        /// <param name="marker">The marker to move.</param>
        private void MoveMarker(SeriesPoint point, SeriesEventMarker marker)
        {
            if (marker == null)
            {
                return;
            }

            // Snapping always uses the series that owns the marker, and only its measured points,
            // with no interpolation.
            var points = ((FreeformPointLineSeries) marker.GetOwnerSeries()).Points;
            double? min = null;
            double minFrequency = 0;
            var minPoint = new SeriesPoint(0, 0);

            foreach (var p in points)
            {
                // Empty points serve as gaps in a series and are never snap targets.
                if (p.IsEmpty())
                {
                    continue;
                }

                if (min == null)
                {
                    min = Distance(p, point);
                    minPoint = new SeriesPoint(p.X, p.Y);
                    // A non-empty point without a double Tag throws here.
                    minFrequency = (double) p.Tag;
                }
                else
                {
                    var dist = Distance(p, point);
                    // Strict comparison keeps the first of several equally near points.
                    if (min.Value > dist)
                    {
                        min = dist;
                        minPoint = new SeriesPoint(p.X, p.Y);
                        minFrequency = (double)p.Tag;
                    }
                }
            }

            // When every point is empty, the marker stays where it was and no event is raised.
            if (min != null)
            {
                // The event carries the frequency of the measured point, unlike ShowCursor, which
                // reports the requested frequency.
                this.CursorMarkerChanged.Raise(this, minFrequency);
                marker.Tag = minPoint;
                marker.XValue = minPoint.X;
                marker.YValue = minPoint.Y;
            }
        }

        /// <summary>
        /// Handles the mouse up event the on chart and the marker.
        /// </summary>
        /// <param name="marker">The marker for which we want to handle the event.</param>
        /// <param name="eventArgs">The <see cref="System.Windows.Input.MouseEventArgs">mouse event arguments</see>.</param>
        private void HandleMouseUpEvent(SeriesEventMarker marker, System.Windows.Input.MouseEventArgs eventArgs)
        {
            var mousePoint = eventArgs.GetPosition(this.Chart);
            var point = this.ConvertMouseCoordinates(mousePoint);
            this.MoveMarker(point, marker);
            // Cleared after the move so a later click on the bare chart does not move the marker
            // again.
            mouseSelectedMarker = null;
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Marker mouse over on event.Change into a cursor indicating that the marker can be clicked by mouse
        /// </summary>
        private void Marker_MouseOverOn(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Marker mouse over off event.Switch back to the default cursor
        /// </summary>
        private void Marker_MouseOverOff(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While a marker is held, the hand cursor stays on even after the mouse leaves it.
            System.Windows.Input.Mouse.OverrideCursor = mouseSelectedMarker != null ? System.Windows.Input.Cursors.Hand : null;
        }

        /// <summary>
        /// Marker mouse down event.Record which marker was selected by the mouse.
        /// </summary>
        private void Marker_MouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var marker = (SeriesEventMarker)sender;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            mouseSelectedMarker = marker;
        }

        /// <summary>
        /// Marker mouse up event.Update the marker near to the mouse position
        /// </summary>
        private void Marker_MouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.HandleMouseUpEvent((SeriesEventMarker)sender, e);
        }

        /// <summary>
        /// Handles the MouseUp event of the Chart control.Update the mouse-selected marker near to the mouse position.
        /// </summary>
        private void Chart_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // mouseSelectedMarker may be null when nothing was grabbed; MoveMarker then does
            // nothing and only the cursor override is reset.
            this.HandleMouseUpEvent(mouseSelectedMarker, e);
        }

        #endregion
    }
}

/*
 * Draws an editable four-cornered shape over a canvas: four round handles sit near the corners and
 * a polygon joins their centres. Dragging a handle moves one corner, dragging inside the polygon
 * moves the whole shape, hovering enlarges a handle, and a right click or any resize restores the
 * default corners. The integer Rect list is the model: SetDefaultPosition fills it,
 * InitCanvasChildren builds the shapes from it, and the UpdateUI methods keep the shapes and the
 * point list in step after each change. RuleChangedEventHandler fires after each reset and each
 * accepted drag so listeners can reread GetRects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MELTALIX.DeepSearch.Client.Reports
{
    public class FieldRuleCanvas : Canvas
    {
        #region Const members
        /// <summary>
        /// Sets the handle diameter at rest; RECT_ZOOM_SIZE is the diameter while a handle is
        /// hovered or dragged.
        /// </summary>
        const int RECT_SIZE = 10;
        const int RECT_ZOOM_SIZE = 14;
        /// <summary>
        /// Hit-test id for the polygon body; it lies outside the handle indices 0 to 3, so the
        /// index-based methods ignore it through their range checks.
        /// </summary>
        const int POLYGON_ID = 10;
        #endregion

        #region Private members
        /// <summary>
        /// Handle bounds in canvas pixels; index i here matches _rectangles[i] and _points[i].
        /// </summary>
        private List<Rect> _rects = new List<Rect>();
        /// <summary>
        /// Handle centres in the same order, used as the polygon vertices.
        /// </summary>
        private List<Point> _points = new List<Point>();
        private List<System.Windows.Shapes.Rectangle> _rectangles = new List<Rectangle>();
        private Polygon _polygon = new Polygon();
        private bool _mouseClicked = false;
        /// <summary>
        /// Pointer position from the previous move event; a drag moves by the difference from this
        /// point.
        /// </summary>
        private Point _lastMousePoint;
        /// <summary>
        /// Records what was pressed: a handle index, POLYGON_ID, or -1 for nothing.
        /// </summary>
        private int _mouseClickID = -1;
        private int _previousHoverID = -1;
        private int _currentHoverID = -1;
        #endregion

        #region Public event
        public event EventHandler RuleChangedEventHandler;
        #endregion

        #region Public methods

        public FieldRuleCanvas()
        {
            this.ClipToBounds = true;
        }

        public List<Rect> GetRects()
        {
            // Returns the live list, not a copy, so the caller sees later drags and resets.
            return _rects;
        }

        public void ResetToDefaultPosition()
        {
            InitCanvas();
        }

        public void OnRuleChanged(EventArgs e)
        {
            if (RuleChangedEventHandler != null)
            {
                RuleChangedEventHandler(this, e);
            }
        }

        #endregion

        #region Overloaded methods
        protected override void OnRenderSizeChanged(SizeChangedInfo info)
        {
            // Skips layout passes with zero size, which would place the default corners at the
            // origin; any other resize rebuilds the shape and drops the user's edits.
            if (this.ActualWidth != 0 && this.ActualHeight != 0)
            {
                InitCanvas();
            }
        }

        #endregion

        #region Private methods

        private void InitCanvas()
        {
            SetDefaultPosition();
            InitCanvasChildren();
            // Listeners are notified after the rebuild, so GetRects already holds the new corners.
            OnRuleChanged(new EventArgs());
        }

        private void SetDefaultPosition()
        {
            _rects.Clear();
            // Corners are inset by 1% of each side and truncated to whole pixels; for a 400 by 300
            // canvas the handles land at (4,3), (386,3), (386,287) and (4,287).
            _rects.Add(new Rect()
            {
                Width = RECT_SIZE,
                Height = RECT_SIZE,
                Left = (int)(this.ActualWidth / 100),
                Top = (int)(this.ActualHeight / 100)
            });
            _rects.Add(new Rect()
            {
                Width = RECT_SIZE,
                Height = RECT_SIZE,
                Left = (int)(this.ActualWidth * 99 / 100 - RECT_SIZE),
                Top = (int)(this.ActualHeight / 100)
            });
            _rects.Add(new Rect()
            {
                Width = RECT_SIZE,
                Height = RECT_SIZE,
                Left = (int)(this.ActualWidth * 99 / 100 - RECT_SIZE),
                Top = (int)(this.ActualHeight * 99 / 100 - RECT_SIZE)
            });
            _rects.Add(new Rect()
            {
                Width = RECT_SIZE,
                Height = RECT_SIZE,
                Left = (int)(this.ActualWidth / 100),
                Top = (int)(this.ActualHeight * 99 / 100 - RECT_SIZE)
            });

            _points.Clear();
            // Vertices are the handle centres; with RECT_SIZE 10 and integer halving, a handle at
            // (4,3) gives the vertex (9,8).
            foreach (Rect rect in _rects)
            {
                _points.Add(new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2));
            }
        }

        private void InitCanvasChildren()
        {
            // Clearing the children drops the old handles; the same polygon object is added back
            // below.
            this.Children.Clear();

            SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(0xFF, 0x35, 0xe5, 0x7e));

            _polygon.Stroke = brush;
            _polygon.Fill = new SolidColorBrush(Color.FromArgb(25, 0xFF, 0xFF, 0xFF));
            _polygon.StrokeThickness = 2;
            // A new PointCollection copies the current centres, so the polygon shows later edits
            // of _points only when this property is assigned again.
            _polygon.Points = new PointCollection(_points);
            this.Children.Add(_polygon);

            _rectangles.Clear();
            for (int i = 0; i < _rects.Count; i++)
            {
                _rectangles.Add(new System.Windows.Shapes.Rectangle()
                {
                    Width = _rects[i].Width,
                    Height = _rects[i].Height,
                    RadiusX = _rects[i].Width / 2,
                    RadiusY = _rects[i].Height / 2,
                    Stroke = brush,
                    StrokeThickness = 2,
                    Fill = Brushes.Black
                });
                SetLeft(_rectangles[i], _rects[i].Left);
                SetTop(_rectangles[i], _rects[i].Top);
                this.Children.Add(_rectangles[i]);
            }
        }

        private void UpdateUI_Rectangle(int index, bool bFocused)
        {
            // Ignores -1 and POLYGON_ID, so callers can pass the current click or hover id without
            // checking it first.
            if (index < 0 || index > _rects.Count - 1)
            {
                return;
            }

            // refresh rectangle varaiables
            var currentCenterX = _rects[index].Left + _rects[index].Width / 2;
            var currentCenterY = _rects[index].Top + _rects[index].Height / 2;
            _rects[index].Width = (bFocused ? RECT_ZOOM_SIZE : RECT_SIZE);
            _rects[index].Height = (bFocused ? RECT_ZOOM_SIZE : RECT_SIZE);
            _rects[index].Left = currentCenterX - _rects[index].Width / 2;
            _rects[index].Top = currentCenterY - _rects[index].Height / 2;

            // refresh rectangle UI
            _rectangles[index].Width = _rects[index].Width;
            _rectangles[index].Height = _rects[index].Height;
            _rectangles[index].RadiusX = _rects[index].Width / 2;
            _rectangles[index].RadiusY = _rects[index].Height / 2;
            SetLeft(_rectangles[index], _rects[index].Left);
            SetTop(_rectangles[index], _rects[index].Top);
        }

        private void UpdateUI_PolygonPoint(int index)
        {
            if (index < 0 || index > _rects.Count - 1)
            {
                return;
            }

            // refresh point array
            _points[index] = new Point(_rects[index].Left + _rects[index].Width / 2, _rects[index].Top + _rects[index].Height / 2);

            // refresh polygon UI
            _polygon.Points = new PointCollection(_points);
        }

        private bool IsNewRectangleInBoundary(Rect rect, int offsetX, int offsetY)
        {
            // Tests the rectangle after the proposed offset; both corners must lie within 0 to
            // ActualWidth and 0 to ActualHeight, edges included.
            int x1 = rect.Left + offsetX;
            int y1 = rect.Top + offsetY;
            int x2 = rect.Left + rect.Width + offsetX;
            int y2 = rect.Top + rect.Height + offsetY;
            if (x1 < 0 || x1 > this.ActualWidth
                || x2 < 0 || x2 > this.ActualWidth
                || y1 < 0 || y1 > this.ActualHeight
                || y2 < 0 || y2 > this.ActualHeight)
            {
                return false;
            }

            return true;
        }

        private bool AreAllRectanglesInBoundary(int offsetX, int offsetY)
        {
            // The whole shape moves only if every handle stays inside; one handle past an edge
            // blocks the move.
            foreach (Rect rect in _rects)
            {
                if (!IsNewRectangleInBoundary(rect, offsetX, offsetY))
                {
                    return false;
                }
            }

            return true;
        }

        private int GetMouseOverID()
        {
            // Handles are checked before the polygon, so a handle lying on the polygon edge takes
            // the press.
            for (int i = 0; i < _rectangles.Count; i++)
            {
                if (_rectangles[i].IsMouseOver)
                {
                    return i;
                }
            }

            if (_polygon.IsMouseOver)
            {
                return POLYGON_ID;
            }

            return -1;
        }

        #endregion

        #region Mouse event handlers
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            _mouseClicked = true;
            // The pressed target is fixed at mouse-down and kept for the whole drag.
            _mouseClickID = GetMouseOverID();
        }

        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            _mouseClicked = false;
            // Returns the dragged handle to rest size; for -1 or POLYGON_ID the call does nothing.
            UpdateUI_Rectangle(_mouseClickID, false);
            _mouseClickID = -1;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Leaving the canvas ends any drag, the same way a release does.
            _mouseClicked = false;
            UpdateUI_Rectangle(_mouseClickID, false);
            _mouseClickID = -1;
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Point currentMousePoint = Mouse.GetPosition(this);
            if (_mouseClicked)
            {
                // Deltas are truncated to whole pixels; the last point is updated even when a move
                // is rejected or truncates to zero, so that motion is not carried into the next
                // event.
                double diffX = currentMousePoint.X - _lastMousePoint.X;
                double diffY = currentMousePoint.Y - _lastMousePoint.Y;
                if (_mouseClickID == POLYGON_ID) // mouse dragging polygon
                {
                    if (AreAllRectanglesInBoundary((int)diffX, (int)diffY))
                    {
                        for (int i = 0; i < _rects.Count; i++)
                        {
                            // refresh rectangle variables
                            _rects[i].Left += (int)diffX;
                            _rects[i].Top += (int)diffY;

                            // Passing false keeps every handle at rest size while the whole
                            // polygon is dragged.
                            UpdateUI_Rectangle(i, false);
                            UpdateUI_PolygonPoint(i);
                        }
                        OnRuleChanged(new EventArgs());
                    }
                }
                else if (_mouseClickID != -1) // mouse dragging rectangular
                {
                    if (IsNewRectangleInBoundary(_rects[_mouseClickID], (int)diffX, (int)diffY))
                    {
                        // refresh rectangle variables
                        _rects[_mouseClickID].Left += (int)diffX;
                        _rects[_mouseClickID].Top += (int)diffY;

                        // The dragged handle stays enlarged while it moves.
                        UpdateUI_Rectangle(_mouseClickID, true);
                        UpdateUI_PolygonPoint(_mouseClickID);
                        OnRuleChanged(new EventArgs());
                    }
                }
            }
            else
            {
                _currentHoverID = GetMouseOverID();
                // Over nothing or only the polygon, the last hovered handle shrinks back; over a
                // handle, that handle grows and is remembered as the previous hover.
                if (_currentHoverID == -1 || _currentHoverID == POLYGON_ID)
                {
                    UpdateUI_Rectangle(_previousHoverID, false);
                }
                else
                {
                    UpdateUI_Rectangle(_currentHoverID, true);
                    _previousHoverID = _currentHoverID;
                }
            }
            _lastMousePoint = currentMousePoint;
        }

        protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            // A right click restores the default corners and raises the change event.
            ResetToDefaultPosition();
        }

        #endregion

        /// <summary>
        /// Holds the integer bounds of one handle; because it is a class, edits through _rects[i]
        /// change the stored object in place.
        /// </summary>
        public class Rect
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public int Left { get; set; }
            public int Top { get; set; }
        }
    }
}

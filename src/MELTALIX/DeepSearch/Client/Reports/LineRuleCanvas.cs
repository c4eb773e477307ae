/*
 * Draws an editable three-point bend line on a WPF canvas: three round handles joined by a
 * polyline, plus translucent "In" and "Out" circles on either side of the middle handle. The
 * layout is held in index-aligned lists: _rects holds each handle's integer box, _points their
 * centers, and _rectangles the drawn shapes. A size change or a right-click rebuilds everything at
 * default positions. Dragging a handle moves its box, then its polyline point, then the In/Out
 * circles, and raises RuleChangedEventHandler after each accepted step. Hovering or dragging
 * enlarges a handle around its center, and releasing the button or leaving the canvas restores it.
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
    /// <summary>
    /// Canvas whose handle positions are read through GetRects and announced through
    /// RuleChangedEventHandler.
    /// </summary>
    public class LineRuleCanvas : Canvas
    {
        /// <summary>
        /// Integer box with a top-left origin; inside this class the name hides
        /// System.Windows.Rect.
        /// </summary>
        public class Rect
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public int Left { get; set; }
            public int Top { get; set; }
        }

        /// <summary>
        /// Handle diameter at rest; SetDefaultPosition's "- 5" offsets equal half of it, so default
        /// centers land exactly on the quarter points.
        /// </summary>
        private const int RECT_SIZE = 10;
        /// <summary>
        /// Handle diameter while hovered or dragged; both sizes are even, so integer halving keeps
        /// the center exact.
        /// </summary>
        private const int RECT_ZOOM_SIZE = 14;

        // Points and Rects
        List<Rect> _rects = new List<Rect>();
        /// <summary>
        /// Center of each handle, kept at the same index as _rects and used directly as the
        /// polyline's vertices.
        /// </summary>
        List<Point> _points = new List<Point>();
        /// <summary>
        /// Boxes of the In and Out circles, recomputed from _points by UpdateInOutRects.
        /// </summary>
        Rect _rectIn = new Rect();
        Rect _rectOut = new Rect();

        // UI Objects
        List<Rectangle> _rectangles = new List<Rectangle>();
        /// <summary>
        /// The only visual kept across rebuilds; the other shapes are recreated by
        /// InitCanvasChildren.
        /// </summary>
        Polyline _polyline = new Polyline();
        Rectangle _rectangleIn = new Rectangle();
        Rectangle _rectangleOut = new Rectangle();
        Border _borderIn = new Border();
        Border _borderOut = new Border();
        TextBlock _textBlockIn = new TextBlock();
        TextBlock _textBlockOut = new TextBlock();

        // Mouse Motion
        bool _mouseClicked = false;
        /// <summary>
        /// Index of the handle grabbed at mouse-down, or -1 when no handle was under the pointer.
        /// </summary>
        int _mouseClickID = -1;
        /// <summary>
        /// Last hovered handle, kept so it can be shrunk once the pointer moves off it.
        /// </summary>
        int _previousHoverID = -1;
        int _currentHoverID = -1;
        /// <summary>
        /// Position at the previous move event; drag offsets are measured from it, so each step
        /// moves by the change since the last event.
        /// </summary>
        Point _lastMousePoint;

        // Event
        public event EventHandler RuleChangedEventHandler;

        public LineRuleCanvas() : base()
        {
            // The content is clipped to the bounds of this element
            ClipToBounds = true;
        }

        // PUBLIC
        public List<Rect> GetRects()
        {
            // Returns the live list, so callers see later drags, and edits they make to it change
            // the canvas state.
            return _rects;
        }

        public void ResetToDefaultPosition()
        {
            // Discards any dragged positions and raises the change event again.
            InitCanvas();
        }

        public void OnRuleChanged(EventArgs e)
        {
            RuleChangedEventHandler?.Invoke(this, e);
        }

        // Override
        protected override void OnRenderSizeChanged(SizeChangedInfo info)
        {
            // Before the first layout pass the size is zero and the default positions would
            // collapse to negative coordinates. Every real size change resets the handles, so
            // dragged positions don't survive a resize.
            if (ActualWidth != 0 && ActualHeight != 0)
            {
                InitCanvas();
            }
        }

        // PRIVATE
        private void InitCanvas()
        {
            // Order matters: the children are built from the boxes set here, and listeners are
            // notified only once both exist.
            SetDefaultPosition();
            InitCanvasChildren();
            OnRuleChanged(new EventArgs());
        }

        private void SetDefaultPosition()
        {
            _rects.Clear();
            // Default handle 0 is centered at (3/4 W, 1/4 H). For a 400x200 canvas, Left = 300 - 5
            // = 295 and Top = 50 - 5 = 45, giving center (300,50).
            _rects.Add(new Rect
            {
                Width = RECT_SIZE,
                Height = RECT_SIZE,
                Left = (int)(ActualWidth * 3 / 4 - 5),
                Top = (int)(ActualHeight / 4 - 5)
            });
            // Middle handle, centered on the canvas, for example (200,100). It is the vertex the
            // In/Out circles hang from.
            _rects.Add(new Rect
            {
                Width = RECT_SIZE,
                Height = RECT_SIZE,
                Left = (int)(ActualWidth / 2 - 5),
                Top = (int)(ActualHeight / 2 - 5)
            });
            // Handle 2 mirrors handle 0 vertically, for example center (300,150), which makes a
            // chevron opening to the left.
            _rects.Add(new Rect
            {
                Width = RECT_SIZE,
                Height = RECT_SIZE,
                Left = (int)(ActualWidth * 3 / 4 - 5),
                Top = (int)(ActualHeight * 3 / 4 - 5)
            });

            _points.Clear();
            foreach (Rect r in _rects)
            {
                _points.Add(new Point(r.Left + r.Width / 2, r.Top + r.Height / 2));
            }

            UpdateInOutRects();
        }

        /// <summary>
        /// Standard 2D rotation by theta radians. For theta = -π/2, cos = 0 and sin = -1, so (x,y)
        /// becomes (y,-x).
        /// </summary>
        private Vector rotate(Vector vec, double theta)
        {
            Vector ret;
            var c = Math.Cos(theta);
            var s = Math.Sin(theta);
            ret = new Vector(vec.X * c - vec.Y * s, vec.X * s + vec.Y * c);
            return ret;
        }

        private void UpdateInOutRects()
        {
            Point p0 = _points[0];
            Point p1 = _points[1];
            Point p2 = _points[2];

            // Unit direction from handle 0 to handle 1. The Length guard skips normalizing a zero
            // vector, which would give NaN components.
            Vector d01 = new Vector(p1.X-p0.X, p1.Y-p0.Y);
            if (d01.Length > 0)
            {
                d01.Normalize();
            }

            Vector d12 = new Vector(p2.X-p1.X, p2.Y-p1.Y);
            if (d12.Length > 0)
            {
                d12.Normalize();
            }

            // The sum of the two unit directions follows the bend, and turning it a quarter turn
            // gives the bisector across it. With the default points, d01 = (-0.894,0.447) and d12
            // = (0.894,0.447). Their sum (0,0.894) rotates to (0.894,0), which normalizes to
            // (1,0).
            Vector normal = rotate(d01 + d12, -1 * Math.PI / 2);
            // If the segments reverse exactly, the sum is zero, the normal stays zero, and both
            // circles sit centered on the middle handle.
            if (normal.Length > 0)
            {
                normal.Normalize();
            }

            // The circles' centers sit this many pixels from the middle handle's center along the
            // normal.
            int unit = 27;
            normal.X *= unit;
            normal.Y *= unit;

            // A 38x38 box shifted back by its half size 19, so that its center is p1 + normal.
            // With the defaults, Left = 200 + 27 - 19 = 208 and Top = 81, a center of (227,100).
            _rectIn = new Rect()
            {
                Width = 19 * 2,
                Height = 19 * 2,
                Left = (int)(_points[1].X + (float)normal.X - 19),
                Top = (int)( _points[1].Y + (float)normal.Y - 19)
            };

            // Mirror of the In circle through the middle handle. With the defaults its center is
            // (173,100).
            _rectOut = new Rect()
            {
                Width = 19 * 2,
                Height = 19 * 2,
                Left = (int)(_points[1].X - (float)normal.X - 19),
                Top = (int)(_points[1].Y - (float)normal.Y - 19)
            };
        }

        private void InitCanvasChildren()
        {
            // clear space
            this.Children.Clear();

            // create polylines
            var stroke = new SolidColorBrush(Color.FromArgb(255, 32, 244, 212));
            // One brush is shared by the line and every handle outline.
            _polyline.Stroke = stroke;
            _polyline.StrokeThickness = 2;
            // PointCollection copies the points, so later changes to _points must be reassigned;
            // UpdateUI_PolylinePoint does this.
            _polyline.Points = new PointCollection(_points);
            this.Children.Add(_polyline);

            // create rectangles
            _rectangles.Clear();
            // Adding the polyline first draws it beneath the handles. The In/Out shapes are added
            // last and draw above both.
            for (int i = 0; i < _rects.Count; ++i)
            {
                _rectangles.Add(new Rectangle()
                {
                    Width = _rects[i].Width,
                    Height = _rects[i].Height,
                    RadiusX = _rects[i].Width / 2,
                    RadiusY = _rects[i].Height /2 ,
                    Stroke = stroke,
                    StrokeThickness = 2,
                    Fill = Brushes.Black,
                });
                Canvas.SetLeft(_rectangles[i], _rects[i].Left);
                Canvas.SetTop(_rectangles[i], _rects[i].Top);
                this.Children.Add(_rectangles[i]);
            }

            // ellipse for "IN"
            _rectangleIn = new Rectangle()
            {
                Width = _rectIn.Width,
                Height = _rectIn.Height,
                RadiusX = _rectIn.Width / 2,
                RadiusY = _rectIn.Height / 2,
                Fill = new SolidColorBrush(Color.FromArgb(153, 38, 96, 182))
            };
            Canvas.SetLeft(_rectangleIn, _rectIn.Left);
            Canvas.SetTop(_rectangleIn, _rectIn.Top);
            this.Children.Add(_rectangleIn);
            _textBlockIn = new TextBlock
            {
                Foreground = Brushes.White,
                Text = "In",
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };
            // The Border matches the circle's box, so the centered TextBlock places the label at
            // the circle's middle.
            _borderIn = new Border()
            {
                Width = _rectIn.Width,
                Height = _rectIn.Height,
                Child = _textBlockIn,
            };
            Canvas.SetLeft(_borderIn, _rectIn.Left);
            Canvas.SetTop(_borderIn, _rectIn.Top);
            this.Children.Add(_borderIn);

            // ellipse for "Out"
            _rectangleOut = new Rectangle()
            { 
                Width = _rectOut.Width,
                Height = _rectOut.Height,
                RadiusX = _rectOut.Width / 2,
                RadiusY = _rectOut.Height / 2,
                Fill = new SolidColorBrush(Color.FromArgb(153, 244, 96, 32))
            };
            Canvas.SetLeft(_rectangleOut, _rectOut.Left);
            Canvas.SetTop(_rectangleOut, _rectOut.Top);
            this.Children.Add(_rectangleOut);
            _textBlockOut = new TextBlock
            {
                Foreground = Brushes.White,
                Text = "Out",
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };
            _borderOut = new Border()
            {
                Width = _rectOut.Width,
                Height = _rectOut.Height,
                Child = _textBlockOut,
            };
            Canvas.SetLeft(_borderOut, _rectOut.Left);
            Canvas.SetTop(_borderOut, _rectOut.Top);
            this.Children.Add(_borderOut);
        }

        private void UpdateUI_Rectangle(int index, bool bFocused)
        {
            // Also absorbs the -1 "no handle" id that the mouse handlers pass in.
            if (index < 0 || index > _rects.Count - 1)
            {
                return;
            }

            // The center is taken before resizing, so the handle grows or shrinks in place. For
            // example, Left 295 at width 10 gives center 300, and zooming to 14 gives Left 293.
            int unzoomCenterX = _rects[index].Left + _rects[index].Width / 2;
            int unzoomCenterY = _rects[index].Top + _rects[index].Height / 2;

            _rects[index].Width = bFocused ? RECT_ZOOM_SIZE : RECT_SIZE;
            _rects[index].Height = bFocused ? RECT_ZOOM_SIZE : RECT_SIZE;
            _rects[index].Left = unzoomCenterX - _rects[index].Width / 2;
            _rects[index].Top = unzoomCenterY - _rects[index].Height / 2;

            _rectangles[index].Width = _rects[index].Width;
            _rectangles[index].Height = _rects[index].Height;
            _rectangles[index].RadiusX = _rects[index].Width / 2;
            _rectangles[index].RadiusY = _rects[index].Height / 2;
            Canvas.SetLeft(_rectangles[index], _rects[index].Left);
            Canvas.SetTop(_rectangles[index], _rects[index].Top);
        }

        private void UpdateUI_PolylinePoint(int index)
        {
            if (index < 0 || index > _rects.Count - 1)
            {
                return;
            }

            // Derives the polyline vertex from the box center, so it matches the handle even after
            // resizing.
            _points[index] = new Point(
                                        _rects[index].Left + _rects[index].Width / 2, 
                                        _rects[index].Top + _rects[index].Height / 2
                                        );
           _polyline.Points = new PointCollection(_points);
        }

        private void UpdateUI_InOutCircles()
        {
            // Only positions change here; the circles keep the size set when they were created.
            UpdateInOutRects();

            Canvas.SetLeft(_rectangleIn, _rectIn.Left);
            Canvas.SetTop(_rectangleIn, _rectIn.Top);
            Canvas.SetLeft(_borderIn, _rectIn.Left);
            Canvas.SetTop(_borderIn, _rectIn.Top);
            Canvas.SetLeft(_rectangleOut, _rectOut.Left);
            Canvas.SetTop(_rectangleOut, _rectOut.Top);
            Canvas.SetLeft(_borderOut, _rectOut.Left);
            Canvas.SetTop(_borderOut, _rectOut.Top);
        }
        // since we are offset to upper and left, and the continuous mouse events that are offset to lower and right,
        // we only check the new offset to be inside the boundary
        private bool IsNewRectangleInBoundary(Rect rect, int offsetX, int offsetY)
        {
            // Applies the offset to the current box and requires all four edges to stay within
            // 0..ActualWidth and 0..ActualHeight. For example, a box at Left 2 moved by -3 gives
            // left -1 and is rejected.
            int left = rect.Left + offsetX;
            int top = rect.Top + offsetY;
            int right = left + rect.Width;
            int bottom = top + rect.Height;

            if (left < 0 || left > ActualWidth || right < 0 || right > ActualWidth ||
                top < 0 || top > ActualHeight || bottom < 0 || bottom > ActualHeight)
            {
                return false;
            }

            return true;
        }

        private int GetMouseOverID()
        {
            // Only the three handles are hit-tested; the In/Out circles and the line never start a
            // drag.
            for (int i = 0; i < _rectangles.Count; ++i)
            {
                if (_rectangles[i].IsMouseOver)
                {
                    return i;
                }
            }

            return -1;
        }

        // Mouse Event
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            _mouseClicked = true;
            // This is set for any button. A press away from the handles leaves the id at -1, so
            // the later moves change nothing.
            _mouseClickID = GetMouseOverID();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            _mouseClicked = false;
            // Restores the dragged handle to its rest size, which is a no-op when nothing was
            // grabbed.
            UpdateUI_Rectangle(_mouseClickID, false);
            _mouseClickID = -1;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Leaving the canvas ends the drag just like a release, so a button released outside
            // can't leave a drag active.
            _mouseClicked = false;
            UpdateUI_Rectangle(_mouseClickID, false);
            _mouseClickID = -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var mouseMovePoint = Mouse.GetPosition(this);
            if (_mouseClicked)
            {
                // mouse drag
                var offsetX = mouseMovePoint.X - _lastMousePoint.X;
                var offsetY = mouseMovePoint.Y - _lastMousePoint.Y;
                // A step that would push the handle past an edge is dropped whole. _lastMousePoint
                // still advances below, so the handle lags the pointer from then on instead of
                // catching up.
                if (_mouseClickID != -1 && IsNewRectangleInBoundary(_rects[_mouseClickID], (int)offsetX, (int)offsetY))
                {
                    // Offsets are truncated to whole pixels per event before moving the box.
                    _rects[_mouseClickID].Left += (int)offsetX;
                    _rects[_mouseClickID].Top += (int)offsetY;
                    // Called with true to keep the handle enlarged. It recenters the box from the
                    // new position, so the point update that follows reads the moved center.
                    UpdateUI_Rectangle(_mouseClickID, true);
                    UpdateUI_PolylinePoint(_mouseClickID);
                    UpdateUI_InOutCircles();
                    OnRuleChanged(new EventArgs());
                }
            }
            else
            {
                // mouse move
                _currentHoverID = GetMouseOverID();
                // _previousHoverID isn't cleared, so later moves over empty space keep reapplying
                // rest size to the same handle.
                if (_currentHoverID == -1)
                {
                    UpdateUI_Rectangle(_previousHoverID, false);
                }
                else
                {
                    UpdateUI_Rectangle(_currentHoverID, true);
                    _previousHoverID = _currentHoverID;
                }
            }

            // Updated on every move, dragging or not, so the first drag step measures from the
            // last hover position.
            _lastMousePoint = mouseMovePoint;
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            // A right-click restores the default layout and raises RuleChangedEventHandler.
            ResetToDefaultPosition();
        }
    }
}

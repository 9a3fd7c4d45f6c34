/*
 * Draws grid lines over the control's current size into two template paths. Minor lines go to the
 * small path and every fifth line goes to the large path, so the two sets never overlap. The
 * geometry is rebuilt whenever the template is applied, the control is resized or TileSize
 * changes. Nothing is drawn until both template parts are found. A TileSize of zero clears both
 * paths, and negative values are rejected.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using FrameworkControl = System.Windows.Controls.Control;

namespace BRINENOR.Shapes.Common
{
    /// <summary>
    /// Represents an control that displays a classic tile-based grid background.
    /// </summary>
    [TemplatePart(Name = SmallPathPart, Type = typeof(Path))]
    [TemplatePart(Name = LargePathPart, Type = typeof(Path))]
    public class GridRenderer : FrameworkControl
    {
        #region Public Static Fields

        public const string LargePathPart = "LargePath";

        public const string SmallPathPart = "SmallPath";

        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register(
                "Thickness",
                typeof(double),
                typeof(GridRenderer),
                new PropertyMetadata(0.8));

        public static readonly DependencyProperty SmallTilesBrushProperty =
            DependencyProperty.Register(
                "SmallTilesBrush", 
                typeof(Brush),
                typeof(GridRenderer), 
                new PropertyMetadata(null));

        public static readonly DependencyProperty LargeTilesBrushProperty =
            DependencyProperty.Register(
                "LargeTilesBrush",
                typeof(Brush),
                typeof(GridRenderer), 
                new PropertyMetadata(null));

        /// <summary>
        /// The default spacing is 10. Changes are routed through OnTileSizeChanged, which rebuilds
        /// the lines.
        /// </summary>
        public static readonly DependencyProperty TileSizeProperty =
            DependencyProperty.Register(
                "TileSize",
                typeof(double),
                typeof(GridRenderer), 
                new PropertyMetadata(10d, OnTileSizeChanged));

        #endregion

        #region Private Fields

        /// <summary>
        /// These are set in OnApplyTemplate. They are null before that, or when the template lacks
        /// the part, and in either case UpdateTiles does nothing.
        /// </summary>
        private Path _smallPath;
        private Path _largePath;

        #endregion

        #region Public Properties

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        public Brush SmallTilesBrush
        {
            get { return (Brush)GetValue(SmallTilesBrushProperty); }
            set { SetValue(SmallTilesBrushProperty, value); }
        }

        public Brush LargeTilesBrush
        {
            get { return (Brush)GetValue(LargeTilesBrushProperty); }
            set { SetValue(LargeTilesBrushProperty, value); }
        }

        public double TileSize
        {
            get { return (double)GetValue(TileSizeProperty); }
            set { SetValue(TileSizeProperty, value); }
        }

        #endregion

        /// <summary>
        /// The metadata requires a static callback, so this one forwards to the instance overload
        /// for the changed control.
        /// </summary>
        private static void OnTileSizeChanged(DependencyObject o,
                                      DependencyPropertyChangedEventArgs e)
        {
            var gridRenderer = o as GridRenderer;
            if (gridRenderer != null)
                gridRenderer.OnTileSizeChanged(e);
        }

        private void OnTileSizeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var value = (double)e.NewValue;
                // Negative spacing is refused by throwing before any geometry is built.
                if (value < 0)
                {
                    throw new ArgumentException("Value must be  greater or equals than zero.", "value");
                }
                UpdateTiles();
            }
        }

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridRenderer"/> class.
        /// </summary>
        public GridRenderer()
        {
            // Looks up the default style keyed by this type. The SizeChanged handler keeps the
            // lines matching the rendered size.
            this.DefaultStyleKey = typeof(GridRenderer);
            SizeChanged += GridRenderer_SizeChanged;
        }

        #endregion

        #region Methods

        private void GridRenderer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateTiles();
        }

        public override void OnApplyTemplate()
        {
            // The parts must be fetched before drawing, since UpdateTiles skips its work while
            // either path is missing.
            BindXamlElements();
            UpdateTiles();
        }

        private void BindXamlElements()
        {
            _smallPath = GetTemplateChild(SmallPathPart) as Path;
            _largePath = GetTemplateChild(LargePathPart) as Path;
        }

        private void UpdateTiles()
        {
            if (_smallPath != null && _largePath != null)
            {
                // Zero would make the column and row counts divide by zero, so both geometries are
                // cleared instead.
                if (TileSize == 0)
                {
                    _smallPath.Data = null;
                    _largePath.Data = null;
                    return;
                }
                CreateSmallTiles(_smallPath);
                CreateLargeTiles(_largePath);
            }
        }

        [Pure]
        private void CreateSmallTiles(Path path)
        {
            // Columns and rows are rounded up, so a partial last tile still counts. Example: width
            // 95 and size 10 give 9 with remainder 5, so there are 10 columns and interior lines
            // at i = 1 to 9.
            var columns = (int)(ActualWidth / TileSize);
            var rows = (int)(ActualHeight / TileSize);
            if (!(ActualWidth % TileSize).Equals(0.0))
                columns++;
            if (!(ActualHeight % TileSize).Equals(0.0))
                rows++;
            var figures = new PathFigureCollection();
            // Lines run from 1 to columns - 1, so none is drawn on the left edge, or at x equal to
            // the width when the width divides exactly. Each line spans the full height. Skipping
            // multiples of 5 leaves, in the width-95 example, x = 10, 20, 30, 40, 60, 70, 80, 90.
            for (var i = 1; i < columns; i++)
                if (i % 5 != 0)
                {
                    PathFigure pathFigure = new PathFigure { StartPoint = new Point((i * TileSize), 0) };
                    pathFigure.Segments = new PathSegmentCollection { new LineSegment { Point = new Point(i * TileSize, ActualHeight) } };
                    figures.Add(pathFigure);
                }
            // Horizontal lines follow the same rule on rows and span the full width.
            for (var i = 1; i < rows; i++)
                if (i % 5 != 0)
                {
                    PathFigure pathFigure = new PathFigure { StartPoint = new Point(0, i * TileSize) };
                    pathFigure.Segments = new PathSegmentCollection { new LineSegment { Point = new Point(ActualWidth, i * TileSize) } };
                    figures.Add(pathFigure);
                }
            // A new geometry replaces the previous one each time, rather than the existing figures
            // being changed.
            path.Data = new PathGeometry { Figures = figures };
        }

        /// <summary>
        /// Uses the same counts as CreateSmallTiles but keeps only indices divisible by 5, so each
        /// large cell covers five by five small ones. Width 95 and size 10 give one vertical line,
        /// at x = 50.
        /// </summary>
        [Pure]
        private void CreateLargeTiles(Path path)
        {
            var columns = (int)(ActualWidth / TileSize);
            var rows = (int)(ActualHeight / TileSize);
            if (!(ActualWidth % TileSize).Equals(0.0))
                columns++;
            if (!(ActualHeight % TileSize).Equals(0.0))
                rows++;
            var figures = new PathFigureCollection();
            for (var i = 1; i < columns; i++)
                if (i % 5 == 0)
                {
                    PathFigure pathFigure = new PathFigure { StartPoint = new Point((i * TileSize), 0) };
                    pathFigure.Segments = new PathSegmentCollection { new LineSegment { Point = new Point(i * TileSize, ActualHeight) } };
                    figures.Add(pathFigure);
                }
            for (var i = 1; i < rows; i++)
                if (i % 5 == 0)
                {
                    PathFigure pathFigure = new PathFigure { StartPoint = new Point(0, i * TileSize) };
                    pathFigure.Segments = new PathSegmentCollection { new LineSegment { Point = new Point(ActualWidth, i * TileSize) } };
                    figures.Add(pathFigure);
                }
            path.Data = new PathGeometry { Figures = figures };
        }

        #endregion

    }
}

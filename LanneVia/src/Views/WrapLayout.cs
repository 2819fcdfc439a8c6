using System;
using Xamarin.Forms;

namespace LanneVia.Views
{
    /// <summary>
    /// Places its children side by side in rows and starts a new row when the next child no
    /// longer fits the width (e.g. the friends' pictures under an answer option).
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        private const double Spacing = 5;

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Size size = Arrange(widthConstraint, null);
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, new Point(x, y));
        }

        /// <summary>
        /// Walks the visible children row by row within the given width and returns the size they
        /// take; with an origin it also lays each child out at its place.
        /// </summary>
        private Size Arrange(double width, Point? origin)
        {
            double rowX = 0, rowY = 0, rowHeight = 0, usedWidth = 0;

            foreach (View child in Children)
            {
                if (!child.IsVisible)
                {
                    continue;
                }

                Size childSize = child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;

                // A child that would overflow starts the next row, unless it is the row's first.
                if (rowX > 0 && rowX + childSize.Width > width)
                {
                    rowY += rowHeight + Spacing;
                    rowX = 0;
                    rowHeight = 0;
                }

                if (origin.HasValue)
                {
                    LayoutChildIntoBoundingRegion(child, new Rectangle(origin.Value.X + rowX, origin.Value.Y + rowY, childSize.Width, childSize.Height));
                }

                rowX += childSize.Width + Spacing;
                rowHeight = Math.Max(rowHeight, childSize.Height);
                usedWidth = Math.Max(usedWidth, rowX - Spacing);
            }

            return new Size(usedWidth, rowY + rowHeight);
        }
    }
}

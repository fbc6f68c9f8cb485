using System;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace WelteNo.Common.Pdf
{
    /// <summary>
    /// Works out where an item of the given size sits on a page. The x/y coordinates act as an
    /// offset for the preset positions and as a centre point for Absolute.
    /// </summary>
    class PdfPosition
    {
        private readonly Position position;
        private readonly int xCoordinate;
        private readonly int yCoordinate;

        public PdfPosition(Position position, int XCoordinate, int YCoordinate)
        {
            this.position = position;
            xCoordinate = XCoordinate;
            yCoordinate = YCoordinate;
        }

        public XPoint CalculatePositionForPage(PdfPage page, XSize size)
        {
            // A position not handled below leaves (0, 0), so only the offset applies.
            var res = new XPoint(0, 0);

            switch (position)
            {
                case Position.TopLeft:     // x = 0, y = 0
                    res = new XPoint(0, 0);
                    break;
                case Position.TopCenter:   // x = (mediabox width - form width) / 2, y = 0
                    res = new XPoint((page.Width - size.Width) / 2, 0);
                    break;
                case Position.TopRight:    // x = mediabox width - form width, y = 0
                    res = new XPoint(page.Width - size.Width, 0);
                    break;
                case Position.MiddleLeft:     // y = (mediabox height - form height) / 2, x = 0
                    res = new XPoint(0, (page.Height - size.Height) / 2);
                    break;
                case Position.MiddleRight:    // y = (mediabox height - form height) / 2, x = mediabox width - form width
                    res = new XPoint(page.Width - size.Width, (page.Height - size.Height) / 2);
                    break;
                case Position.MiddleCenter:     // y = (mediabox height - form height) / 2, x = (mediabox width - form width) / 2
                    res = new XPoint((page.Width - size.Width) / 2, (page.Height - size.Height) / 2);
                    break;
                case Position.BottomLeft:      // y = mediabox height - form height, x = 0
                    res = new XPoint(0, page.Height - size.Height);
                    break;
                case Position.BottomRight:     // x = mediabox width - form width, y = mediabox height - form height
                    res = new XPoint(page.Width - size.Width, page.Height - size.Height);
                    break;
                case Position.BottomCenter:    // y = mediabox height - form height, x = (mediabox width - form width) / 2
                    res = new XPoint((page.Width - size.Width) / 2, page.Height - size.Height);
                    break;
                case Position.Absolute:         // x = {0}, y = {0}
                    // This case returns early because the coordinates are the item's centre, and
                    // the offset must not be added twice. (100, 200) with a size of 40x20 gives
                    // (80, 190).
                    return new XPoint(xCoordinate - (size.Width / 2), yCoordinate - (size.Height / 2));
                case Position.Random:
                    // Each call reseeds from a new Guid. Next needs a non-negative bound, so an
                    // item larger than the page throws ArgumentOutOfRangeException.
                    var rand = new Random(Guid.NewGuid().GetHashCode());
                    var randomX = (int)rand.Next((int)(page.Width - size.Width));
                    var randomY = (int)rand.Next((int)(page.Height - size.Height));
                    res = new XPoint(randomX, randomY);
                    break;
            }

            // The offset shifts every preset position. BottomRight on a 595x842 page with a 100x50
            // item and an offset of (-10, -10) gives (485, 782).
            res = new XPoint(res.X + xCoordinate, res.Y + yCoordinate);

            return res;
        }
    }
}

/*
 * Converts a zoomed and scrolled screen view into the rectangle of the page it shows, in page
 * units. The screen-to-page scale comes from the screen height when the view is top-aligned, and
 * from the screen width otherwise. Zero is top-aligned, with zoom 1, no scroll and a 1×1 screen.
 */
using System.Drawing;

namespace DorleVan.Models.Editions.Pages
{
    public sealed class ZoomedPageRegion
    {
        private readonly bool _isTopAligned;
        private readonly float _scrolledX, _scrolledY, _screenWidth, _screenHeight;

        public static ZoomedPageRegion Zero => new ZoomedPageRegion (true, 1, 0, 0, 1, 1);

        public ZoomedPageRegion (bool isTopAligned, float zoomScale, float scrolledX, float scrolledY,
            float screenWidth, float screenHeight)
        {
            ZoomScale = zoomScale;
            _isTopAligned = isTopAligned;
            _scrolledX = scrolledX;
            _scrolledY = scrolledY;
            _screenWidth = screenWidth;
            _screenHeight = screenHeight;
        }

        /// <summary>
        /// Top-aligned example: screen 400×800, page 1000×2000, zoom 2, scroll (100,200). The scale
        /// is 2000/800 = 2.5 and the origin is (100·2.5/2, 200·2.5/2) = (125,250). The visible
        /// height is 2000/2 = 1000 and the width 1000·0.5 = 500, giving (125,250)–(625,1250). A
        /// zero zoom or screen size yields infinities or NaN, not an exception.
        /// </summary>
        public (PointF TopLeft, PointF BottomRight) GetPoints(float pageWidth, float pageHeight)
        {
            if (_isTopAligned)
            {
                float paperAspectRatio = _screenWidth / _screenHeight;
                float scaleFactor = pageHeight / _screenHeight;
                float scrolledX = _scrolledX * scaleFactor / ZoomScale;
                float scrolledY = _scrolledY * scaleFactor / ZoomScale;

                return (new PointF (scrolledX, scrolledY),
                        new PointF (
                            scrolledX + (pageHeight / ZoomScale) * paperAspectRatio, 
                            scrolledY + (pageHeight / ZoomScale))
                        );
            }
            else
            {
                // Here the ratio is height over width, so the visible width equals pageWidth/zoom
                // and the height is that width times this ratio.
                float paperAspectRatio = _screenHeight / _screenWidth;
                float scaleFactor = pageWidth / _screenWidth;
                float scrolledX = _scrolledX * scaleFactor / ZoomScale;
                float scrolledY = _scrolledY * scaleFactor / ZoomScale;

                return (new PointF (scrolledX, scrolledY),
                        new PointF (
                            scrolledX + (pageWidth / ZoomScale),
                            scrolledY + (pageWidth / ZoomScale) * paperAspectRatio
                        )
                    );
            }  
        }

        public float ZoomScale { get; }
    }
}

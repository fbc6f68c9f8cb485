/*
 * Holds the settings a caller chooses for one print request: color mode, duplex, orientation, copy
 * count, fit-to-page behavior and page ranges. Each option is an enum with fixed underlying
 * values.
 */
using System;
using System.Collections.Generic;

namespace WelteNo.Common.CloudPrinting
{
    public class PrintOptions
    {
        public enum Color
        {
            STANDARD_COLOR = 0,
            /// <summary>
            /// COLOR is an alias, so COLOR and STANDARD_COLOR are both 0 and compare equal.
            /// </summary>
            COLOR = STANDARD_COLOR,
            STANDARD_MONOCHROME = 1,
            /// <summary>
            /// AUTO is 4, so the values 2 and 3 have no name in this enum.
            /// </summary>
            AUTO = 4
        }
        public enum PageOrientation
        {
            PORTRAIT,
            LANDSCAPE,
            AUTO
        }

        public enum Duplex
        {
            NO_DUPLEX,
            /// <summary>
            /// SINGLE_SIDED aliases NO_DUPLEX (0), which leaves LONG_EDGE at 1 and SHORT_EDGE at 2.
            /// </summary>
            SINGLE_SIDED = NO_DUPLEX,
            LONG_EDGE,
            SHORT_EDGE,
        }

        public enum FitToPage
        {
            NO_FITTING,
            FIT_TO_PAGE,
            GROW_TO_PAGE,
            SHRINK_TO_PAGE,
            FILL_PAGE
        }
        public Color ColorType { get; set; }
        public Duplex DuplexType { get; set; }
        public PageOrientation PageOrientationType { get; set; }
        public int Copies { get; set; }
        public FitToPage FitToPageType { get; set; }
        /// <summary>
        /// Each tuple pairs a start page with a nullable end page.
        /// </summary>
        public List<Tuple<int, int?>> PageRanges { get; set; }
    }
}

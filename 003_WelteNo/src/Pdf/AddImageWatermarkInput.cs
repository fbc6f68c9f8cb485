using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// Image watermark input parameters
    /// </summary>
    public class AddImageWatermarkInput : WFActionInput
    {
        /// <summary>
        /// Gets or sets the document URL.
        /// </summary>
        /// <value>The document URL.</value>
        public string DocumentUrl { get; set; }

        /// <summary>
        /// Gets or sets the image file URL.
        /// </summary>
        /// <value>The image file URL.</value>
        public string ImageFileUrl { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public int Position { get; set; }

        /// <summary>
        /// Gets or sets the layer.
        /// </summary>
        /// <value>The layer.</value>
        public int Layer { get; set; }

        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        /// <value>The rotation.</value>
        public int Rotation { get; set; }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        /// <value>The scale.</value>
        public int Scale { get; set; }

        /// <summary>
        /// Gets or sets the start page.
        /// </summary>
        /// <value>The start page.</value>
        public int StartPage { get; set; }

        /// <summary>
        /// Gets or sets the end page.
        /// </summary>
        /// <value>The end page.</value>
        public int EndPage { get; set; }

        /// <summary>
        /// Gets or sets the interval page.
        /// </summary>
        /// <value>The interval page.</value>
        public int IntervalPage { get; set; }

        /// <summary>
        /// Gets or sets the login pass token.
        /// </summary>
        /// <value>The login pass token.</value>
        public string TokenOrLoginPass { get; set; }

        /// <summary>
        /// Gets or sets the horizontal position depends on the position.
        /// </summary>
        /// <value>The horizontal position.</value>
        public int XCoordinate { get; set; }

        /// <summary>
        /// Gets or sets the vertical position depends on the position.
        /// </summary>
        /// <value>The vertical position.</value>
        public int YCoordinate { get; set; }
    }
}

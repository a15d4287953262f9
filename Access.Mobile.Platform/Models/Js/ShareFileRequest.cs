namespace Access.Mobile.Platform.Models.Js
{
    public class ShareFileRequest
    {
        /// <summary>
        /// Largest width or height, in pixels, that an image is scaled down towards.
        /// </summary>
        public int MaxSize { get; set; }
        /// <summary>
        /// JPEG quality as a fraction: 0.8 encodes at quality 80.
        /// </summary>
        public double Compression { get; set; }
    }
}

/*
 * Photo capture outcome, Ok, Abort or Error, with the image bytes.
 */
namespace TelviNix.Model
{
    public class TakePictureResult
    {
        public enum Result { Ok, Abort, Error }
        public Result result { get; set; }
        public byte[] image { get; set; }
    }
}

/*
 * Pairs a file name with the error report text for it.
 */
namespace TelviNix.Model
{
    public class SynchronizationErrorReport
    {
        public string fileName { get; set; }
        public string report { get; set; }
    }
}

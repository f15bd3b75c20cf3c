/*
 * Carries the outcome of an image edit: the image stream, whether it was edited, and related ids.
 */
using System.IO;

namespace TelviNix.Model.Helper
{
    public class EditImageResult
    {
        public Stream Image { get; set; }
        public bool IsEdited { get; set; }
        public long LastInsertedId { get; set; }
        public int? Type { get; set; }
        public int? PhotoRefId { get; set; }
    }
}

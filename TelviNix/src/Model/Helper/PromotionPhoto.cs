/*
 * Holds promotion photo bytes with an edited flag and an id.
 */
namespace TelviNix.Model.Helper
{
    public class PromotionPhoto
    {
        public byte[] Image { get; set; }
        public bool Edited { get; set; }
        public long Id { get; set; }
    }
}

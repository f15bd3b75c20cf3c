/*
 * sqlite-net row for a promotion type, keyed by Id, with a display order, an enabled flag and a
 * NoteField switch.
 */
namespace TelviNix.Model
{
    public class PromotionType
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public bool Enabled { get; set; }
        public bool NoteField { get; set; }

        /// <summary>
        /// Joins every column into 'Name: value' pairs separated by ' - ', for logging.
        /// </summary>
        public override string ToString()
        {
            return "Id: " + Id  +
                   " - Description: " + Description +
                   " - Order: " + Order +
                   " - Enabled: " + Enabled +
                   " - NoteField: " + NoteField;
        }
    }
}

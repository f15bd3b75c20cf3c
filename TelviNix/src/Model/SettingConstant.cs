/*
 * Name-value setting row; SettingName is the primary key, so each name appears once.
 */
namespace TelviNix.Model
{
    public class SettingConstant
    {
        [SQLite.PrimaryKey]
        public string SettingName { get; set; }
        public string Value { get; set; }
    }
}

/*
 * Maps the Settings table: one string value per string key, such as MigrationKey.
 */
using MeltaRo;
using SQLite;

namespace WorkingHours
{
    [PreserveAttribute(AllMembers = true)]
    [TableAttribute("Settings")]
    internal sealed class Setting
    {
        [PrimaryKey]
        public string SettingId { get; set; }
        public string Value { get; set; }
    }
}

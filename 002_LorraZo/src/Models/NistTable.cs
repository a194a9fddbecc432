using SQLite;

namespace LorraZo.Models
{
    /// <summary>
    /// A blacklisted password in nist.db.
    /// </summary>
    [Table("nist")]
    public class NistTable
    {
        [Column("id")]
        public int Id { get; set; }
        [Column("check")]
        public string Check { get; set; }
    }
}

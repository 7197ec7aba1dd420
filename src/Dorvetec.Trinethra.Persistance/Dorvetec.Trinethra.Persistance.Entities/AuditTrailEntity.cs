/*
 * EF entity for one audit row: which table, which row by key value, which column, the old and new
 * values as text, who changed it and when.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dorvetec.Trinethra.Persistance.Entities
{
    public class AuditTrailEntity
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int AuditTrailID { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string DataTableModelName { get; set; }

        /// <summary>
        /// A key of any type is stored as text of up to 50 characters.
        /// </summary>
        [Column(TypeName = "VARCHAR"), StringLength(50)]
        public string pkValue { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string ColumnName { get; set; }

        /// <summary>
        /// Old and new values are held as varchar(500) text, whatever the type of the changed
        /// column.
        /// </summary>
        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string OldValue { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(500)]
        public string NewValue { get; set; }

        [Column(TypeName = "VARCHAR"), StringLength(100)]
        public string UpdatedBy { get; set; }

        public DateTime DateUpdated { get; set; }
    }
}

using System;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// One audit trail row: a changed column of a table row, or an event written by the program.
    /// </summary>
    public class AuditTrailModel
    {
        public string TableName { get; set; }
        public string PrimaryKey { get; set; }
        public string ColumnName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public DateTime Date { get; set; }
        public string Action { get; set; }
    }
}

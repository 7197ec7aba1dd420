// Stands in for EF6's SQL Server migration SQL generator on SQLite (System.Data.SQLite ships none): turns the
// migrations' operations into SQLite DDL. Schemas ("dbo.") are dropped; foreign keys are written inside CREATE TABLE
// (SQLite adds none to an existing table); index names carry their table (SQLite index names are per database);
// a column's type or nullability change (AlterColumn) needs a table rebuild in SQLite and is left out: SQLite
// columns take values by affinity.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Dorvetec.Trinethra.SQLiteMigrations
{
    public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        private readonly DbProviderServices services;

        public SQLiteMigrationSqlGenerator(DbProviderServices services)
        {
            this.services = services;
        }

        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var operations = migrationOperations.ToList();
            var created = new HashSet<string>(operations.OfType<CreateTableOperation>().Select(o => Name(o.Name)));
            var statements = new List<MigrationStatement>();
            foreach (var operation in operations)
            {
                string sql = null;
                // No statement comes from any operation without a case below, among them
                // AlterColumn, AddPrimaryKey, DropPrimaryKey, DropForeignKey and MoveTable, where
                // EF6's SQL Server generator writes SQL for each.
                switch (operation)
                {
                    case CreateTableOperation create:
                        // An AddForeignKey takes effect only when its dependent table is created
                        // in the same batch, where it is folded into that CREATE TABLE; for an
                        // existing table it yields nothing, since the switch has no case for it.
                        sql = CreateTable(create, operations.OfType<AddForeignKeyOperation>().Where(f => Name(f.DependentTable) == Name(create.Name)));
                        break;
                    case AddColumnOperation add:
                        sql = "ALTER TABLE " + Quote(add.Table) + " ADD COLUMN " + Column(add.Column, true);
                        break;
                    case DropColumnOperation drop:
                        sql = "ALTER TABLE " + Quote(drop.Table) + " DROP COLUMN " + Quote(drop.Name);
                        break;
                    case CreateIndexOperation index:
                        sql = "CREATE " + (index.IsUnique ? "UNIQUE " : "") + "INDEX " + IndexName(index.Table, index.Name) + " ON " + Quote(index.Table)
                            + " (" + string.Join(", ", index.Columns.Select(Quote)) + ")";
                        break;
                    case DropIndexOperation dropIndex:
                        // IF EXISTS keeps the drop of a missing index from failing. Names carry
                        // their table, so table dbo.Jobs with index IX_Status gives
                        // "Jobs_IX_Status", matching what CreateIndex wrote.
                        sql = "DROP INDEX IF EXISTS " + IndexName(dropIndex.Table, dropIndex.Name);
                        break;
                    case DropTableOperation dropTable:
                        sql = "DROP TABLE " + Quote(dropTable.Name);
                        break;
                    case RenameTableOperation rename:
                        sql = "ALTER TABLE " + Quote(rename.Name) + " RENAME TO " + Quote(rename.NewName);
                        break;
                    case RenameColumnOperation renameColumn:
                        sql = "ALTER TABLE " + Quote(renameColumn.Table) + " RENAME COLUMN " + Quote(renameColumn.Name) + " TO " + Quote(renameColumn.NewName);
                        break;
                    case SqlOperation raw:
                        sql = raw.Sql;
                        break;
                    case HistoryOperation history:
                        foreach (var tree in history.CommandTrees)
                        {
                            statements.Add(new MigrationStatement { Sql = Inline(services.CreateCommandDefinition(tree).CreateCommand()) });
                        }
                        break;
                }
                if (sql != null)
                {
                    statements.Add(new MigrationStatement { Sql = sql });
                }
            }
            return statements;
        }

        private string CreateTable(CreateTableOperation create, IEnumerable<AddForeignKeyOperation> foreignKeys)
        {
            var key = create.PrimaryKey?.Columns ?? new List<string>();
            var parts = new List<string>();
            foreach (var column in create.Columns)
            {
                // SQLite gives AUTOINCREMENT only to a single-column INTEGER PRIMARY KEY, so an
                // identity becomes one only when it is the whole key; an identity column inside a
                // composite key gets no numbering, unlike SQL Server's IDENTITY.
                if (key.Count == 1 && key[0] == column.Name && column.IsIdentity)
                {
                    parts.Add(Quote(column.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL");
                }
                else
                {
                    parts.Add(Column(column, false));
                }
            }
            if (key.Count > 0 && !parts.Any(p => p.Contains("PRIMARY KEY")))
            {
                parts.Add("PRIMARY KEY (" + string.Join(", ", key.Select(Quote)) + ")");
            }
            foreach (var foreignKey in foreignKeys)
            {
                parts.Add("FOREIGN KEY (" + string.Join(", ", foreignKey.DependentColumns.Select(Quote)) + ") REFERENCES "
                    + Quote(foreignKey.PrincipalTable) + " (" + string.Join(", ", foreignKey.PrincipalColumns.Select(Quote)) + ")"
                    + (foreignKey.CascadeDelete ? " ON DELETE CASCADE" : ""));
            }
            return "CREATE TABLE " + Quote(create.Name) + " (" + string.Join(", ", parts) + ")";
        }

        private string Column(ColumnModel column, bool added)
        {
            var sql = new StringBuilder(Quote(column.Name) + " " + StoreType(column));
            if (column.IsNullable == false)
            {
                sql.Append(" NOT NULL");
            }
            if (column.DefaultValue != null)
            {
                sql.Append(" DEFAULT " + Literal(column.DefaultValue));
            }
            else if (!string.IsNullOrEmpty(column.DefaultValueSql))
            {
                sql.Append(" DEFAULT (" + column.DefaultValueSql + ")");
            }
            else if (added && column.IsNullable == false)
            {
                sql.Append(" DEFAULT " + Literal(column.ClrDefaultValue ?? (column.Type == PrimitiveTypeKind.DateTime ? (object)new DateTime(1900, 1, 1) : "")));
            }
            return sql.ToString();
        }

        private static string StoreType(ColumnModel column)
        {
            switch (column.Type)
            {
                case PrimitiveTypeKind.Boolean: return "bit";
                case PrimitiveTypeKind.Byte: return "tinyint";
                case PrimitiveTypeKind.Int16: return "smallint";
                case PrimitiveTypeKind.Int32: return "int";
                case PrimitiveTypeKind.Int64: return "integer";
                case PrimitiveTypeKind.Double: return "float";
                case PrimitiveTypeKind.Single: return "real";
                case PrimitiveTypeKind.Decimal: return "decimal";
                case PrimitiveTypeKind.DateTime: return "datetime";
                case PrimitiveTypeKind.Guid: return "uniqueidentifier";
                case PrimitiveTypeKind.Binary: return "blob";
                default:
                    return (column.IsUnicode == false ? "varchar" : "nvarchar") + (column.MaxLength.HasValue ? "(" + column.MaxLength + ")" : "");
            }
        }

        private static string Inline(DbCommand command)
        {
            var sql = command.CommandText;
            foreach (DbParameter parameter in command.Parameters.Cast<DbParameter>().OrderByDescending(p => p.ParameterName.Length))
            {
                var name = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
                sql = sql.Replace(name, Literal(parameter.Value));
            }
            return sql;
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case byte[] bytes:
                    return "X'" + string.Concat(bytes.Select(b => b.ToString("X2"))) + "'";
                case bool flag:
                    return flag ? "1" : "0";
                case DateTime date:
                    return "'" + date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                case string text:
                    return "'" + text.Replace("'", "''") + "'";
                case IFormattable number:
                    return number.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        private static string IndexName(string table, string name)
        {
            return Quote(Name(table) + "_" + name);
        }

        private static string Name(string name)
        {
            int dot = name.IndexOf('.');
            return dot >= 0 ? name.Substring(dot + 1) : name;
        }

        private static string Quote(string name)
        {
            return "\"" + Name(name) + "\"";
        }
    }
}

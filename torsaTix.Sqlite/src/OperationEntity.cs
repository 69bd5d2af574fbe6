/*
 * Base for operation rows, giving each one an auto-incremented integer key.
 */
using System;
using SQLite;

namespace torsaTix.Sqlite
{
    public class OperationEntity
    {
        [PrimaryKey]
        [AutoIncrement]
        public Int32 Id { get; set; }
    }
}

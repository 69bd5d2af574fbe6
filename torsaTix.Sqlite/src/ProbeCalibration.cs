/*
 * Stores zero and slope calibration times, linked to a device info row.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace torsaTix.Sqlite
{
    [Table(nameof(ProbeCalibration))]
    public class ProbeCalibration : OperationEntity
    {
        /// <summary>
        /// Holds the uint PrimaryKey of the linked DeviceInfoEntity row.
        /// </summary>
        [ForeignKey(typeof(DeviceInfoEntity))]
        public uint ProbePrimaryKey { get; set; }
        public DateTime ZeroCal { get; set; }
        public DateTime SlopeCal { get; set; }
    }
}

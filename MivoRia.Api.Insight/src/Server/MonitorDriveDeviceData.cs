/*
 * Holds a snapshot of one drive: its name, total size and free bytes, filled from DriveInfo by
 * Update. Used space and both percentages are derived whenever they are read. Clone copies the
 * three fields, and CompareTo orders snapshots by name, ignoring case.
 */
using System;
using System.IO;

using MivoRia.Api.Insight.Core;

namespace MivoRia.Api.Insight.Server
{
    using ICloneable = System.ICloneable;


    public class MonitorDriveDeviceData : ICloneable, IComparable<MonitorDriveDeviceData>
    {
        private long _totalFreeSpace;

        private long _totalSize;

        private string _name;


        public double AvailPercentage
        {
            get { return MathUtility.GetPercentage(_totalFreeSpace, _totalSize); }
        }

        public double UsedPercentage
        {
            get { return MathUtility.GetPercentage(TotalUsedSpace, _totalSize); }
        }


        public long TotalFreeSpace
        {
            get { return _totalFreeSpace; }
            set { _totalFreeSpace = value; }
        }

        public long TotalUsedSpace
        {
            // Derived rather than stored; a size of 500 with 200 free gives 300 used.
            get { return _totalSize - _totalFreeSpace; }
        }


        public long TotalSize
        {
            get { return _totalSize; }
            set { _totalSize = value; }
        }


        public string Name
        {
            get { return _name; }
            // Update writes _name directly and does not pass through this setter.
            set { ConfigParameter.SetMember(ref _name, value, 8, "MonitorDriveDeviceData.Name", ConfigParameter.SetMemberOptions.None); }
        }

        public char NameLetter
        {
            // Throws when _name is null or empty, as it is after the parameterless constructor
            // until a name is set.
            get { return _name[0]; }
        }


        public MonitorDriveDeviceData()
        {
        }

        public MonitorDriveDeviceData(DriveInfo drive)
        {
            Update(drive);
        }

        public MonitorDriveDeviceData(MonitorDriveDeviceData copyFrom)
        {
            _name = copyFrom._name;
            _totalFreeSpace = copyFrom._totalFreeSpace;
            _totalSize = copyFrom._totalSize;
        }


        public object Clone()
        {
            return new MonitorDriveDeviceData(this);
        }

        public int CompareTo(MonitorDriveDeviceData other)
        {
            // The comparison is ordinal and ignores case, so "c:\" and "C:\" compare equal.
            return string.Compare(_name, other._name, StringComparison.OrdinalIgnoreCase);
        }

        public void Update(DriveInfo drive)
        {
            // When the drive is not ready, the sizes keep their previous values (zero on a new
            // object), but the name is still refreshed.
            if (drive.IsReady)
            {
                _totalSize = drive.TotalSize;
                _totalFreeSpace = drive.TotalFreeSpace;
            }

            _name = drive.Name;
        }
    }
}

/*
 * Maps one row of push_notifications_user through LINQ to SQL. Each row pairs a user id with a
 * device token, operating system type, status and registration date, and carries change and create
 * dates.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="push_notifications_user")]
    public class PushNotificationsUser
    {
        /// <summary>
        /// Database-generated key, which AutoSync.OnInsert copies back onto the object after
        /// insert.
        /// </summary>
        [Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
        public int Id
        {
            get;
            set;
        }
        [Column(Name="user_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int UserId
        {
            get;
            set;
        }
        [Column(Name="device_token", DbType="NVARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string DeviceToken
        {
            get;
            set;
        }
        [Column(Name="registration_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public DateTime RegistrationDate
        {
            get;
            set;
        }
        [Column(Name="operating_system_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte OperatingSystemTypeId
        {
            get;
            set;
        }
        [Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte StatusTypeId
        {
            get;
            set;
        }
        /// <summary>
        /// Unlike Id, neither date below is generated by the database, so both are sent as set on
        /// the object. An unset value is DateTime.MinValue, which is earlier than the 1753 start of
        /// SQL DATETIME. UpdateCheck.Never keeps both dates out of the concurrency check on update.
        /// </summary>
        [Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime ChangeDate
        {
            get;
            set;
        }
        [Column(Name="create_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }
    }
}

using System;
using System.Globalization;
using UnityEngine;

namespace SelviNia.Utilities
{
    /// <summary>
    /// A serializable point in time (JsonUtility cannot store DateTime), kept as a sortable string
    /// that is also safe inside file names.
    /// </summary>
    [Serializable]
    public class Timestamp
    {
        private const string format = "yyyy-MM-dd_HH-mm-ss";

        /// <summary>
        /// Loca ids whose texts are .NET date format strings, e.g. "dd.MM.yyyy".
        /// </summary>
        public static string datetimeMediumLocaId = "ui_datetime_medium";
        public static string datetimeLongLocaId = "ui_datetime_long";

        public string dateTimeString;

        public Timestamp() : this(DateTime.Now)
        {
        }

        public Timestamp(DateTime dateTime)
        {
            dateTimeString = dateTime.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// DateTime.MinValue when the stored string cannot be read.
        /// </summary>
        public DateTime dateTime
        {
            get
            {
                if (DateTime.TryParseExact(dateTimeString, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed) ||
                    DateTime.TryParse(dateTimeString, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                {
                    return parsed;
                }
                return DateTime.MinValue;
            }
        }

        public override bool Equals(object obj)
        {
            return obj is Timestamp other && other.dateTimeString == dateTimeString;
        }

        public override int GetHashCode()
        {
            return dateTimeString != null ? dateTimeString.GetHashCode() : 0;
        }
    }
}

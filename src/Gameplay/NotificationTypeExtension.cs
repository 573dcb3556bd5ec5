/*
 * Gives NotificationType name strings and numeric-value strings from two arrays filled once from
 * Enum.GetValues when the class is first used, so repeated calls return the same stored strings.
 * NONE bypasses the arrays and is converted directly.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SelviNia.Audio;
using SelviNia.Configs;
using SelviNia.Loca;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Assertions;

#endregion

namespace SelviNia.Gameplay
{
    public static class NotificationTypeExtension
    {
        static readonly string[] cachedNotificationsStrings =
            GetEnumStrings();
        static readonly string[] cachedNotificationsValuesString =
            GetEnumValueStrings();

        static string[] GetEnumStrings()
        {
            IList list =
                Enum.GetValues(typeof(NotificationType));
            var array = new string[list.Count];
            // Slot i holds the i-th value in Enum.GetValues order. The lookups below index by
            // numeric value, so they rely on each NotificationType's number equalling its position
            // in that order.
            for (int i = 0; i < list.Count - 1; i++)
                array[i] = list[i].ToString();

            return array;
        }

        static string[] GetEnumValueStrings()
        {
            IList list =
                Enum.GetValues(typeof(NotificationType));
            var array = new string[list.Count];
            for (int i = 0; i < list.Count - 1; i++)
                array[i] = ((int)list[i]).ToString();

            return array;
        }

        /// <summary>
        /// Example: a value numbered 3 returns cachedNotificationsStrings[3], which was filled from
        /// list[3].ToString().
        /// </summary>
        public static string ToStringCached(
            this NotificationType notificationType) =>
            notificationType == NotificationType.NONE
                ? notificationType.ToString()
                : cachedNotificationsStrings[(int)notificationType];

        public static string ToValueStringCached(
            this NotificationType notificationType) =>
            notificationType == NotificationType.NONE
                ? ((int)notificationType).ToString()
                : cachedNotificationsValuesString
                    [(int)notificationType];
    }
}

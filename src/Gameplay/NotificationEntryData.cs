/*
 * Holds one notification as a type, a localization ID and localization tag parameters, and is
 * serializable so it can be stored in PlayerData's notification list. Update replaces all three
 * values, and UpdateToColorStyle wraps every parameter in a LocaTagStyle that carries the
 * notification colour style.
 */
#region

using System;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Loca;

#endregion

namespace SelviNia.Gameplay
{
    [Serializable]
    public class NotificationEntryData
    {
        /// <summary>
        /// These defaults mark an entry with no type and no message.
        /// </summary>
        public NotificationType     notificationType = NotificationType.NONE;
        public string               messageLocaID    = string.Empty;
        public LocaTag[]          locaParams;

        public NotificationEntryData()
        {
        }

        public
            NotificationEntryData(NotificationType notificationType, string messageLocaID)
        {
            this.notificationType = notificationType;
            this.messageLocaID    = messageLocaID;
        }

        public
            void Update(NotificationType notificationType, string messageLocaID, LocaTag[] locaParams)
        {
            this.notificationType = notificationType;
            this.messageLocaID    = messageLocaID;
            this.locaParams       = locaParams;
        }

        /// <summary>
        /// Expects locaParams to be set, because the parameterless and two-argument constructors
        /// leave it null. All rewrapped tags share one style list instance.
        /// </summary>
        public void UpdateToColorStyle()
        {
            List<LocaStyleType> locaStyles =
                new List<LocaStyleType> { LocaStyleType.STYLE_COLOR_NOTIFICATION };
            for (int i = 0; i < locaParams.Length; i++)
            {
                LocaTagStyle locaTag = new LocaTagStyle(locaParams[i]);
                locaTag.locaStyles = locaStyles;
                locaParams[i]      = locaTag;
            }
        }

    }

}

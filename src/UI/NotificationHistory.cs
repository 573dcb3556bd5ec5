/*
 * Queues pop-ups for unlocked decks, unlocked buildings, keep upgrades and completed quests, and
 * shows them one at a time while also adding entries to the history panel. Each Trigger method
 * builds a data object and adds it to the shared list unless ContainsNotification reports a match.
 * Playback starts only when that new object is the list's sole item. TriggerNextNotification reads
 * the head of the list and routes it by runtime type to a pop-up component. That pop-up's
 * completion callback removes the head and calls TriggerNextNotification again, so the list drains
 * in order. While either pause flag is set, playback waits in a polling task that resumes it once
 * both clear.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Settings;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace SelviNia.UI
{
    public class NotificationHistory : MonoBehaviour
    {
        [SerializeField] private NotificationHistoryPanel notificationHistoryPanel;
        [SerializeField] private NotificationFilterCloser notificationFiltersCloser;
        [FormerlySerializedAs("unlockDeckNotification")] [SerializeField] private UnlockDeckAndBuildingNotification unlockDeckAndBuildigNotification;
        /// <summary>
        /// When true, the history panel is closed instantly and set to Disabled while each pop-up
        /// plays, then put back at its saved position when the pop-up finishes.
        /// </summary>
        [SerializeField] private bool hidePanelOnNewNotification = true;
        /// <summary>
        /// Seconds between pause checks in WaitTilActive.
        /// </summary>
        [SerializeField] private float waitTimeWhenPaused = 0.5f;
        [SerializeField] private UpgradeKeepNotification upgradeKeepNotification;
        [SerializeField] private QuestCompletedNotification questCompletedNotification;
        public NotificationHistoryPanel          GetNotificationHistoryPanel => notificationHistoryPanel;

        /// <summary>
        /// Checked together with CurrentSettings.isPaused. After both clear, the waiting poll
        /// resumes playback within about waitTimeWhenPaused seconds.
        /// </summary>
        public bool                              IsPaused { get; set; } = false;
        /// <summary>
        /// Index 0 is the notification on screen, or the one waiting out a pause. It is removed
        /// only in a pop-up's completion callback, so a count of 1 right after adding means nothing
        /// else is playing.
        /// </summary>
        private  List<NotificationData>          notificationQueue = new List<NotificationData>();


        /// <summary>
        /// Used by the pop-up callbacks so each shown unlock or upgrade also appears in the history
        /// list.
        /// </summary>
        public void AddNotificationEntry(NotificationType notificationType, string locaID, Loca.LocaTag[] locaParams)
        {
            notificationHistoryPanel.AddNotificationEntry(notificationType, locaID, locaParams);
        }

        /// <summary>
        /// Passes prebuilt entry data through. The panel's overload for this does not record it in
        /// the game again or raise the add events.
        /// </summary>
        public void AddNotificationEntry(NotificationEntryData notificationEntryData)
        {
            notificationHistoryPanel.AddNotificationEntry(notificationEntryData);
        }

        public void HideNotificationFilters()
        {
            notificationFiltersCloser.Hide();
        }

        public void ToggleNotificationPanel()
        {
            notificationHistoryPanel.TogglePanel();
        }

        /// <summary>
        /// Example: with an empty list, a call for a deck leaves one item that is this new object,
        /// so playback starts. A repeat call while that deck is showing is not added, the head is
        /// still the older object, and nothing restarts.
        /// </summary>
        public void TriggerDeckUnlockNotification(DeckType newlyUnlockedDeck)
        {
            UnlockDeckNotificationData unlockDeckNotificationData = new UnlockDeckNotificationData(newlyUnlockedDeck);
            if (!notificationQueue.ContainsNotification(unlockDeckNotificationData))
            {
                notificationQueue.Add(unlockDeckNotificationData);
            }

            // Only the request that was just queued into an empty queue starts playback; a
            // dropped duplicate must not show the pop-up on screen a second time.
            if (notificationQueue.Count == 1 && notificationQueue[0] == unlockDeckNotificationData)
            {
                TriggerNextNotification();
            }
        }
        

        /// <summary>
        /// One queued item may carry several buildings. Each building becomes its own history entry
        /// once the pop-up closes.
        /// </summary>
        public void TriggerBuildingUnlockNotification(DeckType deckType, int deckLevel, List<BuildingType> newlyUnlockedBuildings)
        {
            UnlockBuildingNotificationData unlockBuildingNotificationData = new UnlockBuildingNotificationData(deckType, deckLevel, newlyUnlockedBuildings);
            if (!notificationQueue.ContainsNotification(unlockBuildingNotificationData))
            {
                notificationQueue.Add(unlockBuildingNotificationData);
            }
            
            if (notificationQueue.Count == 1 && notificationQueue[0] == unlockBuildingNotificationData)
            {
                TriggerNextNotification();
            }
        }
        

        /// <summary>
        /// The pop-up component's level is assigned here, when the step is queued rather than when
        /// it is shown, and only for a step that is not already queued.
        /// </summary>
        public void TriggerKeepUpgradeNotification(KeepUpgradeStep keepUpgradeStep)
        {
            UpgradeKeepNotificationData upgradeKeepNotificationData = new UpgradeKeepNotificationData(keepUpgradeStep);
            
            if (!notificationQueue.ContainsNotification(upgradeKeepNotificationData))
            {
                upgradeKeepNotification.KeepUpgradeNotificationLevel = keepUpgradeStep.playerLevel;
                notificationQueue.Add(upgradeKeepNotificationData);
            }
            
            if (notificationQueue.Count == 1 && notificationQueue[0] == upgradeKeepNotificationData)
            {
                TriggerNextNotification();
            }
        }
        
        /// <summary>
        /// Unlike the unlock paths, a completed quest adds no history entry in this class.
        /// </summary>
        public void TriggerQuestCompletedNotification(Objectives.QuestObjective questObjective)
        {
            QuestCompletedNotificationData questCompletedNotificationData = new QuestCompletedNotificationData(questObjective);
            
            if (!notificationQueue.ContainsNotification(questCompletedNotificationData))
            {
                notificationQueue.Add(questCompletedNotificationData);
            }
            
            if (notificationQueue.Count == 1 && notificationQueue[0] == questCompletedNotificationData)
            {
                TriggerNextNotification();
            } 
        }


        /// <summary>
        /// An empty list does nothing, which ends the callback chain until a Trigger method adds an
        /// item again.
        /// </summary>
        private void TriggerNextNotification()
        {
            if (notificationQueue.Count > 0)
            {
                // The head stays queued during a pause, so the same notification is shown after
                // resuming. The poll runs without being awaited, and its exceptions go to
                // TaskHelper.LogExceptions.
                if (CurrentSettings.isPaused || IsPaused)
                {
                    TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(WaitTilActive()));
                    return;
                }

                NotificationData notificationData = notificationQueue[0];

                // The panel is closed before it is disabled because ClosePanel returns early in
                // the Disabled state. ClosePanel also saves the position that
                // OpenPanelAtLastPosition restores afterwards.
                if (hidePanelOnNewNotification)
                {
                    notificationHistoryPanel.ClosePanel(true);
                    notificationHistoryPanel.DisablePanelInteraction();
                }

                // A type matching none of the four checks is left at the head and the chain stops.
                if (notificationData is UnlockDeckNotificationData)
                {
                    UnlockDeck(notificationData);
                    return;
                }

                if (notificationData is UnlockBuildingNotificationData)
                {
                    UnlockBuilding(notificationData);
                    return;
                }

                if (notificationData is UpgradeKeepNotificationData)
                {
                    UnlockUpgradeKeep(notificationData);
                    return;
                }

                if (notificationData is QuestCompletedNotificationData)
                {
                    QuestCompleted(notificationData);
                }
            }
        }

        private void QuestCompleted(NotificationData notificationData)
        {
            var questCompleteNotificationData = (QuestCompletedNotificationData)notificationData;
            questCompletedNotification.Show(questCompleteNotificationData, () =>
            {
                if(hidePanelOnNewNotification)
                {
                    notificationHistoryPanel.OpenPanelAtLastPosition();
                }
                // The head must be removed before the recursive call. TriggerNextNotification
                // reads index 0, so skipping the removal would replay the same notification.
                notificationQueue.RemoveAt(0);
                TriggerNextNotification();
            });
        }

        /// <summary>
        /// The history entry is added only after the pop-up closes and the panel is restored.
        /// </summary>
        private void UnlockDeck(NotificationData notificationData)
        {
            UnlockDeckNotificationData     unlockDeckNotificationData = (UnlockDeckNotificationData) notificationData;
            DeckType                       deckType                   = unlockDeckNotificationData.newlyUnlockedDeck;
            Configurations._configs.decks.GetDeckByType(deckType);

            unlockDeckAndBuildigNotification.ShowDeckUnlockNotification(unlockDeckNotificationData, () =>
            {
                if(hidePanelOnNewNotification)
                {
                    notificationHistoryPanel.OpenPanelAtLastPosition();
                }
                
                const NotificationType notificationType    = NotificationType.UnlockDeck;
                string                 notificationLocaID  = unlockDeckAndBuildigNotification.DeckNotificationLocaId;
                Loca.LocaTag[]         locaTags            = unlockDeckNotificationData.GetLocaTags();
                
                AddNotificationEntry(notificationType, notificationLocaID,  locaTags);
                
                notificationQueue.RemoveAt(0);
                TriggerNextNotification();
            });
        }

        private void UnlockBuilding(NotificationData notificationData)
        {
            UnlockBuildingNotificationData unlockBuildingNotificationData = (UnlockBuildingNotificationData) notificationData;
            Configurations._configs.decks.GetDeckByType(unlockBuildingNotificationData.deckType);
            unlockDeckAndBuildigNotification.ShowBuildingUnlockNotification((UnlockBuildingNotificationData) notificationData, () =>
            {
                if(hidePanelOnNewNotification)
                {
                    notificationHistoryPanel.OpenPanelAtLastPosition();
                }

                // One entry per newly unlocked building, with loca tags taken by index i.
                for (int i = 0; i < unlockBuildingNotificationData.newlyUnlockedBuildings.Count; i++)
                {
                    const NotificationType notificationType    = NotificationType.UnlockBuilding;
                    string                 notificationLocaID  = unlockDeckAndBuildigNotification.BuildingNotificationLocaId;
                    Loca.LocaTag[]         locaTags            = unlockBuildingNotificationData.GetLocaTags(i);
                    
                    AddNotificationEntry(notificationType, notificationLocaID,  locaTags);
                }
                notificationQueue.RemoveAt(0);
                TriggerNextNotification();
            });
        }

        /// <summary>
        /// Unlike the deck and building paths, the keep upgrade is logged to history before its
        /// pop-up is shown.
        /// </summary>
        private void UnlockUpgradeKeep(NotificationData notificationData)
        {
            UpgradeKeepNotificationData upgradeKeepNotificationData = (UpgradeKeepNotificationData) notificationData;
            Configurations._configs.decks.GetDeckByType(DeckType.Keep);

            const NotificationType notificationType    = NotificationType.UpgradeKeep;
            string                 notificationLocaID  = upgradeKeepNotification.NotificationLocaId;
            Loca.LocaTag[]         locaTags            = upgradeKeepNotificationData.GetLocaTags();

            AddNotificationEntry(notificationType, notificationLocaID, locaTags);

            upgradeKeepNotification.ShowUpgradeKeepNotification(upgradeKeepNotificationData, () =>
            {
                if(hidePanelOnNewNotification)
                {
                    notificationHistoryPanel.OpenPanelAtLastPosition();
                }

                notificationQueue.RemoveAt(0);
                TriggerNextNotification();
            });
        }

        /// <summary>
        /// Polls every waitTimeWhenPaused seconds. With 0.5, a pause lasting 1.2 seconds resumes on
        /// the third check, at about 1.5 seconds. TriggerNextNotification then checks the pause
        /// flags again itself.
        /// </summary>
        private async Task WaitTilActive()
        {
            while (CurrentSettings.isPaused || IsPaused)
            {
                await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(waitTimeWhenPaused));
            }
            TriggerNextNotification();
        }
    }
}

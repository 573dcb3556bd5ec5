/*
 * One row of the lobby player list. SetData shows the player's name and colour, stores the player
 * id and the kick callback, and hides host-only or self-only controls; the kick button then
 * reports that id back.
 */
using System;
using System.Collections.Generic;
using SelviNia.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.UI
{
    public class LobbyPlayerEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private Image colorImage;
		[SerializeField] private List<GameObject> hideIfClient = new List<GameObject>();
		[SerializeField] private List<GameObject> hideIfSelf = new List<GameObject>();

		private System.Action<string> onKickUser;
        public string playerId { get; private set; }

        private void OnDestroy()
        {
            onKickUser = null;
        }

        public void SetData(NetworkPlayer.NetworkPlayerData playerData, bool isHost, bool isSelf, System.Action<string> onKickUser)
        {
            // An empty id leaves the row untouched, including any earlier id and callback.
            if (String.IsNullOrEmpty(playerData.playerId))
            {
                return;
            }
            
            this.onKickUser = onKickUser;

            playerId = playerData.playerId;

            // An empty name or a fully transparent black colour keeps the prefab's current value.
            if (!string.IsNullOrEmpty(playerData.displayName))
            {
                nameText.text = playerData.displayName;
            }

            if (playerData.playerColor != new Color(0.0f, 0.0f, 0.0f, 0.0f))
            {
                colorImage.color = playerData.playerColor;
            }

            name = $"LobbyPlayerEntry {playerData.displayName} {playerData.playerId}";
            
			// Controls are only ever hidden here, never shown again, so a later SetData with
			// different flags does not restore them.
			if (!isHost)
			{
				foreach (GameObject go in hideIfClient)
				{
					go.SetActive(false);
				}
			}
			if (isSelf)
			{
				foreach (GameObject go in hideIfSelf)
				{
					go.SetActive(false);
				}
			}
			
        }

        public void OnKickUserClicked()
        {
            // Does nothing when no callback was set or after the row is destroyed.
            onKickUser?.Invoke(playerId);
        }


    }
}

/*
 * Checks whether the loaded game mode matches the mode an objective is configured for. CanCreate
 * first requires a running game, then tests each mode option in turn against GameData.loadedData,
 * and returns false if none matches.
 */
using UnityEngine;
using SelviNia.Configs;
using SelviNia.Gameplay;

namespace SelviNia.Objectives
{
    [System.Serializable]
    public class GameModeCounterParameter : CounterParameter
    {
        public enum GameModeType { Any, ScapeMode, ChallengeMode, MultiplayerMode, AnySingleplayerMode }

        /// <summary>
        /// Defaults to Any, so a newly added parameter accepts every mode as long as a game exists.
        /// </summary>
        [SerializeField] private GameModeType gameMode = GameModeType.Any;

        public override bool CanCreate()
        {
            if (Game.currentGame == null) { return false; }

            if (gameMode == GameModeType.Any)
            {
                return true;
            }

            // Both Free and Challenge count as single player here.
            if (gameMode == GameModeType.AnySingleplayerMode)
            {
                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
                { return true; }
            }

            // ScapeMode corresponds to the Free game mode.
            if (gameMode == GameModeType.ScapeMode && GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
            {
                return true;
            }

            if (gameMode == GameModeType.ChallengeMode && GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                return true;
            }

            // Multiplayer is checked through IsCurrentGameModeMultiplayer rather than against a
            // single GameMode value.
            if (gameMode == GameModeType.MultiplayerMode && GameData.loadedData.IsCurrentGameModeMultiplayer())
            {
                return true;
            }

            return false;
        }
    }
}

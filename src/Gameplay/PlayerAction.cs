/*
 * Records one player action so it can be undone. Each constructor fixes actionType and fills only
 * the fields that kind of action needs, storing its building, extra card or deck enum as an int in
 * enumIndex. Fields a constructor skips keep their defaults: zero, a null cell and empty lists.
 */
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.Map;

namespace SelviNia.Gameplay
{
    /// <summary>
    /// The record of the player's last action, kept for undo. enumIndex holds the building,
    /// extra card or deck type as an int, depending on actionType.
    /// </summary>
    public class PlayerAction
    {
        public enum PlayerActionType
        {
            Built,
            BuiltAndMerged,
            UsedExtra,
            RecycledBuilding,
            RecycledExtra,
            RecycledGameOver,
            GameOver,
            DeckSelected,
            ExtraCardSelected,
            DeckChoiceOpened,
            DeckChosen,
            UpgradedKeep,
        }

        public PlayerActionType actionType;
        public int enumIndex;
        public HexCell cell;
        public int points;
        public int count;
        /// <summary>
        /// Both lists start non-null, and constructors replace them only with non-null arguments,
        /// so readers never meet a null list.
        /// </summary>
        public List<HexCellData> prevCellDatas = new List<HexCellData>();
        public List<BuiltBuilding> prevBuiltBuildings = new List<BuiltBuilding>();
        public BuiltMergedBuilding? prevBuiltMergedBuilding;

        /// <summary>
        /// For kinds with no payload, such as GameOver or DeckChoiceOpened; enumIndex stays 0 and
        /// the lists stay empty.
        /// </summary>
        public PlayerAction(PlayerActionType actionType)
        {
            this.actionType = actionType;
        }

        /// <summary>
        /// The enum type of the single argument alone decides between this overload, the
        /// ExtraCardType one and the PlayerActionType one.
        /// </summary>
        public PlayerAction(DeckType deckType)
        {
            actionType = PlayerActionType.DeckSelected;
            enumIndex = (int)deckType;
        }

        public PlayerAction(ExtraCardType extraCardType)
        {
            actionType = PlayerActionType.ExtraCardSelected;
            enumIndex = (int)extraCardType;
        }

        /// <summary>
        /// A placed building. Buildings taken into a merge make it BuiltAndMerged; prevCellDatas
        /// are the cells the placement or the merge changed.
        /// </summary>
        public PlayerAction(HexCell cell, BuildingType buildingType, int points, List<HexCellData> prevCellDatas, List<BuiltBuilding> prevBuiltBuildings)
        {
            this.cell = cell;
            enumIndex = (int)buildingType;
            this.points = points;
            if (prevCellDatas != null)
            {
                // The caller's list itself is kept, not a copy, so later changes to it show up
                // here.
                this.prevCellDatas = prevCellDatas;
            }
            if (prevBuiltBuildings != null)
            {
                this.prevBuiltBuildings = prevBuiltBuildings;
            }
            // Decided after the null checks, so a null prevBuiltBuildings counts as empty: no
            // buildings gives Built, one or more gives BuiltAndMerged.
            actionType = this.prevBuiltBuildings.Count > 0 ? PlayerActionType.BuiltAndMerged : PlayerActionType.Built;
        }

        /// <summary>
        /// A used extra card, with the cell before it and what the card removed from it.
        /// </summary>
        public PlayerAction(HexCell cell, ExtraCardType extraCardType, int points, HexCellData prevCellData, BuiltBuilding? prevBuiltBuilding, BuiltMergedBuilding? prevBuiltMergedBuilding)
        {
            actionType = PlayerActionType.UsedExtra;
            this.cell = cell;
            enumIndex = (int)extraCardType;
            this.points = points;
            if (prevCellData != null)
            {
                // A null prevCellData leaves the list empty rather than holding a null entry.
                prevCellDatas.Add(prevCellData);
            }
            if (prevBuiltBuilding.HasValue)
            {
                prevBuiltBuildings.Add(prevBuiltBuilding.Value);
            }
            // Stays null when no merged building is passed.
            this.prevBuiltMergedBuilding = prevBuiltMergedBuilding;
        }

        /// <summary>
        /// This overload and the next differ only in the enum type of the first argument, which
        /// picks RecycledBuilding or RecycledExtra; neither sets a cell.
        /// </summary>
        public PlayerAction(BuildingType buildingType, int count, int points)
        {
            actionType = PlayerActionType.RecycledBuilding;
            enumIndex = (int)buildingType;
            this.count = count;
            this.points = points;
        }

        public PlayerAction(ExtraCardType extraCardType, int count, int points)
        {
            actionType = PlayerActionType.RecycledExtra;
            enumIndex = (int)extraCardType;
            this.count = count;
            this.points = points;
        }
    }
}

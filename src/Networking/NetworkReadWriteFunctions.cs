/*
 * Gives Mirror's NetworkWriter and NetworkReader extension methods for the game's own types, so
 * hex coordinates, player data, card and building stacks, banner elements and objective progress
 * can be sent over the network. Each Read method must pull fields in exactly the order and types
 * that its Write method pushed them, because the stream carries no field names. Changing one side
 * without the other shifts every later value. The types nest: player game data writes lists whose
 * items go through the stack writers below, and player data writes its banner through the banner
 * writer.
 */
using Mirror;
using System.Collections.Generic;
using SelviNia.Configs;
using SelviNia.GameEvents;
using SelviNia.Objectives;
using SelviNia.PlayerProfile;
using UnityEngine;

namespace SelviNia.Networking
{
    public static class NetworkReadWriteFunctions
    {
        #region HexCoordinates
        public static void WriteHexCoordinates(this NetworkWriter writer, HexCoordinates coords)
        {
            writer.WriteInt(coords.X);
            writer.WriteInt(coords.Z);
        }
        public static HexCoordinates ReadHexCoordinates(this NetworkReader reader)
        {
            // C# evaluates arguments left to right, so the first ReadInt gives X and the second
            // gives Z, matching the write order.
            return new HexCoordinates(reader.ReadInt(), reader.ReadInt());
        }
        #endregion

        #region NetworkPlayerData
        public static void WriteNetworkPlayerData(this NetworkWriter writer, NetworkPlayer.NetworkPlayerData playerData)
        {
            writer.WriteString(playerData.playerId);
            writer.WriteString(playerData.playerName);
            writer.WriteULong(playerData.steamId);
            writer.WriteColor(playerData.playerColor);
            writer.WriteInt(playerData.points);
            writer.WriteBool(playerData.isHost);
            writer.WriteString(playerData.playerTitleID);
            // The generic Write resolves to WriteMetaBannerData below, so the banner goes last and
            // ReadNetworkPlayerData reads it last.
            writer.Write(playerData.metaBannerData);
        }
        public static NetworkPlayer.NetworkPlayerData ReadNetworkPlayerData(this NetworkReader reader)
        {
            // Arguments are read in constructor order, which must stay identical to the eight
            // writes in WriteNetworkPlayerData.
            return new NetworkPlayer.NetworkPlayerData(
                reader.ReadString(),
                reader.ReadString(),
                reader.ReadULong(),
                reader.ReadColor(),
                reader.ReadInt(),
                reader.ReadBool(),
                reader.ReadString(),
                reader.Read<MetaBannerData>());
        }
        #endregion

        #region PlayerGameData
        public static void WritePlayerGameData(this NetworkWriter writer, NetworkPlayer.PlayerGameData playerGameData)
        {
            writer.WriteInt(playerGameData.playerLevel);
            writer.WriteInt(playerGameData.overallHighestPlayerLevel);
            writer.WriteInt(playerGameData.keepLevel);
            writer.WriteInt(playerGameData.overallHighestKeepLevel);

            // A null list is sent as an empty one, so for each of the three collections the
            // receiver gets an empty list rather than null.
            if (playerGameData.unlockedDecks != null)
                writer.WriteList(playerGameData.unlockedDecks);
            else
                writer.WriteList(new List<DeckType>());

            if (playerGameData.currentBuildings != null)
                writer.WriteList(playerGameData.currentBuildings);
            else
                writer.WriteList(new List<BuildingStack>());

            if (playerGameData.currentExtras != null)
                writer.WriteList(playerGameData.currentExtras);
            else
                writer.WriteList(new List<CardStack>());
        }
        /// <summary>
        /// The four levels come first, then the three lists, each read with the item reader for its
        /// element type.
        /// </summary>
        public static NetworkPlayer.PlayerGameData ReadPlayerGameData(this NetworkReader reader)
        {
            return new NetworkPlayer.PlayerGameData(
                playerLevel: reader.ReadInt(),
                overallHighestPlayerLevel: reader.ReadInt(),
                keepLevel: reader.ReadInt(),
                overallHighestkeepLevel: reader.ReadInt(),
                unlockedDecks: reader.ReadList<DeckType>(),
                currentBuildings: reader.ReadList<BuildingStack>(),
                currentExtras: reader.ReadList<CardStack>());

        }

        #region DeckType
        public static void WriteDeckType(this NetworkWriter writer, DeckType deckType)
        {
            // Enums travel as their int value, so reordering or renumbering DeckType members
            // changes what a received number means.
            writer.WriteInt((int)deckType);
        }
        public static DeckType ReadDeckType(this NetworkReader reader)
        {
            return (DeckType)reader.ReadInt();
        }
        #endregion

        #region BuildingStack
        public static void WriteBuildingStack(this NetworkWriter writer, BuildingStack buildingStack)
        {
            writer.WriteInt((int)buildingStack.buildingType);
            writer.WriteInt(buildingStack.count);
        }

        public static BuildingStack ReadBuildingStack(this NetworkReader reader)
        {
            // Reads type first, then count, in the same order they were written.
            return new BuildingStack((BuildingType)reader.ReadInt(), reader.ReadInt());
        }
        #endregion

        #region CardStack
        public static void WriteCardStack(this NetworkWriter writer, CardStack cardStack)
        {
            writer.WriteInt((int)cardStack.cardType);
            writer.WriteInt(cardStack.count);
        }

        public static CardStack ReadCardStack(this NetworkReader reader)
        {
            // The int read here as ExtraCardType is the one the writer took from cardType.
            return new CardStack((ExtraCardType)reader.ReadInt(), reader.ReadInt());
        }

        #endregion

        #endregion

        #region MetaBannerData

        public static void WriteMetaBannerData(this NetworkWriter writer, MetaBannerData metaBannerData)
        {
            // Only the element list is sent.
            writer.WriteList(metaBannerData.GetMetaBannerElementDatas());
        }

        public static MetaBannerData ReadMetaBannerData(this NetworkReader reader)
        {
            // The second constructor argument is never on the wire, so every received banner has
            // an empty string list whatever the sender held.
            return new MetaBannerData(reader.ReadList<MetaBannerElementData>(), new List<string>());
        }

        public static void WriteMetaBannerElementData(this NetworkWriter writer, MetaBannerElementData metaBannerElementData)
        {
            writer.WriteInt((int)metaBannerElementData.Type);
            writer.WriteString(metaBannerElementData.ID);
            writer.WriteColor(metaBannerElementData.Color);
        }

        public static MetaBannerElementData ReadMetaBannerElementData(this NetworkReader reader)
        {
            // Uses the same field order as the writer: type as int, then ID, then color.
            return new MetaBannerElementData((SelviNia.Configs.PlayerConfig.PlayerBannerCategoryType)reader.ReadInt(), reader.ReadString(), reader.ReadColor());
        }
        #endregion
        #region MetaUnlocks

        public static void WriteMetaUnlockIDs(this NetworkWriter writer, List<ObjectiveData> metaUnlockedObjectives)
        {
            // Each objective in the list is written by WriteObjectiveData below.
            writer.WriteList(metaUnlockedObjectives);
        }

        public static List<ObjectiveData> ReadMetaUnlockIDs(this NetworkReader reader)
        {
            return reader.ReadList<ObjectiveData>();
        }

        public static void WriteObjectiveData(this NetworkWriter writer, ObjectiveData objective)
        {
            writer.WriteString(objective.uniqueID);
            writer.WriteInt((int)objective.state);
            writer.WriteInt(objective.progress);
        }

        public static ObjectiveData ReadObjectiveData(this NetworkReader reader)
        {
            // Reads in write order: ID, then state as int, then progress.
            return new ObjectiveData(reader.ReadString(), (GameEventState) reader.ReadInt(), (int)reader.ReadInt());
        }
        #endregion
    }
}

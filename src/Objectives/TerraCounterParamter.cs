using System.Collections.Generic;
using MyBox;
using SelviNia.Configs;
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Objectives
{
	/// <summary>
	/// Decides whether a finished game counts toward this counter, and filters highscore lists by
	/// the same map settings.
	/// </summary>
	[System.Serializable]
	public class TerraCounterParamter : CounterParameter
	{
		[SerializeField] Option mapCounterType;
		[SerializeField, ConditionalField(nameof(mapCounterType), false, Option.SpecificGroup)] SpecificPresetOption specificPresetOption;
		[SerializeField, ConditionalField(nameof(mapCounterType), false, Option.Specific)] public MapShape mapShape;
		[SerializeField, ConditionalField(nameof(mapCounterType), false, Option.Specific)] public MapSize mapSize = MapSize.Normal;
		[SerializeField, ConditionalField(nameof(mapCounterType), false, Option.Specific)] public LandscapeType landscape = LandscapeType.Veteran;


		public enum SpecificPresetOption
		{
			Free,
			Scenario,
			Creative
		}

		/// <summary>
		/// Creative in Sandbox is the only case that counts outside Free (single-player) mode; every other
		/// option requires a Free game.
		/// </summary>
		public override bool CanCreate()
		{
			var gameMode = GameData.loadedData.GetCurrentGameMode();

			// Count Creative Simulation
			if(gameMode == GameMode.Sandbox && mapCounterType == Option.SpecificGroup && specificPresetOption == SpecificPresetOption.Creative)
				return true;

			if(gameMode != GameMode.Free)
				return false;

			// Count All Terra across all Map Settings
			if(mapCounterType == Option.Any)
				return true;

			// From here the current map's size, shape and landscape must match a preset to count.
			var mapData = GameData.loadedData.mapData;

			// Check terra's preset group.
			if(mapCounterType == Option.SpecificGroup)
			{
				var currentMapPreset = Configurations._configs.mapInfos.GetMapPreset(mapData.mapSize, mapData.mapShape, mapData.landscape);

				if(specificPresetOption == SpecificPresetOption.Free)
					return currentMapPreset.IsFreeTerra;

				if(specificPresetOption == SpecificPresetOption.Scenario)
					return currentMapPreset.IsScenarioTerra;
				// Creative counts only in Sandbox, which is handled at the top of the function.
				return false;
			}

			// Check according to a specific set of values.
			if(mapSize == mapData.mapSize && mapShape == mapData.mapShape && landscape == mapData.landscape)
				return true;

			return false;
		}

		/// <summary>
		/// Any returns the input list itself, not a copy, so callers must not modify the
		/// result.
		/// </summary>
		public List<HighscoreEntryData> GetFilteredChallengeDatas(List<HighscoreEntryData> highscores)
		{
			if(mapCounterType == Option.Any)
				return highscores;

			var list = new List<HighscoreEntryData>();

			if(mapCounterType == Option.Specific)
			{
				for(int i = 0; i < highscores.Count; i++)
				{
					// Entries hold no landscape, so an entry is kept when its size and shape are this
					// counter's and a preset exists for them with this counter's landscape.
					var mapData = Configurations._configs.mapInfos.GetMapPreset(highscores[i].mapSize, highscores[i].mapShape, landscape);
					if(mapData != null && highscores[i].mapSize == mapSize && highscores[i].mapShape == mapShape)
					{
						list.Add(highscores[i]);
					}
				}

				return list;
			}

			if(mapCounterType == Option.SpecificGroup)
			{
				for(int i = 0; i < highscores.Count; i++)
				{
					var mapData = Configurations._configs.mapInfos.GetMapPreset(highscores[i].mapSize, highscores[i].mapShape, landscape);
					// Creative never matches here, so that option always yields an empty list.
					if(mapData != null)
					{
						if(specificPresetOption == SpecificPresetOption.Free && mapData.IsFreeTerra)
							list.Add(highscores[i]);
						else if(specificPresetOption == SpecificPresetOption.Scenario && mapData.IsScenarioTerra)
							list.Add(highscores[i]);
					}
				}

				return list;
			}

			return list;
		}
	}

}

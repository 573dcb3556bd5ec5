/*
 * Reward that unlocks a variant of a hex cell map feature. Text comes from the variant config when
 * it has a loca ID. Otherwise it comes from the feature type's tooltip ID, and otherwise from the
 * base class. The variant sprite is looked up by the ID of the BaseObjective on the same
 * GameObject, not by the serialized variant.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SelviNia.Gameplay;
using MyBox;
using SelviNia.Loca;
using SelviNia.Settings;
using SelviNia.Utilities;
using SelviNia.Configs;

namespace SelviNia.Objectives
{
	public class UnlockFeatureVariantReward : ObjectiveReward
	{
		[SerializeField] HexCellFeature feature;
		[SerializeField] HexCellFeatureVariant variant;

		public HexCellFeature Feature { get => feature; set => feature = value; }
		public HexCellFeatureVariant Variant { get => variant; set => variant = value; }

		protected override string GetRewardDisplay()
		{
			return LocaDB.Get(GetTextLocaID(), CurrentSettings.currentLanguage);
		}

		protected override string GetTextLocaID()
		{
			var featureData = Configurations._configs.mapFeatures.GetMapFeatureVariant(feature, variant);

			// A missing variant entry, or one with an empty loca ID, moves on to the feature-level
			// fallback.
			if(featureData != null && string.IsNullOrEmpty(featureData.LocaID) == false)
				return featureData.LocaID;

			var mapFeature = Configurations._configs.mapFeatures.GetMapFeatureByType(feature);

			if(mapFeature != null)
				return mapFeature.FeatureType.ToTooltipLocaId();

			return base.GetTextLocaID();
		}

		protected override string GetTooltipLocaID()
		{
			return Configurations._configs.mapFeatures.MetaRewardUnlockTooltipLocaID;
		}

		protected override Sprite GetSprite()
		{
			return Configurations._configs.mapFeatures.GetMapFeatureByType(feature).Image;
		}

		protected override Sprite GetSpriteVariant()
		{
			// Needs a BaseObjective component on the same GameObject, because its ID is the key
			// that links this reward to a variant.
			var objectiveID = GetComponent<BaseObjective>().ID;
			var featureData = Configurations._configs.mapFeatures.GetMapFeatureVariantByUnlockID(feature, objectiveID);

			if(featureData == null)
				return null;

			return featureData.OverrideImage;
		}
	}

}

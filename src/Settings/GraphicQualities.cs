/*
 * Maps Unity quality levels to GraphicQuality entries listed in an asset. Setting a quality
 * switches QualitySettings, then passes the matching entry to
 * GraphicSettings.AdaptPostProcessingStatic; the getters look entries up by qualityLevel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelviNia.Settings {
	[CreateAssetMenu(fileName = "GraphicQualities", menuName = "SelviNia/Settings/GraphicQualities", order = 1)]
	public class GraphicQualities : ScriptableObject {

		[SerializeField]
		GraphicQualities graphicQualitySettings;

		[SerializeField]
		public List<GraphicQuality> qualities = new List<GraphicQuality>();

		// Public Methods
		public void SetCurrentQuality(GraphicQuality quality) {
			// The true argument tells Unity to also apply expensive changes, such as antialiasing
			// switches.
			QualitySettings.SetQualityLevel(quality.qualityLevel, true);

			GraphicSettings.AdaptPostProcessingStatic(quality);
		}
		public void SetCurrentQuality(int qualityLevel) {
			QualitySettings.SetQualityLevel(qualityLevel, true);

			GraphicSettings.AdaptPostProcessingStatic(qualities.FirstOrDefault(x => x.qualityLevel == qualityLevel));
		}
		public GraphicQuality GetCurrentQuality() {
			int qualityLevel = QualitySettings.GetQualityLevel();
			return qualities.FirstOrDefault(x => x.qualityLevel == qualityLevel);
		}
		public GraphicQuality GetQualityLevel(int i) {
			return qualities.FirstOrDefault(x => x.qualityLevel == i);
		}
	}
}

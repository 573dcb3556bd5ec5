/*
 * Prints GlobalStatsTracker statistics to the console once, when GameManager signals that
 * initialization is complete. It prints again each time printConsole is ticked in the Inspector.
 */
using SelviNia.Gameplay;
using UnityEngine;

namespace SelviNia.Objectives
{
	public class GlobalStatsTester : MonoBehaviour
	{
		[SerializeField] bool printConsole;

		void Start()
		{
			GameManager.onInitializationComplete += LateStart;
		}

		void LateStart(GameManager gameManager)
		{
			// Unsubscribing at once means the print after initialization happens a single time.
			GameManager.onInitializationComplete -= LateStart;
			GlobalStatsTracker.PrintStatsToConsole();
		}

		void Update()
		{
			if(printConsole)
			{
				// The flag is cleared before printing, so ticking it gives one print per tick.
				printConsole = false;
				GlobalStatsTracker.PrintStatsToConsole();
			}
		}

	}
}

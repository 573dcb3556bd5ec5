/*
 * Fetches a network time once and keeps it ticking locally. The static GlobalTime creates a
 * GlobalTimeInstance object on first access. Its Awake requests the time; Initialized is set once
 * the request returns, whether or not a time came back. Update then advances the value by one
 * second for each accumulated second of frame time.
 */
using System;
using System.Threading.Tasks;
using SelviNia.Connection;
using UnityEngine;
using UnityEngine.UI;

namespace SelviNia.Gameplay
{
    public static class GlobalTime
    {
        private static GlobalTimeInstance instance;
        /// <summary>
        /// Accessing the property creates the instance if needed, so a read can start the time
        /// request.
        /// </summary>
        public static bool Initialized { get { CreateInstance(); return instance.Initialized; } }
        public static bool HasValue { get 
            { CreateInstance();
                if(Initialized)
                    return instance.CurrentDateTime != null;
                else
                    return false;
            } }

        public static DateTime? GetTime()
        {
            CreateInstance();
            return instance.CurrentDateTime;
        }

        private static void CreateInstance()
        {
            if (instance == null)
            {
                instance = new GameObject("Global Time Instance").AddComponent<GlobalTimeInstance>();
            }
        }

        /// <summary>
        /// Waits until initialized and returns whether a time is available.
        /// </summary>
        public static async Task<bool> WaitForInitalization()
        {
            // Polls every 100 ms until the request has returned.
            while (!instance.Initialized)
            {
                await Task.Delay(100);
            }
            return instance.CurrentDateTime !=null;
        }
    }

    public class GlobalTimeInstance : MonoBehaviour
    {
        public DateTime? CurrentDateTime => currentDateTime;
        public bool Initialized { get; private set; }

        private DateTime? currentDateTime;

        private float timer;

        private void Awake()
        {
            RequestDateTime();
        }

        private async Task RequestDateTime()
        {
            // The result may be null; Initialized is still set so waiters stop polling and see
            // HasValue false.
            currentDateTime = await Connectivity.GetNistTimeAsync();
            Initialized = true;
        }

        private void Update()
        {
            // Without a fetched time there is nothing to advance.
            if (!currentDateTime.HasValue)
                return;

            timer += Time.deltaTime;
            if (timer >= 1f)
            {
                // Subtracting keeps the leftover fraction, so 1.02 becomes 0.02 and the clock does
                // not drift by dropped frame time.
                timer--;
                UpdateTime();
            }
        }

        private void UpdateTime()
        {
            currentDateTime = currentDateTime.Value.Add(new TimeSpan(0, 0, 1));
        }
    }
}

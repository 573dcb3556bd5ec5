using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelviNia.TickSystem
{
    /// <summary>
    /// Calls registered listeners on shared ticks so that checks like objectives and hints do not
    /// each poll every frame. Intervals are in unscaled seconds, so ticks go on while paused.
    /// </summary>
    public class TimeTickSystem : MonoBehaviour
    {
        private static TimeTickSystem instance;
        private static bool isQuitting;

        /// <summary>
        /// The scene's tick system, or a persistent one made on first use. Null between
        /// OnApplicationQuit and its destruction, so unregistering while quitting creates none.
        /// </summary>
        public static TimeTickSystem Instance
        {
            get
            {
                if (instance == null && !isQuitting)
                {
                    GameObject tickObject = new GameObject(nameof(TimeTickSystem));
                    DontDestroyOnLoad(tickObject);
                    instance = tickObject.AddComponent<TimeTickSystem>();
                }
                return instance;
            }
        }

        private class Tick
        {
            public float interval;
            public float timer;
            public readonly List<Action> listeners = new List<Action>();
        }

        private readonly Dictionary<TickType, Tick> ticks = new Dictionary<TickType, Tick>();

        private static float GetInterval(TickType tickType)
        {
            switch (tickType)
            {
                case TickType.Tick_0:
                    return 0.1f;
                case TickType.Tick_0_2:
                    return 0.2f;
                case TickType.Frequent:
                    return 0.5f;
                case TickType.Seconds:
                    return 1f;
                default:
                    return 0f;
            }
        }

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(this);
                return;
            }
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
                isQuitting = false;
            }
        }

        private void OnApplicationQuit()
        {
            isQuitting = true;
        }

        public void Add(TickType tickType, Action listener)
        {
            if (listener == null)
            {
                return;
            }
            if (!ticks.TryGetValue(tickType, out Tick tick))
            {
                tick = new Tick { interval = GetInterval(tickType) };
                ticks[tickType] = tick;
            }
            tick.listeners.Add(listener);
        }

        public void Remove(TickType tickType, Action listener)
        {
            if (ticks.TryGetValue(tickType, out Tick tick))
            {
                tick.listeners.Remove(listener);
            }
        }

        private void Update()
        {
            float deltaTime = Time.unscaledDeltaTime;
            foreach (TickType tickType in (TickType[])Enum.GetValues(typeof(TickType)))
            {
                if (!ticks.TryGetValue(tickType, out Tick tick) || tick.listeners.Count == 0)
                {
                    continue;
                }
                tick.timer += deltaTime;
                if (tick.timer < tick.interval)
                {
                    continue;
                }
                tick.timer = tick.interval > 0f ? tick.timer % tick.interval : 0f;

                // A copy, because listeners often remove themselves (or add others) when called.
                Action[] listeners = tick.listeners.ToArray();
                for (int i = 0; i < listeners.Length; i++)
                {
                    // Skips a listener that an earlier one removed in this tick.
                    if (tick.listeners.Contains(listeners[i]))
                    {
                        listeners[i].Invoke();
                    }
                }
            }
        }
    }
}

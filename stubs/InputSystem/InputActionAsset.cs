// Stand-in for the Input System package: action maps, action assets (JSON in the .inputactions format) and action references. Not the real package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    // A named group of actions with the bindings of those actions (a binding names its action).
    public sealed class InputActionMap
    {
        private string m_Name;
        private string m_Id;
        internal InputActionAsset m_Asset;
        private readonly List<InputAction> m_Actions = new List<InputAction>();
        private readonly List<InputBinding> m_Bindings = new List<InputBinding>();

        /// <summary>
        /// The constructor is internal here, so maps come only from an asset's JSON. The package's
        /// InputActionMap has a public constructor taking an optional name, and its maps can also
        /// be disabled. This stub has no Disable.
        /// </summary>
        internal InputActionMap(string name, string id)
        {
            m_Name = name;
            m_Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
            InputSystem.RegisterMap(this);
        }

        public string name => m_Name;
        internal string idString => m_Id;
        public InputActionAsset asset => m_Asset;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());

        public void Enable()
        {
            foreach (var action in m_Actions)
                action.Enable();
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var key = actionNameOrId?.Trim('{', '}');
            foreach (var action in m_Actions)
            {
                if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(action.idString, key, StringComparison.OrdinalIgnoreCase))
                    return action;
            }
            if (throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{m_Name}'");
            return null;
        }

        // bindingIndex counts the bindings of the whole map.
        public void ApplyBindingOverride(int bindingIndex, InputBinding binding)
        {
            // Only the binding's overridePath is taken. The package's map-level
            // ApplyBindingOverride also copies the binding's overrideInteractions and
            // overrideProcessors, which this stub ignores.
            SetOverride(bindingIndex, binding.overridePath);
            InputSystem.NotifyActionChange(this, InputActionChange.BoundControlsChanged);
        }

        internal void AddAction(InputAction action)
        {
            action.m_ActionMap = this;
            m_Actions.Add(action);
        }

        internal void AddBinding(InputBinding binding)
        {
            if (string.IsNullOrEmpty(binding.m_Id))
                binding.id = Guid.NewGuid();
            m_Bindings.Add(binding);
        }

        internal IEnumerable<InputAction> actionList => m_Actions;
        internal int bindingCount => m_Bindings.Count;
        internal InputBinding GetBinding(int mapIndex) => m_Bindings[mapIndex];

        internal void SetOverride(int mapIndex, string overridePath)
        {
            var binding = m_Bindings[mapIndex];
            binding.overridePath = overridePath;
            m_Bindings[mapIndex] = binding;
        }

        private bool BelongsTo(InputBinding binding, InputAction action)
        {
            return string.Equals(binding.action, action.name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(binding.action?.Trim('{', '}'), action.idString, StringComparison.OrdinalIgnoreCase);
        }

        internal ReadOnlyArray<InputBinding> GetBindingsOf(InputAction action)
        {
            return new ReadOnlyArray<InputBinding>(m_Bindings.Where(b => BelongsTo(b, action)).ToArray());
        }

        internal int ToMapBindingIndex(InputAction action, int bindingIndex)
        {
            var count = 0;
            for (var i = 0; i < m_Bindings.Count; ++i)
            {
                if (!BelongsTo(m_Bindings[i], action))
                    continue;
                if (count == bindingIndex)
                    return i;
                ++count;
            }
            throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Action '{action}' has no binding {bindingIndex}");
        }

        internal InputAction GetActionOf(InputBinding binding)
        {
            return m_Actions.FirstOrDefault(a => BelongsTo(binding, a));
        }

        public override string ToString() => (m_Asset != null ? m_Asset.name + ":" : string.Empty) + m_Name;
    }

    // The project's action asset: maps of actions, control scheme names, and the binding overrides
    // (saved and loaded as JSON). Its serialized form is the package's .inputactions JSON, so
    // Resources.Load<InputActionAsset>("InputActions") and FromJson both read it; Awake builds the maps.
    public class InputActionAsset : ScriptableObject
    {
        /// <summary>
        /// Only the name, type, id and expectedControlType of an action are read from the
        /// .inputactions JSON. Any processors, interactions and initialStateCheck an action carries
        /// there are dropped.
        /// </summary>
        [Serializable]
        private class ActionData
        {
            public string name;
            public string type;
            public string id;
            public string expectedControlType;
        }

        [Serializable]
        private class BindingData
        {
            public string name;
            public string id;
            public string path;
            public string interactions;
            public string processors;
            public string groups;
            public string action;
            public bool isComposite;
            public bool isPartOfComposite;
        }

        [Serializable]
        private class MapData
        {
            public string name;
            public string id;
            public List<ActionData> actions = new List<ActionData>();
            public List<BindingData> bindings = new List<BindingData>();
        }

        /// <summary>
        /// Only the scheme's name is kept. Its bindingGroup and devices list from the JSON are
        /// dropped, and the asset exposes internal names rather than the package's controlSchemes
        /// array.
        /// </summary>
        [Serializable]
        private class SchemeData
        {
            public string name;
        }

        [SerializeField] private List<MapData> maps = new List<MapData>();
        [SerializeField] private List<SchemeData> controlSchemes = new List<SchemeData>();
        private readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();
        private readonly List<string> m_ControlSchemes = new List<string>();

        private void Awake()
        {
            Build();
        }

        private void Build()
        {
            if (m_ActionMaps.Count > 0)
                return;
            foreach (var mapData in maps)
            {
                var map = new InputActionMap(mapData.name, mapData.id);
                foreach (var actionData in mapData.actions)
                {
                    var type = Enum.TryParse<InputActionType>(actionData.type, true, out var parsed) ? parsed : InputActionType.Value;
                    map.AddAction(new InputAction(actionData.name, type, actionData.expectedControlType, actionData.id));
                }
                foreach (var data in mapData.bindings)
                {
                    var binding = new InputBinding(data.path, data.action, data.groups, data.processors, data.interactions, data.name);
                    binding.m_Id = data.id?.Trim('{', '}');
                    binding.isComposite = data.isComposite;
                    binding.isPartOfComposite = data.isPartOfComposite;
                    map.AddBinding(binding);
                }
                AddActionMap(map);
            }
            foreach (var scheme in controlSchemes)
                m_ControlSchemes.Add(scheme.name);
        }

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_ActionMaps.ToArray());
        internal IReadOnlyList<string> controlSchemeNames => m_ControlSchemes;

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var key = nameOrId?.Trim('{', '}');
            foreach (var map in m_ActionMaps)
            {
                if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(map.idString, key, StringComparison.OrdinalIgnoreCase))
                    return map;
            }
            if (throwIfNotFound)
                throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
            return null;
        }

        // "Map/Action", an action name (first map that has it) or an action id.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId != null)
            {
                var slash = actionNameOrId.IndexOf('/');
                if (slash > 0)
                {
                    var map = FindActionMap(actionNameOrId.Substring(0, slash));
                    var inMap = map?.FindAction(actionNameOrId.Substring(slash + 1));
                    if (inMap != null)
                        return inMap;
                }
                foreach (var map in m_ActionMaps)
                {
                    var action = map.FindAction(actionNameOrId);
                    if (action != null)
                        return action;
                }
            }
            if (throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
            return null;
        }

        public void Enable()
        {
            foreach (var map in m_ActionMaps)
                map.Enable();
        }

        internal void AddActionMap(InputActionMap map)
        {
            map.m_Asset = this;
            m_ActionMaps.Add(map);
        }

        public void RemoveAllBindingOverrides()
        {
            foreach (var map in m_ActionMaps)
                for (var i = 0; i < map.bindingCount; ++i)
                    map.SetOverride(i, null);
            InputSystem.NotifyActionChange(this, InputActionChange.BoundControlsChanged);
        }

        // {"bindings":[{"action":"Map/Action","id":"<binding id>","path":"<override path>",...}]}
        public string SaveBindingOverridesAsJson()
        {
            var list = new JsonArray();
            foreach (var map in m_ActionMaps)
            {
                for (var i = 0; i < map.bindingCount; ++i)
                {
                    var binding = map.GetBinding(i);
                    if (!binding.hasOverrides)
                        continue;
                    // Interactions and processors are always written as empty strings. The package
                    // writes each binding's override interactions and processors there.
                    list.Add(new JsonObject
                    {
                        ["action"] = map.name + "/" + binding.action,
                        ["id"] = binding.id.ToString(),
                        ["path"] = binding.overridePath,
                        ["interactions"] = "",
                        ["processors"] = ""
                    });
                }
            }
            return new JsonObject { ["bindings"] = list }.ToJsonString(new JsonSerializerOptions
            {
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            });
        }

        // Overrides are matched to bindings by id. An unknown id is skipped.
        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                foreach (var map in m_ActionMaps)
                    for (var i = 0; i < map.bindingCount; ++i)
                        map.SetOverride(i, null);
            }
            var root = JsonNode.Parse(json);
            if (root?["bindings"] is JsonArray list)
            {
                foreach (var entry in list)
                {
                    var id = (string)entry?["id"];
                    // Only the id and path of each entry are read. Any interactions and processors
                    // in the entry are ignored here, where the package applies them as overrides
                    // too.
                    var path = (string)entry?["path"];
                    if (string.IsNullOrEmpty(id))
                        continue;
                    var key = id.Trim('{', '}');
                    foreach (var map in m_ActionMaps)
                        for (var i = 0; i < map.bindingCount; ++i)
                            if (string.Equals(map.GetBinding(i).m_Id, key, StringComparison.OrdinalIgnoreCase))
                                map.SetOverride(i, path);
                }
            }
            InputSystem.NotifyActionChange(this, InputActionChange.BoundControlsChanged);
        }

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            JsonUtility.FromJsonOverwrite(json, asset);
            asset.Build();
            return asset;
        }
    }

    // Points at one action of an asset.
    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputActionAsset m_Asset;
        [SerializeField] private string m_ActionId;
        private InputAction m_Action;

        public InputActionAsset asset => m_Asset;

        public InputAction action
        {
            get
            {
                if (m_Action == null && m_Asset != null && !string.IsNullOrEmpty(m_ActionId))
                    m_Action = m_Asset.FindAction(m_ActionId);
                return m_Action;
            }
        }

        public void Set(InputAction action)
        {
            m_Action = action;
            m_Asset = action?.actionMap?.asset;
            m_ActionId = action?.idString;
            name = action?.ToString() ?? string.Empty;
        }

        public void Set(InputActionAsset asset, string mapName, string actionName)
        {
            Set(asset.FindActionMap(mapName, true).FindAction(actionName, true));
        }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }

        // A reference asset by its path "<asset>/<map>/<action>", as a field of prefab data names it.
        internal static InputActionReference LoadFromPath(string path)
        {
            string[] parts = path.Split('/');
            if (parts.Length < 3) return null;
            InputActionAsset asset = Resources.Load<InputActionAsset>(string.Join("/", parts, 0, parts.Length - 2));
            if (asset == null) return null;
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.Set(asset, parts[parts.Length - 2], parts[parts.Length - 1]);
            reference.name = path;
            return reference;
        }
    }
}

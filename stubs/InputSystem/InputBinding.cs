// Stand-in for the Input System package: bindings and the read-only array of the Utilities namespace. Not the real package.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    // A read-only view on a slice of an array.
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;
        private readonly int m_StartIndex;
        private readonly int m_Length;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
            m_StartIndex = 0;
            m_Length = array?.Length ?? 0;
        }

        public ReadOnlyArray(TValue[] array, int index, int length)
        {
            m_Array = array;
            m_StartIndex = index;
            m_Length = length;
        }

        public int Count => m_Length;

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= m_Length)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return m_Array[m_StartIndex + index];
            }
        }

        public int IndexOf(Predicate<TValue> predicate)
        {
            for (var i = 0; i < m_Length; ++i)
                if (predicate(m_Array[m_StartIndex + i]))
                    return i;
            return -1;
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (var i = 0; i < m_Length; ++i)
                yield return m_Array[m_StartIndex + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem
{
    // One binding of an action to a control path. A composite binding (e.g. "2DVector") is followed
    // in its map by its part bindings (isPartOfComposite). An override path, when set, replaces
    // the path (effectivePath).
    [Serializable]
    public struct InputBinding : IEquatable<InputBinding>
    {
        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1 << 0,
            DontOmitDevice = 1 << 1,
            DontIncludeInteractions = 1 << 2,
            IgnoreBindingOverrides = 1 << 3,
        }

        private string m_Name;
        internal string m_Id;
        private string m_Path;
        private string m_Interactions;
        private string m_Processors;
        private string m_Groups;
        private string m_Action;
        private bool m_IsComposite;
        private bool m_IsPartOfComposite;
        private string m_OverridePath;

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            m_Name = name;
            m_Id = null;
            m_Path = path;
            m_Interactions = interactions;
            m_Processors = processors;
            m_Groups = groups;
            m_Action = action;
            m_IsComposite = false;
            m_IsPartOfComposite = false;
            m_OverridePath = null;
        }

        public string name { get => m_Name; set => m_Name = value; }

        public Guid id
        {
            get => string.IsNullOrEmpty(m_Id) ? Guid.Empty : new Guid(m_Id);
            set => m_Id = value.ToString();
        }

        public string path { get => m_Path; set => m_Path = value; }
        public string overridePath { get => m_OverridePath; set => m_OverridePath = value; }
        public string interactions { get => m_Interactions; set => m_Interactions = value; }
        public string processors { get => m_Processors; set => m_Processors = value; }
        public string groups { get => m_Groups; set => m_Groups = value; }
        public string action { get => m_Action; set => m_Action = value; }
        public bool isComposite { get => m_IsComposite; set => m_IsComposite = value; }
        public bool isPartOfComposite { get => m_IsPartOfComposite; set => m_IsPartOfComposite = value; }

        public string effectivePath => m_OverridePath ?? m_Path;
        /// <summary>
        /// Only the override path counts here, since this stub has no other overrides; the
        /// package's binding also has interaction and processor overrides, and those count as
        /// overrides too.
        /// </summary>
        public bool hasOverrides => m_OverridePath != null;

        // "<Keyboard>/leftShift" gives "Left Shift", "<Mouse>/leftButton" gives "Left Button";
        // a composite gives its name.
        public string ToDisplayString(DisplayStringOptions options = default)
        {
            var shownPath = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? m_Path : effectivePath;
            if (m_IsComposite)
                return m_Name ?? string.Empty;
            ControlPaths.Split(shownPath, out var device, out var control);
            var text = ControlPaths.ToHumanReadable(control);
            // Of the options, this stub applies only IgnoreBindingOverrides and DontOmitDevice;
            // DontUseShortDisplayNames and DontIncludeInteractions have no effect here, unlike the
            // Input System package, which uses them to choose long control names and to leave
            // interactions out of the text.
            if ((options & DisplayStringOptions.DontOmitDevice) != 0 && !string.IsNullOrEmpty(device))
                text = text + " [" + device + "]";
            return text;
        }

        public bool Equals(InputBinding other)
        {
            return m_Id == other.m_Id && m_Path == other.m_Path && m_OverridePath == other.m_OverridePath
                && m_Action == other.m_Action && m_Name == other.m_Name && m_Groups == other.m_Groups;
        }

        public override bool Equals(object obj) => obj is InputBinding other && Equals(other);
        public override int GetHashCode() => (m_Id ?? m_Path ?? string.Empty).GetHashCode();

        public override string ToString()
        {
            var text = (m_Action != null ? m_Action + ":" : string.Empty) + effectivePath;
            return text;
        }
    }

    // Control paths are written "<Keyboard>/space" in bindings and "/Keyboard/space" on controls.
    internal static class ControlPaths
    {
        public static void Split(string path, out string device, out string control)
        {
            device = string.Empty;
            control = path ?? string.Empty;
            if (string.IsNullOrEmpty(path))
                return;
            var p = path.Trim();
            if (p.StartsWith("<"))
            {
                var close = p.IndexOf('>');
                if (close > 0)
                {
                    device = p.Substring(1, close - 1);
                    control = p.Substring(close + 1).TrimStart('/');
                    return;
                }
            }
            p = p.TrimStart('/');
            var slash = p.IndexOf('/');
            if (slash > 0)
            {
                device = p.Substring(0, slash);
                control = p.Substring(slash + 1);
            }
            else
            {
                control = p;
            }
        }

        // "<Keyboard>/space" and "/Keyboard/space" both give "keyboard/space".
        public static string Canonical(string path)
        {
            Split(path, out var device, out var control);
            return (device + "/" + control).ToLowerInvariant();
        }

        public static bool Matches(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
                return false;
            return Canonical(a) == Canonical(b);
        }

        public static string ToHumanReadable(string control)
        {
            if (string.IsNullOrEmpty(control))
                return string.Empty;
            var last = control.Substring(control.LastIndexOf('/') + 1);
            if (last.Length == 1)
                return last.ToUpperInvariant();
            var builder = new System.Text.StringBuilder();
            for (var i = 0; i < last.Length; ++i)
            {
                var c = last[i];
                if (i == 0)
                    builder.Append(char.ToUpperInvariant(c));
                else if (char.IsUpper(c) && !char.IsUpper(last[i - 1]))
                    builder.Append(' ').Append(c);
                else
                    builder.Append(c);
            }
            return builder.ToString();
        }
    }
}

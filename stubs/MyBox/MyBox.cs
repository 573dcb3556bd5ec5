// Stand-in for the MyBox inspector toolkit: its attributes (editor-only hints, kept as plain data) and the extension methods src calls. Not the real package.
using System;
using System.Collections.Generic;

namespace MyBox
{
    // Shows the field in the inspector only while another field has (or, inverse, has not) one of the given values.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class ConditionalFieldAttribute : Attribute
    {
        public readonly string FieldToCheck;
        public readonly bool Inverse;
        public readonly object[] CompareValues;

        public ConditionalFieldAttribute(string fieldToCheck, bool inverse = false, params object[] compareValues)
        {
            FieldToCheck = fieldToCheck;
            Inverse = inverse;
            CompareValues = compareValues;
        }
    }

    // Shown but not editable in the inspector.
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MinValueAttribute : Attribute
    {
        public readonly float Min;

        public MinValueAttribute(float min)
        {
            Min = min;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MaxValueAttribute : Attribute
    {
        public readonly float Max;

        public MaxValueAttribute(float max)
        {
            Max = max;
        }
    }

    public static class MyCommonExtensions
    {
        // True when min <= value <= max.
        public static bool InRangeInclusive<T>(this T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source) action(item);
        }
    }
}

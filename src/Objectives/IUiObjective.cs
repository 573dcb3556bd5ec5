/*
 * A UI entry for a DisplayedObjective that can be sorted against other entries through
 * IComparable. It can be forced to update, and has a flag for destroying it on completion or
 * failure.
 */
using System;
using UnityEngine;

namespace SelviNia.Objectives
{
    public interface IUiObjective : IComparable<IUiObjective>
    {
        DisplayedObjective Objective { get; }
        GameObject GameObject { get; }

        void Initialize(DisplayedObjective baseObjective);
        void ForceUpdate();
        bool DestroyOnCompletionOrFailed { get; }
        void Destroy();
    }
}

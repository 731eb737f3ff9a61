// Stand-in for the NaughtyAttributes package: the inspector attribute the game's fields carry.
using System;

namespace NaughtyAttributes
{
    /// <summary>
    /// Shows a list field as a reorderable list in the editor inspector; no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableListAttribute : Attribute
    {
    }
}

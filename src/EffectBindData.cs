using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// An item's EffectBind JSON: one entry per effect attached to the avatar.
    /// </summary>
    public class EffectBindData
    {
        public List<EffectBindItem> Datas;
    }

    /// <summary>
    /// One attached effect: the bone Name (empty = the avatar root), Offset [x,y,z], NotRot to keep
    /// its own rotation, and Scale added on top of 1.
    /// </summary>
    public class EffectBindItem
    {
        public string Name;
        public float[] Offset;
        public bool NotRot;
        public float Scale;
    }
}

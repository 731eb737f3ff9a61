using UnityEngine;

namespace Game.Core
{
    /// <summary>
    /// Base of the view objects whose [GameBinding] fields ViewManager fills with the component on
    /// the child of that name. A view is built inactive and bound before it is activated, so Awake
    /// runs once its fields are bound.
    /// </summary>
    public class TGameMB<T> : MonoBehaviour
    {
        public virtual void Awake()
        {
        }
    }
}

// Replacement for the Knight framework: the event bus, its argument type and the binding attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using Knight.Core;

namespace Knight.Framework
{
    /// <summary>
    /// Calls every handler bound to an event id when that id is distributed.
    /// </summary>
    public class EventManager : TSingleton<EventManager>
    {
        private readonly Dictionary<ulong, List<Action<EventArg>>> mHandlers = new Dictionary<ulong, List<Action<EventArg>>>();

        private EventManager()
        {
        }

        /// <summary>
        /// Starts with no bindings.
        /// </summary>
        public void Initialize()
        {
            mHandlers.Clear();
        }

        public void Binding(ulong nEventID, Action<EventArg> rHandler)
        {
            List<Action<EventArg>> rList;
            if (!mHandlers.TryGetValue(nEventID, out rList))
            {
                rList = new List<Action<EventArg>>();
                mHandlers.Add(nEventID, rList);
            }
            rList.Add(rHandler);
        }

        public void Unbinding(ulong nEventID, Action<EventArg> rHandler)
        {
            List<Action<EventArg>> rList;
            if (mHandlers.TryGetValue(nEventID, out rList))
            {
                rList.Remove(rHandler);
            }
        }

        /// <summary>
        /// Calls the handlers bound now (over a copy, so handlers may bind and unbind) with the arguments.
        /// </summary>
        public void Distribute(ulong nEventID, params object[] rArgs)
        {
            List<Action<EventArg>> rList;
            if (!mHandlers.TryGetValue(nEventID, out rList) || rList.Count == 0)
            {
                return;
            }
            foreach (Action<EventArg> rHandler in rList.ToArray())
            {
                rHandler(new EventArg(rArgs));
            }
        }
    }

    /// <summary>
    /// The arguments of a distributed event (or of a view button call).
    /// </summary>
    public class EventArg
    {
        public List<object> Args;

        public EventArg(params object[] rArgs)
        {
            Args = new List<object>(rArgs ?? new object[0]);
        }

        /// <summary>
        /// Argument i as T (numbers are converted); default(T) when missing or of another type.
        /// </summary>
        public T Get<T>(int nIndex)
        {
            if (nIndex < 0 || nIndex >= Args.Count)
            {
                return default(T);
            }
            object rArg = Args[nIndex];
            if (rArg is T rValue)
            {
                return rValue;
            }
            if (rArg is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)) && !typeof(T).IsEnum)
            {
                try
                {
                    return (T)Convert.ChangeType(rArg, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return default(T);
                }
            }
            return default(T);
        }
    }

    /// <summary>
    /// Marks a view controller method as the handler of an event id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EventAttribute : Attribute
    {
        public ulong ID;

        public EventAttribute(ulong nID)
        {
            ID = nID;
        }
    }

    /// <summary>
    /// Marks a view controller field to be bound to a view model or to the component on child Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class GameBindingAttribute : Attribute
    {
        public string Name;

        public GameBindingAttribute(string rName)
        {
            Name = rName;
        }
    }
}

/*
 * Describes a server entry and holds the list of servers. Initialize replaces Servers with the
 * entries parsed from a JSON array, and Servers is null until it has been called.
 */
using System.Collections.Generic;
using Game.Core;
using Game.Net;
using Knight.Core;
using Knight.Core.WindJson;
using Knight.Framework;
using Knight.Framework.AssetBundles;
using Knight.Framework.Game;
using Knight.Framework.Net;
using Knight.Framework.TypeResolve;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class ServerData
    {
        public int ID;
        public string Name;
        public string IP;
        public int Port;
    }

	public class ServerList : TSingleton<ServerList>
	{
        public List<ServerData> Servers;

        private ServerList()
        {
        }

        public void Initialize(string rServerText)
        {
            Servers = JsonParser.Parse(rServerText).ToList<ServerData>();
        }
	}
}

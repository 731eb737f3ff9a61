/*
 * Loads a stage's scenes and per-stage settings, then answers spawn-position queries from the
 * loaded scene. LoadScene looks up the stage row by ID and loads an optional dead-area scene and a
 * required main scene. It then parses the row's Skins, Shadows and Halos JSON text into integer
 * lists. The position getters search fixed child paths under SceneGo, so they depend on LoadScene
 * having completed. Destroy releases both scene objects.
 */
using UnityEngine;
using System.Threading.Tasks;
using System.Collections.Generic;
using Knight.Core;
using Knight.Core.WindJson;
using Knight.Framework;

namespace Game
{
	public class GameSceneManager {

		public RofGameStageRow CurStageInfo;
		public GameObject DeadAreaSceneGo;
		public GameObject SceneGo;
		public List<int> Skins;
		public List<int> Shadows;
		public List<int> Halos;

		public async Task LoadScene(int nStageID)
		{
			// An unknown stage ID leaves every other field as it was and loads nothing.
			this.CurStageInfo = TSingleton<RofManager>.Instance.RofGameStageTable.GetDataByID (nStageID);
			if (this.CurStageInfo == null) {
				Debug.LogError (string.Format ("Cannot find game stage info {0}.", nStageID));
				return;
			}

		    // The dead-area scene is optional: if it fails to load, DeadAreaSceneGo keeps its
		    // previous value and loading continues.
		    var rDeadAreaReq = await TSingleton<SceneAssetLoader>.Instance.Load(this.CurStageInfo.DeadAreaABPath, this.CurStageInfo.DeadAreaAssetName);
		    if (rDeadAreaReq != null && rDeadAreaReq.SceneGo != null)
		    {
		        this.DeadAreaSceneGo = rDeadAreaReq.SceneGo;
		    }

            // The main scene is required; if it fails, the method returns before the lists are
            // parsed, so Skins, Shadows and Halos keep their previous values.
            var rSceneLoadReq = await TSingleton<SceneAssetLoader>.Instance.Load(this.CurStageInfo.ABPath, this.CurStageInfo.AssetName);

            if (rSceneLoadReq == null || rSceneLoadReq.SceneGo == null)
            {
                Debug.LogError (string.Format ("Cannot find scene asset {0}.", this.CurStageInfo.ABPath));
                return;
            }

            this.SceneGo = rSceneLoadReq.SceneGo;

            //parse data
            var rSkinNode = JsonParser.Parse(this.CurStageInfo.Skins);
            // Each column holds JSON text that is converted to a list of ints.
            this.Skins = rSkinNode.ToList<int>();

            var rShadowNode = JsonParser.Parse(this.CurStageInfo.Shadows);
            this.Shadows = rShadowNode.ToList<int>();

            var rHaloNode = JsonParser.Parse(this.CurStageInfo.Halos);
            this.Halos = rHaloNode.ToList<int>();
        }

		public void Destroy()
		{
		    UtilTool.SafeDestroy(this.DeadAreaSceneGo);
		    UtilTool.SafeDestroy(this.SceneGo);
		}
        
		public Vector3 GetMainPlayerBornPos()
		{
			string rMainBornPath = "Platform_Config/MainBorn/Sphere";
			// Uses the position of a fixed child path; if it is missing, the error is logged and
			// the origin is returned.
			Transform rMainBorn = this.SceneGo.transform.Find (rMainBornPath);
			if (rMainBorn == null) {
				Debug.LogError (string.Format ("Cannot find transform {0}", rMainBornPath));
				return Vector3.zero;
			}

			return rMainBorn.transform.position;
		}

		/// <summary>
		/// Returns one world position per direct child of the NPC container, in child order, or an
		/// empty list if there is no scene or no container.
		/// </summary>
		public List<Vector3> GetAllNpcBornPositions()
		{
			List<Vector3> rVec = new List<Vector3> ();

			if (this.SceneGo == null) 
			{
				return rVec;
			}

			string rNpcBornPath = "Platform_Config/NPCBorn";
			Transform rNpcBorn = this.SceneGo.transform.Find (rNpcBornPath);
			if (rNpcBorn == null) {
				Debug.LogError (string.Format ("Cannot find transform {0}", rNpcBornPath));
				return rVec;
			}

			int nCount = rNpcBorn.childCount;
			for (int i = 0; i < nCount; i++) {
				var rChild = rNpcBorn.GetChild (i);
				rVec.Add (rChild.position);
			}

			return rVec;
		}
	}
}

/*
 * A MonoBehaviour on the avatar that swaps the skinned mesh's material to the first MatSkinList
 * entry whose name equals the given string. A name that matches no entry leaves the current
 * material unchanged.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Game
{
    public class ActorMaterialManager : MonoBehaviour
    {
        public SkinnedMeshRenderer Renderer;

        [ReorderableList]
        public List<Material> MatSkinList;

        public void SetMaterial(string rMatName)
        {
            Material rTempMat = MatSkinList.Find(rTemp => rTemp.name.Equals(rMatName));
            if (rTempMat != null)
            {
                Renderer.material = rTempMat;
            }
        }
    }
}

/*
 * Builds a navigation graph from the sphere colliders under the scene's Platform_Config/AIPath
 * transform and answers route queries over it. Initialize turns each child sphere into a PathLink
 * and links every pair whose spheres overlap, so it must run before any search. SearchPath snaps
 * both ends to their nearest nodes and gets a greedy node walk from GenPaths. It then adjusts the
 * two ends so the route begins and ends at the real points.
 */
using Knight.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class PathLink
    {
        public Vector3 Position;
        public float Radius;
        public List<PathLink> Links;
    }

    public class AIPath
    {
        /// <summary>
        /// Starting minimum for nearest-node searches; a node this far away or farther is never
        /// picked.
        /// </summary>
        public static readonly float MaxDistance = 100000000;
        public List<PathLink> Links;
        public float Scale = 1.0f;

        public void Initialize(GameObject rSceneGo)
        {
            // Recreated on each call. If the AIPath transform is missing, the graph stays empty
            // and searches return null or an empty list.
            Links = new List<PathLink>();

            string sTransform_AIPath = "Platform_Config/AIPath";
            Transform rTransform_AIPath = rSceneGo.transform.Find(sTransform_AIPath);
            if (rTransform_AIPath == null)
            {
                Debug.LogError(string.Format("Cannot find transform {0}", sTransform_AIPath));
                return;
            }

            for (int i = 0; i < rTransform_AIPath.childCount; i++)
            {
                SphereCollider rSphere = rTransform_AIPath.GetChild(i).GetComponent<SphereCollider>();
                if (rSphere == null)
                {
                    Debug.LogError("有一个节点没有SphereCollider.");
                    continue;
                }

                // The centre is the collider's world-space bounds centre. The radius is scaled by
                // the child's own localScale.x only, so radius 0.5 at scale (2,1,1) gives 1.
                Links.Add(new PathLink()
                {
                    Links = new List<PathLink>(),
                    Position = rSphere.bounds.center,
                    Radius = rSphere.radius * rSphere.transform.localScale.x,
                });
            }

            // Overlap is tested for every ordered pair, so links run both ways. Radii 3 and 2 link
            // when the centres are 4 apart (4 < 5), but not when they are exactly 5 apart.
            for (int iCur = 0; iCur < Links.Count; iCur++)
            {
                PathLink rCur = Links[iCur];
                for (int iNext = 0; iNext < Links.Count; iNext++)
                {
                    PathLink rNext = Links[iNext];
                    if (rCur == rNext) { continue; }

                    if (Vector3.Distance(rCur.Position, rNext.Position) < rCur.Radius + rNext.Radius)
                    {
                        rCur.Links.Add(rNext);
                    }
                }
            }
        }

        public List<Vector3> SearchPath(Vector3 rStart, Vector3 rEnd)
        {
            PathLink rStartLink = SearchMinDistanceLink(rStart);
            PathLink rEndLink = SearchMinDistanceLink(rEnd);

            List<Vector3> rVec3List = GenPaths(rStartLink, rEndLink);

            // GenPaths returns either nothing or at least two points, so only the failed or
            // same-node case skips this block and comes back empty.
            if (rVec3List.Count >= 2)
            {
                // If the second point is nearer the real start than the first node is (say 6
                // against 10), the start replaces that node so the actor doesn't double back.
                // Otherwise the start is prepended, unless it matches the first point in x and z.
                if (Vector3.Distance(rVec3List[1], rVec3List[0]) > Vector3.Distance(rVec3List[1], rStart))
                {
                    rVec3List[0] = rStart;
                }
                else if (rStart.x != rVec3List[0].x || rStart.z != rVec3List[0].z)
                {
                    rVec3List.Insert(0, rStart);
                }

                if (Vector3.Distance(rVec3List[rVec3List.Count - 2], rVec3List[rVec3List.Count - 1])
                    > Vector3.Distance(rVec3List[rVec3List.Count - 2], rEnd))
                {
                    rVec3List[rVec3List.Count - 1] = rEnd;
                }
                else if (rEnd.x != rVec3List[rVec3List.Count - 1].x || rEnd.z != rVec3List[rVec3List.Count - 1].z)
                {
                    rVec3List.Add(rEnd);
                }
            }

            return rVec3List;
        }

        /// <summary>
        /// Ties keep the earlier node; returns null when Links is empty.
        /// </summary>
        public PathLink SearchMinDistanceLink(Vector3 rPosition)
        {
            PathLink rPathLink = null;
            float fMinDistance = MaxDistance;
            foreach (PathLink rLink in Links)
            {
                float fDistance = Vector3.Distance(rPosition, rLink.Position);
                if (fDistance < fMinDistance)
                {
                    rPathLink = rLink;
                    fMinDistance = fDistance;
                }
            }
            return rPathLink;
        }

        /// <summary>
        /// Greedy walk, not a shortest path: each step moves to the unvisited neighbour closest to
        /// the end node. A dead end returns an empty list even when a route exists, and so do two
        /// ends on the same node, where the actor heads straight for its target.
        /// </summary>
        public List<Vector3> GenPaths(PathLink rStartLink, PathLink rEndLink)
        {
            List<Vector3> rList = new List<Vector3>();
            if (rStartLink == null || rEndLink == null || rStartLink == rEndLink) { return rList; }
            rList.Add(rStartLink.Position * Scale);

            bool bContinue = true;
            // Holds every neighbour examined, chosen or not, so none is considered twice. Each
            // pass also marks the chosen node, so the walk always ends.
            List<PathLink> rVisitedList = new List<PathLink>();

            PathLink rCurrentLink = rStartLink;
            PathLink rMinDistanceLink = null;
            while (bContinue)
            {
                rMinDistanceLink = null;
                float fMinDistance = MaxDistance;
                foreach (PathLink rLink in rCurrentLink.Links)
                {
                    if (rVisitedList.IndexOf(rLink) >= 0) { continue; }
                    float fDistance = Vector3.Distance(rLink.Position * Scale, rEndLink.Position * Scale);
                    if (fDistance < fMinDistance)
                    {
                        rMinDistanceLink = rLink;
                        fMinDistance = fDistance;
                    }
                    rVisitedList.Add(rLink);
                }

                // Stops on reaching the end node, or when no unvisited neighbour is left; the
                // second case yields the empty list below.
                bContinue = !(rMinDistanceLink == rEndLink || rMinDistanceLink == null);
                if (rMinDistanceLink != null)
                {
                    rCurrentLink = rMinDistanceLink;
                    rList.Add(rMinDistanceLink.Position * Scale);
                }
            }

            return rMinDistanceLink == rEndLink ? rList : new List<Vector3>();
        }
    }
}

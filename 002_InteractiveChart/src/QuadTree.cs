/*
 * A point quadtree over objects that report a 2D position. Each node keeps up to 16 objects of its
 * own. Once a node is full, Insert splits it into four child quadrants and passes later objects
 * down to the first child whose box holds the point. QueryNonAlloc walks the same tree, skips
 * nodes whose box misses the query box, and writes matches into an array the caller supplies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuadTree<T> where T : IQuadable {
    private const int NodeCapacity = 16; 
    private List<T> objects = new List<T>(NodeCapacity);
    private QuadTree<T> ne, nw, se, sw;
    private AABB bounds;

    private struct AABB {
        public Vector2 center;
        /// <summary>
        /// After construction this holds the max corner (center plus half size), not the half size.
        /// </summary>
        public Vector2 extents;
        // these are created once during instantiation
        private float dhx;
        private float dhy;
        


        public static AABB FromBounds(Bounds b) {
            // Passes the max corner as the second argument, and the constructor derives the half
            // size from its distance to the center: Bounds at (0,0) with size 20 gives corner
            // (10,10) and half size 10.
            return new AABB(b.center, b.center + b.extents);
        }

        /// <summary>
        /// Any point whose offset from center equals the half size works as the second argument,
        /// whether a corner or a parent's center; extents is then rebuilt as the max corner.
        /// </summary>
        public AABB(Vector2 center, Vector2 halfDimension) {
            this.center = center;
            this.extents = halfDimension;

            // initialize constant half dimensions since they don't change
            this.dhx = Mathf.Abs(halfDimension.x - center.x);
            this.dhy = Mathf.Abs(halfDimension.y - center.y);

            this.extents = new Vector2(center.x + this.dhx, center.y + this.dhy);
        }

        /// <summary>
        /// Inclusive on all four edges, so a point on a shared child boundary lies inside both
        /// children.
        /// </summary>
        public bool Contains(Vector2 point) {
            if (this.center.x + this.dhx < point.x) { return false; }
            if (this.center.x - this.dhx > point.x) { return false; }

            if (this.center.y + this.dhy < point.y) { return false; }
            if (this.center.y - this.dhy > point.y) { return false; }

            return true;
        }

        /// <summary>
        /// Separation test on x and then on y. The other box's half size is read from the gap
        /// between its extents corner and its center, and touching edges count as intersecting.
        /// </summary>
        public bool Intersects(AABB other) {
            float topOtherDim = other.center.x;
            float bottomOtherDim = Mathf.Abs(other.extents.x - topOtherDim);

            // Nodes do not intersect horizontally
            if (this.center.x + this.dhx < topOtherDim - bottomOtherDim)  { return false; }
            if (this.center.x - this.dhx > topOtherDim + bottomOtherDim)  { return false; }

            float leftOtherDim  = other.center.y;
            float rightOtherDim = Mathf.Abs(other.extents.y - leftOtherDim);

            // Nodes do not intersect vertically
            if (this.center.y + this.dhy < leftOtherDim - rightOtherDim)  { return false; }
            if (this.center.y - this.dhy > leftOtherDim + rightOtherDim)  { return false; }

            return true;
        }
    }

    public QuadTree(Bounds bounds) {
        this.bounds = AABB.FromBounds(bounds);
    }

    private QuadTree(AABB aabb) {
        this.bounds = aabb;
    }

    public bool Insert(T ob) {
        Vector2 p = ob.GetPosition();
        if (!this.bounds.Contains(p)) {
            return false;
        }

        // if room in this node add and finish
        if (this.objects.Count < NodeCapacity) {
            this.objects.Add(ob);
            return true;
        }

        // insert into other nodes
        if (this.nw == null) {
            // Children are created only when a full node receives a point; the node keeps its own
            // 16 objects and never moves them down.
            this.Subdivide();
        }

        // Children are tried in nw, ne, sw, se order, so a point on a shared edge goes to the
        // first one that holds it.
        if (this.nw.Insert(ob)) {
            return true;
        }
        if (this.ne.Insert(ob)) {
            return true;
        }
        if (this.sw.Insert(ob)) {
            return true;
        }
        if (this.se.Insert(ob)) {
            return true;
        }

        // sanity
        Debug.LogErrorFormat("Should never happen: quad tree could not insert anything at {0} (bounds: {1})", ob.GetPosition(), bounds);
        return false;
    }

    // array based query to prevent GC
    public int QueryNonAlloc(Bounds range, T[] results, int foundAlready = 0) {
        var queryInnards = AABB.FromBounds(range);
        var found = foundAlready;
        // Writing starts at index foundAlready and the new count is returned. A return equal to
        // results.Length means the array filled and further matches were not collected.
        var numResults = results.Length;

        if (found >= numResults) {
            return numResults;
        }

        // if outside its bounds, quickly return
        if (!queryInnards.Intersects(this.bounds)) {
            return found;
        }

        // recurse the objects and add to query list if contained
        for (int i = 0; i < objects.Count; i++) {
            if (queryInnards.Contains(objects[i].GetPosition())) {
                results[found++] = objects[i];

                if (found == numResults) {
                    return numResults;
                }
            }
        }

        // no subnodes, early return before we recurse
        if (this.nw == null) {
            return found;
        }

        // recurse children
        found = this.nw.QueryNonAlloc(range, results, found);
        // Stops as soon as the array fills, and each child appends after the count it was given.
        if (found >= numResults) { return numResults; }
        found = this.ne.QueryNonAlloc(range, results, found);
        if (found >= numResults) { return numResults; }
        found = this.sw.QueryNonAlloc(range, results, found);
        if (found >= numResults) { return numResults; }
        found = this.se.QueryNonAlloc(range, results, found);

        return found;
    }
    
    private void Subdivide() {
        Vector2 worldLoc = this.bounds.center;
        Vector2 extents = this.bounds.extents;

        // what's the midpoint of the space we've been confined to?
        float worldX = worldLoc.x;
        float worldY = worldLoc.y;

        float subDimNeg = extents.x;
        float subDimPos = extents.y;

        // Half of the parent's half size, so parent center (0,0) with corner (10,10) gives 5. Each
        // child is centered that far from the parent center on both axes, and passing the parent
        // center as its second argument makes 5 its half size; nw becomes center (-5,-5).
        float maxSubDimX = Mathf.Abs(worldX - subDimNeg) / 2f;
        float maxSubDimY = Mathf.Abs(worldY - subDimPos) / 2f;

        // initialize each quadrant and give them an AABB so they know their pos
        this.nw = new QuadTree<T>(new AABB(
            new Vector2(worldX - maxSubDimX, worldY - maxSubDimY),
            worldLoc
        ));

        this.ne = new QuadTree<T>(new AABB(
         new Vector2(worldX + maxSubDimX, worldY - maxSubDimY),
         worldLoc
     ));

        this.sw = new QuadTree<T>(new AABB(
            new Vector2(worldX - maxSubDimX, worldY + maxSubDimY),
            worldLoc
        ));

        this.se = new QuadTree<T>(new AABB(
            new Vector2(worldX + maxSubDimX, worldY + maxSubDimY),
            worldLoc
        ));
    }
}

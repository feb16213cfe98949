/*
 * Interactive test for QuadTree: a left click inserts a new object at the cursor's world point,
 * and a right click queries a 3x3 box around that point and logs the count.
 */
using UnityEngine;

public class QuadTreeDebugger : MonoBehaviour {
    public QuadTree<QuadTreeDebugObject> Tree;

    private QuadTreeDebugObject[] results;
    private int foundCount;
    private Bounds searchBounds;

    void Start() {
        // The tree covers -10 to 10 on x and y, so clicks outside that square are not inserted.
        Tree = new QuadTree<QuadTreeDebugObject>(new Bounds(Vector3.zero, new Vector3(20, 20)));
        // The array is reused by every query, so at most 16 hits are found and entries past
        // foundCount hold earlier results.
        results = new QuadTreeDebugObject[16];
    }

    void Update() {
        if (Input.GetMouseButtonDown(0)) {
            var go = new GameObject("Debuggable").AddComponent<QuadTreeDebugObject>();
            go.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            
            if (Tree.Insert(go)) {
                Debug.LogFormat("Inserted dob to tree");
            } else {
                Debug.LogFormat("Did not insert");
            }
        }

        if (Input.GetMouseButtonDown(1)) {
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            searchBounds = new Bounds(pos, new Vector2(3, 3));

            foundCount = Tree.QueryNonAlloc(searchBounds, results);
            
            Debug.LogFormat("Found {0}", foundCount);
        }
    }
}

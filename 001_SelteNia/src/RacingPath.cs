/*
 * Builds the racing line AI drivers follow from a list of Nodes, each offering a row of candidate
 * points across the road. CalculatePath walks the nodes, letting FindPoint pick the best-scoring
 * points for each consecutive pair, and fills three parallel arrays: best points, runner-up points
 * and road middles. CompactNodes then drops nodes closer than CompactMaxDistance and recalculates
 * until the iteration count runs out. The last pass computes turn angles, numbers the nodes and
 * copies them into NodesArray. Awake must have found the RoadCreator first, since open and closed
 * roads are handled differently.
 */
using System.Collections.Generic;
using UnityEngine;

public class RacingPath : MonoBehaviour
{

    public List<Node> Nodes = new List<Node>();
    public Vector2[] OptimalPath;
    public Vector2[] SuboptimalPath;
    public Vector2[] MiddleOfTheRoad;

    private bool isCalculated = false;
    public bool IsCalculated
    {
        get
        {
            return isCalculated;
        }
    }
    
    private float DistanceWeight = 0.1f;
    private float StraightnessWeight = 10f;
    private float CompactMaxDistance = 2f;

    RoadCreator road;
    private Node[] nodeQueryCache = new Node[32];
    /// <summary>
    /// A value type, so each edit copies a node out of Nodes, changes it and writes it back;
    /// changing the copy alone leaves the list untouched. Best and Suboptimal are indexes into
    /// Points.
    /// </summary>
    public struct Node : IQuadable
    {
        public float Angle;
        public float ActualAngle;
        public float SignedAngle;
        public float BiggestUpcomingAngle;
        public int Num;
        private Vector2[] points;
        public int Best;
        public int Suboptimal;
        public Vector2 MidPoint;

        public Vector2[] Points
        {
            get
            {
                return points;
            }
            set
            {
                points = value;
                // Length / 2 is integer division before rounding, so 5 points give index 2, the
                // centre, and 4 points also give index 2; an empty array throws.
                MidPoint = value[Mathf.RoundToInt(value.Length / 2)];
            }
        }
        public Vector2 GetPosition()
        {
            return MidPoint;
        }
        public Vector2 BestPoint
        {
            get
            {
                return Points[Best];
            }
        }
        public Vector2 SubPoint
        {
            get
            {
                return Points[Suboptimal];
            }
        }
    }
    /// <summary>
    /// Out-of-range indexes log a warning and return default(Node), whose Points is null and
    /// MidPoint zero.
    /// </summary>
    public Node GetNode(int i)
    {
        if (i > -1 && i < Nodes.Count)
            return Nodes[i];
        else
        {
            Debug.LogWarningFormat("AI Trying to get bad node: {0} (len: {1})", i, Nodes.Count);
            return default(Node);
        }
    }

    public void Clear()
    {
        isCalculated = false;
        Nodes.Clear();
    }
    /// <summary>
    /// Returns at once with fewer than 3 nodes or when already calculated, so Clear must run before
    /// recalculating. Closed roads loop up to Nodes.Count and open ones stop two short; those last
    /// two open nodes are filled directly below.
    /// </summary>
    public void CalculatePath(int withCompactIterations = 2)
    {
        if (Nodes.Count < 3 || isCalculated)
            return;
        int last = road.CurvePath.IsClosed ? Nodes.Count : (Nodes.Count - 2);
        OptimalPath = new Vector2[Nodes.Count];
        // Seeded first because the first FindPoint call uses it as the previous point.
        OptimalPath[0] = Nodes[0].BestPoint;
        SuboptimalPath = new Vector2[Nodes.Count];
        MiddleOfTheRoad = new Vector2[Nodes.Count];
        for (int i = 1; i < last; i++)
        {
            // Indexes wrap modulo Nodes.Count - 1, treating the last node as the first again. With
            // 10 nodes on a closed road, i = 8 pairs nodes 8 and 0, and i = 9 pairs nodes 0 and 1.
            Node a = Nodes[i % (Nodes.Count-1)];
            Node b = Nodes[(i + 1) % (Nodes.Count-1)];
            FindPoint(i, OptimalPath[i - 1], a, b);
        }

        if (!road.CurvePath.IsClosed)
        {
            OptimalPath[Nodes.Count - 1] = Nodes[Nodes.Count - 1].BestPoint;
            SuboptimalPath[Nodes.Count - 1] = Nodes[Nodes.Count - 1].SubPoint;

            MiddleOfTheRoad[Nodes.Count - 1] = Nodes[Nodes.Count - 1].MidPoint;

            OptimalPath[Nodes.Count - 2] = Nodes[Nodes.Count - 2].BestPoint;
            SuboptimalPath[Nodes.Count - 2] = Nodes[Nodes.Count - 2].SubPoint;
            MiddleOfTheRoad[Nodes.Count - 2] = Nodes[Nodes.Count - 2].MidPoint;
        }

        // Each call passes one fewer iteration, so the default 2 runs CalculatePath(2),
        // CompactNodes(1), CalculatePath(1), CompactNodes(0), CalculatePath(0); only that
        // innermost call reaches the finalising branch, after which isCalculated is true in the
        // outer calls too.
        if (withCompactIterations > 0)
            CompactNodes(withCompactIterations - 1);
        else
        {
            RecalculateAngles();

            OptimalPath[0] = Nodes[0].BestPoint;
            SuboptimalPath[0] = Nodes[0].SubPoint;
            MiddleOfTheRoad[0] = Nodes[0].MidPoint;

            if (road.CurvePath.IsClosed)
                if (Nodes.Count > 3)
                {
                    // The closing entry is the average of node 0 and the second-to-last node, so
                    // (0,0) and (4,2) give (2,1).
                    OptimalPath[Nodes.Count - 1] = (Nodes[0].BestPoint + Nodes[Nodes.Count - 2].BestPoint) / 2f;
                    SuboptimalPath[Nodes.Count - 1] = (Nodes[0].SubPoint + Nodes[Nodes.Count - 2].SubPoint) / 2f;
                    MiddleOfTheRoad[Nodes.Count - 1] = (Nodes[0].MidPoint + Nodes[Nodes.Count - 2].MidPoint) / 2f;
                }

            isCalculated = true;
        }

        // Runs in each call of the recursion once the innermost one has set isCalculated.
        if (isCalculated)
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                Node a = Nodes[i];
                a.Num = i;
                Nodes[i] = a;
            }
            NodesArray = Nodes.ToArray();
        }
    }
    /// <summary>
    /// Lerp clamps its factor to 0..1; with skill 0.8 and rand 0.5 the factor is 0.75, putting each
    /// point three quarters of the way from the road middle to the optimal point. Needs
    /// CalculatePath to have filled the arrays for the current nodes.
    /// </summary>
    public Vector2[] PersonalizedPath(float skill, float rand)
    {
        Vector2[] personalPath = new Vector2[Nodes.Count];
        for (int i = 0; i < Nodes.Count; i++)
            personalPath[i] = Vector2.Lerp(MiddleOfTheRoad[i], OptimalPath[i], skill - rand * 0.1f);

        return personalPath;
    }
    /// <summary>
    /// Angle is 0 on a straight line and grows with the turn: for (-1,0), (0,0), (1,0) it is 0, and
    /// with (0,1) as third point it is 90. Each middle node takes the larger of the angle to its
    /// direct neighbours and the angle to the nodes four before and four after, and keeps whichever
    /// signed angle has the bigger magnitude.
    /// </summary>
    void RecalculateAngles()
    {
        int len = Nodes.Count;
        for (int i = 0; i < len - 2; i++)
        {
            Node a = Nodes[i];
            Node b = Nodes[i + 1];
            Node c = Nodes[i + 2];

            Node aa = a;
            Node cc = c;
            float alternateAngle = Vector2.SignedAngle(a.BestPoint - b.BestPoint, c.BestPoint - b.BestPoint);
            alternateAngle = Mathf.Sign(alternateAngle) * (180f - Mathf.Abs(alternateAngle));
            b.ActualAngle = alternateAngle;
            float angle = 180f - Vector2.Angle(a.BestPoint - b.BestPoint, c.BestPoint - b.BestPoint);
            aa = Nodes[(len + i - 3) % len];
            cc = Nodes[(i + 5) % len];

            float newAngle = 180f - Vector2.Angle(aa.BestPoint - b.BestPoint, cc.BestPoint - b.BestPoint);
            float newAngle3 = Vector2.SignedAngle(aa.BestPoint - b.BestPoint, cc.BestPoint - b.BestPoint);
            newAngle3 = Mathf.Sign(newAngle3) * (180f - Mathf.Abs(newAngle3));

            b.Angle = Mathf.Max(angle, newAngle);
            b.BiggestUpcomingAngle = b.Angle;
            b.SignedAngle = Mathf.Abs(alternateAngle) > Mathf.Abs(newAngle3) ? alternateAngle : newAngle3;
            Nodes[i + 1] = b;
        }

        // The first three and last three nodes get Angle 0 before the look-ahead pass, so these
        // zeros feed into BiggestUpcomingAngle.
        for (int i = -3; i < 3; i++)
        {
            int j = (Nodes.Count + i) % Nodes.Count;

            Node a = Nodes[j];
            a.Angle = 0;
            Nodes[j] = a;
        }

        for (int i = 0; i < Nodes.Count - 2; i++)
        {
            Node a = Nodes[i];
            Node b = Nodes[i + 1];
            Node c = Nodes[i + 2];

            // Largest Angle among this node and the next two.
            a.BiggestUpcomingAngle = Mathf.Max(Mathf.Max(a.Angle, b.Angle), c.Angle);
            Nodes[i] = a;
        }

        if (road.CurvePath.IsClosed)
        {
            if (Nodes.Count > 3)
            {
                // On a closed loop node 0 uses the last node as its predecessor, and the last node
                // then becomes a copy of node 0.
                Node n = Nodes[Nodes.Count - 1];
                Node a = Nodes[0];
                Node b = Nodes[1];

                float q = 180f - Vector2.Angle(n.BestPoint - a.BestPoint, b.BestPoint - a.BestPoint);
                float qs = Vector2.SignedAngle(n.BestPoint - a.BestPoint, b.BestPoint - a.BestPoint);
                qs = Mathf.Sign(qs) * (180f - Mathf.Abs(qs));
                a.Angle = q;
                a.SignedAngle = qs;
                Nodes[0] = a;
                Nodes[Nodes.Count - 1] = Nodes[0];
            }
        }

        // The same six edge nodes end with no upcoming angle.
        for (int i = -3; i < 3; i++)
        {
            int j = (Nodes.Count + i) % Nodes.Count;

            Node a = Nodes[j];
            a.BiggestUpcomingAngle = 0f;
            Nodes[j] = a;
        }
    }

    /// <summary>
    /// recentlyJumped skips the pair right after a removal, so with nodes 1 unit apart nodes 1 and
    /// 3 are removed but not 2. On an open road the final pair is never tested, keeping the last
    /// node; a closed road also compares last against first. Removal goes by value equality and
    /// takes the first matching node.
    /// </summary>
    public void CompactNodes(int withCompactIterations)
    {
        List<Node> suspects = new List<Node>();
        bool recentlyJumped = false;
        for (int i = 0; i < Nodes.Count - 1; i++)
        {
            float dist = Vector2.Distance(Nodes[i].BestPoint, Nodes[i + 1].BestPoint);
            if (!recentlyJumped)
                if (dist < CompactMaxDistance)
                    if (i != Nodes.Count - 2 || road.CurvePath.IsClosed)
                    {
                        suspects.Add(Nodes[i + 1]);
                        recentlyJumped = true;
                        continue;
                    }

            recentlyJumped = false;
        }
        if (road.CurvePath.IsClosed)
            if (Vector2.Distance(Nodes[0].BestPoint, Nodes[Nodes.Count - 1].BestPoint) < CompactMaxDistance)
            {
                suspects.Add(Nodes[Nodes.Count - 1]);
            }
        foreach (Node n in suspects)
        {
            Nodes.Remove(n);
        }

        // Recalculation runs because isCalculated is still false on this path.
        CalculatePath(withCompactIterations);
    }

    /// <summary>
    /// Scores every pairing of a point on nodeA with one on nodeB against the previous chosen
    /// point, so |A| times |B| evaluations. Suboptimal takes the best index from before the latest
    /// improvement in scan order, so it need not be the second-highest score; the starting index 2
    /// is used when the first pairing already wins, so Points needs at least three entries.
    /// </summary>
    void FindPoint(int p, Vector2 prevPoint, Node nodeA, Node nodeB)
    {
        float maximalWeight = -1000000f;
        int bestPoint = 2;
        int suboptimalPoint = 2;
        int bestPointB = 2;
        int suboptimalPointB = 2;
        float resultAngle = 0;
        float resultSignedAngle = 0;

        for (int a = 0; a < nodeA.Points.Length; a++)
            for (int b = 0; b < nodeB.Points.Length; b++)
            {
                float angle, signedAngle;
                float weight = EvaluateWeight(prevPoint, nodeA.Points[a], nodeB.Points[b], out angle, out signedAngle);
                if (weight > maximalWeight)
                {
                    resultAngle = angle;
                    resultSignedAngle = signedAngle;
                    maximalWeight = weight;
                    suboptimalPoint = bestPoint;
                    bestPoint = a;
                    suboptimalPointB = bestPointB;
                    bestPointB = b;
                }
            }

        nodeA.Angle = resultAngle;
        nodeA.SignedAngle = resultSignedAngle;
        OptimalPath[p] = nodeA.Points[bestPoint];
        SuboptimalPath[p] = nodeA.Points[suboptimalPoint];
        MiddleOfTheRoad[p] = nodeA.MidPoint;
        nodeA.Best = bestPoint;
        nodeA.Suboptimal = suboptimalPoint;

        nodeB.Best = bestPointB;
        nodeB.Suboptimal = suboptimalPointB;

        if (p < OptimalPath.Length - 1)
        {
            // A provisional value for the next entry, which the next FindPoint call, when there is
            // one, writes again.
            OptimalPath[p + 1] = nodeB.Points[bestPointB];
            SuboptimalPath[p + 1] = nodeB.Points[suboptimalPointB];
        }

        Nodes[p % (Nodes.Count-1)] = nodeA;
        Nodes[(p + 1) % (Nodes.Count-1)] = nodeB;
    }

    /// <summary>
    /// Scores candidate b between previous point a and next point c as cos(turn) times 10 minus 0.1
    /// times the length a-b-c. A straight run of length 20 scores 10 - 2 = 8, while a 90 degree
    /// turn of the same length scores 0 - 2 = -2.
    /// </summary>
    private float EvaluateWeight(Vector2 a, Vector2 b, Vector2 c, out float ang, out float signAng)
    {
        float angle = 180f - Vector2.Angle(a - b, c - b);
        float signedAngle = Vector2.SignedAngle(a - b, c - b);
        // The signed result is the turn away from straight, keeping the sign Vector2.SignedAngle
        // gives.
        signedAngle = Mathf.Sign(signedAngle) * (180f - Mathf.Abs(signedAngle));
        float dist = Vector2.Distance(a, b) + Vector2.Distance(b, c);
        float weight = Mathf.Cos(angle * Mathf.Deg2Rad) * StraightnessWeight - DistanceWeight * dist;
        ang = angle;
        signAng = signedAngle;
        return weight;
    }

    void Awake()
    {
        road = GetComponent<RoadCreator>();
    }
    /// <summary>
    /// Snapshot taken at the end of a successful CalculatePath; Clear does not reset it.
    /// </summary>
    public Node[] NodesArray;
}

/*
 * Draws a line chart from a list of ChartPoint values as Image and TMP_Text children of
 * GraphAreaRect. Graph clears the previous drawing, handles an empty list with the no-data text,
 * finds the value range, then calls DrawPoint for each point in list order. DrawPoint adds a
 * division, an optional bar and label, the point label, a segment from the previous node and a
 * node with a tooltip. It keeps the node position in lastPointAnchor for the next call.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace InteractiveChart {

    public class Chart : MonoBehaviour {
        public Sprite NodeSprite;
        public Sprite LineSprite;
        public Sprite BarSprite;
        public Sprite DivisionSprite;
        public TMP_Text BarTextPrefab;
        public TMP_Text PointTextPrefab;
        public Vector2 BarTextOffset;
        public Vector2 PointTextOffset;
        public TMP_Text NoDataText;

        public float NodeSize = 2;      //Default size of box sprite Nodes
        public float LineWidth = 1;     //Default width of lines between Nodes
        public float BarWidth = 4;      //Default width of Bars behind nodes

        public float DivisionWidth = 2;     //Default width of divisions. Set to 0 to disable divisions
        public int TopMargin = 40;          //Y Pos offset for graph area. Leaves room for icons on top

        public bool IsInverse;              //Draw graph from top to bottom

        float pointYMin;
        float pointYMax;
        float pointYDist;
        float pointXDist;

        public RectTransform GraphAreaRect;
        /// <summary>
        /// Position of the previous node; the next DrawPoint joins its segment to it, so points
        /// must be drawn in index order.
        /// </summary>
        Vector2 lastPointAnchor;


        public void Graph(List<ChartPoint> points) {
            Clean();
            int pCount = points.Count;
            // Returns before any scale is computed, so the width is never divided by a zero point
            // count.
            if(pCount == 0) {

                string NO_DATA = "NO DATA";
                NoDataText.SetText(NO_DATA);
                NoDataText.gameObject.SetActive( true );
                return;
            }
            NoDataText.gameObject.SetActive( false );

            //Reset max and min points
            pointYMin = 0;
            // Starting at 0 keeps zero inside the range: values [2, 5] give min 0 and max 5, while
            // [2, -1, 5] give -1 and 5.
            pointYMax = 0;
            for (int i = 0; i < points.Count; i++) {
                float y = points[i].Y;
                pointYMin = Mathf.Min(pointYMin, y);
                pointYMax = Mathf.Max(pointYMax, y);
            }
            // After the swap, InverseLerp gives 0 for the largest value, so large values sit at
            // the bottom and the smallest at the top line.
            if (IsInverse) {
                float temp = pointYMin;
                pointYMin = pointYMax;
                pointYMax = temp;
            }

            pointYDist = (GraphAreaRect.rect.height - TopMargin) / (pointYMax - pointYMin);

            // Points get equal slots starting at x = 0: width 300 with 3 points gives x = 0, 100,
            // 200, so nothing is drawn between 200 and the right edge.
            pointXDist = GraphAreaRect.rect.width / pCount;

            DrawTopLine();

            for (int i = 0; i < points.Count; i++) {
                DrawPoint(points[i], i);
            }
        }

        void DrawTopLine() {
            RectTransform r = AddLine("TopLine", DivisionSprite, GraphAreaRect.rect.width, DivisionWidth);
            r.pivot = Vector2.zero;
            r.anchoredPosition = new Vector2(0, GraphAreaRect.rect.height - TopMargin);
        }

        /// <summary>
        /// Lines are anchored at the area's bottom-left corner, so anchoredPosition counts from
        /// there; the pivot stays centred unless the caller changes it.
        /// </summary>
        RectTransform AddLine(string obName, Sprite sprite, float width, float height) {

            GameObject lineOb = new GameObject(obName, typeof(Image));
            lineOb.GetComponent<Image>().sprite = sprite;
            RectTransform lineRT = lineOb.GetComponent<RectTransform>();
            lineRT.SetParent(GraphAreaRect);
            lineRT.localScale = Vector3.one;

            lineRT.sizeDelta = new Vector2(width, height);
            lineRT.anchorMin = Vector2.zero;
            lineRT.anchorMax = Vector2.zero;
            return lineRT;
        }

        RectTransform AddText(string obName, TMP_Text prefab, string text) {
            // Text is anchored top-left instead, so label offsets are measured from the area's top
            // edge, not its bottom.
            TMP_Text textOb = Instantiate(prefab, Vector2.zero, Quaternion.identity, GraphAreaRect);
            RectTransform textRT = textOb.GetComponent<RectTransform>();
            textRT.anchorMin = new Vector2(0, 1);
            textRT.anchorMax = new Vector2(0, 1);
            textOb.SetText(text);
            return textRT;
        }

        // Draw division, draw point, if bar, draw bar, if lastPoint, draw line
        void DrawPoint(ChartPoint p, int i) {
            //BAR and TEXT
            RectTransform divRT = AddLine("Division_" + i, DivisionSprite, DivisionWidth, GraphAreaRect.rect.height);
            divRT.pivot = new Vector2(0.5f, 0);
            divRT.anchoredPosition = new Vector2(i * pointXDist, 0);

            if (p.AddBar) {
                RectTransform barRT = AddLine("Bar_" + i, BarSprite, BarWidth, GraphAreaRect.rect.height);
                barRT.pivot = new Vector2(0.5f, 0);
                barRT.anchoredPosition = new Vector2(i * pointXDist, 0);

                RectTransform barTextRT = AddText("WeekText" + i, BarTextPrefab, p.BarLabel);
                barTextRT.anchoredPosition = new Vector2(i * pointXDist, 0) + BarTextOffset;
            }

            RectTransform pointTextRT = AddText("PointText" + i, PointTextPrefab, p.PointLabel);
            pointTextRT.anchoredPosition = new Vector2(i * pointXDist, 0) + PointTextOffset;


            //POINT
            float height = GraphAreaRect.rect.height - TopMargin;
            // Example: min -1, max 5, rect height 240 and TopMargin 40 give a height of 200, and Y
            // = 2 maps to 100. If every value is 0, min equals max, InverseLerp returns 0 and
            // every node sits on the bottom edge.
            Vector2 anchor = new Vector2(i * pointXDist, (height) * Mathf.InverseLerp(pointYMin, pointYMax, p.Y));

            //LINE
            if (i > 0) {
                float dist = Vector2.Distance(anchor, lastPointAnchor);
                RectTransform lineRT = AddLine("Line_" + i, LineSprite, dist, LineWidth);

                // With a centred pivot, placing the segment at the midpoint and rotating it by the
                // direction angle spans both nodes: (0,0) to (100,100) gives length 141.4, centre
                // (50,50) and 45 degrees.
                lineRT.anchoredPosition = (anchor + lastPointAnchor) / 2;

                Vector2 d = anchor - lastPointAnchor;
                float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
                lineRT.localRotation = Quaternion.Euler(0, 0, angle);
            }

            // NODE
            GameObject pointNode = new GameObject("Point_" + i, typeof(Image));
            RectTransform nodeRT = pointNode.GetComponent<RectTransform>();
            nodeRT.SetParent(GraphAreaRect);
            nodeRT.localScale = Vector3.one;

            nodeRT.sizeDelta = new Vector2(NodeSize, NodeSize);
            nodeRT.anchoredPosition = anchor;
            nodeRT.anchorMin = Vector2.zero;
            nodeRT.anchorMax = Vector2.zero;
            nodeRT.pivot = new Vector2(0.5f, 0.5f);

            pointNode.GetComponent<Image>().sprite = NodeSprite;


            WithTooltip tooltip = pointNode.AddComponent<WithTooltip>();
            tooltip.Tooltip = p.Tooltip;
            lastPointAnchor = nodeRT.anchoredPosition;
        }

        public void Clean() {
            // Destroy takes effect at the end of the frame, so indices stay valid during this loop
            // and the objects Graph adds afterwards survive.
            for (int i = 0; i < GraphAreaRect.childCount; i++) {
                Destroy(GraphAreaRect.GetChild(i).gameObject);
            }
        }

        
    }

    public class ChartNode : MonoBehaviour {
        public ChartPoint Point;
    }

    /// <summary>
    /// Chart reads Y, the labels, AddBar and Tooltip; horizontal placement comes from the list
    /// index, not from X.
    /// </summary>
    public struct ChartPoint {
        public int X;
        public float Y;
        public string PointLabel;
        public string BarLabel;
        public string PointHoverText;
        public bool AddBar;
        public string Tooltip;
    }
    
}

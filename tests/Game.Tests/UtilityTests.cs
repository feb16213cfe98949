using InteractiveChart;
using UnityEngine.Events;

/// 002_InteractiveChart: the event bus, the quadtree, text and math helpers, the chart.
public class UtilityTests : GameTest
{
    class Point : IQuadable
    {
        public Vector2 P;
        public Vector2 GetPosition() => P;
    }

    [Fact]
    public void MsgReachesListenersOfTheSamePayloadThroughPlainAndGenericForms()
    {
        string got = null;
        UnityAction<string> onString = s => got = s;
        Msg.Subscribe<string>("test.msg.string", onString);
        Msg.Trigger("test.msg.string", "hello");
        Assert.Equal("hello", got);

        Msg.Trigger("test.msg.string", 5);
        Msg.Trigger("test.msg.string");
        Assert.Equal("hello", got);

        Msg.Unsubscribe("test.msg.string", onString);
        Msg.Trigger("test.msg.string", "again");
        Assert.Equal("hello", got);

        float gotFloat = 0;
        Msg.Subscribe<float>("test.msg.float", v => gotFloat = v);
        Msg.Trigger("test.msg.float", 2.5f);
        Assert.Equal(2.5f, gotFloat);
    }

    [Fact]
    public void RingBufferForgetsTheOldestEntry()
    {
        var ring = new RingBuffer<int>(3, -1);
        Assert.True(ring.Contains(-1));
        ring.Add(1); ring.Add(2); ring.Add(3);
        Assert.False(ring.Contains(-1));
        ring.Add(4);
        Assert.False(ring.Contains(1));
        Assert.True(ring.Contains(4));
    }

    [Fact]
    public void ZipAndUnzipRoundTrip()
    {
        string text = string.Concat(Enumerable.Repeat("S\u00e4\u00e4t\u00f6 {\"laps\":3} ", 50));
        byte[] zipped = MiscUtils.Zip(text);
        Assert.True(zipped.Length < text.Length);
        Assert.Equal(text, MiscUtils.Unzip(zipped));
    }

    [Fact]
    public void QuadTreeFindsExactlyThePointsInsideTheQueriedRegion()
    {
        var tree = new QuadTree<Point>(new Bounds(Vector3.zero, new Vector3(20, 20, 0)));
        var all = new List<Point>();
        for (int x = -9; x <= 9; x += 2)
            for (int y = -9; y <= 9; y += 2)
            {
                var p = new Point { P = new Vector2(x, y) };
                all.Add(p);
                Assert.True(tree.Insert(p));
            }
        Assert.False(tree.Insert(new Point { P = new Vector2(50, 0) }));

        var results = new Point[all.Count];
        int n = tree.QueryNonAlloc(new Bounds(new Vector3(4, 4, 0), new Vector3(6, 6, 0)), results);
        var expected = all.Where(p => p.P.x >= 1 && p.P.x <= 7 && p.P.y >= 1 && p.P.y <= 7).ToList();
        Assert.Equal(expected.Count, n);
        Assert.True(expected.All(p => results.Take(n).Contains(p)));
    }

    [Fact]
    public void TextUtilsFormatsPositionsXpLinesAndSentences()
    {
        Assert.Equal(new[] { "DNF", "1st", "2nd", "3rd", "4th" }, Enumerable.Range(0, 5).Select(TextUtils.Position));
        Assert.Equal("9999", TextUtils.XP(9999));
        Assert.Equal("12K", TextUtils.XP(12345));
        Assert.Equal(new[] { "a", "b", "c" }, TextUtils.SplitIntoLines("a\r\nb\n\nc"));
        Assert.Empty(TextUtils.SplitIntoLines("  "));
        Assert.Equal("Hello world, again.Yes.", TextUtils.CleanupSentences("hello  world , again.yes"));
        Assert.Equal("Wow!", TextUtils.CleanupSentences("wow!", false));
        Assert.Equal("B. B. Bob", TextUtils.ShortName("Billy  Bob  Bob"));
    }

    [Fact]
    public void ConvexHullKeepsCornersAndEdgePointsButNotInnerPoints()
    {
        var pts = new[] { new Vector2(1, 1), new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(1, 0) };
        var hull = ConvexHull.Calculate(pts);
        Assert.Equal(5, hull.Count);
        Assert.DoesNotContain(new Vector2(1, 1), hull);
        Assert.Contains(new Vector2(1, 0), hull);
        Assert.Empty(ConvexHull.Calculate(new[] { Vector2.zero }));
    }

    [Fact]
    public void ChartMakesOneNodePerPointWithItsTooltipAndSaysWhenThereIsNoData()
    {
        var canvas = new GameObject("Canvas", typeof(Canvas));
        var label = new GameObject("Label", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        var area = new GameObject("Area", typeof(RectTransform)).GetComponent<RectTransform>();
        area.SetParent(canvas.transform);
        area.sizeDelta = new Vector2(400, 200);
        var chart = canvas.AddComponent<Chart>();
        chart.GraphAreaRect = area;
        chart.BarTextPrefab = chart.PointTextPrefab = chart.NoDataText = label;

        var points = Enumerable.Range(0, 3).Select(i => new ChartPoint { X = i, Y = i * 10, PointLabel = "p" + i, Tooltip = "tip" + i }).ToList();
        chart.Graph(points);
        var nodes = area.GetComponentsInChildren<WithTooltip>();
        Assert.Equal(new[] { "tip0", "tip1", "tip2" }, nodes.Select(n => n.Tooltip));

        chart.Graph(points.Take(2).ToList());
        Host.Frame();
        Assert.Equal(2, area.GetComponentsInChildren<WithTooltip>().Length);

        chart.Graph(new List<ChartPoint>());
        Assert.True(label.gameObject.activeSelf);
        Assert.Equal("NO DATA", label.text);
    }
}

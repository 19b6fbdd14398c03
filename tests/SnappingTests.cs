/*
 * Checks the vertical guides MySnappingEngine reports for an item beside a target spanning 100 to
 * 150 across.
 */
using System.Windows;
using Telerik.Windows.Diagrams.Core;
using WpfExample;
using Xunit;

/// <summary>The vertical snapping rules of WPFDiagram's MySnappingEngine.</summary>
public class SnappingTests
{
    class Engine : MySnappingEngine
    {
        public MatchingInfo Vertical(double left, double width)
        {
            return GetVerticalMatchingOverride(new SnappingItem { CurrentBounds = new Rect(left, 0, width, 10) },
                new SnappingItem { CurrentBounds = new Rect(100, 0, 50, 20) });
        }
    }

    [Fact]
    public void TheNearestEdgeWinsAndEqualDeltasAddEveryGuide()
    {
        Engine engine = new Engine();
        // At 90 to 140 both edges lie 10 from the target's edges, a tie that yields all four
        // points; at 92 to 122 the left edge wins, 8 from 100; at 125 to 145 the right edge wins,
        // 5 from 150.
        MatchingInfo both = engine.Vertical(90, 50);
        Assert.Equal(10, both.Delta);
        Assert.Equal(new double[] { 100, 150, 125, 200 }, both.MatchingPoints);
        MatchingInfo left = engine.Vertical(92, 30);
        Assert.Equal(8, left.Delta);
        Assert.Equal(new double[] { 100 }, left.MatchingPoints);
        MatchingInfo right = engine.Vertical(125, 20);
        Assert.Equal(5, right.Delta);
        Assert.Equal(new double[] { 150 }, right.MatchingPoints);
    }
}

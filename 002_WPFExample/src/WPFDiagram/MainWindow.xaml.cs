/*
 * Sets up the window's diagram with a custom snapping engine, fetched through the diagram's
 * snapping service right after the XAML loads. The engine leaves horizontal matching to the base
 * class and replaces vertical matching, comparing the dragged item's left and right edges with the
 * static item's edges to choose one offset and the guide points to report.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;
using System.Windows.Controls.Primitives;
namespace WpfExample
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();

            // The diagram field only exists after InitializeComponent has run.
            ISnappingService snappingService = this.diagram.ServiceLocator.GetService<ISnappingService>();
            SnappingEngine engine = new MySnappingEngine();
            snappingService.SetSnappingEngine(engine); 
        }
    }
    public class MySnappingEngine : SnappingEngine
    {
        protected override MatchingInfo GetHorizontalMatchingOverride(SnappingItem itemToSnap, SnappingItem staticItem)
        {
            return base.GetHorizontalMatchingOverride(itemToSnap, staticItem);
        }

        protected override MatchingInfo GetVerticalMatchingOverride(SnappingItem itemToSnap, SnappingItem staticItem)
        {
            MatchingInfo matchingInfo = new MatchingInfo(double.NaN);

            //The difference of their lefts
            double leftToLeftDelta = staticItem.CurrentBounds.Left - itemToSnap.CurrentBounds.Left;
            double leftToRightDelta = staticItem.CurrentBounds.Left - itemToSnap.CurrentBounds.Right;
            double rightToLeftDelta = staticItem.CurrentBounds.Right - itemToSnap.CurrentBounds.Left;
            double rightToRightDelta = staticItem.CurrentBounds.Right - itemToSnap.CurrentBounds.Right;

            //The two deltas
            double leftDelta = Math.Abs(leftToLeftDelta) < Math.Abs(leftToRightDelta) ? leftToLeftDelta : leftToRightDelta;
            double rightDelta = Math.Abs(rightToLeftDelta) < Math.Abs(rightToRightDelta) ? rightToLeftDelta : rightToRightDelta;

            // Equal widths make both deltas match: in the example above rightDelta is also 10, so
            // this branch reports four points, one being 50 past the right edge.
            if (leftDelta == rightDelta)
            {
                matchingInfo.Delta = leftDelta;

                matchingInfo.AddMatchingPoint(staticItem.CurrentBounds.Left);
                matchingInfo.AddMatchingPoint(staticItem.CurrentBounds.Right);
                matchingInfo.AddMatchingPoint((staticItem.CurrentBounds.Right + staticItem.CurrentBounds.Left) / 2);
                matchingInfo.AddMatchingPoint(staticItem.CurrentBounds.Right + 50);
            }
            else if (Math.Abs(rightDelta) < Math.Abs(leftDelta))
            {
                matchingInfo.Delta = rightDelta;
                matchingInfo.AddMatchingPoint(staticItem.CurrentBounds.Right);
            }
            else
            {
                matchingInfo.Delta = leftDelta;
                matchingInfo.AddMatchingPoint(staticItem.CurrentBounds.Left);
            }
            return matchingInfo;
        }
    }
}

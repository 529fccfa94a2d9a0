using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Wraps one OxyPlot PlotModel with a single bottom x axis and a single left y axis. Series are
/// made through the get...LineSeries methods so they are already attached to graph.
/// </summary>
public class lineGraph
{
    // Member declaration
    public PlotModel graph { get; private set; }
    private Axis xAxis;
    private Axis yAxis;

    // Constructor
    public lineGraph(string title, int x_minimum, int x_maximum, int x_interval, int y_minimum, int y_maximum, int y_interval)
    {
        graph = new PlotModel { Title = title };

        // Create x-Axis
        xAxis = new LinearAxis
        {
            Position = AxisPosition.Bottom,
            Minimum = x_minimum,    // x min value
            Maximum = x_maximum,    // x max value
            MajorStep = x_interval, // interval between adjacent x main grid line
            AbsoluteMaximum = 500,
            AbsoluteMinimum = 1
        };
        // Create y-Axis
        yAxis = new LinearAxis
        {
            Position = AxisPosition.Left,
            Minimum = y_minimum,    // y min value
            Maximum = y_maximum,    // y max value
            MajorStep = y_interval,  // interval between adjacent y main grid line
            AbsoluteMaximum = 32767,
            AbsoluteMinimum = -32768
        };
        // Add axis to the Plot_Model
        graph.Axes.Add(xAxis);
        graph.Axes.Add(yAxis);
    }

    /// <summary>
    /// Redraws after every point, so adding n points in a loop costs n full redraws.
    /// </summary>
    public void addPoints(LineSeries line, int x, int y)
    {
        line.Points.Add(new DataPoint(x, y));   // Add the point (x, y) into the line
        graph.InvalidatePlot(true);                 // Invalid the plot, then print again
    }

    public LineSeries getColoredLineSeries(byte r, byte g, byte b)
    {
        OxyColor colour = OxyColor.FromRgb(r, g, b);                                    // Set up the colour of the line
        LineSeries line = new LineSeries { Color = colour,
                                            MarkerType = MarkerType.Circle,
                                            MarkerFill = OxyColors.Black,
                                            MarkerSize = 2};                            // Create the line
        // The series is attached before it is returned, so callers only need to add points to it.
        graph.Series.Add(line);                                                         // Add the line into Series
        return line;                                                                    // Return the line to caller
    }

    public LineSeries getDashedLineSeries(byte r, byte g, byte b)
    {
        OxyColor colour = OxyColor.FromRgb(r, g, b);                                    // Set up the colour of the line
        LineSeries line = new LineSeries
        {
            Color = colour,
            MarkerType = MarkerType.Circle,
            MarkerFill = OxyColors.Black,
            MarkerSize = 2,
            Dashes = new[] { 2.0 }

        };                                  // Create the line
        graph.Series.Add(line);                                                         // Add the line into Series
        return line;                                                                    // Return the line to caller
    }

    public void removeSeries(LineSeries line)
    {
        graph.Series.Remove(line);              // Delete the specific series in the graph
        graph.InvalidatePlot(true);                 // Invalid the plot, then print again
    }

    /// <summary>
    /// Removes stored points equal to (x, y). The plot is redrawn even if nothing matched.
    /// </summary>
    public void removePoints(LineSeries line, int x, int y)
    {
        List<DataPoint> list = line.Points;
        for (int i = 0; i < list.Count; i++)
        {
            DataPoint point = list.ElementAt(i);
            // Compared exactly. Points come from ints in addPoints, so exact equality matches what
            // was added.
            if (point.X == x && point.Y == y)
            {
                line.Points.RemoveAt(i--);
            }
        }
        graph.InvalidatePlot(true);                 // Invalid the plot, then print again
    }

    /// <summary>
    /// Replaces the axis object instead of editing it. The old axis is removed first so the model
    /// never holds two bottom axes. The absolute limits are the same as in the constructor.
    /// </summary>
    public void changeXAxis(int x_minimum, int x_maximum, int x_interval)
    {
        graph.Axes.Remove(xAxis);   // Delete the Axis from lineGraph
        // Create x-Axis
        xAxis = new LinearAxis
        {
            Position = AxisPosition.Bottom,
            Minimum = x_minimum,    // x min value
            Maximum = x_maximum,    // x max value
            MajorStep = x_interval, // interval between adjacent x main grid line
            AbsoluteMaximum = 500,
            AbsoluteMinimum = 1
        };
        // Add axis to the Plot_Model
        graph.Axes.Add(xAxis);
        graph.InvalidatePlot(true);                 // Invalid the plot, then print again
    }

    /// <summary>
    /// Same pattern as changeXAxis. The absolute y limits stay at the 16-bit range.
    /// </summary>
    public void changeYAxis(int y_minimum, int y_maximum, int y_interval)
    {
        graph.Axes.Remove(yAxis);   // Delete the Axis from lineGraph
        // Create y-Axis
        yAxis = new LinearAxis
        {
            Position = AxisPosition.Left,
            Minimum = y_minimum,    // y min value
            Maximum = y_maximum,    // y max value
            MajorStep = y_interval,  // interval between adjacent y main grid line
            AbsoluteMaximum = 32767,
            AbsoluteMinimum = -32768
        };
        // Add axis to the Plot_Model
        graph.Axes.Add(yAxis);
        graph.InvalidatePlot(true);                 // Invalid the plot, then print again
    }
}

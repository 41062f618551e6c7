/*
 * Contract for one plot curve that pairs an X and a Y IPlotAxis and belongs to a figure selected
 * through FigureId. It also carries colour, line type, symbol and naming, plus flags and a
 * simulation id for stored or archived data.
 */
using System;
using System.Drawing;
using SelsaTo.Wrappers;

namespace SelsaTo.Wrappers.V1
{
    public interface IPlotCurve
    {
        PlotWrapper PlotWrapper { get; }
        void UpdateDefaultName();
        void AxisRemoved(int axis);

        bool UseDefaultName { get; }
        int Index { get; }
        Color Color { get; set; }
        IPlotAxis XAxis { get; set; }
        IPlotAxis YAxis { get; set; }
        int FigureId { get; set; }
        IPlotFigure Figure { get; } 
        string Name { get; set; }
        int LineType { get; set; }
        int LineSymbol { get; set; }

        bool UseStoredData { get; set; }
        bool Archived { get; set; }
        int SimulationId { get; set; }
       
        string Id { get; }
       
    }
}

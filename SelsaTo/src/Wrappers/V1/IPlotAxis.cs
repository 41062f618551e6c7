/*
 * Contract for one plot axis tied to a PlotWrapper: an indexed, named quantity with a unit, a
 * settable call string, relative and frame observers, an optional contact pair, and Copy for
 * duplication.
 */
using System;
using SpaceClaim.Api.V251;

namespace SelsaTo.Wrappers.V1
{
    public interface IPlotAxis
    {
        IPlotAxis Copy();
       PlotWrapper PlotWrapper { get; }

        int Index { get; }
        string Name { get; }
        string Unit { get; }
        ICustomObject Object { get; }

        string CallString { get; set; }
        ObserverWrapper RelativeObserver { get; set; }
        ObserverWrapper FrameObserver { get; set; }

        bool IsLogarithmic { get; }
        bool IsTime { get; }

        bool ContactForces { get; }
        ICustomObject FirstContact { get; set; }
        ICustomObject SecondContact { get; set; }

        bool Update();
        
    } 
}

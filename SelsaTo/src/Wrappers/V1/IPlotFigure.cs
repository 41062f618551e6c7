/*
 * Contract for a named plot figure that gathers IPlotCurve items through AddCurve and exposes them
 * as a list, with an unsigned NumCurvesAdded, an integer id and a string unique id.
 */
using System;
using System.Collections.Generic;
using SelsaTo.Wrappers;


namespace SelsaTo.Wrappers.V1
{
    public interface IPlotFigure : IIdentifiableName
    {
        PlotWrapper PlotWrapper { get; }
        int Index { get; }
        void AddCurve(IPlotCurve curve);
      
        List<IPlotCurve> Curves { get; }

        string Name { get; set; }
        uint NumCurvesAdded { get; }
        int Id { get; }
        string UniqueId { get; }
    }
}

/*
 * Contract for a variable reached through an FMIWrapper, linking a SpaceClaim custom object, call
 * string, index, causality and variability, with a completeness check.
 */
using System;
using SpaceClaim.Api.V251;

namespace SelsaTo.Wrappers.V1
{
    public interface IFMIVariable
    {
        FMIWrapper FMIWrapper { get; }
        ICustomObject Object { get; }
        string CallString { get; }
        FMIWrapper.Causality Causality { get; }
        FMIWrapper.Variability Variability { get; }
        string Description { get; }
        int Index { get; }
        bool IsCompleteAndValid();
        string Name { get; }
    }
}

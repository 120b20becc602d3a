/*
 * Marker attribute: classes carrying it are never chosen when CIExecutionFactory scans for
 * customizations.
 */
using System;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
    [AttributeUsage(AttributeTargets.Class)]
    public class IgnoreOnCustomizationLoadingAttribute : Attribute
    {
        public IgnoreOnCustomizationLoadingAttribute()
        { }
    }
}

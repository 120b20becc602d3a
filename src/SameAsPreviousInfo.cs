/*
 * Memberless serializable data-contract CIExecutionInfo subtype, whose type itself carries the
 * meaning.
 */
using System;
using System.Runtime.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
    [Serializable]
    [DataContract]
    public class SameAsPreviousInfo : CIExecutionInfo
    {
        public SameAsPreviousInfo()
        { }
    }
}

/*
 * Serializable data-contract CIExecutionInfo subtype carrying one Guid Id, set by its constructor.
 */
using System;
using System.Runtime.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
    [Serializable]
    [DataContract]
    public class ExecutionStarting : CIExecutionInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        public ExecutionStarting(Guid id)
        {
            this.Id = id;
        }

        public ExecutionStarting()
        { }
    }
}

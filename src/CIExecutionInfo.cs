/*
 * Abstract base of the answers to a progress poll; KnownType lets data-contract serialization
 * carry any of the four listed subclasses.
 */
using System;
using System.Runtime.Serialization;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
  [Serializable]
  [DataContract]
  [KnownType(typeof(CIExecutionResult))]
  [KnownType(typeof(ExecutionStarting))]
  [KnownType(typeof(NoExecutionRunning))]
  [KnownType(typeof(SameAsPreviousInfo))]
  public abstract class CIExecutionInfo
  {
    protected CIExecutionInfo()
    {
    }

  }
}

/*
 * Immutable pairing of a queued execution's id with its configuration XML text, which may be null.
 */
using System;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
  public class CIExecutionRequest
  {
    public CIExecutionRequest(Guid id, string config)
    {
      this.Id = id;
      this.Config = config;
    }

    public Guid Id { get; }
    public string Config { get; }
  }
}

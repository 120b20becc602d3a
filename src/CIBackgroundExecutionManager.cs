/*
 * Runs queued test executions one at a time in the background. StartExecution enqueues a request,
 * and TryStartNextExecution moves the head of the queue into the single running slot (execution,
 * executor, currentlyExecutingRequest) and starts Execute on a pool task. StopExecution and a
 * failing Execute clear the slot through ExecutionStopped, which then starts the next queued
 * request. Pollers read progress through GetExecutionInfo.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TOSCAContinuousIntegration.TOSCACISharedLib.Logging;
using System.Reflection;
using System.Xml;
using Tricentis.Common;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
  public class CIBackgroundExecutionManager
  {
    /// <summary>
    /// Guards the queue and the three slot fields. Monitor locks are reentrant, so the nested calls
    /// into TryStartNextExecution and ExecutionStopped from locked methods do not deadlock.
    /// </summary>
    private readonly object thisLock = new object();

    private Task execution;

    private Queue<CIExecutionRequest> startExecutionRequests = new Queue<CIExecutionRequest>();
    private CIExecutionRequest currentlyExecutingRequest;

    private ICIBackgroundTestExecutor executor;
    private readonly Lazy<ICILicenseHandler> ciLicenseHandler;

    /// <summary>
    /// Lazy defers building the licence handler, whose constructor can throw, until Execute first
    /// releases a licence.
    /// </summary>
    public CIBackgroundExecutionManager() : this(new Lazy<ICILicenseHandler>(() => { return CILicenseHandler.LicenseHandler; }), true)
    {

    }

    internal CIBackgroundExecutionManager(Lazy<ICILicenseHandler> ciLicenseHandler, bool registerAssemblyLoader)
    {
      this.ciLicenseHandler = ciLicenseHandler;

      if (registerAssemblyLoader)
      {
        CIExecutionFactory.RegisterAssemblyLoader();
      }
    }

    private void TryStartNextExecution()
    {
      CIExecutionRequest request;

      lock (thisLock)
      {
        if (startExecutionRequests.Count <= 0 || execution != null)
        {
          return;
        }

        request = startExecutionRequests.Dequeue();

        Logger.Info(MethodBase.GetCurrentMethod().DeclaringType,
          $"Starting queued execution. Id: {request.Id}. {startExecutionRequests.Count} more executions queued.");

        // The executor is created before the task starts, so GetExecutionInfo and StopExecution
        // can use it as soon as the slot is taken.
        executor = CreateExecutor(request.Id);
        currentlyExecutingRequest = request;

        // The task cannot enter Execute's lock until this method's lock is released, so it always
        // finds the slot already filled.
        execution = Task.Run(() =>
        {
          Execute(request);
        });
      }
    }

    protected virtual ICIBackgroundTestExecutor CreateExecutor(Guid id)
    {
      return new CIBackgroundTestExecutor(id);
    }

    protected virtual void Execute(CIExecutionRequest request)
    {
      ICIBackgroundTestExecutor executorForExecution = null;
      try
      {
        lock (thisLock)
        {
          // The request may have been stopped, and another started, before this task got the lock.
          // It is then skipped, yet the finally still releases the licence.
          if (currentlyExecutingRequest == null || request.Id != currentlyExecutingRequest.Id || executor == null)
          {
            Logger.Info(MethodBase.GetCurrentMethod().DeclaringType,
              $"Execution expired. Skipping execution {request.Id}.");
            return;
          }

          executorForExecution = executor;
        }

        XmlDocument testConfig = null;
        string config = request.Config;
        if (config != null)
        {
          testConfig = CITestExecutionController.GetTestConfigurationDocument(config);
        }

        executorForExecution.ExecuteTest(Utils.Constants.JUnitResultType, testConfig);
      }
      catch (Exception e)
      {
        Logger.Error(MethodBase.GetCurrentMethod().DeclaringType,
          $"Error during execution. Id: {request.Id}. Exception: {e}");
        // Clears the slot only if this request still owns it and starts the next one, before the
        // exception propagates to the task.
        ExecutionStopped(request.Id);
        throw;
      }
      finally
      {
        this.ciLicenseHandler.Value.ReleaseLicense();
        // Reported as cancelled when the run was skipped or the executor reports
        // ExecutionCancelled.
        string state = executorForExecution == null || executorForExecution.ExecutionCancelled ? "cancelled" : "finished";
        Logger.Info(MethodBase.GetCurrentMethod().DeclaringType, $"Test execution has been {state}");
      }
    }

    public Guid StartExecution(string config)
    {
      lock (thisLock)
      {
        Guid id = Guid.NewGuid();
        CIExecutionRequest request = new CIExecutionRequest(id, config);
        startExecutionRequests.Enqueue(request);

        Logger.Info(MethodBase.GetCurrentMethod().DeclaringType, $"Queued new execution. Id: {id}. {startExecutionRequests.Count} executions are queued now.");

        TryStartNextExecution();

        return id;
      }
    }

    public CIExecutionInfo GetExecutionInfo(byte[] previousHash)
    {
      lock (thisLock)
      {
        // An empty slot yields NoExecutionRunning without asking any executor.
        if (execution == null)
        {
          Logger.Info(MethodBase.GetCurrentMethod().DeclaringType, "No execution running currently. No ExecutionInfo returned.");
          return new NoExecutionRunning();
        }

        CIExecutionInfo executionInfo = this.executor.GetExecutionInfo(previousHash);
        Logger.Info(MethodBase.GetCurrentMethod().DeclaringType, "Sending ExecutionInfo to client: " + executionInfo.GetType().Name);
        return executionInfo;
      }
    }

    /// <summary>
    /// Stops only the running request; ids of queued or unknown requests are ignored.
    /// </summary>
    public void StopExecution(Guid id)
    {
      lock (thisLock)
      {
        if (currentlyExecutingRequest == null)
        {
          Logger.Info(MethodBase.GetCurrentMethod().DeclaringType, "No execution running currently. Stop request ignored.");
          return;
        }

        if (!currentlyExecutingRequest.Id.Equals(id))
        {
          Logger.Info(MethodBase.GetCurrentMethod().DeclaringType, $"No execution running matching id '{id}'. Stop request ignored.");
          return;
        }

        // Cancels the executor's token, then frees the slot at once and starts the next queued
        // request.
        executor.Stop();
        ExecutionStopped(id);
      }
    }

    private void ExecutionStopped(Guid id)
    {
      lock (thisLock)
      {
        if (currentlyExecutingRequest == null)
        {
          Logger.Info(MethodBase.GetCurrentMethod().DeclaringType,
            $"Attempting to stop execution {id}. Currently no execution is running.");
          return;
        }

        Logger.Info(MethodBase.GetCurrentMethod().DeclaringType,
          $"Attempting to stop execution {id}. Current execution id: {currentlyExecutingRequest.Id}");

        // A stale id, for example from a failing earlier request, must not clear a newer request's
        // slot.
        if (currentlyExecutingRequest.Id != id)
        {
          return;
        }

        execution = null;
        executor = null;
        currentlyExecutingRequest = null;

        TryStartNextExecution();
      }
    }

    internal bool ExecutionRunning
    {
      get
      {
        lock (thisLock)
        {
          return currentlyExecutingRequest != null;
        }
      }

    }

    internal int QueuedRequestsCount
    {
      get
      {
        lock (thisLock)
        {
          return startExecutionRequests.Count;
        }
      }
    }
  }
}

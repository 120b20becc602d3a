/*
 * Runs one execution list entry by entry while publishing progress to polling threads. ExecuteTest
 * parses the XML configuration and hands this executor to CITestExecutionController.ExecuteViaAPI.
 * During the run, the entry loop records each entry's result and rebuilds the partial result XML.
 * GetExecutionInfo snapshots that state under thisLock, and Stop cancels a token the loop checks
 * between entries.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Xml;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;
using TOSCAContinuousIntegration.TOSCACIExecution.TestConfiguration;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult;
using TOSCAContinuousIntegration.TOSCACIExecution.Utils;
using TOSCAContinuousIntegration.TOSCACISharedLib.Extensions;
using TOSCAContinuousIntegration.TOSCACISharedLib.Logging;
using Tricentis.CI.CIBase;
using Tricentis.TCAPIObjects.Objects;
using System.Linq;
using System.Collections.Generic;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
  [IgnoreOnCustomizationLoading]
  public class CIBackgroundTestExecutor : CITestExecutor, ICIBackgroundTestExecutor
  {
    /// <summary>
    /// Guards testResultNode and executionEntryInfos, which the executing thread writes and pollers
    /// read.
    /// </summary>
    private readonly object thisLock = new object();
    private readonly Guid executionId;
    /// <summary>
    /// Starts true and turns false only when the loop ran every entry, so an exception or an early
    /// cancellation leaves it true.
    /// </summary>
    private volatile bool executionCancelled = true;

    private XmlDocument testResultNode;

    /// <summary>
    /// The type requested in ExecuteTest, so the partial results have the final result's type.
    /// </summary>
    private string resultType;

    private readonly CancellationTokenSource tokenSource;
    private readonly CancellationToken token;

    /// <summary>
    /// Null until the entry list is built; GetExecutionInfo answers ExecutionStarting while it is.
    /// </summary>
    private ExecutionEntryInfo[] executionEntryInfos;

    public CIBackgroundTestExecutor(Guid executionId) : this(executionId, null, null)
    {
    }

    internal CIBackgroundTestExecutor(Guid executionId, XmlDocument testResultNode, ExecutionEntryInfo[] executionEntryInfos)
    {
      this.executionId = executionId;
      this.tokenSource = new CancellationTokenSource();
      this.token = tokenSource.Token;
      this.testResultNode = testResultNode;
      this.executionEntryInfos = executionEntryInfos;
    }

    public bool ExecutionCancelled
    {
      get { return executionCancelled; }
      set { executionCancelled = value; }
    }

    public void ExecuteTest(string resultType, XmlDocument testConfiguration)
    {
      AbstractCITestConfigurationRootNode testConfigurationRoot;
      AbstractCITestResultRootNode testResultRootNode;
      this.resultType = resultType;

      try
      {
        testConfigurationRoot = Util.CreateTestConfigurationFromXml(testConfiguration);
      }
      catch (Exception e)
      {
        Logger.Error(MethodBase.GetCurrentMethod().DeclaringType,
          e.GetCompleteMessage());
        throw;
      }

      // Runs outside thisLock, so polls keep being answered during the whole run; only the final
      // XML swap is locked.
      testResultRootNode = CITestExecutionController.ExecuteViaAPI(resultType, testConfigurationRoot, this);
      lock (thisLock)
      {
        testResultNode = Util.CreateXmlFromTypedTestResult(testResultRootNode);
      }
    }

    protected override void ExecuteExecutionListOrTestMandate(ExecutionList execList)
    {
      Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Executing test...");

      ExecutionEntry[] executionEntries = ExecutionEntryGetter.GetEntriesForExecution(execList.Items).ToArray();

      // Entries must have distinct UniqueIds: a duplicate makes Dictionary.Add throw before any
      // entry runs.
      Dictionary<string, ExecutionEntryInfo> executionEntryInfosByUniqueId = new Dictionary<string, ExecutionEntryInfo>();
      lock (thisLock)
      {
        List<ExecutionEntryInfo> newExecutionEntryInfo = new List<ExecutionEntryInfo>();
        foreach (ExecutionEntry entry in executionEntries)
        {
          ExecutionEntryInfo info = new ExecutionEntryInfo(entry.UniqueId, entry.DisplayedName, false, ExecutionEntryResult.NoResult);
          newExecutionEntryInfo.Add(info);
          executionEntryInfosByUniqueId.Add(entry.UniqueId, info);
        }
        // The full list is published at once, every entry unfinished with NoResult, so pollers see
        // all planned entries before the first one runs.
        this.executionEntryInfos = newExecutionEntryInfo.ToArray();
      }

      int count = 0;
      foreach (ExecutionEntry executionEntry in executionEntries)
      {
        executionEntry.Run();
        ++count;
        AbstractCITestResultRootNode currentResultNode = CreateResult(execList, resultType);
        ExecutionEntryResult result = GetResult(executionEntry);

        lock (thisLock)
        {
          ExecutionEntryInfo entryInfo = executionEntryInfosByUniqueId[executionEntry.UniqueId];
          entryInfo.Finished = true;
          entryInfo.Result = result;

          testResultNode = Util.CreateXmlFromTypedTestResult(currentResultNode);

          // Cancellation is checked only after an entry has run and been recorded, so Stop never
          // interrupts an entry. With three entries, a cancel during the second breaks at count 2
          // and ExecutionCancelled stays true. A cancel during the third ends at count 3 and it
          // becomes false.
          if (token.IsCancellationRequested)
          {
            break;
          }
        }
      }

      if (count == executionEntries.Length)
      {
        ExecutionCancelled = false;
      }
    }

    /// <summary>
    /// A missing log and a logged Unknown both map to NoResult; only a log value outside the four
    /// handled ones yields Unknown.
    /// </summary>
    private ExecutionEntryResult GetResult(ExecutionEntry entry)
    {
      ExecutionTestCaseLog log = entry.ActualLog;

      if (log == null)
      {
        return ExecutionEntryResult.NoResult;
      }

      switch (log.Result)
      {
        case ExecutionResult.Passed: return ExecutionEntryResult.Passed;
        case ExecutionResult.Failed: return ExecutionEntryResult.Failed;
        case ExecutionResult.Error: return ExecutionEntryResult.Error;
        case ExecutionResult.Unknown: return ExecutionEntryResult.NoResult;
      }

      return ExecutionEntryResult.Unknown;
    }

    /// <summary>
    /// The lock keeps one answer's entries and XML consistent. When previousHash equals the new
    /// result's hash, the poller gets SameAsPreviousInfo instead of the full data.
    /// </summary>
    public CIExecutionInfo GetExecutionInfo(byte[] previousHash)
    {
      lock (thisLock)
      {
        string currentResult = testResultNode?.OuterXml;

        if (executionEntryInfos == null)
        {
          return new ExecutionStarting(executionId);
        }

        // Copies of the entry infos, so the answer's entries, XML and hash stay those of this moment.
        CIExecutionResult result = new CIExecutionResult(executionEntryInfos.Select(info => new ExecutionEntryInfo(info.UniqueId, info.Name, info.Finished, info.Result)).ToArray(), currentResult, executionId);

        if (previousHash != null && previousHash.SequenceEqual(result.Hash))
        {
          return new SameAsPreviousInfo();
        }

        return result;
      }
    }

    /// <summary>
    /// Only signals the token; the running entry completes and the loop stops at its next check.
    /// </summary>
    public void Stop()
    {
      lock (thisLock)
      {
        tokenSource.Cancel();
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;
using TOSCAContinuousIntegration.TOSCACIExecution;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult;
using Tricentis.TCAPIObjects.Objects;
using Xunit;

namespace CIExecution.Tests
{
    public class BackgroundExecutionTests
    {
        /// <summary>
        /// Polls once before any wait, then every 20 ms until done accepts the value. Fails the
        /// test once 20 seconds have passed without that.
        /// </summary>
        private static T PollUntil<T>(Func<T> poll, Func<T, bool> done)
        {
            var stopwatch = Stopwatch.StartNew();
            for (T value = poll(); ; value = poll())
            {
                if (done(value))
                {
                    return value;
                }
                Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(20), "Timed out polling.");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Only a result for this id with every entry finished ends the wait, so partial answers
        /// for the same run keep it polling.
        /// </summary>
        private static CIExecutionResult PollUntilFinished(CIBackgroundExecutionManager manager, Guid id) =>
            (CIExecutionResult)PollUntil(() => manager.GetExecutionInfo(null),
                info => info is CIExecutionResult result && result.Id == id && result.ExecutionEntryInfos.All(e => e.Finished));

        [Fact]
        public void QueuedRunsArePolledAndStopped()
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.SearchList + TestWorkspace.BuildRoot);
            var manager = new CIBackgroundExecutionManager();

            // The second request waits in the queue behind the first; neither carries a
            // configuration.
            Guid first = manager.StartExecution(null);
            Guid second = manager.StartExecution(null);
            CIExecutionResult result = PollUntilFinished(manager, first);

            // One entry per list in the written workspace, in this order and with these results.
            Assert.Equal(new[] { ExecutionEntryResult.Failed, ExecutionEntryResult.Unknown, ExecutionEntryResult.Passed }, result.ExecutionEntryInfos.Select(e => e.Result));
            var junit = new XmlDocument();
            junit.LoadXml(result.CurrentResult);
            Assert.Equal(3, junit.SelectNodes("//testcase").Count);
            // Passing back the hash of the last answer gives SameAsPreviousInfo while nothing has
            // changed.
            Assert.IsType<SameAsPreviousInfo>(manager.GetExecutionInfo(result.Hash));

            // The queued run starts only once the running one is stopped, so the second id can
            // finish only after this call.
            manager.StopExecution(first);
            PollUntilFinished(manager, second);
            manager.StopExecution(second);
            // With both runs stopped and nothing queued, the manager reports NoExecutionRunning.
            Assert.IsType<NoExecutionRunning>(manager.GetExecutionInfo(null));
        }

        /// <summary>
        /// Interlocked, because releases happen while the test thread polls the count.
        /// </summary>
        private class LicenceHandler : ICILicenseHandler
        {
            public int Releases;

            public void ReleaseLicense() => Interlocked.Increment(ref Releases);
        }

        /// <summary>
        /// Runs no test. ExecuteTest only counts the call and, with Fail, throws to stand for a
        /// failed execution.
        /// </summary>
        private class FakeExecutor : ICIBackgroundTestExecutor
        {
            public bool Fail;
            public int Runs;

            public bool ExecutionCancelled => false;

            public void ExecuteTest(string resultType, XmlDocument testConfiguration)
            {
                Interlocked.Increment(ref Runs);
                if (Fail)
                {
                    throw new InvalidOperationException("failed");
                }
            }

            /// <summary>
            /// Answers SameAsPreviousInfo whatever hash it is given.
            /// </summary>
            public CIExecutionInfo GetExecutionInfo(byte[] previousHash) => new SameAsPreviousInfo();

            public void Stop()
            {
            }
        }

        /// <summary>
        /// A manager with fake executors; its executions wait for the gate before they start.
        /// </summary>
        private class Manager : CIBackgroundExecutionManager
        {
            public readonly LicenceHandler Licence;
            public readonly List<Guid> Created = new List<Guid>();
            public readonly List<FakeExecutor> Executors = new List<FakeExecutor>();
            /// <summary>
            /// Starts open, so executions go ahead unless a test resets the gate before starting a
            /// request.
            /// </summary>
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);
            public bool FailFirst;

            public Manager(LicenceHandler licence) : base(new Lazy<ICILicenseHandler>(() => licence), false)
            {
                Licence = licence;
            }

            /// <summary>
            /// Records ids in creation order. With FailFirst, only the first executor created
            /// throws.
            /// </summary>
            protected override ICIBackgroundTestExecutor CreateExecutor(Guid id)
            {
                Created.Add(id);
                var executor = new FakeExecutor { Fail = FailFirst && Executors.Count == 0 };
                Executors.Add(executor);
                return executor;
            }

            protected override void Execute(CIExecutionRequest request)
            {
                // Blocking here, ahead of the base call, lets a test stop a request before its
                // executor runs.
                Gate.Wait();
                base.Execute(request);
            }
        }

        [Fact]
        public void RequestsStartInOrderAndOnlyTheRunningOneCanBeStopped()
        {
            var manager = new Manager(new LicenceHandler());
            Guid[] ids = { manager.StartExecution(null), manager.StartExecution(null), manager.StartExecution("<TestConfiguration />") };

            // One release means the first run has ended while the other two are still queued.
            PollUntil(() => manager.Licence.Releases, releases => releases == 1);
            // Neither a queued id nor an unknown id stops anything: only the first executor exists
            // and two requests stay queued.
            manager.StopExecution(ids[1]);
            manager.StopExecution(Guid.NewGuid());
            Assert.Equal(new[] { ids[0] }, manager.Created);
            Assert.Equal(2, manager.QueuedRequestsCount);

            // Stopping the running first request starts the second. Stopping that one starts the
            // third, which is still running at the end.
            manager.StopExecution(ids[0]);
            manager.StopExecution(ids[1]);
            Assert.Equal(ids, manager.Created);
            Assert.True(manager.ExecutionRunning);
        }

        [Fact]
        public void FailedExecutionFreesTheSlotForTheNext()
        {
            var manager = new Manager(new LicenceHandler()) { FailFirst = true };
            Guid first = manager.StartExecution(null);
            Guid second = manager.StartExecution(null);

            // Two releases: the first run releases its licence even though its executor throws,
            // and the second then runs.
            PollUntil(() => manager.Licence.Releases, releases => releases == 2);

            Assert.Equal(new[] { first, second }, manager.Created);
            Assert.Equal(1, manager.Executors[1].Runs);
        }

        [Fact]
        public void SkippedRequestStillReleasesTheLicence()
        {
            var manager = new Manager(new LicenceHandler());
            // With the gate closed, the request is stopped before its execution can go past the
            // wait.
            manager.Gate.Reset();
            Guid id = manager.StartExecution(null);
            manager.StopExecution(id);

            manager.Gate.Set();

            PollUntil(() => manager.Licence.Releases, releases => releases == 1);
            // The executor was created but never run, yet the licence was still released.
            Assert.Equal(0, manager.Executors.Single().Runs);
        }

        [Fact]
        public void ExecutorReportsStartingThenEachEntryResult()
        {
            // An entry whose test case has no steps gets no result and is reported as Unknown. A
            // step with Result 'Error' gives Error.
            TestWorkspace.Write(TestWorkspace.BuildRoot + "<ExecutionList Name='Results' ContinuousIntegration='True'>" +
                "<ExecutionEntry Name='passed' TestCase='Find product' /><ExecutionEntry Name='failed' TestCase='Pay by card' />" +
                "<ExecutionEntry Name='error' TestCase='Broken' /><ExecutionEntry Name='no steps' TestCase='Empty' /></ExecutionList>" +
                "<TestCase Name='Broken'><TestStep Name='s' Result='Error' /></TestCase><TestCase Name='Empty' />");
            var executor = new CIBackgroundTestExecutor(Guid.NewGuid());
            // Before ExecuteTest runs, the executor answers ExecutionStarting.
            Assert.IsType<ExecutionStarting>(executor.GetExecutionInfo(null));

            executor.ExecuteTest("junit", null);

            var result = (CIExecutionResult)executor.GetExecutionInfo(null);
            Assert.Equal(new[] { ExecutionEntryResult.Passed, ExecutionEntryResult.Failed, ExecutionEntryResult.Error, ExecutionEntryResult.Unknown },
                result.ExecutionEntryInfos.Select(e => e.Result));
            Assert.False(executor.ExecutionCancelled);
        }

        [Fact]
        public void AnswerKeepsTheEntriesAsTheyStoodWhenItWasTaken()
        {
            // Changing the entry after the answer was taken must change neither the answer's
            // entries nor its hash.
            var entry = new ExecutionEntryInfo("id", "entry", false, ExecutionEntryResult.NoResult);
            var executor = new CIBackgroundTestExecutor(Guid.NewGuid(), null, new[] { entry });
            var answer = (CIExecutionResult)executor.GetExecutionInfo(null);
            byte[] hash = answer.Hash;

            entry.Finished = true;

            Assert.False(answer.ExecutionEntryInfos.Single().Finished);
            Assert.Equal(hash, answer.Hash);
        }

        [Fact]
        public void StoppedExecutorEndsCancelledWithLaterEntriesUnfinished()
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.BuildRoot);
            var executor = new CIBackgroundTestExecutor(Guid.NewGuid());

            // Stopping before the run still finishes the first entry. Later entries stay
            // unfinished, and the run counts as cancelled.
            executor.Stop();
            executor.ExecuteTest("junit", null);

            var result = (CIExecutionResult)executor.GetExecutionInfo(null);
            Assert.Equal(new[] { true, false }, result.ExecutionEntryInfos.Select(e => e.Finished));
            Assert.True(executor.ExecutionCancelled);
        }

        /// <summary>
        /// Takes a poller's answer each time a result is built: after the first entry it holds the partial result.
        /// </summary>
        private class PolledExecutor : CIBackgroundTestExecutor
        {
            public readonly List<string> Answers = new List<string>();

            public PolledExecutor() : base(Guid.NewGuid())
            {
            }

            /// <summary>
            /// Takes an answer just before each result is built, so the answers hold the result as
            /// it stood at each point.
            /// </summary>
            protected override AbstractCITestResultRootNode CreateResult(TCObject testObject, string resultType)
            {
                Answers.Add((GetExecutionInfo(null) as CIExecutionResult)?.CurrentResult);
                return base.CreateResult(testObject, resultType);
            }
        }

        [Fact]
        public void PartialResultHasTheRequestedType()
        {
            TestWorkspace.Write(TestWorkspace.CheckoutList + TestWorkspace.BuildRoot);
            var executor = new PolledExecutor();

            executor.ExecuteTest("detailed", null);

            var partial = new XmlDocument();
            // The second answer is the partial result after the first entry. For "detailed" its
            // root is TestResult, as in the full detailed result.
            partial.LoadXml(executor.Answers[1]);
            Assert.Equal("TestResult", partial.DocumentElement.Name);
        }
    }
}

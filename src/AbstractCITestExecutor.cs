/*
 * Base class for CI test executors: subclasses open a workspace, run a test and close it, while
 * this class supplies shared steps for saving, updating and checking out. Execution items are
 * resolved to their owning ExecutionLists and deduplicated. Each list is checked to ensure no log
 * is held by another user, marked for synchronization, and then all are checked out together. When
 * checkout is not applicable, the lists are accepted only if every one is included for
 * synchronization and allows changes. Folder checkout and workspace update go through a shared
 * CheckoutHelper that reports failures as CIException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tricentis.TCAPIHelper;
using Tricentis.TCAPIObjects.Objects;
using TOSCAContinuousIntegration.TOSCACIExecution.Exceptions;
using TOSCAContinuousIntegration.TOSCACIExecution.TestConfiguration;
using TOSCAContinuousIntegration.TOSCACIExecution.TestResult;
using TOSCAContinuousIntegration.TOSCACIExecution.Utils;
using TOSCAContinuousIntegration.TOSCACIExecution.Properties;
using TOSCAContinuousIntegration.TOSCACISharedLib.Logging;

namespace TOSCAContinuousIntegration.TOSCACIExecution {
   public abstract class AbstractCITestExecutor {

      /// <summary>
      /// Read once from application settings when the executor is constructed; MaxWaitForCheckout
      /// is the timeout handed to the checkout helper for folders.
      /// </summary>
      internal int MaxWaitForCheckout { get; } = Settings.Default.MaxWaitForCheckout;
      internal string WorkspacePath { get; } = Settings.Default.WorkspacePath;
      internal string LoginName { get; } = Settings.Default.LoginName;
      internal string LoginPassword { get; } = Settings.Default.LoginPassword;
      internal int LogLevel { get; } = Settings.Default.LogLevel;

      /// <summary>
      /// Public setter but protected getter, so outside code can assign the configuration and only
      /// subclasses can read it.
      /// </summary>
      public AbstractCITestConfigurationRootNode TestConfigurationRoot { protected get; set; }

      /// <summary>
      /// The factory turns every failure message from the helper into a CIException, matching the
      /// exceptions thrown elsewhere in this class.
      /// </summary>
      private readonly CheckoutHelper checkoutHelper = new CheckoutHelper(SingletonLogger.Instance, message => new CIException(message));

      protected AbstractCITestExecutor() {}

      public abstract TCWorkspace InitializeAPIAndOpenWorkSpace();

      public abstract AbstractCITestResultRootNode ExecuteCITest(string resultType, TCWorkspace workspace);

      public abstract void CloseWorkspaceAndAPI();

      protected void SaveWorkspace(TCWorkspace workspace) {
         Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Saving workspace...");
         workspace.Save();
         Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Workspace has been saved.");
      }

      protected void CheckoutExecutionList(ExecutionList executionList) {
         if (executionList == null) {
            throw new ArgumentNullException("executionList");
         }

         Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Checking out ExecutionList...");

         // Wraps the single list so it shares the batch checkout path; unlike the item-based path,
         // it skips the log verification and inclusion steps.
         var executionLists = new ExecutionList.List { executionList };

         CheckoutExecutionList(executionLists);
      }

      protected void CheckoutExecutionListsForExecutionItems(List<TCObject> executionItems) {
         Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Checking out ExecutionLists...");

         var executionLists = new ExecutionList.List();
         executionLists.AddAllFrom(GetExecutionListsForTCObjects(executionItems));

         // All lists are verified before any is included or checked out, so a log held by another
         // user aborts before anything is changed.
         executionLists.ForEach(VerifyCheckoutStateOfActualLog);
         foreach (ExecutionList executionList in executionLists) {
            IncludeAllItems(executionList);
         }

         CheckoutExecutionList(executionLists);
      }

      private static void IncludeAllItems(ExecutionList executionList) {
         // Each task runs only when the API reports it applicable, so an already included list
         // simply skips that step.
         if (executionList.IsTaskApplicable("IncludeItemForSynchronization")) {
            Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Including ExecutionList...");
            executionList.IncludeItemForSynchronization();
         }

         if (executionList.IsTaskApplicable("IncludeAllNecessaryItems")) {
            Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Including necessary items for ExecutionList...");
            executionList.IncludeAllNecessaryItems();
         }
      }

      protected void VerifyCheckoutStateOfActualLog(ExecutionList executionList) {
         // Only logs checked out by someone else fail; checked-in logs and logs held by the
         // current user pass.
         if (executionList.ExecutionLogs.Any(log => log.CheckOutState == CheckOutState.CheckedOut && !log.IsCheckedOutByMe)) {
            throw new CIException($"Executionlog of Execuitonlist >{executionList.DisplayedName}< is checked out by another user!");
         }
      }

      private void CheckoutExecutionList(ExecutionList.List listOfExecutionlistsToCheckout) {
         // An empty batch returns silently without checking out or checking rights.
         if (listOfExecutionlistsToCheckout.Count == 0) {
            return;
         }

         // Checkout is applied to the whole batch at once. If it is not applicable, the batch is
         // accepted only when every list already has change rights; otherwise it throws.
         if (listOfExecutionlistsToCheckout.IsTaskApplicable("Checkout")) {
            listOfExecutionlistsToCheckout.Checkout();

            if (listOfExecutionlistsToCheckout.Count > 1) {
               Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "Number of ExecutionLists checked out: " + listOfExecutionlistsToCheckout.Count);
            } else {
               Logger.Debug(MethodBase.GetCurrentMethod().DeclaringType, "ExecutionList has been checked out.");
            }
         } else {
            if (!HasChangeRights(listOfExecutionlistsToCheckout)) {
               throw new CIException("Not all ExecutionLists could be checked out!");
            }
         }
      }

      protected List<TCObject> GetExecutionListsForTCObjects(List<TCObject> executionItems) {
         var executionLists = new List<TCObject>();

         foreach (TCObject item in executionItems) {
            // Objects that are neither ExecutionLists nor ExecutionListItems are silently ignored.
            if (item is ExecutionList) {
               executionLists.Add(item);
            } else if (item is ExecutionListItem executionListItem) {
               executionLists.Add(GetExecutionList(executionListItem));
            }
         }
         // Several items from the same list produce repeated entries; Distinct with default
         // equality collapses them, so two items of one list yield one entry.
         return executionLists.Distinct().ToList();
      }

      private static ExecutionList GetExecutionList(ExecutionListItem executionListItem) {
         ExecutionList executionList = executionListItem.ExecutionList;
         if (executionList != null) {
            return executionList;
         }
         // Walks up through parent folders recursively until an ancestor has an ExecutionList, and
         // throws once a folder without a parent is reached.
         ExecutionListItem parentFolder = executionListItem.ParentFolder;
         if (parentFolder != null) {
            return GetExecutionList(parentFolder);
         }
         throw new InvalidOperationException("ExecutionEntry without ExecutionList found");
      }

      protected void CheckoutFolder(TCFolder folder, TCWorkspace workspace) {
         checkoutHelper.TryCheckoutWithTimeout(folder, workspace, MaxWaitForCheckout);
      }

      protected bool HasChangeRights(TCObject tcObject) {
         // Objects that are not OwnedItems are judged by their owning object, recursing upward
         // until an OwnedItem is found.
         if (!(tcObject is OwnedItem ownedItem)) {
            return HasChangeRights(tcObject.OwningObject);
         }

         if (!ownedItem.IncludeForSynchronization) {
            Logger.Info(MethodBase.GetCurrentMethod().DeclaringType, "Object: " + ownedItem.DisplayedName + " is excluded from synchonization. Please execute the task \"Include all necessary Items\" on the object : " + ownedItem.DisplayedName + " to include it.");
            return false;
         }

         if (!ownedItem.ChangesAllowed) {
            Logger.Info(MethodBase.GetCurrentMethod().DeclaringType, "CI Integration has no change rights on object: " + ownedItem.DisplayedName + " CheckoutState: " + ownedItem.CheckOutState);
            return false;
         }

         return true;
      }

      protected bool HasChangeRights(IEnumerable<TCObject> tcObjects) {
         // Select is lazy and All stops at the first false, so objects after the first failing one
         // are neither checked nor logged.
         return tcObjects.Select(tcObject => HasChangeRights(tcObject)).All(changeRights => changeRights);
      }

      protected void UpdateWorkspace(TCWorkspace workspace) {
         checkoutHelper.UpdateWorkspace(workspace);
      }
   }
}

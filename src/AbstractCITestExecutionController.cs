/*
 * Sets the contract for running a test from no, string or XML configuration, each yielding an XML
 * result, and holds the executor subclasses use.
 */
using System;
using System.Xml;

namespace TOSCAContinuousIntegration.TOSCACIExecution
{
  public abstract class AbstractCITestExecutionController
  {
    private AbstractCITestExecutor executor;

    public abstract XmlDocument ExecuteTest(string resultType);

    public abstract XmlDocument ExecuteTest(string resultType, string testConfiguration);

    public abstract XmlDocument ExecuteTestWithXmlConfiguration(string resultType, XmlDocument testConfiguration);

    public AbstractCITestExecutor Executor
    {
      get { return this.executor; }
      // Null is rejected, though reads before the first assignment return null.
      set
      {
        if (value == null)
          throw new ArgumentNullException();

        this.executor = value;
      }
    }
  }
}

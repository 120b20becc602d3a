using TOSCAContinuousIntegration.TOSCACIExecution;

namespace Customization
{
    /// <summary>
    /// A customized controller; the factory creates it in place of the default one.
    /// </summary>
    public class CustomizedTestExecutionController : CITestExecutionController
    {
    }
}

/*
 * Internal interface with one method, ReleaseLicense, taking and returning nothing.
 */
namespace TOSCAContinuousIntegration.TOSCACIExecution
{
    internal interface ICILicenseHandler
    {
        void ReleaseLicense();
    }
}

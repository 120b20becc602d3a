// Stand-in for the host maker's licence (compliance) library. The licence manager that the
// factory returns always refuses: nothing makes it grant a licence.
using System;
using Tricentis.Common.Compliance.Common.Exceptions;
using Tricentis.Common.Compliance.Common.Factories;
using Tricentis.Common.Compliance.Common.Factories.Interfaces;
using Tricentis.Common.Compliance.ComplianceModel.Interfaces;

namespace Tricentis.Common.Compliance.Common.Exceptions
{
    public class ComplianceException : Exception
    {
        public ComplianceException(string message) : base(message)
        {
        }
    }
}

namespace Tricentis.Common.Compliance.ComplianceModel.Interfaces
{
    public interface ILicense
    {
    }
}

namespace Tricentis.Common.Compliance.Common.Factories.Interfaces
{
    public interface IComplianceManager
    {
        ILicense Request(string feature);

        void Release(ILicense license);
    }
}

namespace Tricentis.Common.Compliance.Common.Factories
{
    /// <summary>A licence manager that grants nothing.</summary>
    public class RefusingComplianceManager : IComplianceManager
    {
        public ILicense Request(string feature)
        {
            throw new ComplianceException($"No licence available for '{feature}'.");
        }

        public void Release(ILicense license)
        {
        }
    }
}

namespace Tricentis.Common.Compliance.Settings.Factories
{
    public class ComplianceManagerSettingsFactory
    {
        public ComplianceManagerSettingsFactory(string metaSettingsPath, string metaSettingsXsdPath)
        {
        }

        public IComplianceManager GetComplianceManager()
        {
            return new RefusingComplianceManager();
        }
    }
}

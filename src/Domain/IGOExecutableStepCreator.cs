using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;

namespace Brimerel.MIP.Reader.MultiskanGO.Domain
{
    /// <summary>
    /// The cuvette blanking steps that this reader's step factory adds to the platform's.
    /// </summary>
    public interface IGOExecutableStepCreator
    {
        void SetProtocolForCuvetteBlanking(Protocol protocol);

        IEnumerable<IExecutableStep> CreateQueryBlankingStep(IProtocolStep domainStep, uint defaultTimer);

        IEnumerable<IExecutableStep> CreateBlankingStep(IProtocolStep domainStep, uint defaultTimer, bool includeRemoveCuvetteUserAction = true);
    }
}

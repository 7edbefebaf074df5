/*
 * Wavelength-list counterpart of the spectrum query step. It sets the measurement parameters,
 * selects the wavelengths, and queries stored cuvette blanks for the blank tag. From the validity
 * in minutes in the reply, it decides whether blanking must be done again, and signals that
 * through RequireAction.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public class ExecutablePhotometricWavelengthCuvetteQueryBlankStep : ExecutablePhotometricWavelengthCuvetteBlankStepBase
    {
        public ExecutablePhotometricWavelengthCuvetteQueryBlankStep(IProtocolStep domainStep, uint kineticLoopCount, TimeSpan interval, int ul_tag, int timeOut, uint singleCmdMaxLength, uint defaultTimer, List<int> waveLengths)
            : base(domainStep, kineticLoopCount, interval, ul_tag, timeOut, singleCmdMaxLength, defaultTimer, waveLengths)
        {
        }

        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return new List<ICommandInformation>
            {
                CreateSetMeasurementParametersCmd(),
                CreateWavelengthSelectionCmd(),
                CreateQueryCuvetteBlanks(BlankTag),
            };
        }

        /// <summary>
        /// The tag is passed after the out parameters; the reply is handled in HandleReplyData.
        /// </summary>
        protected ICommandInformation CreateQueryCuvetteBlanks(int ul_tag)
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdQueryCuvetteBlanks(out commandType, out commandString, ul_tag);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Every reply is parsed as a blank query. A validity of 0, or more than TimeOut, sets
        /// RequireAction. For example, with TimeOut 10, 12 sets it and 5 does not. The result is
        /// always true.
        /// </summary>
        protected override bool HandleReplyData(IResponse response)
        {
            uint cBlankValidityInMinutes;
            InstrumentCmdParser.ParseResponseQueryCuvetteBlanks(response.ResponseString, out cBlankValidityInMinutes);
            if (cBlankValidityInMinutes == 0 || cBlankValidityInMinutes > TimeOut)
                RequireAction = true;

            return true;
        }
    }
}

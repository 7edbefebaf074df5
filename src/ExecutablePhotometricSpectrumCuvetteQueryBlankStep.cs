/*
 * Spectrum step that asks the instrument about stored cuvette blanks for the blank tag after the
 * parameters and wavelength range are set. The reply gives a validity in minutes. If the blanks
 * are missing or too old for the timeout, the step sets RequireAction.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public class ExecutablePhotometricSpectrumCuvetteQueryBlankStep : ExecutablePhotometricSpectrumCuvetteBlankStepBase
    {
        public ExecutablePhotometricSpectrumCuvetteQueryBlankStep(IProtocolStep domainStep, uint kineticLoopCount, TimeSpan interval, int ul_tag, int timeOut, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, kineticLoopCount, interval, ul_tag, timeOut, singleCmdMaxLength, defaultTimer)
        {
        }

        protected ICommandInformation CreateQueryCuvetteBlanks(int ul_tag)
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdQueryCuvetteBlanks(out commandType, out commandString, ul_tag);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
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
        /// Every reply is parsed as a blank query, whatever its command type. A validity of 0, or
        /// more than TimeOut, sets RequireAction. For example, with TimeOut 30, 0 and 45 set it and
        /// 20 does not. The result is always true.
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

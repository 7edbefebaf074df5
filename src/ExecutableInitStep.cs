/*
 * Initial step for the instrument. It sends an error acknowledge followed by a temperature
 * request. Every data reply counts as success without being parsed. Start records the UTC start
 * time, and end marks the step executed.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public class ExecutableInitStep : ExecutableMultiskanGOStepBase
    {
        public ExecutableInitStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
        }

        /// <summary>
        /// Reply content is ignored; returning true means data replies never cause this step to
        /// fail.
        /// </summary>
        protected override bool HandleReplyData(IResponse response)
        {
            return true;
        }

        protected override void HandleStepStart()
        {
            IsExecutionStarted = true;
            ExecutionStart = DateTime.UtcNow;
        }

        protected override void HandleStepEnd(System.Threading.CancellationToken token)
        {
            IsExecuted = true;
        }

        /// <summary>
        /// The error acknowledge is sent before the temperature request.
        /// </summary>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return new List<ICommandInformation>
            {
                CreateErrorAcknowledgeCmd(),
                CreateFetchTemperatureCmd(),
            };
        }

        private static ICommandInformation CreateVersionCmd()
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdGetVersion(out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}

using System.Collections.Generic;
using System.Threading;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Execution representation of the multiskan GO protocol finalization step.
    /// </summary>
    public class ExecutableProtocolFinalizationStep : ExecutableMultiskanGOStepBase
    {
        /// <summary>
        /// Creates a new instance of ExecutableProtocolFinalizationStep class.
        /// </summary>
        /// <param name="domainStep">Contains a protocol finalization step.</param>
        /// <param name="singleCmdMaxLength">Contains the value of the max length of a command.</param>
        /// <param name="defaultTimer">Contains the value of default timeout.</param>
        public ExecutableProtocolFinalizationStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
        }

        /// <summary>
        /// Creates the fetch temperature instruction into a protocol to execute on device.
        /// </summary>
        /// <returns>Command sequence to return.</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            // Finalization sends only the temperature fetch; the quit and status-report commands
            // below are not added to this sequence.
            List<ICommandInformation> commands = new List<ICommandInformation>
            {
				CreateFetchTemperatureCmd()
            };

            return commands;
        }

        /// <summary>
        /// Notifies that execution of this step has started.
        /// </summary>
        protected override void HandleStepStart()
        {
            // Only sets the started flag; this step does no other start handling.
            IsExecutionStarted = true;
        }

        /// <summary>
        /// Notifies that execution of this step has ended.
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/> instance indicating whether task should continue.</param>
        protected override void HandleStepEnd(CancellationToken token)
        {
            // Marks the step done without looking at the token, so cancellation does not stop
            // finalization from being flagged complete.
            IsExecuted = true;
        }

        /// <summary>
        /// Creates the QIT instructions to use later when an Instrument Driver instance is handling that specific step.
        /// </summary>
        /// <returns>QIT instruction.</returns>
        private static ICommandInformation CreateQuitCmd()
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdQuit(out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Creates the SRE instructions to use later when an Instrument Driver instance is handling that specific step.
        /// </summary>
        /// <returns>SRE instruction.</returns>
        private static ICommandInformation CreateStatusReportOffCmd()
        {
            CommandType commandType;
            string commandString;
            // Passes true even though the method is named for switching the status report off; the
            // meaning of the flag lies with the parser.
            InstrumentCmdParser.ParseCmdSetStatusReport(true, out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

    }
}

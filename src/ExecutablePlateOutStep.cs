using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Execution representation of the multiskan GO plate out step.
    /// </summary>
    public class ExecutablePlateOutStep : ExecutableMultiskanGOStepBase
    {
        /// <summary>
        /// Creates a new instance of ExecutablePlateOutStep class.
        /// </summary>
        /// <param name="domainStep">Contains a plate out step.</param>
        /// <param name="singleCmdMaxLength">Contains the value of the max length of a command.</param>
        /// <param name="defaultTimer">Contains the value of default timeout.</param>
        public ExecutablePlateOutStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
        }

        /// <summary>
        /// Creates POU instructions into a protocol to execute on device.
        /// </summary>
        /// <returns>Command sequence to return.</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            // A plate-out step sends exactly one command, POU.
            List<ICommandInformation> commands = new List<ICommandInformation>
            {
                CreatePlateOutCmd()
            };
            return commands;
        }

        /// <summary>
        /// Creates the POU instructions to use later when an Instrument Driver instance is handling that specific step.
        /// </summary>
        /// <returns>POU instruction.</returns>
        private static ICommandInformation CreatePlateOutCmd()
        {
            CommandType commandType;
            string commandString;
            // POU takes no arguments, so the command is identical for every plate-out step.
            InstrumentCmdParser.ParseCmdPlateOut(out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}

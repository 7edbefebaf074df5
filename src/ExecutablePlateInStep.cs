using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Execution representation of the multiskan GO plate in step.
    /// </summary>
    public class ExecutablePlateInStep : ExecutableMultiskanGOStepBase
    {
        /// <summary>
        /// Creates a new instance of ExecutablePlateInStep class.
        /// </summary>
        /// <param name="domainStep">Contains a plate in step.</param>
        /// <param name="singleCmdMaxLength">Contains the maximum length of a command.</param>
        /// <param name="defaultTimer">Contains the value of default timeout.</param>
        public ExecutablePlateInStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
        }

        /// <summary>
        /// Creates PIN instructions into a protocol to execute on device.
        /// </summary>
        /// <returns>Command sequence to return.</returns>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            // A plate-in step sends exactly one command, PIN.
            List<ICommandInformation> commands = new List<ICommandInformation>
            {
                CreatePlateInCmd()
            };

            return commands;
        }

        /// <summary>
        /// Creates the PIN instructions to use later when an Instrument Driver instance is handling that specific step.
        /// </summary>
        /// <returns>PIN instruction.</returns>
        private static ICommandInformation CreatePlateInCmd()
        {
            CommandType commandType;
            string commandString;

            // PIN takes no arguments, so the command is the same for every plate-in step.
            InstrumentCmdParser.ParseCmdPlateIn(out commandType, out commandString);

            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}

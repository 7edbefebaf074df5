// Stand-in for the host platform's runner: it plays the host's part for a driver, running command
// queues one command at a time and routing each reply line. Not the real platform.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Platform.Instrument
{
    public class InstrumentRunner
    {
        private readonly BaseCommandMapper _mapper;
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        private IExecutableStep _step;

        public InstrumentRunner(BaseInstrument instrument, BaseCommandMapper mapper)
        {
            _mapper = mapper;
            instrument.LineReceived += _lines.Add;
        }

        /// <summary>
        /// How long a command may wait for its END line before its queue ends.
        /// </summary>
        public TimeSpan CommandTimeout { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The measurement records the driver made from replies, in arrival order.
        /// </summary>
        public List<IMeasurementData> Measurements { get; } = new List<IMeasurementData>();

        /// <summary>
        /// The messages of user-interaction steps, which this host only collects.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        public bool Connect()
        {
            return Run(_mapper.Handshake());
        }

        public bool Disconnect()
        {
            return Run(_mapper.Byebye());
        }

        public bool Execute(IInstrumentProcedure procedure)
        {
            return Run(_mapper.ExecuteInstrumentProcedure(procedure));
        }

        /// <summary>
        /// Runs the step's commands, then any optional steps it hands on; false on an error reply
        /// or a command that got no END line.
        /// </summary>
        public bool Execute(IExecutableStep step)
        {
            if (step is ExecutableUserInteractionStep userStep)
                Messages.Add(userStep.Message);

            _step = step;
            bool ok;
            try
            {
                ok = Run(_mapper.Map(step));
            }
            finally
            {
                _step = null;
            }

            Queue<IExecutableStep> optionalSteps;
            if (step.HasOptionalSteps(out optionalSteps))
            {
                foreach (IExecutableStep optionalStep in optionalSteps)
                    ok &= Execute(optionalStep);
            }
            return ok;
        }

        private bool Run(Queue<IInstrumentCommand> commands)
        {
            bool ok = true;
            while (commands.Count > 0)
            {
                IInstrumentCommand command = commands.Dequeue();
                command.OnExecuting();
                command.Invoke();
                InstrumentCmdEventArgs result = ReadUntilEnd(command);
                if (result == null)
                    return false;
                ok &= !result.IsError;
                command.OnExecuted(result);
            }

            while (_mapper.NextCommands.Count > 0)
                ok &= Run(_mapper.NextCommands.Dequeue());
            return ok;
        }

        private InstrumentCmdEventArgs ReadUntilEnd(IInstrumentCommand command)
        {
            string line;
            while (_lines.TryTake(out line, CommandTimeout))
            {
                IResponse response = _mapper.ParseResponse(line);
                response.CommandId = command.CommandInformation.Id;
                if (_step != null)
                    _step.HandleReply(response, CancellationToken.None);
                else
                    _mapper.HandleReplyData(response);

                if (response.MeasurementData != null)
                    Measurements.Add(response.MeasurementData);

                if (response.IsExecuted)
                    return new InstrumentCmdEventArgs { IsError = response.IsError, IsWarning = response.IsWarning, CompletionStatusCode = response.StatusCode };
            }
            return null;
        }
    }
}

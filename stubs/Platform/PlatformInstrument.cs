// Stand-in for the host platform (Brimerel.MIP.Platform.Instrument): the base classes the driver
// derives from, commands, replies, steps and procedures, as the driver uses them. Not the real platform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Platform.Instrument
{
    /// <summary>
    /// The line to the device: text goes out with Send, and what the device answers arrives through
    /// DataReceived.
    /// </summary>
    public interface IInstrumentCommunication
    {
        void Send(string text);

        event Action<string> DataReceived;
    }

    public interface IInstrument
    {
        bool IsTemperatureLoggingRequired { get; }

        void SendCommand(string command);

        void SetHandshakeDone(bool success = true, bool hasError = false, int errorCode = 0, string errorMessage = null);

        void InstrumentAsyncProcedureStart(InstrumentAsyncProcedures procedure);

        void InstrumentAsyncProcedureeProgress(InstrumentAsyncProcedures procedure);

        void InstrumentAsyncProcedureDone(InstrumentAsyncProcedures procedure, bool isError, int errorCode, string errorMessage);
    }

    public class StartupCheckItem
    {
        public StartupCheckItem(int id, CheckStatus status)
        {
            Id = id;
            Status = status;
        }

        public int Id { get; private set; }

        public CheckStatus Status { get; private set; }

        public string Description { get; set; }
    }

    public class HandshakeDoneEventArgs : EventArgs
    {
        public bool Success { get; set; }
        public bool HasError { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public bool StartupChecksPassed { get; set; }
        public bool Compatibility { get; set; }

        /// <summary>
        /// Every start-up check, listed only when one of them failed.
        /// </summary>
        public IList<StartupCheckItem> StartupChecks { get; set; }
    }

    public enum InstrumentAsyncProcedures
    {
        GetReports,
        Disconnect,
        PowerUpdate,
        IncubatorSetTemperature
    }

    public interface IInstrumentProcedure
    {
        InstrumentAsyncProcedures Procedure { get; }
    }

    public class InstrumentProcedure : IInstrumentProcedure
    {
        public InstrumentProcedure(InstrumentAsyncProcedures procedure)
        {
            Procedure = procedure;
        }

        public InstrumentAsyncProcedures Procedure { get; private set; }
    }

    public class ExtraDataUpdateProcedure : InstrumentProcedure
    {
        public ExtraDataUpdateProcedure(InstrumentAsyncProcedures procedure) : base(procedure)
        {
        }

        public PowerSave PowerSave { get; set; }

        /// <summary>
        /// In tenths of a degree.
        /// </summary>
        public int IncubatorSetTemperature { get; set; }
    }

    public enum ProcedureState
    {
        Started,
        Progress,
        Done
    }

    public class ProcedureEventArgs : EventArgs
    {
        public InstrumentAsyncProcedures Procedure { get; set; }
        public ProcedureState State { get; set; }
        public bool IsError { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// The host's side of a driver's instrument: it joins the driver to the communication and the
    /// log and raises the driver's events to the host.
    /// </summary>
    public abstract class BaseInstrument : IInstrument
    {
        private readonly IInstrumentCommunication _communication;
        private readonly ILog _log;

        protected BaseInstrument(IInstrumentCommunication communication, ILog log)
        {
            _communication = communication;
            _log = log;
            _communication.DataReceived += text => HandleResponse(text).ForEach(line => LineReceived?.Invoke(line));
        }

        /// <summary>
        /// Each reply line, after the driver's HandleResponse split the received text.
        /// </summary>
        public event Action<string> LineReceived;

        public event EventHandler<HandshakeDoneEventArgs> HandshakeCompleted;

        public event EventHandler<ProcedureEventArgs> ProcedureChanged;

        public InstrumentType Type { get; protected set; }

        public string Name { get; set; }

        public virtual string SerialNumber { get; set; }

        public uint MajorVersion { get; set; }

        public uint MinorVersion { get; set; }

        public uint Build { get; set; }

        public bool IsTemperatureLoggingRequired { get; protected set; }

        public bool TakingCommands { get; protected set; }

        public bool Compatibility { get; protected set; } = true;

        public Dictionary<int, StartupCheckItem> StartupChecks { get; } = new Dictionary<int, StartupCheckItem>();

        public abstract Brimerel.MIP.Platform.Domain.Instrument GetInstrument();

        public abstract void SetHandshakeDone(bool success = true, bool hasError = false, int errorCode = 0, string errorMessage = null);

        public abstract string GetErrorMessage(int errorCode, bool isError, bool isWarning, bool prefix = true);

        public virtual void SendCommand(string command)
        {
            WriteToLog("->", command.TrimEnd('\n'));
            _communication.Send(command);
        }

        public void SetStartupCheck(int id, CheckStatus status)
        {
            StartupChecks[id] = new StartupCheckItem(id, status);
        }

        public void InstrumentAsyncProcedureStart(InstrumentAsyncProcedures procedure)
        {
            ProcedureChanged?.Invoke(this, new ProcedureEventArgs { Procedure = procedure, State = ProcedureState.Started });
        }

        public void InstrumentAsyncProcedureeProgress(InstrumentAsyncProcedures procedure)
        {
            ProcedureChanged?.Invoke(this, new ProcedureEventArgs { Procedure = procedure, State = ProcedureState.Progress });
        }

        public void InstrumentAsyncProcedureDone(InstrumentAsyncProcedures procedure, bool isError, int errorCode, string errorMessage)
        {
            ProcedureChanged?.Invoke(this, new ProcedureEventArgs { Procedure = procedure, State = ProcedureState.Done, IsError = isError, ErrorCode = errorCode, ErrorMessage = errorMessage });
        }

        /// <summary>
        /// Splits received text into reply lines.
        /// </summary>
        protected abstract List<string> HandleResponse(string response);

        protected void FireHandshakeDoneEvent(bool success, bool hasError, int errorCode, string errorMessage, bool startupChecksPassed,
                                              bool compatibility, IList<StartupCheckItem> startupChecks)
        {
            HandshakeCompleted?.Invoke(this, new HandshakeDoneEventArgs
            {
                Success = success,
                HasError = hasError,
                ErrorCode = errorCode,
                ErrorMessage = errorMessage,
                StartupChecksPassed = startupChecksPassed,
                Compatibility = compatibility,
                StartupChecks = startupChecks
            });
        }

        protected void WriteToLog(string direction, string text)
        {
            _log?.Write(direction + " " + text);
        }
    }

    public class CommandInformation : ICommandInformation
    {
        public Guid Id { get; } = Guid.NewGuid();

        public CommandType CommandType { get; set; }

        public string CommandString { get; set; }
    }

    public class InstrumentCmdEventArgs : EventArgs
    {
        public bool IsError { get; set; }
        public bool IsWarning { get; set; }
        public int CompletionStatusCode { get; set; }
    }

    public interface IInstrumentCommand
    {
        ICommandInformation CommandInformation { get; }

        event EventHandler Executing;

        event EventHandler Executed;

        /// <summary>
        /// Sends the command to the device.
        /// </summary>
        void Invoke();

        void OnExecuting();

        void OnExecuted(InstrumentCmdEventArgs e);
    }

    public class InstrumentCommand : IInstrumentCommand
    {
        private readonly Action _send;

        public InstrumentCommand(ICommandInformation commandInformation, Action send)
        {
            CommandInformation = commandInformation;
            _send = send;
        }

        public ICommandInformation CommandInformation { get; private set; }

        public event EventHandler Executing;

        public event EventHandler Executed;

        public void Invoke()
        {
            _send();
        }

        public void OnExecuting()
        {
            Executing?.Invoke(this, EventArgs.Empty);
        }

        public void OnExecuted(InstrumentCmdEventArgs e)
        {
            Executed?.Invoke(this, e);
        }
    }

    public class Response : IResponse
    {
        public string ResponseString { get; set; }
        public CommandType CommandType { get; set; }
        public bool IsInformationOnly { get; set; }
        public bool HasData { get; set; }
        public bool IsExecuting { get; set; }
        public bool IsExecuted { get; set; }
        public bool IsError { get; set; }
        public bool IsWarning { get; set; }
        public int StatusCode { get; set; }
        public bool IsCompleted { get { return IsExecuted; } }
        public Guid CommandId { get; set; }
        public IMeasurementData MeasurementData { get; set; }
        public double IncubatorTemperature { get; set; }
        public double CuvetteTemperature { get; set; }
        public RunLogData RunLogData { get; set; }
    }

    public class MeasurementData : IMeasurementData
    {
        public bool Saturation { get; set; }
        public int ExcitationWavelength { get; set; }
        public double MeasurementValue { get; set; }
        public int RelativeMeasurementTime { get; set; }
        public Guid PlateId { get; set; }
        public Guid StepID { get; set; }
        public int WellX { get; set; }
        public int WellY { get; set; }
        public int WellPointX { get; set; }
        public int WellPointY { get; set; }
        public int Iteration { get; set; }
    }

    /// <summary>
    /// The host's side of a driver's command mapper: the handshake state, the commands to run after
    /// the current queue, the reply record and the handshake timer.
    /// </summary>
    public abstract class BaseCommandMapper
    {
        private Timer _timer;

        protected BaseCommandMapper(IInstrument instrument)
        {
            Instrument = instrument;
        }

        /// <summary>
        /// Command queues that the host runs after the queue it is running.
        /// </summary>
        public Queue<Queue<IInstrumentCommand>> NextCommands { get; } = new Queue<Queue<IInstrumentCommand>>();

        protected IInstrument Instrument { get; private set; }

        protected bool HandshakeInProgress { get; set; }

        protected bool ErrorDuringHandshake { get; set; }

        public abstract Queue<IInstrumentCommand> Map(IExecutableStep executableStep);

        public abstract IInstrumentCommand Map(ICommandInformation cmdInfo);

        public abstract Queue<IInstrumentCommand> Handshake();

        public abstract Queue<IInstrumentCommand> Byebye(bool isAppShutdown = false);

        public abstract bool HandleReplyData(IResponse response);

        public abstract IResponse ParseResponse(string response);

        public virtual Queue<IInstrumentCommand> ExecuteInstrumentProcedure(IInstrumentProcedure procedure)
        {
            throw new NotSupportedException("Procedure not supported: " + procedure.Procedure);
        }

        protected abstract string GetCmdString(CommandType cmdType);

        protected abstract void ParseCmdErrorAcknowledge(out CommandType cmdTypeEAK, out string cmdStringEAK);

        protected abstract void HandleTimeout();

        protected abstract void HandshakeDone(bool success = true, int errorCode = 0, string errorMessage = null);

        protected IInstrumentCommand CreateEAKCommand()
        {
            CommandType commandType;
            string commandString;
            ParseCmdErrorAcknowledge(out commandType, out commandString);
            return Map(new CommandInformation { CommandType = commandType, CommandString = commandString });
        }

        /// <summary>
        /// An information-only reply gets a run-log record at Info severity for the driver to fill.
        /// </summary>
        protected IResponse CreateResponse(string response, CommandType commandType, bool isInformationOnly, bool hasData, bool isExecuting,
                                           bool isExecuted, bool isError, bool isWarning, int statusCode)
        {
            return new Response
            {
                ResponseString = response,
                CommandType = commandType,
                IsInformationOnly = isInformationOnly,
                HasData = hasData,
                IsExecuting = isExecuting,
                IsExecuted = isExecuted,
                IsError = isError,
                IsWarning = isWarning,
                StatusCode = statusCode,
                RunLogData = isInformationOnly ? new RunLogData { Severity = Severity.Info } : null
            };
        }

        /// <summary>
        /// Calls HandleTimeout once the time runs out, unless StopTimer comes first.
        /// </summary>
        protected void StartTimer(TimeSpan time)
        {
            StopTimer();
            _timer = new Timer(_ => HandleTimeout(), null, time, Timeout.InfiniteTimeSpan);
        }

        protected void StopTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    public interface IExecutableStep
    {
        IProtocolStep DomainStep { get; }

        bool IsExecuted { get; }

        /// <summary>
        /// Set when the step found that the user or the protocol must act, e.g. a blank is needed.
        /// </summary>
        bool RequireAction { get; }

        event EventHandler<StepIterationChangedEventArgs> StepIterationChanged;

        event EventHandler<IResponse> ErrorReceived;

        bool GetCommands(List<ICommandInformation> commands);

        bool HandleReply(IResponse response, CancellationToken token);

        bool HasOptionalSteps(out Queue<IExecutableStep> steps);

        ICommandInformation CreateErrorAcknowledgeCmd();
    }

    /// <summary>
    /// A step of a protocol as the host runs it: its commands, sent in order, and the replies to
    /// them.
    /// </summary>
    public abstract class ExecutableStepBase : IExecutableStep
    {
        private readonly List<IProtocolStep> _loopSteps = new List<IProtocolStep>();

        protected ExecutableStepBase()
        {
        }

        /// <param name="loopSteps">The loop steps that hold this step, if any.</param>
        protected ExecutableStepBase(IProtocolStep domainStep, IEnumerable<IProtocolStep> loopSteps)
        {
            DomainStep = domainStep;
            if (loopSteps != null)
                _loopSteps.AddRange(loopSteps);
        }

        public event EventHandler<StepIterationChangedEventArgs> StepIterationChanged;

        public event EventHandler<IResponse> ErrorReceived;

        public IProtocolStep DomainStep { get; private set; }

        public bool IsExecutionStarted { get; protected set; }

        public bool IsExecuted { get; protected set; }

        public bool RequireAction { get; protected set; }

        protected DateTime ExecutionStart { get; set; }

        /// <summary>
        /// The commands handed out and not yet completed, oldest first.
        /// </summary>
        protected Queue<ICommandInformation> SentCmds { get; } = new Queue<ICommandInformation>();

        protected List<IResponse> Replies { get; } = new List<IResponse>();

        protected virtual bool IsKineticLoopHandledInInstrument { get { return false; } }

        protected virtual bool IsWellLoopHandledInInstrument { get { return false; } }

        protected bool IsInstrumentLoops { get { return IsKineticLoopHandledInInstrument || IsWellLoopHandledInInstrument; } }

        protected virtual bool IsKineticLoopTimeLimited { get { return false; } }

        protected Guid? KineticLoopStepID { get { return _loopSteps.FirstOrDefault(s => s.Type == StepType.KineticLoop)?.Id; } }

        protected Guid? WellLoopStepID { get; set; }

        /// <summary>
        /// Hands out the step's commands and records them as sent; false when it has none.
        /// </summary>
        public bool GetCommands(List<ICommandInformation> commands)
        {
            foreach (ICommandInformation command in CreateCommands())
            {
                commands.Add(command);
                SentCmds.Enqueue(command);
            }
            return SentCmds.Count > 0;
        }

        public virtual bool HandleReply(IResponse response, CancellationToken token)
        {
            bool res = !response.IsError;

            if (!IsExecutionStarted && response.IsExecuting)
                HandleStepStart();

            if (response.HasData)
            {
                bool handleDataRes = HandleReplyData(response);
                if (res)
                    res = handleDataRes;
            }
            else
            {
                Replies.Add(response);
                var currentCmd = SentCmds.Peek();
                foreach (var reply in Replies.FindAll(x => x.CommandId == currentCmd.Id))
                {
                    if (reply.IsCompleted)
                        SentCmds.Dequeue();
                }

                if (SentCmds.Count == 0)
                    HandleStepEnd(token);

                if (response.IsError)
                {
                    res = HandleError(response);
                    FireErrorEvent(response);
                }
            }
            return res;
        }

        public virtual bool HasOptionalSteps(out Queue<IExecutableStep> steps)
        {
            steps = new Queue<IExecutableStep>();
            return false;
        }

        /// <summary>
        /// No acknowledge command unless the driver's step gives one.
        /// </summary>
        public virtual ICommandInformation CreateErrorAcknowledgeCmd()
        {
            return null;
        }

        protected abstract IEnumerable<ICommandInformation> CreateCommands();

        protected virtual bool HandleReplyData(IResponse response)
        {
            return true;
        }

        protected virtual void HandleStepStart()
        {
            IsExecutionStarted = true;
            ExecutionStart = DateTime.UtcNow;
        }

        protected virtual void HandleStepEnd(CancellationToken token)
        {
            IsExecuted = true;
        }

        /// <summary>
        /// An error reply is not recovered from here.
        /// </summary>
        protected virtual bool HandleError(IResponse response)
        {
            return false;
        }

        protected void FireErrorEvent(IResponse response)
        {
            ErrorReceived?.Invoke(this, response);
        }

        protected void HandleStepIterationChanged(StepIterationChangedEventArgs eventArgs)
        {
            StepIterationChanged?.Invoke(this, eventArgs);
        }
    }

    /// <summary>
    /// A step that only shows the user a message; it sends nothing to the device. This host has no
    /// dialog, so the button and timeout choices are not used.
    /// </summary>
    public class ExecutableUserInteractionStep : ExecutableStepBase
    {
        public ExecutableUserInteractionStep(string message, bool canAbort, bool canRetry, bool canContinue, TimeSpan timeout, bool waitForUser)
        {
            Message = message;
        }

        public string Message { get; private set; }

        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return Enumerable.Empty<ICommandInformation>();
        }
    }
}

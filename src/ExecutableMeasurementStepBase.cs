/*
 * Base for measurement steps. It keeps the kinetic loop settings, the current iteration and the
 * plate id. HandleReply sorts instrument replies into two kinds. Data replies are turned into
 * IMeasurementData by HandleReplyData and can trigger iteration notifications. Other replies track
 * which sent commands are complete, and when none remain the step is ended. Derived classes supply
 * the measure command and the mapping from measurement point to well.
 */
using Brimerel.MIP.Platform.Domain;
using System;
using System.Threading;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public abstract class ExecutableMeasurementStepBase : ExecutableMultiskanGOStepBase
    {
        public ExecutableMeasurementStepBase(IProtocolStep domainStep, uint kineticLoopCount, TimeSpan interval, uint singleCmdMaxLength, uint currentIteration, Guid currentPlateId, uint defaultTimer)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            KineticLoopCount = kineticLoopCount;
            Interval = interval;
            Iteration = currentIteration;
            CurrentPlateId = currentPlateId;
        }

        protected uint Iteration { get; set; }

        protected uint KineticLoopCount { get; set; }

        protected TimeSpan Interval { get; set; }

        protected Guid CurrentPlateId { get; set; }

        /// <summary>
        /// Interval in centiseconds, truncated, e.g. 2 s becomes 200.
        /// </summary>
        protected ulong KineticInterval { get { return (ulong)(Interval.TotalMilliseconds / 10.0); } }

        /// <summary>
        /// Only loops of more than one iteration count as run by the instrument, e.g. a count of 1
        /// gives false.
        /// </summary>
        protected override bool IsKineticLoopHandledInInstrument { get { return (KineticLoopCount > 1); } }

        public override bool HandleReply(IResponse response, CancellationToken token)
        {
            // Starts as success unless the reply itself is an error; later steps can only replace
            // it.
            bool res = !response.IsError;

            if (!IsExecutionStarted && response.IsExecuting)
                HandleStepStart();

            // HandleReplyData runs before the loop notification, because it is what sets
            // response.MeasurementData, which is read next.
            if (response.HasData) // loaded with measurement data               
            {
                bool handleDataRes = HandleReplyData(response);
                // A failed data parse turns a successful result into failure, but does not turn an
                // error reply into success.
                if (res)
                    res = handleDataRes;

                if (IsInstrumentLoops)
                    HandleLoopNotifications(response.MeasurementData.Iteration);
            }
            else
            {
                Replies.Add(response);
                var currentCmd = SentCmds.Peek();

                // Each completed reply whose id matches the head of the sent queue dequeues one
                // command.
                foreach (var reply in Replies.FindAll(x => x.CommandId == currentCmd.Id))
                {
                    if (reply.IsCompleted)
                        SentCmds.Dequeue();
                }

                // When every sent command is complete, the iteration is reset to -1, and a final
                // notification is raised if the instrument runs the kinetic loop, before the step
                // is ended.
                if (SentCmds.Count == 0)
                {
                    if (IsInstrumentLoops)
                    {
                        _currentIteration = -1;
                        if (IsKineticLoopHandledInInstrument)
                            Notify();
                    }
                    HandleStepEnd(token);
                }

                // For an error reply, the result becomes whatever HandleError returns, and the
                // error event fires after that.
                if (response.IsError)
                {
                    res = HandleError(response);
                    FireErrorEvent(response);
                }
            }
            return res;
        }

        /// <summary>
        /// Only Measure replies are parsed; any other command type leaves MeasurementData untouched
        /// and still returns true.
        /// </summary>
        protected override bool HandleReplyData(IResponse response)
        {
            if (response.CommandType == CommandType.Measure)
            {
                double measValue;
                uint refTime, y, x, measIteration, wavelength;

                InstrumentCmdParser.ParseResponseMeasure(response.ResponseString, out measValue, out refTime, out y, out x, out wavelength, out measIteration);

                IMeasurementData measurementData = new Platform.Instrument.MeasurementData();

                // Values of 4.0 or more are flagged as saturated, and the raw value is kept.
                measurementData.Saturation = measValue >= 4.0;
                measurementData.ExcitationWavelength = (int)wavelength;
                measurementData.MeasurementValue = measValue;
                measurementData.RelativeMeasurementTime = (int)refTime;
                measurementData.PlateId = CurrentPlateId;
                measurementData.StepID = DomainStep.Id;

                uint wellX, wellY, wellPointX, wellPointY;
                GetWellAndWellPoint(x, y, out wellX, out wellY, out wellPointX, out wellPointY);
                measurementData.WellX = (int)wellX;
                measurementData.WellY = (int)wellY;
                measurementData.WellPointX = (int)wellPointX;
                measurementData.WellPointY = (int)wellPointY;

                // An instrument iteration of 0 falls back to the iteration given at construction,
                // e.g. 3 stays 3, but 0 becomes Iteration.
                if (measIteration != 0)
                    measurementData.Iteration = (int)measIteration;
                else
                    measurementData.Iteration = (int)Iteration;

                response.MeasurementData = measurementData;
            }

            return true;
        }

        protected abstract ICommandInformation CreateMeasureCmd();

        protected abstract void GetWellAndWellPoint(uint measurementPointX, uint measurementPointY, out uint wellX, out uint wellY, out uint wellPointX, out uint wellPointY);

        /// <summary>
        /// Null until the first notification, then the last iteration reported, and -1 after all
        /// commands have completed.
        /// </summary>
        private int? _currentIteration;


        /// <summary>
        /// Notifies only when the iteration changes, e.g. replies with iterations 1, 1, 2 give two
        /// notifications.
        /// </summary>
        protected virtual void HandleLoopNotifications(int iteration)
        {
            if (!_currentIteration.HasValue || _currentIteration.Value != iteration)
            {
                _currentIteration = iteration;
                Notify();
            }
        }

        /// <summary>
        /// Reports a kinetic iteration change only; the well loop count and well loop iteration are
        /// left null. _currentIteration must be set before this is called.
        /// </summary>
        private void Notify()
        {
            StepIterationChangedEventArgs eventArgs = new StepIterationChangedEventArgs();

            eventArgs.IsInsideWellLoop = IsWellLoopHandledInInstrument;
            eventArgs.IsWellLoopIterationChanged = false;
            eventArgs.IsKineticIterationChanged = true;

            eventArgs.DomainStepId = DomainStep.Id;
            eventArgs.KineticLoopStepId = KineticLoopStepID;
            eventArgs.WellLoopCount = null;
            eventArgs.KineticLoopCount = (int)KineticLoopCount;
            eventArgs.Iteration = _currentIteration.Value;
            eventArgs.WellLoopIteration = null;
            eventArgs.IsKineticLoopTimeLimited = IsKineticLoopTimeLimited;
            eventArgs.WellLoopStepId = WellLoopStepID;

            HandleStepIterationChanged(eventArgs);
        }
    }
}

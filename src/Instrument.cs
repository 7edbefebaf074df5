namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using Brimerel.MIP.Platform.Common;
  using Brimerel.MIP.Platform.Domain;
  using Brimerel.MIP.Platform.Instrument;
  using Brimerel.MIP.Reader.MultiskanGO.Instrument.Resources;

  /// <summary>
  /// This class contains the instrument.
  /// </summary>
  public class Instrument : BaseInstrument
  {
    /// <summary>
    /// The report generator.
    /// </summary>
    private readonly ReportDataBuilder _reportGenerator = null;

    /// <summary>
    /// serial number
    /// </summary>
    private string _serialNumber = null;

    /// <summary>
    /// power save
    /// </summary>
    private PowerSave _powerSave = new PowerSave();

    /// <summary>
    /// Initializes a new instance of the <see cref="Instrument" /> class.
    /// </summary>
    /// <param name="communication">The communication.</param>
    /// <param name="log">The log instance.</param>
    public Instrument(IInstrumentCommunication communication, ILog log)
               : base(communication, log)
    {
      this.Type = InstrumentIdentification.GetInstrumentType(InstrumentIdentification.MULTISKAN_GO_ID);
      this.IsTemperatureLoggingRequired = true;
      // int.MinValue marks that no incubator temperature has been set yet; GetInstrument copies it
      // through as is.
      this.IncubatorSetTemperature = int.MinValue;

      this._reportGenerator = new ReportDataBuilder(this);
    }

    /// <summary>
    /// Gets the report generator instance.
    /// </summary>
    /// <value>
    /// The report generator instance.
    /// </value>
    public ReportDataBuilder ReportGenerator
    {
      get
      {
        return this._reportGenerator;
      }
    }

    /// <summary>
    /// Gets powersave settings
    /// </summary>
    public PowerSave PowerSave
    {
      get
      {
        return this._powerSave;
      }
    }

    /// <summary>
    /// Gets or sets the serial number.
    /// </summary>
    public override string SerialNumber
    {
      get
      {
        return this._serialNumber;
      }

      set
      {
        this._serialNumber = value;

        // Check if brimerel cuvette is available, using serial number condition. [BBP-204]
        if (!string.IsNullOrWhiteSpace(this._serialNumber) && this._serialNumber.EndsWith("C", StringComparison.InvariantCultureIgnoreCase))
        {
          this.HasCuvette = true;
        }
        else
        {
          this.HasCuvette = false;
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instrument has cuvette.
    /// </summary>
    /// <value>
    /// <c>true</c> if [has cuvette]; otherwise, <c>false</c>.
    /// </value>
    public bool HasCuvette { get; private set; }

    /// <summary>
    /// Gets or sets the incubator temperature.
    /// </summary>
    /// <value>
    /// The incubator set temperature.
    /// </value>
    public int IncubatorSetTemperature { get; set; }

    /// <summary>
    /// set power save settings
    /// </summary>
    /// <param name="mode">power save mode</param>
    /// <param name="delay">delay in minutes</param>
    public void SetPowerSave(PowerSaveMode mode, uint delay)
    {
      this._powerSave.Mode = mode;
      // The delay is stored in minutes without range checks; 0 is accepted as given.
      this._powerSave.UiDelay = delay;
    }

    /// <summary>
    /// Gets the described instrument instance.
    /// </summary>
    /// <returns>
    /// The described instrument instance.
    /// </returns>
    public override Brimerel.MIP.Platform.Domain.Instrument GetInstrument()
    {
      Brimerel.MIP.Platform.Domain.Instrument instrument = null;
      ICollection<InstrumentModule> modules = null;
      InstrumentModule module = null;

      instrument = new Brimerel.MIP.Platform.Domain.Instrument();

      // Each call creates new ids for the instrument and every module, so two descriptions of the
      // same device never share ids.
      instrument.Id = Guid.NewGuid();
      instrument.InstrumentType = this.Type;
      instrument.SerialNumber = this.SerialNumber;
      // Convert.ToInt16 throws on values outside the Int16 range or on non-numeric text, so the
      // version parts must already fit in a short.
      instrument.MajorVersion = Convert.ToInt16(this.MajorVersion);
      instrument.MinorVersion = Convert.ToInt16(this.MinorVersion);
      instrument.Build = Convert.ToInt16(this.Build);

      modules = instrument.InstrumentModules;

      module = new InstrumentModule();
      module.Id = Guid.NewGuid();
      module.InstrumentModuleType = InstrumentModuleType.Reader;

      modules.Add(module);

      module = new InstrumentModule();
      module.Id = Guid.NewGuid();
      module.InstrumentModuleType = InstrumentModuleType.Incubator;

      modules.Add(module);

      module = new InstrumentModule();
      module.Id = Guid.NewGuid();
      module.InstrumentModuleType = InstrumentModuleType.Optical;
      module.MeasurementTechnologyTypes = MeasurementTechnologyTypes.Photometric;
      module.MeasurementMethods = MeasurementMethods.Absolute;

      modules.Add(module);

      // The same PowerSave object is handed over, not a copy, so later changes through
      // SetPowerSave can show up in the described instrument.
      ExtraInstrumentSettings extraSettings = new ExtraInstrumentSettings();
      extraSettings.PowerSave = this._powerSave;
      extraSettings.PowerSaveSet = true;

      // The cuvette module is added last and only when the serial number marked one, after the
      // reader, incubator and optical modules.
      if (this.HasCuvette)
      {
        module = new InstrumentModule();
        module.Id = Guid.NewGuid();
        module.InstrumentModuleType = InstrumentModuleType.Cuvette;

        modules.Add(module);
      }

      instrument.UpdateExtraSettings(extraSettings);

      instrument.IncubatorSetTemperature = this.IncubatorSetTemperature;

      return instrument;
    }

    /// <summary>
    /// Sends the command to the instrument.
    /// </summary>
    /// <param name="command">The command.</param>
    public override void SendCommand(string command)
    {
      // Every outgoing command ends in a single line feed; a command that already ends with one is
      // passed on unchanged, so it is never doubled.
      if (!command.EndsWith("\n"))
      {
        command += "\n";
      }

      base.SendCommand(command);
    }

    /// <summary>
    /// Sets the handshake.
    /// </summary>
    /// <param name="success">if set to <c>true</c> [success].</param>
    /// <param name="hasError">The has error.</param>
    /// <param name="errorCode">errorCode</param>
    /// <param name="errorMessage">errorMessage</param>
    public override void SetHandshakeDone(bool success = true, bool hasError = false, int errorCode = 0, string errorMessage = null)
    {
      // Commands are accepted only after a successful handshake; a failed handshake turns command
      // taking off.
      this.TakingCommands = success;

      bool startupchecksStatus = true;

      // Stops at the first failed check; one failure is enough to mark the whole start-up as
      // failed.
      foreach (StartupCheckItem startupCheck in this.StartupChecks.Values)
      {
        if (startupCheck.Status == CheckStatus.Failed)
        {
          startupchecksStatus = false;

          break;
        }
      }

      IList<StartupCheckItem> allStartUpChecks = null;

      // The per-check list is built only when some check failed; when all pass, the event receives
      // null rather than an empty list.
      if (!startupchecksStatus)
      {
        allStartUpChecks = new List<StartupCheckItem>();

        foreach (KeyValuePair<int, StartupCheckItem> checkItem in this.StartupChecks)
        {
          StartupCheckItem item = new StartupCheckItem(checkItem.Key, checkItem.Value.Status);
          // The description comes from a resource named "REP_StartUpStatus_" plus the key, e.g.
          // key 3 reads "REP_StartUpStatus_3"; a key with no such resource gives a null
          // description.
          string description = MultiskanGO_Instrument.ResourceManager.GetString("REP_StartUpStatus_" + checkItem.Key);

          // Key 0 is looked up but never added to the reported list, so the event carries only the
          // numbered checks other than 0.
          if (checkItem.Key != 0)
          {
            item.Description = description;
            allStartUpChecks.Add(item);
          }
        }
      }

      this.FireHandshakeDoneEvent(success, hasError, errorCode, errorMessage, startupchecksStatus, this.Compatibility, allStartUpChecks);
    }

    /// <summary>
    /// Gets the error message for the given error code.
    /// </summary>
    /// <param name="errorCode">The error code.</param>
    /// <param name="isError">if set to <c>true</c> [is error].</param>
    /// <param name="isWarning">if set to <c>true</c> [is warning].</param>
    /// <param name="prefix">if set to <c>true</c> [prefix].</param>
    /// <returns>
    /// The error message
    /// </returns>
    public override string GetErrorMessage(int errorCode, bool isError, bool isWarning, bool prefix = true)
    {
      return new MIP.Reader.MultiskanGO.Domain.ErrorProvider().GetErrorMessage(errorCode, isError, isWarning, this.Type.Identifier, this._serialNumber, prefix);
    }

    /// <summary>
    /// Handles the text after it was received from the reader
    /// </summary>
    /// <param name="response">The string received from the reader</param>
    /// <returns>Returns List of strings to be used for completing the command, in case an empty list is returned, the command should continue waiting for more reader results</returns>
    protected override List<string> HandleResponse(string response)
    {
      // Splits on CRLF pairs only, dropping empty pieces; a reply made only of line breaks yields
      // an empty list, which the caller treats as "keep waiting for more reader results".
      List<string> answers = response.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();

      answers.ForEach(s =>
      {
        // Each non-empty reply line is logged on its own, marked as incoming.
        this.WriteToLog("<-", s);
      });

      return answers;
    }
  }
}

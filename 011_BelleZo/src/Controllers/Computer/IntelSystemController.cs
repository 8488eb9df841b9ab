namespace BelleZo.Controllers.Computer
{
  using BelleZo.Controllers.Network;
  using DSASharedCore;
  using DSASharedCore.Controllers;
  using DSASharedCore.Controllers.Computer;
  using DSASharedCore.Models;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;

  /// <summary>
  /// Class for doing Intel-specific things.
  /// </summary>
  internal class IntelSystemController : LoggingBaseClass
  {
    private const string NOT_FOUND = "Not found";

    private readonly CachedSettingsController _cachedSettings;

    /// <summary>
    /// Gets or sets a reference to our Windows Management Instrumentation search management class.
    /// </summary>
    public WmiSearchController WmiSearch { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="IntelSystemController"/> class.
    /// </summary>
    /// <param name="cachedSettings">Settings retrieved from server.</param>
    public IntelSystemController(CachedSettingsController cachedSettings)
    {
      this._cachedSettings = cachedSettings;
    }

    /// <summary>
    /// Determine if system is indeed Intel based on motherboard manufacturer description.  If so, get the product ID.
    /// </summary>
    /// <returns>The product ID if it's an Intel system.</returns>
    public async Task<int?> GetIntelSystemId()
    {
      this.TraceMethodStart();

      // Make sure that WMI was configured so we can search for motherboard data
      if (this.WmiSearch == null)
      {
        throw new Exception("WmiSearch not configured");
      }

      // Scan the system for the information.
      string detectedBoardManufacturer = this.GetMotherboardManufacturer();
      string detectedBoardModel = this.GetMotherboardModel();
      DsaSharedCore.Logging.TraceInformation($"WMI detected motherboard manufacturer {detectedBoardManufacturer} and model {detectedBoardModel}", this.GetType());

      // Verify if motherboard manufacturer is Intel
      if (detectedBoardManufacturer.IndexOf("Intel", StringComparison.OrdinalIgnoreCase) < 0)
      {
        this.TraceMethodEnd("IsIntelSystem = False");
        return null;
      }

      // Get product id
      int? intelSystemId = null;

      ProductLookupController productLookupController = new ProductLookupController();
      try
      {
        intelSystemId = await productLookupController.GetProductId(detectedBoardModel, this._cachedSettings);
        DsaSharedCore.Logging.TraceInformation($"Intel System Id = {intelSystemId}", this.GetType());
      }
      catch (ArgumentOutOfRangeException)
      {
        DsaSharedCore.Logging.TraceWarning($"Failed to get Intel product id for {detectedBoardManufacturer} {detectedBoardModel}", this.GetType());

        Dictionary<TelemetryEventDetail, BaseDetailValue> values = new Dictionary<TelemetryEventDetail, BaseDetailValue>
        {
          { TelemetryEventDetail.UnexpectedDataKind, new TelemetryUnexpectedDataKind(TelemetryUnexpectedDataKindEnum.DSAUnknownIntelProduct) },
          { TelemetryEventDetail.Manufacturer, new TelemetryStringValue(detectedBoardManufacturer) },
          { TelemetryEventDetail.Model, new TelemetryStringValue(detectedBoardModel) }
        };
        DsaSharedCore.Telemetry.RecordSingleEvent(TelemetrySession.ServiceCore, TelemetryEvent.UnexpectedData, values);
      }
      catch (Models.DocumentLoadException)
      {
        throw new Exception($"Failed to get Intel product id for {detectedBoardManufacturer} {detectedBoardModel}");
      }

      this.TraceMethodEnd($"IsIntelSystem = {intelSystemId.HasValue}");
      return intelSystemId;
    }

    /// <summary>
    /// Gets the motherboard manufacturer from the system's Win32_BaseBoard properties.
    /// </summary>
    /// <returns>The motherboard manufacturer, or a default value if not found.</returns>
    private string GetMotherboardManufacturer()
    {
      this.TraceMethodStart();
      // Returned unchanged when the class is missing or the read fails, so callers never get null
      // from a failed lookup.
      var manufacturer = NOT_FOUND;
      try
      {
        var baseboardClass = this.WmiSearch.SearchClass("Win32_BaseBoard");
        if (baseboardClass != null)
        {
          // First() throws when there are no instances, and the catch below handles it.
          manufacturer = this.WmiSearch.SearchProperty("Win32_BaseBoard", baseboardClass.Instances.Values.First().Name, "Manufacturer").Value.ToString();
        }
      }
      catch (Exception ex)
      {
        DsaSharedCore.Logging.TraceError(ex, this.GetType());
      }

      this.TraceMethodEnd(manufacturer ?? string.Empty);
      return manufacturer;
    }

    /// <summary>
    /// Return motherboard model from Win32_BaseBoard WMI property.
    /// </summary>
    /// <returns>Motherboard model.</returns>
    private string GetMotherboardModel()
    {
      this.TraceMethodStart();
      string motherBoardModelName = NOT_FOUND;
      try
      {
        WmiSearchController.WmiClass baseboardClass = this.WmiSearch.SearchClass("Win32_BaseBoard");
        if (baseboardClass != null)
        {
          motherBoardModelName = this.WmiSearch.SearchProperty("Win32_BaseBoard", baseboardClass.Instances.Values.First().Name, "Product").Value.ToString();
        }
      }
      catch (Exception ex)
      {
        DsaSharedCore.Logging.TraceError(ex, this.GetType());
      }

      // Trimmed and lower-cased before comparing, so "Cherry Trail CR " also matches. The
      // replacement is the model name passed on to the product lookup.
      if (motherBoardModelName.Trim().ToLower() == "cherry trail cr")
      {
        DsaSharedCore.Logging.TraceInformation($"In GetMotherboardModel() remapped {motherBoardModelName} to 'STK1A32SC'", this.GetType());
        motherBoardModelName = "STK1A32SC";
      }

      this.TraceMethodEnd(motherBoardModelName ?? string.Empty);
      return motherBoardModelName;
    }
  }
}

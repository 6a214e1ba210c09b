using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex
{
  /// <summary>
  /// Represents an xpo object for alvovex output profiles.
  /// </summary>
  [MapInheritance(MapInheritanceType.ParentTable)]
  public class AlvovexOutputProfile : OutputProfile
  {
    /// <summary>
    /// Initializes a new instance of the AlvovexOutputProfile class.
    /// </summary>
    /// <param name="session">The xpo session.</param>
    public AlvovexOutputProfile(Session session)
      : base(session)
    {
    }

    /// <summary>
    /// Initializes a new instance of the AlvovexOutputProfile class.
    /// </summary>
    /// <param name="session">The xpo session.</param>
    /// <param name="name">The name of the output profile.</param>
    public AlvovexOutputProfile(Session session, string name)
      : base(session)
    {
      this.Name = name;
      // A profile created with a name starts with the RTAI cutter. The session-only constructor
      // does not set it, so an object loaded from storage keeps its stored value.
      this.CutterType = AlvovexCutterType.RTAI;
    }

    /// <summary>
    /// Gets a value indicating whether the order printing progress should be displayed, even if no browser is open.
    /// </summary>
    public override bool AlwaysDisplayOrderPrintingView
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Gets or sets the CutterOffsetX.
    /// </summary>
    [Exportable]
    [DomainField("S_Config_OutputProfileChannels_Alvovex_CutterOffsetX", DomainFieldType.Double)]
    public double CutterOffsetX
    {
      get
      {
        // The string passed to GetPropertyValue and SetPropertyValue must match the property name
        // exactly, or XPO stores and tracks the value under a different name.
        return this.GetPropertyValue<double>("CutterOffsetX");
      }

      set
      {
        this.SetPropertyValue<double>("CutterOffsetX", value);
      }
    }
    
    /// <summary>
    /// Gets or sets the CutterOffsetY.
    /// </summary>
    [Exportable]
    [DomainField("S_Config_OutputProfileChannels_Alvovex_CutterOffsetY", DomainFieldType.Double)]
    public double CutterOffsetY
    {
      get
      {
        return this.GetPropertyValue<double>("CutterOffsetY");
      }

      set
      {
        this.SetPropertyValue<double>("CutterOffsetY", value);
      }
    }

    /// <summary>
    /// Gets or sets the CutterScaleX.
    /// </summary>
    [Exportable]
    [DomainField("S_Config_OutputProfileChannels_Alvovex_CutterScaleX", DomainFieldType.Double)]
    public double CutterScaleX
    {
      get
      {
        return this.GetPropertyValue<double>("CutterScaleX");
      }

      set
      {
        this.SetPropertyValue<double>("CutterScaleX", value);
      }
    }
    
    /// <summary>
    /// Gets or sets the CutterScaleY.
    /// </summary>
    [Exportable]
    [DomainField("S_Config_OutputProfileChannels_Alvovex_CutterScaleY", DomainFieldType.Double)]
    public double CutterScaleY
    {
      get
      {
        return this.GetPropertyValue<double>("CutterScaleY");
      }

      set
      {
        this.SetPropertyValue<double>("CutterScaleY", value);
      }
    }
    
    /// <summary>
    /// Gets or sets the type of the cutter.
    /// </summary>
    [Exportable]
    [DomainField("S_Config_OutputProfileChannels_Alvovex_CutterType", DomainFieldType.AlvovexCutterType)]
    public AlvovexCutterType CutterType
    {
      get
      {
        return this.GetPropertyValue<AlvovexCutterType>("CutterType");
      }

      set
      {
        this.SetPropertyValue<AlvovexCutterType>("CutterType", value);
      }
    }

    /// <summary>
    /// Gets a value indicating whether the printer supports printing progress.
    /// </summary>
    public override bool SupportsPrintingProgress
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Checks if the output profile supports the input-flag "WhiteBorders".
    /// </summary>
    /// <returns>False - if input-flag wont't be supported, otherwise true.</returns>
    public override bool ApplyWhiteBorders()
    {
      return true;
    }

    /// <summary>
    /// Checks if the output profile supports the input-flag "Enlarge".
    /// </summary>
    /// <returns>False - if input-flag wont't be supported, otherwise true.</returns>
    public override bool CanEnlarge()
    {
      return true;
    }

    /// <summary>
    /// Checks if the output profile supports the input-flag "Reduce".
    /// </summary>
    /// <returns>False - if input-flag wont't be supported, otherwise true.</returns>
    public override bool CanReduce()
    {
      return true;
    }

    /// <summary>
    /// Generates the output profile channel.
    /// </summary>
    /// <param name="file">The print ini file of the output profile.</param>
    public override void GenerateChannels(FileInfoEx file)
    {
      // One channel is generated for each format listed here, so adding a size here adds a
      // channel.
      string[] formats = new string[] { "10x15", "15x20" };
      using (Session session = new Session())
      {
        foreach (string format in formats)
        {
          // The factory receives the session to create the channel in. The channel is built with
          // null as its second argument.
          this.GenerateChannel(format, (s) => new AlvovexOutputProfileChannel(s, null));
        }
      }
    }

    /// <summary>
    /// Gets the custom fields.
    /// </summary>
    /// <returns>The custom fields.</returns>
    public override string GetCustomFields()
    {
      // These names must match the property names exactly, so renaming a property also means
      // changing this string.
      return "CutterType," +
             "CutterOffsetX+CutterOffsetY," +
             "CutterScaleX+CutterScaleY";
    }

    /// <summary>
    /// Gets the type of the alvovex output profile channel.
    /// </summary>
    /// <returns>The type of the alvovex output profile channel.</returns>
    public override Type GetOutputProfileChannelType()
    {
      return typeof(AlvovexOutputProfileChannel);
    }

    /// <summary>
    /// Gets a list of alvovex output profile types.
    /// </summary>
    /// <returns>The supported output profile types.</returns>
    public override IEnumerable<OutputProfileType> GetOutputProfileTypes()
    {
      // Only the local printer type is offered for this profile.
      yield return OutputProfileType.LocalPrinter;
    }

    /// <summary>
    /// Gets a ProcessOrderEnvelopeJob object.
    /// </summary>
    /// <param name="orderEnvelopeKey">The unique key of an order envelope.</param>
    /// <returns>The ProcessOrderEnvelopeJob object.</returns>
    public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
    {
      return new AlvovexProcessOrderEnvelopeJob(orderEnvelopeKey);
    }

    /// <summary>
    /// Refreshes the printer queue printer registry.
    /// </summary>
    /// <param name="registry">The registry.</param>
    /// <returns>The alvovex printer queue printers.</returns>
    public override IEnumerable<PrinterQueuePrinter> RefreshPrinterQueuePrinterRegistry(PrinterQueuePrinterRegistry registry)
    {
      // The cutter type name is combined with the Oid, for example "RTAI_5" for Oid 5, so two
      // profiles with the same cutter type get separate queue entries. If CutterType changes, a
      // different entry is looked up or created.
      var pq = registry.GetOrCreatePrinterQueuePrinter(this.CutterType.ToString(), string.Format("{0}_{1}", this.CutterType.ToString(), this.Oid));
      return new List<PrinterQueuePrinter> { pq };
    }

    /// <summary>
    /// Adds the validation errors.
    /// </summary>
    /// <param name="add">Action to add a validation error.</param>
    protected override void AddValidationErrors(Action<string> add)
    {
      // Base errors are added first, so they appear before the cutter range errors.
      base.AddValidationErrors(add);

      // The limits are inclusive: -10 and 10 pass, while 10.5 or -10.1 add the error. Each axis is
      // checked on its own, so several errors can be added in one pass.
      if (this.CutterOffsetX < -10 || this.CutterOffsetX > 10)
      {
        add("S_Config_OutputProfiles_Alvovex_Errors_CutterOffsetXNotInRange");
      }

      if (this.CutterOffsetY < -10 || this.CutterOffsetY > 10)
      {
        add("S_Config_OutputProfiles_Alvovex_Errors_CutterOffsetYNotInRange");
      }

      // Scale uses the same -10 to 10 range as offset, so zero and negative scales pass
      // validation.
      if (this.CutterScaleX < -10 || this.CutterScaleX > 10)
      {
        add("S_Config_OutputProfiles_Alvovex_Errors_CutterScaleXNotInRange");
      }

      if (this.CutterScaleY < -10 || this.CutterScaleY > 10)
      {
        add("S_Config_OutputProfiles_Alvovex_Errors_CutterScaleYNotInRange");
      }
    }
  }
}

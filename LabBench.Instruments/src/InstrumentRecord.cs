/*
 * Holds one configured instrument as an XML-serializable record of its type, connection string and
 * identity, and controls whether it runs. The live instrument is built lazily on first access
 * through a connection factory chosen by type, which parses the connection string. Setting Used to
 * true starts the instrument only after a license looked up by Identity is found, verified against
 * the public key and checked for expiry; otherwise the failure is recorded instead. Ready, Error
 * and Advice report that failure when present and otherwise forward to the instrument, sharing one
 * lock with Used.
 */
using System;
using System.Xml.Serialization;
using LabBench.Interface;
using LabBench.Storage.Licensing;

namespace LabBench.Instruments;

public class InstrumentRecord : IIdentifiable
{
    [XmlAttribute("id")]
    public String ID { get; set; }

    [XmlAttribute("type")]
    public InstrumentType EquipmentType { get; set; }

    [XmlAttribute("connection")]
    public String Connection { get; set; }

    [XmlAttribute("identity")]
    public String Identity { get; set; }

    public Boolean Ready
    {
        get
        {
            // A recorded license failure overrides the instrument's own state, so a blocked
            // instrument reads as not ready without the instrument being consulted.
            lock(lockObject)
                if (!licenseError)
                    return Instrument.Ready;
            return false;
        }
    }

    public Boolean Error
    {
        get
        {
            // With a license failure recorded this reports true and never touches the instrument.
            lock (lockObject)
                if (!licenseError)
                    return Instrument.Error;
            return true;
        }
    }

    public String Advice
    {
        get
        {
            // On license failure the stored message replaces the instrument's advice, for example
            // "No license found for device [ {ID} ]".
            lock (lockObject)
                if (!licenseError)
                    return Instrument.Advice;
                else
                    return errorMessage;
        }
    }

    #region private fields
    /// <summary>
    /// Guards the license state and the used flag; Ready, Error, Advice and Used each take it.
    /// </summary>
    private readonly object lockObject = new object();
    private License _license;
    private Boolean licenseError;
    private String errorMessage;
    private Boolean _used;
    private IInstrument _instrument;
    #endregion

    /// <summary>
    /// XmlSerializer needs this parameterless constructor to rebuild records from XML.
    /// </summary>
    public InstrumentRecord() { }

    public InstrumentRecord(InstrumentType equipmentType, String connection, String identity)
    {
        this.EquipmentType = equipmentType;
        this.Connection = connection;
        // The ID is obtained from the equipment type rather than passed in, while Identity is the
        // key later used to retrieve the license.
        this.ID = InstrumentDB.GetInstrumentIdentifier(equipmentType);
        this.Identity = identity;
    }

    private void SetLicenseError(String msg)
    {
        licenseError = true;
        errorMessage = msg;
    }

    [XmlIgnore]
    public Boolean Used
    {
        get
        {
            lock (lockObject)
                return _used;
        }
        set
        {
            lock (lockObject)
                if (_used != value)
                {
                    // The flag is stored before the license checks, so it stays true even when
                    // startup is refused; only the recorded error shows the refusal.
                    _used = value;
                    if (value)
                    {
                        // Mark this instrument as "used" can start instrument based on
                        // our secured license.
                        var provider = Storage.LocalStorage.LicenseProvider;
                        if (provider.TryRetrieve(Identity, out _license))
                        {
                            if (_license.Verify(KeyStore.PublicKey))
                            {
                                if (!_license.IsExpired(DateTime.Now))
                                {
                                    Instrument.StartInstrument();
                                    return;
                                }
                                else
                                {
                                    SetLicenseError($"License is expired for device [ {ID} ]");
                                }
                            }
                            else
                            {
                                SetLicenseError($"Invalid license for device [ {ID} ]");
                            }
                        }
                        else
                        {
                            SetLicenseError($"No license found for device [ {ID} ]");
                        }
                    }
                    else
                    {
                        // Not using this instrument anymore. So stop.
                        Instrument.StopInstrument();
                    }
                }
        }
    }

    [XmlIgnore]
    public IInstrument Instrument
    {
        get
        {
            // Ready, Error and Advice can also trigger creation when no license error is set; if
            // Create throws, the field stays null and the next access tries again.
            if(_instrument == null)
                _instrument = Create();
            return _instrument;
        }
    }

    private IInstrument Create()
    {
        // Each stage, from the factory for the type to the connection parsed from the string to
        // the instrument built from it, must yield non-null, else an InvalidOperationException
        // names the stage that failed.
        IConnectionFactory factory = ConnectionManager.GetFactory(this.EquipmentType);
        if (factory != null)
        {
            IConnection con = factory.Parse(this.Connection);
            if (con != null)
            {
                IInstrument inst = con.Create();
                if (inst != null)
                    return inst;
                else
                    throw new InvalidOperationException($"Failed to create instrument [ {this.EquipmentType}:{this.Connection} ]");
            }
            else
                throw new InvalidOperationException($"Failed to retrive Connection for [ {this.EquipmentType}:{this.Connection} ]");
        }
        else
            throw new InvalidOperationException($"Failed to retrive factory for [ {this.EquipmentType} ]");
    }
}

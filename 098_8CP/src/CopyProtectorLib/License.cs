using System;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Security.Permissions;
using System.Text.RegularExpressions;

namespace CopyProtectorLib
{
  /// <summary>
  /// This class represents a product's licence with some properties like product name, feature set and validity.
  /// </summary>
  [Serializable]
  public class Licence
  {
    #region Data Memebers

    protected const char KEY_VALUE_DELIMITER = '=';
    protected const string VALIDITY_KEY = "Validity";
    protected const string FEATURESSET_KEY = "FeatureSet";
    protected const string DONGLESERIAL_KEY = "DongleSerial";
    protected const string PRODUCT_KEY = "Product";
    protected const string LICENCEKEY_KEY = "LicenseKey";

    protected const string LOG_DIR = @".\LOG\";

    protected string serialNumber;

    public const int HEXANUMBER_LENGTH = 2;
    public const string LICENCEID_FILE_NAME = "licence.id";
    public const string LICENCEID_FILE_FILTER = "ID Licence File (*.id) | *.id";

    public static readonly string LIC_EXTENSION;
    public static readonly string PUB_EXTENSION;
    public static readonly string PRV_EXTENSION;

    public static readonly string DEMO_FEATURESET;
    public static readonly string FULL_FEATURESET;
    public static readonly string ADVANCED_FEATURESET;

    private string name;
    private string validity;
    private string featureSet;
    private string licenceKey;
    private string filename;
    private DSACryptoServiceProvider dsa;

    #endregion Data Memebers

    #region Public and Protected Methods

    public Licence()
    {
      name = string.Empty;
      validity = string.Empty;
      featureSet = string.Empty;
      licenceKey = string.Empty;
      serialNumber = string.Empty;
      filename = string.Empty;
      // Each new Licence gets its own DSA key pair. It stays that way until CryptoParameters
      // imports other parameters.
      dsa = new DSACryptoServiceProvider();
    }

    #endregion Public and Protected Methods

    #region Properties

    /// <summary>
    /// Property for storing product's name.
    /// </summary>
    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    /// <summary>
    /// Property for storing product's feature set. Feature set name is a string.
    /// </summary>
    public string FeatureSet
    {
      get { return featureSet; }
      set { featureSet = value; }
    }

    /// <summary>
    /// Property for storing licence's validity. Licence validity is a string.
    /// </summary>
    public string Validity
    {
      get { return validity; }
      set { validity = value; }
    }

    /// <summary>
    /// Property for storing licence key. The licence key is an encoded text which
    /// depends of the application, multiple installation serial number and validity.
    /// </summary>
    private string LicenceKey
    {
      get { return licenceKey; }
      set { licenceKey = value; }
    }

    /// <summary>
    /// Property for storing multiple installations serial number of the product.
    /// </summary>
    public string SerialNumber
    {
      get { return serialNumber; }
    }

    /// <summary>
    /// Property for storing file name under which the licence is stored.
    /// </summary>
    public string FileName
    {
      get
      {
        // The default name is computed once and cached, so a later change to Name does not update
        // it. With an empty Name it becomes ".prv".
        if (filename == string.Empty)
          filename = name + "." + PRV_EXTENSION;

        return filename;
      }
      set { filename = value; }
    }

    /// <summary>
    /// Property for retrieving listence's public DSA key.
    /// </summary>
    public string PublicKey
    {
      get { return dsa.ToXmlString(false); }
    }

    public byte[] PublicKeyBinary
    {
      get { return dsa.ExportCspBlob(false); }
    }

    /// <summary>
    /// Property for retrieving listence's private DSA key.
    /// </summary>
    public string PrivateKey
    {
      get { return dsa.ToXmlString(true); }
    }

    public byte[] PrivateKeyBinary
    {
      get { return dsa.ExportCspBlob(true); }
    }

    /// <summary>
    /// Propery for setting and retrieving CSP parameters.
    /// </summary>
    public DSAParameters CryptoParameters
    {
      // XmlSerializer writes this public read/write property, so the saved XML carries the full
      // key pair including private parameters. Loading restores it through the setter.
      get { return dsa.ExportParameters(true); }
      set
      {
        if (dsa == null)
          dsa = new DSACryptoServiceProvider();

        dsa.ImportParameters(value);
      }
    }

    #endregion Properties

    /// <summary>
    /// This method creates a string represantion of the Licence class for easier storage.
    /// </summary>
    /// <param name="serialNo">Hardware serial number.</param>
    /// <returns>A string representing the licence.</returns>
    public string CreateStringRepresantion(string serialNo)
    {
      string stringLicence;

      // This text is what gets signed and later re-verified, so any change to spacing, order,
      // quoting or the trailing newlines invalidates every licence already issued.
      if (serialNo != null)
        stringLicence = String.Format("Product      = \"{0}\"\n" +
                                      "Validity     = \"{1}\"\n" +
                                      "FeatureSet   = \"{2}\"\n" +
                                      "DongleSerial = \"{3}\"\n",
                                       Name, Validity, FeatureSet, serialNo);

      else
        stringLicence = String.Format("Product      = \"{0}\"\n" +
                                      "Validity     = \"{1}\"\n" +
                                      "FeatureSet   = \"{2}\"\n",
                                       Name, Validity, FeatureSet);

      return stringLicence;
    }

    /// <summary>
    /// This method writes the specified lionce to a file.
    /// </summary>
    /// <param name="filename">Path to the output file.</param>
    /// <param name="hashed">True if the serial number is already hashed, false otherwise.</param>
    public void WriteLicenceToFile(string filename, string serialNo, bool hashed)
    {
      string logFile, licenceString, licenceNotHashed, licenceKey;

      if (serialNo == null)
      {
        Messages.Error("No serial number to create the licence file from is available.");
        return;
      }

      if (filename == null)
      {
        Messages.Error("No filename to save the licence file to is available.");
        return;
      }

      FileOperations.CreateDirectory(LOG_DIR);
      logFile = System.IO.Path.Combine(LOG_DIR, Name + ".log");

      // With an unhashed serial the log is started fresh and the serial is hashed here. With an
      // already hashed one the entries are appended to any existing log.
      if (!hashed)
      {
        FileOperations.DeleteFile(logFile);
        FileOperations.WriteTextToFile(logFile, "<SerialNumberNotHashed>\n" + serialNo + "\n</SerialNumberNotHashed>\n\n", true);
        serialNo = Crypto.CreateHash(serialNo);
      }

      FileOperations.WriteTextToFile(logFile, "<SerialNumberHashed>\n" + serialNo + "\n</SerialNumberHashed>\n\n", true);

      licenceNotHashed = CreateStringRepresantion(serialNo);
      FileOperations.WriteTextToFile(logFile, "<LicenceNotHashed>\n" + licenceNotHashed + "\n</LicenceNotHashed>\n\n", true);
      FileOperations.WriteTextToFile(logFile, "<LicenceHashed>\n" + Crypto.CreateHash(licenceNotHashed) + "\n</LicenceHashed>\n\n", true);

      // The signed text includes the hashed serial as DongleSerial, but the written file does not,
      // so a licence only verifies when the reader supplies a serial that hashes to the same
      // value. The width 2 must match HEXANUMBER_LENGTH, which ValidateLicenceFile uses to turn
      // the key back into bytes.
      licenceKey = Crypto.BytesToHex(Crypto.SignDSA(licenceNotHashed, PrivateKey), 2);
      // The key line's spacing differs from the other lines, which is harmless because
      // ReadLicenceFromFile trims around the delimiter.
      licenceString = CreateStringRepresantion(null) + String.Format("LicenseKey     = \"{0}\"", licenceKey);

      FileOperations.WriteTextToFile(filename, licenceString, false);
    }

    public void SaveLicenceToXMLFile(string directory)
    {
      XmlSerializer licenceSer = new XmlSerializer(typeof(Licence));

      StringWriter writer = new StringWriter();
      licenceSer.Serialize(writer, this);

      StreamWriter sw = new StreamWriter(Path.Combine(directory, FileName));

      char[] buffer = writer.ToString().ToCharArray();
      sw.Write(buffer, 0, buffer.Length);

      sw.Close();
    }

    public static Licence LoadLicenceFromXMLFile(string file)
    {
      XmlSerializer licenceSer = new XmlSerializer(typeof(Licence));
      StreamReader sr = new StreamReader(file);

      XmlReaderSettings settings = new XmlReaderSettings();
      // A document containing a DTD is rejected with an XmlException instead of being processed.
      settings.DtdProcessing = DtdProcessing.Prohibit;
      settings.XmlResolver = null;
      XmlReader reader = XmlReader.Create(sr, settings);

      Licence ret = (Licence)licenceSer.Deserialize(reader);

      reader.Close();
      sr.Close();

      return ret;
    }

    public static Licence ValidateLicenceFile(string filename, string serialNo, string publicKey)
    {
      Licence licence;
      string licenceString, serialHashed;
      byte[] key;

      if (serialNo == null)
      {
        Messages.Error("No serial number to create the licence file from is available.");
        return null;
      }

      if (filename == null)
      {
        Messages.Error("No filename to save the licence file to is available.");
        return null;
      }

      if (publicKey == null)
      {
        Messages.Error("No public key to validate the licence.");
        return null;
      }

      licence = ReadLicenceFromFile(filename);

      if (licence == null)
        return null;

      // The signed text is rebuilt from the file's fields plus the caller's hashed serial. A wrong
      // serial or any edited field makes verification fail and yields null.
      serialHashed = Crypto.CreateHash(serialNo);
      licenceString = licence.CreateStringRepresantion(serialHashed);
      // A missing LicenseKey line leaves the key as an empty string.
      key = Crypto.HexToBytes(licence.LicenceKey, HEXANUMBER_LENGTH);

      if (Crypto.VerifyDSA(licenceString, key, publicKey))
      {
        // SerialNumber holds the raw serial and is set only after the signature checks out.
        licence.serialNumber = serialNo;
        return licence;
      }

      return null;
    }

    /// <summary>
    /// Static method for reading licence information from a file.
    /// </summary>
    /// <param name="filepath">File to be read.</param>
    /// <returns>Instance of the read licence or null if operation was unsuccessful.</returns>
    private static Licence ReadLicenceFromFile(string filepath)
    {
      string text, line;
      Licence newLicence;
      string[] lineCont;
      char[] charDelim = { KEY_VALUE_DELIMITER };
      char[] charRemove = { '"' };
      string featString = string.Empty;

      text = FileOperations.ReadTextFromFile(filepath);

      if (text == string.Empty)
        return null;

      newLicence = new Licence();

      Regex regex = new Regex(@".+$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

      if (!regex.IsMatch(text))
        return null;

      foreach (Match match in regex.Matches(text))
      {
        // Only the text before the second '=' is kept as the value, so values must not contain
        // '='. Lines without '=' are skipped.
        lineCont = match.Value.Split(charDelim);

        if (lineCont.Length <= 1)
          continue;

        line = lineCont[0].Trim();
        featString = lineCont[1].Trim();
        // Trimming strips every leading and trailing quote, so a value cannot start or end with a
        // quote character.
        featString = featString.Trim(charRemove);

        // Keys are case-sensitive. DongleSerial and unknown keys are ignored, and a repeated key
        // overwrites the earlier value.
        if (line == PRODUCT_KEY)
          newLicence.Name = featString;
        else if (line == VALIDITY_KEY)
          newLicence.Validity = featString;
        else if (line == FEATURESSET_KEY)
        {
          newLicence.featureSet = featString;
        }
        else if (line == LICENCEKEY_KEY)
        {
          newLicence.LicenceKey = featString;
        }
      }

      return newLicence;
    }

    /// <summary>
    /// Static constructor for setting readonly data memebers. 
    /// </summary>
    static Licence()
    {
      LIC_EXTENSION = "lic";
      PUB_EXTENSION = "pub";
      PRV_EXTENSION = "prv";

      DEMO_FEATURESET = "Demo";
      FULL_FEATURESET = "Full";
      ADVANCED_FEATURESET = "Advanced";
    }
  }
}

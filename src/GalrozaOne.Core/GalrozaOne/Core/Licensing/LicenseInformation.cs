using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace GalrozaOne.Core.Licensing
{
  [GeneratedCodeAttribute("System.Xml", "4.8.4161.0")]
  [Serializable()]
  [XmlTypeAttribute(Namespace="http://xsd.galroza.one")]
  [XmlRootAttribute(Namespace="http://xsd.galroza.one", IsNullable=true)]
  public class LicenseInformation {
    
    private string[] authorsField;
    
    private string[] homePagesField;
    
    private Use[] useField;

    private static System.Xml.Serialization.XmlSerializer serializer;
    
    private string nameField;

    private string nuGetIDField;

    private string licenseIDField;

    private string licenseUriField;

    public string NuGetID
    {
      get { return this.nuGetIDField; }
      set { this.nuGetIDField = value; }
    }

    public string LicenseID
    {
      get { return this.licenseIDField; }
      set { this.licenseIDField = value; }
    }

    [XmlElement(DataType="anyURI")]
    public string LicenseUri {
      get {
        return this.licenseUriField;
      }
      set {
        this.licenseUriField = value;
      }
    }
    
    [XmlAttribute()]
    public string Name {
      get {
        return this.nameField;
      }
      set {
        this.nameField = value;
      }
    }

    [XmlElementAttribute("Authors")]
    public string[] Authors {
      get {
        return this.authorsField;
      }
      set {
        this.authorsField = value;
      }
    }
    
    [XmlElementAttribute("HomePages", DataType="anyURI")]
    public string[] HomePages {
      get {
        return this.homePagesField;
      }
      set {
        this.homePagesField = value;
      }
    }
    
    [XmlElementAttribute("Use")]
    public Use[] Use {
      get {
        return this.useField;
      }
      set {
        this.useField = value;
      }
    }

    private static System.Xml.Serialization.XmlSerializer Serializer
    {
      get
      {
        if (serializer == null)
          serializer = new System.Xml.Serialization.XmlSerializer(typeof(LicenseInformation));
        return serializer;
      }
    }
    public virtual string Serialize()
    {
      StreamReader streamReader = null;
      System.IO.MemoryStream memoryStream = null;
      try
      {
        memoryStream = new System.IO.MemoryStream();
        Serializer.Serialize((System.IO.Stream)memoryStream, this);
        memoryStream.Seek(0L, System.IO.SeekOrigin.Begin);
        streamReader = new System.IO.StreamReader((System.IO.Stream)memoryStream);
        return streamReader.ReadToEnd();
      }
      finally
      {
        if (streamReader != null)
          streamReader.Dispose();
        if (memoryStream != null)
          memoryStream.Dispose();
      }
    }
    public static bool Deserialize(string xml, out LicenseInformation obj, out System.Exception exception)
    {
      exception = (System.Exception) null;
      obj = (LicenseInformation) null;
      try
      {
        obj = LicenseInformation.Deserialize(xml);
        return true;
      }
      catch (System.Exception ex)
      {
        exception = ex;
        return false;
      }
    }

    public static bool Deserialize(string xml, out LicenseInformation obj)
    {
      System.Exception exception = (System.Exception) null;
      return LicenseInformation.Deserialize(xml, out obj, out exception);
    }

    public static LicenseInformation Deserialize(string xml)
    {
      StringReader stringReader = null;
      try
      {
        stringReader = new StringReader(xml);
        return (LicenseInformation) LicenseInformation.Serializer.Deserialize((XmlReader) XmlReader.Create((TextReader) stringReader));
      }
      finally
      {
        if (stringReader != null)
          stringReader.Dispose();
      }
    }
    public virtual bool SaveToFile(string fileName, out System.Exception exception)
    {
      exception = (System.Exception) null;
      try
      {
        this.SaveToFile(fileName);
        return true;
      }
      catch (System.Exception ex)
      {
        exception = ex;
        return false;
      }
    }
    public virtual void SaveToFile(string fileName)
    {
      string xml = this.Serialize();
      FileInfo fileInfo = new FileInfo(fileName);
      StreamWriter text = fileInfo.CreateText();
      try
      {
        text.WriteLine(xml);
        text.Close();
      }
      finally
      {
        if (text != null)
          text.Dispose();
      }
    }

    public static bool LoadFromFile(string fileName, out LicenseInformation obj, out System.Exception exception)
    {
      exception = (System.Exception) null;
      obj = (LicenseInformation) null;
      try
      {
        obj = LicenseInformation.LoadFromFile(fileName);
        return true;
      }
      catch (System.Exception ex)
      {
        exception = ex;
        return false;
      }
    }

    public static bool LoadFromFile(string fileName, out LicenseInformation obj)
    {
      System.Exception exception = (System.Exception) null;
      return LicenseInformation.LoadFromFile(fileName, out obj, out exception);
    }

    public static LicenseInformation LoadFromFile(string fileName)
    {
      FileStream fileStream = null;
      StreamReader streamReader = null;
      try
      {
        fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
        streamReader = new StreamReader((System.IO.Stream) fileStream);
        string xml = streamReader.ReadToEnd();
        streamReader.Close();
        fileStream.Close();
        return LicenseInformation.Deserialize(xml);
      }
      finally
      {
        if (fileStream != null)
          fileStream.Dispose();
        if (streamReader != null)
          streamReader.Dispose();
      }
    }
  }
}

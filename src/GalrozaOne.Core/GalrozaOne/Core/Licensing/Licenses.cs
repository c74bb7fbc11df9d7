using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Licensing
{
  [GeneratedCodeAttribute("System.Xml", "4.8.4161.0")]
  [Serializable()]
  [XmlTypeAttribute(Namespace="http://xsd.galroza.one")]
  [XmlRootAttribute(Namespace="http://xsd.galroza.one", IsNullable=false)]
  public class Licenses {
    
    private LicenseInformation[] licenseInformationField;

    private static System.Xml.Serialization.XmlSerializer serializer;
    
    [XmlElementAttribute("LicenseInformation")]
    public LicenseInformation[] LicenseInformation {
      get {
        return this.licenseInformationField;
      }
      set {
        this.licenseInformationField = value;
      }
    }

    public static IEnumerable<LicenseInformation> Load()
    {
      using (var reader = new StreamReader(typeof(Licenses).OpenSiblingResource("Licenses.xml")))
        return Deserialize(reader.ReadToEnd()).LicenseInformation;
    }

    public static IEnumerable<LicenseInformation> Load(params Use[] use)
    {
      return Load().Where(i => use.Any(u => i.Use.Contains(u)));
    }

    private static System.Xml.Serialization.XmlSerializer Serializer
    {
      get
      {
        if (serializer == null)
          serializer = new System.Xml.Serialization.XmlSerializer(typeof(Licenses));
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
    public static bool Deserialize(string xml, out Licenses obj, out System.Exception exception)
    {
      exception = (System.Exception) null;
      obj = (Licenses) null;
      try
      {
        obj = Licenses.Deserialize(xml);
        return true;
      }
      catch (System.Exception ex)
      {
        exception = ex;
        return false;
      }
    }

    public static bool Deserialize(string xml, out Licenses obj)
    {
      System.Exception exception = (System.Exception) null;
      return Licenses.Deserialize(xml, out obj, out exception);
    }

    public static Licenses Deserialize(string xml)
    {
      StringReader stringReader = null;
      try
      {
        stringReader = new StringReader(xml);
        return (Licenses) Licenses.Serializer.Deserialize(System.Xml.XmlReader.Create((TextReader) stringReader));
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

    public static bool LoadFromFile(string fileName, out Licenses obj, out System.Exception exception)
    {
      exception = (System.Exception) null;
      obj = (Licenses) null;
      try
      {
        obj = Licenses.LoadFromFile(fileName);
        return true;
      }
      catch (System.Exception ex)
      {
        exception = ex;
        return false;
      }
    }

    public static bool LoadFromFile(string fileName, out Licenses obj)
    {
      System.Exception exception = (System.Exception) null;
      return Licenses.LoadFromFile(fileName, out obj, out exception);
    }

    public static Licenses LoadFromFile(string fileName)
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
        return Licenses.Deserialize(xml);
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

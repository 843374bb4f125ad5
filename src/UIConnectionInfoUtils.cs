/*
 * Converts connection groups to and from the XML string stored with document versions. Writing
 * wraps each connection, cloned with sanitised option names and saved through the reader/writer,
 * in one group element. Reading tries the reader/writer's parser and can fall back to a local
 * parser that reads fields in a fixed order. After parsing, each connection that has a user name
 * but no password is passed to the password populator.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace ZalriLio.SQLQueryKeeper
{
  public sealed class UIConnectionInfoUtils : IConnectionInfoUtils
  {
    private readonly IUIConnectionInfoStreamReaderWriter _readerWriter;

    private readonly IPasswordPopulator _passwordPopulator;

    public UIConnectionInfoUtils(IUIConnectionInfoStreamReaderWriter readerWriter, IPasswordPopulator passwordPopulator)
    {
      _readerWriter = readerWriter;
      _passwordPopulator = passwordPopulator;
    }

    /// <summary>
    /// Parses with the built-in reader first. It reparses with the local parser when that throws or
    /// when any connection lacks advanced options; for example, two connections with one lacking
    /// options leads to the second parse. Exceptions from the fallback parse are not caught, and a
    /// null or empty string yields null.
    /// </summary>
    public ZalrilioUIConnectionGroupInfo FromConnectionString(string connectionString)
    {
      ZalrilioUIConnectionGroupInfo zalrilioUIConnectionGroupInfo;
      try
      {
        zalrilioUIConnectionGroupInfo = FromConnectionStringInternal(connectionString, useBuiltIn: true);
      }
      catch (Exception)
      {
        return FromConnectionStringInternal(connectionString, useBuiltIn: false);
      }
      if (zalrilioUIConnectionGroupInfo == null)
      {
        return null;
      }
      bool anyWithoutAdvancedOptions = zalrilioUIConnectionGroupInfo.Any(connectionInfo => !connectionInfo.HasAdvancedOptions());
      if (!anyWithoutAdvancedOptions)
      {
        return zalrilioUIConnectionGroupInfo;
      }
      return FromConnectionStringInternal(connectionString, useBuiltIn: false);
    }

    private ZalrilioUIConnectionGroupInfo FromConnectionStringInternal(string connectionString, bool useBuiltIn)
    {
      if (string.IsNullOrEmpty(connectionString))
      {
        return null;
      }
      using StringReader stringReader = new StringReader(connectionString);
      using XmlReader xmlReader = new XmlTextReader(stringReader)
      {
        DtdProcessing = DtdProcessing.Prohibit
      };
      ZalrilioUIConnectionGroupInfo zalrilioUIConnectionGroupInfo = new ZalrilioUIConnectionGroupInfo();
      xmlReader.MoveToContent();
      // The group element is optional. When present, its Name is read and the reader moves into
      // its children; otherwise the first element is parsed as a connection.
      if (xmlReader.Name == "UIConnectionGroupInfo")
      {
        zalrilioUIConnectionGroupInfo.Name = xmlReader.GetAttribute("Name");
        xmlReader.Read();
      }
      // Each pass parses one connection, skips the end tags that follow it, and continues until
      // the reader reaches the end.
      while (!xmlReader.EOF)
      {
        ZalrilioUIConnectionInfo zalrilioUIConnectionInfo = ParseSingleConnection(xmlReader, useBuiltIn);
        zalrilioUIConnectionGroupInfo.Add(zalrilioUIConnectionInfo);
        while (xmlReader.MoveToContent() == XmlNodeType.EndElement)
        {
          xmlReader.Read();
        }
        if (!string.IsNullOrEmpty(zalrilioUIConnectionInfo.UserName) && zalrilioUIConnectionInfo.Password == null)
        {
          _passwordPopulator.PopulatePassword(zalrilioUIConnectionInfo);
        }
      }
      return zalrilioUIConnectionGroupInfo;
    }

    private ZalrilioUIConnectionInfo ParseSingleConnection(XmlReader reader, bool useBuiltIn)
    {
      // Any connection with a user name gets PersistPassword set, whichever parser was used.
      ZalrilioUIConnectionInfo zalrilioUIConnectionInfo = (useBuiltIn ? _readerWriter.LoadFromStream(reader) : LoadFromStream(reader));
      if (!string.IsNullOrEmpty(zalrilioUIConnectionInfo.UserName))
      {
        zalrilioUIConnectionInfo.PersistPassword = true;
      }
      return zalrilioUIConnectionInfo;
    }

    /// <summary>
    /// Null gives null. The string is taken after the writer is closed, so all output has been
    /// flushed into it.
    /// </summary>
    public string ToConnectionString(ZalrilioUIConnectionGroupInfo connectionGroupInfo)
    {
      if (connectionGroupInfo == null)
      {
        return null;
      }
      using StringWriter stringWriter = new StringWriter();
      using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
      {
        xmlWriter.WriteStartElement("UIConnectionGroupInfo");
        xmlWriter.WriteAttributeString("Name", connectionGroupInfo.Name);
        foreach (ZalrilioUIConnectionInfo connectionInfo in connectionGroupInfo)
        {
          WriteConnectionString(connectionInfo, xmlWriter);
        }
        xmlWriter.WriteEndElement();
        xmlWriter.Close();
        return stringWriter.ToString();
      }
    }

    private void WriteConnectionString(ZalrilioUIConnectionInfo connectionInfo, XmlWriter xmlWriter)
    {
      if (connectionInfo != null)
      {
        ZalrilioUIConnectionInfo zalrilioUIConnectionInfo = CloneConnectionInfoWithSanitisedOptions(connectionInfo);
        // The password is written only when AuthenticationType is 1 and PersistPassword is set.
        bool shouldPersistPassword = zalrilioUIConnectionInfo.AuthenticationType == 1 && zalrilioUIConnectionInfo.PersistPassword;
        _readerWriter.SaveToStream(zalrilioUIConnectionInfo, xmlWriter, shouldPersistPassword);
      }
    }

    /// <summary>
    /// Builds a copy so the caller's object is left unchanged, with spaces in advanced option names
    /// turned into underscores, for example "a b" becoming "a_b".
    /// </summary>
    private static ZalrilioUIConnectionInfo CloneConnectionInfoWithSanitisedOptions(ZalrilioUIConnectionInfo connectionInfo)
    {
      ZalrilioUIConnectionInfo zalrilioUIConnectionInfo = new ZalrilioUIConnectionInfo
      {
        Id = connectionInfo.Id,
        ApplicationName = connectionInfo.ApplicationName,
        DisplayName = connectionInfo.DisplayName,
        ServerName = connectionInfo.ServerName,
        ServerType = connectionInfo.ServerType,
        AuthenticationType = connectionInfo.AuthenticationType,
        UserName = connectionInfo.UserName,
        Password = connectionInfo.Password,
        PersistPassword = connectionInfo.PersistPassword,
        OtherParams = connectionInfo.OtherParams
      };
      foreach (var (name, value) in connectionInfo.AdvancedOptions)
      {
        string sanitisedName = name.Replace(' ', '_');
        zalrilioUIConnectionInfo.AddAdvancedOption(sanitisedName, value);
      }
      return zalrilioUIConnectionInfo;
    }

    /// <summary>
    /// Reads the whole current element into its own reader, which also moves the outer reader past
    /// it for the caller's loop. It then scans forward for ServerType, ServerName, DisplayName,
    /// AuthenticationType and UserName in that order, so a field that appears before an earlier one
    /// in this list is missed.
    /// </summary>
    private static ZalrilioUIConnectionInfo LoadFromStream(XmlReader reader)
    {
      ZalrilioUIConnectionInfo zalrilioUIConnectionInfo = new ZalrilioUIConnectionInfo();
      using XmlReader xmlReader = new XmlTextReader(new StringReader(reader.ReadOuterXml()))
      {
        DtdProcessing = DtdProcessing.Prohibit
      };
      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "ServerType")
        {
          zalrilioUIConnectionInfo.ServerType = new Guid(xmlReader.ReadString());
          break;
        }
      }
      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "ServerName")
        {
          zalrilioUIConnectionInfo.ServerName = xmlReader.ReadString();
          break;
        }
      }
      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "DisplayName")
        {
          zalrilioUIConnectionInfo.DisplayName = xmlReader.ReadString();
          break;
        }
      }
      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "AuthenticationType")
        {
          zalrilioUIConnectionInfo.AuthenticationType = Convert.ToInt32(xmlReader.ReadString(), CultureInfo.InvariantCulture);
          break;
        }
      }
      while (xmlReader.Read())
      {
        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "UserName")
        {
          zalrilioUIConnectionInfo.UserName = xmlReader.ReadString();
          break;
        }
      }
      // Skips ahead to the AdvancedOptions element; if there is none, the reader ends up at the
      // end and no options are read.
      while (xmlReader.Read() && (xmlReader.NodeType != XmlNodeType.Element || xmlReader.LocalName != "AdvancedOptions"))
      {
      }
      // A self-closing AdvancedOptions element means there are no options. Otherwise every later
      // element becomes an option named by its local name.
      if (!xmlReader.IsEmptyElement)
      {
        while (xmlReader.Read())
        {
          if (xmlReader.NodeType == XmlNodeType.Element)
          {
            zalrilioUIConnectionInfo.AddAdvancedOption(xmlReader.LocalName, xmlReader.ReadString());
          }
        }
      }
      return zalrilioUIConnectionInfo;
    }
  }
}

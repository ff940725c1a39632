using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GoogleConnect.Helper {
  /// <summary>
  /// Class for returning errors with the Request and the exception
  /// </summary>
  [XmlRoot("error")]
  public class ErrorResponse {

    /// <summary>
    /// For returning the method that was used
    /// </summary>
    [XmlAttribute("method")]
    public string Name { get; set; }

    /// <summary>
    /// For returning a message attached if wanted
    /// </summary>
    [XmlElement("message")]
    public string Message { get; set; }

    /// <summary>
    /// For returning the stacktrace as a string
    /// </summary>
    [XmlElement("exception")]
    public string Exception { get; set; }


    /// <summary>
    /// Returns the received string, that was requested
    /// </summary>
    [XmlIgnore]
    public string Request {
      get {
        if (this.RawRequest == null) {
          return null;
        }
        return this.RawRequest.Value;
      }
      set {
        if (this.RawRequest == null) {
          this.RawRequest = new RawString();
        }
        this.RawRequest.Value = value;
      }
    }

    [XmlElement("received")]
    public RawString RawRequest = null;

  }

  public class RawString : IXmlSerializable {

    /// <summary>
    /// The actual value of this raw element
    /// </summary>
    public string Value { get; set; }

    public XmlSchema GetSchema() {
      return null;
    }

    public void ReadXml(XmlReader reader) {
      // Reads the inner XML as markup, so nested elements are kept and are not entity-escaped.
      this.Value = reader.ReadInnerXml();
    }

    public void WriteXml(XmlWriter writer) {
      // Writes the value as raw markup. Text that is not well-formed produces invalid XML output,
      // and a null value writes nothing.
      writer.WriteRaw(this.Value);
    }

  }
}

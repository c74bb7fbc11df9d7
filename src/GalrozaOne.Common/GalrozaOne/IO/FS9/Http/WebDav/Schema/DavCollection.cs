/*
 * Empty record with no members, so it serializes as an element without content.
 */
using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

public record DavCollection { }

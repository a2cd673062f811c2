using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using GrapeCity.Documents.ColorSpaces;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Pdf.Security;

namespace GrapeCity.Documents.Pdf
{
  /// <summary>
  /// PDF document metadata.
  /// </summary>
  [EditorBrowsable( EditorBrowsableState.Always )]
  public class Metadata : PdfDictWrapper
  {
    private const string DcNS = "http://purl.org/dc/elements/1.1/";
    private const string XmpNS = "http://ns.adobe.com/xap/1.0/";
    private const string PdfNS = "http://ns.adobe.com/pdf/1.3/";
    internal const string PdfxNamespace = "http://ns.adobe.com/pdfx/1.3/";
    private const string XbNS = "adobe:ns:meta/";
    private const string RdfNS = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
    private const string PdfaidNS = "http://www.aiim.org/pdfa/ns/id/";
    private const string PdfuaidNS = "http://www.aiim.org/pdfua/ns/id/";
    private const string DescriptionPath = "x:xmpmeta/rdf:RDF/rdf:Description/";
    /// <summary>
    /// Static and shared by all instances. Null means the machine's local zone is used for both
    /// reading and writing dates.
    /// </summary>
    internal static TimeZoneInfo OutputTimeZone;
    EldeRaDocument _doc;
    XmpModel _impl;

    /// <summary>
    /// Instantiates a <see cref="Metadata"/> object with default XMP metadata.
    /// </summary>
    public Metadata() : base( null ) { Reset(); }

    internal Metadata( EldeRaDocument doc, PdfDict dict ) : base( dict )
    {
      _doc = doc;
      // Tags the stream so encryption handles it as a metadata stream.
      dict.EncryptionStreamType = EncryptionStreamType.Metadata;
    }

    static internal Metadata Create( EldeRaDocument doc, PdfDict dict )
    {
      return new Metadata( doc, dict );
    }

    private protected override PdfWrapperBase CreateForMerge( MergeDocumentsData mergeDocumentsData )
    {
      // Metadata does not take part in the wrapper merge path. Any attempt to merge it throws.
      throw new InvalidOperationException();
    }

    /// <summary>
    /// Makes sure the stream object's content is this model before flagging the object changed.
    /// Otherwise the saved stream would not reflect the edit. When the stream content is some other
    /// object, or the wrapped object is not a StreamPdfObject, the model is installed again through
    /// SetImpl.
    /// </summary>
    void SetChanged()
    {
      PdfStreamContent metadata = null;

      StreamPdfObject dict = m_PdfObject as StreamPdfObject;
      if ( dict != null )
      {
        metadata = dict.Impl;
      }
      // Compares by reference on purpose. Only the identical model instance counts as already
      // installed.
      if ( (object)metadata != _impl )
        SetImpl( _impl );
      m_PdfObject.Changed = true;
    }

    private XmpModel GetImpl()
    {
      if ( _impl == null )
      {
        // Parses lazily on first access. SetStream clears _impl so the next access parses the new
        // stream.
        _impl = XmpModel.Parse( this, (PdfStreamObjectBase)m_PdfObject );
      }
      return _impl;
    }

    internal void DetachDocument()
    {
      // The document link is dropped only when the wrapped object is a stream object. Otherwise
      // the link is kept.
      if ( m_PdfObject is StreamPdfObject )
      {
        _doc = null;
      }
    }
    
    internal void SetDocument( EldeRaDocument doc )
    {
      _doc = doc;
    }

    /// <summary>
    /// Gets a <see cref="EldeRaDocument"/> object to which this metadata belongs.
    /// </summary>
    /// <remarks>
    /// This property is not null if this <see cref="Metadata"/> object is in a document
    /// (e.g. <see cref="EldeRaDocument.Metadata"/> property value or a page metadata
    /// if this document is read by calling the <see cref="EldeRaDocument.Open(System.IO.Stream, string)"/>
    /// method or <see cref="EldeRaDocument.Save(string)"/>, <see cref="EldeRaDocument.Save(System.IO.Stream)"/>
    /// methods are called).
    /// </remarks>
    public EldeRaDocument Doc
    {
      get { return _doc; }
      internal set { _doc = value; }
    }


    /// <summary>
    /// Gets or sets the PDF/A conformance level.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// Thrown if the setter value is not in the <see cref="PdfAConformanceLevel"/> enumeration.
    /// </exception>
    public PdfAConformanceLevel PdfA
    {
      get
      {
        return GetImpl().PdfA2;
      }
      set
      {
        GetImpl().PdfA2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the PDF/A revision.
    /// </summary>
    public string PdfRev
    {
      get
      {
        return GetImpl().PdfRev2;
      }
      set
      {
        GetImpl().PdfRev2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the PDF/UA part.
    /// </summary>
    public int? PdfUa
    {
      get
      {
        return GetImpl().PdfUa2;
      }
      set
      {
        GetImpl().PdfUa2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the PDF/UA revision.
    /// </summary>
    public string PdfUaRev
    {
      get
      {
        return GetImpl().PdfUaRev2;
      }
      set
      {
        GetImpl().PdfUaRev2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the PDF producer.
    /// </summary>
    public string Producer
    {
      get
      {
        return GetImpl().Producer2;
      }
      set
      {
        GetImpl().Producer2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the PDF document's title.
    /// </summary>
    public string Title
    {
      get
      {
        return GetImpl().Title2;
      }
      set
      {
        GetImpl().Title2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the PDF document's description.
    /// </summary>
    public string Description
    {
      get
      {
        return GetImpl().Description2;
      }
      set
      {
        GetImpl().Description2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the PDF document's coverage.
    /// </summary>
    public string Coverage
    {
      get
      {
        return GetImpl().Coverage2;
      }
      set
      {
        GetImpl().Coverage2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the PDF document's identifier.
    /// </summary>
    public string Identifier
    {
      get
      {
        return GetImpl().Identifier2;
      }
      set
      {
        GetImpl().Identifier2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the PDF document's copyright.
    /// </summary>
    public string Copyright
    {
      get
      {
        return GetImpl().Copyright2;
      }
      set
      {
        GetImpl().Copyright2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the PDF document's source.
    /// </summary>
    public string Source
    {
      get
      {
        return GetImpl().Source2;
      }
      set
      {
        GetImpl().Source2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the date and time the document was originally created.
    /// </summary>
    public DateTime? CreateDate
    {
      get
      {
        return GetImpl().CreateDate2;
      }
      set
      {
        GetImpl().CreateDate2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the date and time the document was last modified.
    /// </summary>
    public DateTime? ModifyDate
    {
      get
      {
        return GetImpl().ModifyDate2;
      }
      set
      {
        GetImpl().ModifyDate2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the date and time that any metadata for this resource was last changed.
    /// </summary>
    public DateTime? MetadataDate
    {
      get
      {
        return GetImpl().MetadataDate2;
      }
      set
      {
        GetImpl().MetadataDate2 = value;
      }
    }

    /// <summary>
    /// Gets or sets the name of the first known tool used to create the resource.
    /// </summary>
    public string CreatorTool
    {
      get
      {
        return GetImpl().CreatorTool2;
      }
      set
      {
        GetImpl().CreatorTool2 = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the document should be saved with a read-only metadata stream.
    /// </summary>
    /// <remarks>
    /// When set to <c>true</c>, the document will be saved with a read-only metadata stream. 
    /// This means that by adding an incremental update to the PDF document you can set/change the following metadata: 
    /// <see cref="Metadata.Producer"/>, <see cref="Metadata.CreatorTool"/>, and user metadata, 
    /// see <see cref="Metadata.Creators"/>, <see cref="Metadata.Keywords"/>, <see cref="Metadata.Contributors"/>, 
    /// <see cref="Metadata.Languages"/>, <see cref="Metadata.Publishers"/>, <see cref="Metadata.Relations"/>, 
    /// <see cref="Metadata.Types"/>, <see cref="Metadata.Dates"/>, <see cref="Metadata.UserProps"/>.
    /// </remarks>
    public bool ReadOnly
    {
      get
      {
        return GetImpl().ReadOnly2;
      }
      set
      {
        GetImpl().ReadOnly2 = value;
      }
    }

    /// <summary>
    /// Gets the list of authors of the PDF document. 
    /// </summary>
    public ObservableCollection<string> Creators => GetImpl().creators;

    /// <summary>
    /// Gets the list of terms that have been used to indicate the content of the document.
    /// </summary>
    public ObservableCollection<string> Keywords => GetImpl().keywords;

    /// <summary>
    /// Gets the list of persons or organizations that contributed to the document.
    /// </summary>
    public ObservableCollection<string> Contributors => GetImpl().contributors;

    /// <summary>
    /// Gets the list of languages the document's text is in.
    /// </summary>
    public ObservableCollection<string> Languages => GetImpl().languages;

    /// <summary>
    /// Gets the list of publishers.
    /// </summary>
    public ObservableCollection<string> Publishers => GetImpl().publishers;

    /// <summary>
    /// Gets the list of references to related documents.
    /// </summary>
    public ObservableCollection<string> Relations => GetImpl().relations;

    /// <summary>
    /// Gets the list of the file types inside the PDF document.
    /// </summary>
    public ObservableCollection<string> Types => GetImpl().types;

    /// <summary>
    /// Gets the list of dates of the PDF document.
    /// </summary>
    public ObservableCollection<string> Dates => GetImpl().dates;

    /// <summary>
    /// Gets the list of userprops in the namespaces different from the standard ones.
    /// </summary>
    public ObservableCollection<UserProp> UserProps => GetImpl().userProps;

    /// <summary>
    /// Creates a copy of this metadata.
    /// </summary>
    public Metadata Clone()
    {
      // Copies only the stream bytes, so the clone starts with no document. It keeps default XMP
      // when there is no stream.
      Metadata ret = new Metadata();
      Stream stream = GetStream();
      if ( stream != null )
      {
        ret.SetStream( stream );
      }
      return ret;
    }

    /// <summary>
    /// Gets the metadata stream.
    /// </summary>
    public Stream GetStream()
    {
      return GetPdfStream();
    }

    /// <summary>
    /// Gets the metadata as an XML document.
    /// </summary>
    public XmlDocument GetXmlDocument()
    {
      using ( Stream stream = GetStream() )
      {
        XmlDocument xml = new XmlDocument();
        // No resolver, so loading never fetches external DTDs or entities.
        xml.XmlResolver = null;
        xml.Load( stream );
        return xml;
      }
    }

    /// <summary>
    /// Replaces the metadata stream.
    /// </summary>
    public void SetStream( Stream stream )
    {
      SetPdfStream( stream );
      // Drops the parsed model so the next property access parses the new stream.
      _impl = null;
    }

    /// <summary>
    /// Replaces the metadata with the specified XML document.
    /// </summary>
    public void SetXmlDocument( XmlDocument doc )
    {
      // Serializes the document as indented UTF-8 and replaces the stream with it. The model is
      // parsed again from the new bytes on next access.
      MemoryStream ms = new MemoryStream();
      XmlWriterSettings settings = new XmlWriterSettings
      {
        Encoding = Encoding.UTF8,
        ConformanceLevel = ConformanceLevel.Auto,
        Indent = true,
        IndentChars = "  "
      };
      using ( XmlWriter writer = XmlWriter.Create( ms, settings ) )
      {
        doc.Save( writer );
      }
      SetStream( ms );
    }

    /// <summary>
    /// Resets the metadata to the default XMP metadata.
    /// </summary>
    public void Reset()
    {
      _impl = XmpModel.CreateEmpty( this );
      // Replaces the wrapped object with a fresh stream whose content is the new empty model.
      m_PdfObject = new StreamPdfObject( _impl ) { EncryptionStreamType = EncryptionStreamType.Metadata };
      // Clear runs before Type and Subtype are set, because it would otherwise remove them.
      IPdfDictExt.Clear( m_PdfObject );
      IPdfDictExt.SetSilent( this, PdfName.Std.Type, PdfName.Std.Metadata );
      IPdfDictExt.SetSilent( this, PdfName.Std.Subtype, PdfName.Std.XML );
    }

    /// <summary>
    /// Adds a user-defined metadata property.
    /// </summary>
    public void AddProperty( string @namespace, string name, string value )
    {
      // Throws under the UserProp constructor rules for namespace and name. A successful add marks
      // the document changed through the collection handler.
      GetImpl().AddUserProp( @namespace, name, value );
    }

    /// <summary>
    /// Represents user-defined metadata property (in a namespace other than <see cref="Metadata.DcNS"/>, 
    /// <see cref="Metadata.XmpNS"/>, <see cref="Metadata.PdfNS"/>, <see cref="Metadata.PdfxNamespace"/>).
    /// </summary>
    public class UserProp
    {
      private UserProp() { }

      public UserProp( string @namespace, string name, string value )
      {
        // Throws unless the namespace is exactly the dc, xmp, pdf or pdfx URI. The comparison is
        // ordinal and case-sensitive.
        XmpModel.ValidateNamespace( @namespace );
        // A null or empty name throws. A null or empty value is accepted, but that property is
        // then left out of the built stream.
        if ( String.IsNullOrEmpty( name ) )
        {
          throw new ArgumentException();
        }
        this.Namespace = @namespace;
        this.Name = name;
        this.Value = value;
      }

      static internal UserProp Create( string @namespace, string name, string value )
      {
        return new UserProp()
        {
          Namespace = @namespace,
          Name = name,
          Value = value
        };
      }

      /// <summary>
      /// Gets the namespace associated with the property.
      /// </summary>
      public string Namespace { get; private set; }

      /// <summary>
      /// Gets the name of the property.
      /// </summary>
      public string Name { get; private set; }

      /// <summary>
      /// Gets the value of the property.
      /// </summary>
      public string Value { get; private set; }
    }

    internal class XmpModel : PdfStreamContent
    {
      public readonly Metadata Owner;

      public readonly ObservableCollection<UserProp> userProps;

      public readonly ObservableCollection<string> creators;

      public readonly ObservableCollection<string> keywords;

      public readonly ObservableCollection<string> contributors;

      public readonly ObservableCollection<string> languages;

      public readonly ObservableCollection<string> publishers;

      public readonly ObservableCollection<string> relations;

      public readonly ObservableCollection<string> types;

      public readonly ObservableCollection<string> dates;

      private string _producer;


      /// <summary>
      /// Every list shares one change handler, so any add, remove or replace marks the owner
      /// changed.
      /// </summary>
      private XmpModel( Metadata metadata )
      {
        Owner = metadata;
        // New models start with the library's producer string. Parse replaces it with the stored
        // one.
        _producer = ProductInfo.GetProducer();

        userProps = new ObservableCollection<UserProp>();
        userProps.CollectionChanged += UserProps_CollectionChanged;

        creators = CreateCollection();
        keywords = CreateCollection();
        contributors = CreateCollection();
        languages = CreateCollection();
        publishers = CreateCollection();
        relations = CreateCollection();
        types = CreateCollection();
        dates = CreateCollection();
      }

      private void UserProps_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
        Owner.SetChanged();
      }

      /// <summary>
      /// Null or empty values are skipped entirely, so clearing a property removes its element
      /// rather than writing an empty one.
      /// </summary>
      private void WriteElement( XmlWriter writer, string name, string ns, string value )
      {
        if ( !String.IsNullOrEmpty( value ) )
        {
          writer.WriteStartElement( name, ns );
          writer.WriteValue( value );
          writer.WriteEndElement();
        }
      }

      private void WriteListElement( XmlWriter writer, string name, string ns,
        string outerContainerName, IList<string> items )
      {
        // An empty list writes no element at all.
        if ( items.Count > 0 )
        {
          writer.WriteStartElement( name, ns );
          writer.WriteStartElement( outerContainerName, RdfNS );
          foreach ( string item in items )
          {
            writer.WriteStartElement( "li", RdfNS );
            writer.WriteValue( item );
            writer.WriteEndElement();
          }
          writer.WriteEndElement();
          writer.WriteEndElement();
        }
      }

      private void WriteLocalizedTextElement( XmlWriter writer, string name, string ns, string value )
      {
        if ( !String.IsNullOrEmpty( value ) )
        {
          writer.WriteStartElement( name, ns );
          writer.WriteStartElement( "Alt", Metadata.RdfNS );
          writer.WriteStartElement( "li", Metadata.RdfNS );
          writer.WriteAttributeString( "xml", "lang", String.Empty, "x-default" );
          writer.WriteValue( value );
          writer.WriteEndElement();
          writer.WriteEndElement();
          writer.WriteEndElement();
        }
      }

      internal static void ValidateNamespace( string @namespace )
      {
        if ( @namespace != Metadata.DcNS && @namespace != Metadata.XmpNS
          && @namespace != Metadata.PdfNS && @namespace != Metadata.PdfxNamespace )
          throw new Exception( "User property in unsupported namespace: " + @namespace );
      }

      private static string GetValue( XmlNode node, string path, XmlNamespaceManager nsMgr )
      {
        // SelectSingleNode searches every Description, so the first match in document order wins
        // when a property appears more than once.
        XmlNode valueNode = node.SelectSingleNode( DescriptionPath + path, nsMgr );
        if ( valueNode != null )
          return valueNode.InnerText;
        return null;
      }

      private static string GetAttributeValue( XmlNode node, string name, XmlNamespaceManager nsMgr )
      {
        // Trims the trailing slash so the path selects the rdf:Description elements themselves.
        // The first Description that has the attribute wins.
        XmlNodeList descriptions = node.SelectNodes( DescriptionPath.Substring( 0, DescriptionPath.Length - 1 ), nsMgr );
        if ( descriptions == null )
          return null;
        foreach ( XmlNode description in descriptions )
        {
          // The indexer matches the qualified name exactly as the file spells it. An attribute
          // written under a different prefix than "pdfaid" or "pdfuaid" is not found, even when
          // its namespace URI is right.
          XmlAttribute attribute = description.Attributes[name];
          if ( attribute != null )
            return attribute.Value;
        }
        return null;
      }

      private static DateTime? GetDateTime( XmlNode node, string path, XmlNamespaceManager nsMgr )
      {
        string value = GetValue( node, path, nsMgr );
        if ( String.IsNullOrEmpty( value ) )
          return null;
        DateTime result;
        // TryParse turns a value that carries an offset into local time. That local time is then
        // shifted into OutputTimeZone, when one is set, so it matches the zone FormatUTC writes
        // in. A value that does not parse yields null rather than an error.
        if ( DateTime.TryParse( value, out result ) )
        {
          if ( OutputTimeZone != null )
            result = TimeZoneInfo.ConvertTime( result, TimeZoneInfo.Local, OutputTimeZone );
          return result;
        }
        return null;
      }

      private static int? GetInt( XmlNode node, string path, XmlNamespaceManager nsMgr )
      {
        string value = GetValue( node, path, nsMgr );
        if ( String.IsNullOrEmpty( value ) )
          return null;
        int result;
        if ( int.TryParse( value, out result ) )
          return result;
        return null;
      }

      private static int? GetIntAttribute( XmlNode node, string name, XmlNamespaceManager nsMgr )
      {
        string value = GetAttributeValue( node, name, nsMgr );
        if ( String.IsNullOrEmpty( value ) )
          return null;
        int result;
        if ( int.TryParse( value, out result ) )
          return result;
        return null;
      }

      private void LoadCollection( XmlNode node, string path, XmlNamespaceManager nsMgr, ObservableCollection<string> items )
      {
        XmlNodeList list = node.SelectNodes( DescriptionPath + path, nsMgr );
        if ( list != null )
        {
          // The handler is detached while loading, so filling the collection from the stored
          // packet does not mark the document changed. It is attached again afterwards so later
          // user edits do.
          items.CollectionChanged -= UserProps_CollectionChanged;
          foreach ( XmlNode item in list )
          {
            items.Add( item.InnerText );
          }
          items.CollectionChanged += UserProps_CollectionChanged;
        }
      }

      public Stream BuildXmpStream()
      {
        MemoryStream ms = new MemoryStream();
        using ( XmlWriter writer = XmlWriter.Create( ms, new XmlWriterSettings
        {
          Encoding = Encoding.UTF8,
          ConformanceLevel = ConformanceLevel.Fragment,
          Indent = true,
          IndentChars = "  "
        } ) )
        {
          writer.WriteProcessingInstruction( "xpacket", string.Format( "begin='{0}' id='{1}'",
            "\uFEFF",
            "W5M0MpCehiHzreSzNTczkc9d" ) );
          writer.WriteStartElement( "x", "xmpmeta", XbNS );
          // The producer string is also written as the toolkit attribute. A null producer is
          // passed straight to WriteAttributeString.
          writer.WriteAttributeString( "xmptk", XbNS, _producer );
          {
            writer.WriteStartElement( "rdf", "RDF", RdfNS );
            {
              writer.WriteStartElement( "Description", RdfNS );
              {
                // Declares the prefix on each Description so its child elements are written with
                // that prefix.
                writer.WriteAttributeString( "xmlns", "dc", String.Empty, DcNS );
                writer.WriteAttributeString( "about", RdfNS, String.Empty );
                {
                  // Format is always written as application/pdf and is never read back into the
                  // model.
                  WriteElement( writer, "format", DcNS, "application/pdf" );
                  WriteElement( writer, "coverage", DcNS, _coverage );
                  WriteElement( writer, "identifier", DcNS, _identifier );
                  WriteElement( writer, "source", DcNS, _source );
                  WriteLocalizedTextElement( writer, "title", DcNS, _title );
                  // Creators and dates are written as ordered rdf:Seq and the other lists as
                  // unordered rdf:Bag. Parse reads them back with the same container names, so
                  // changing one here breaks round-tripping.
                  WriteListElement( writer, "creator", DcNS, "Seq", creators );
                  WriteLocalizedTextElement( writer, "description", DcNS, _description );
                  WriteListElement( writer, "contributor", DcNS, "Bag", contributors );
                  WriteListElement( writer, "language", DcNS, "Bag", languages );
                  WriteListElement( writer, "publisher", DcNS, "Bag", publishers );
                  WriteListElement( writer, "relation", DcNS, "Bag", relations );
                  WriteLocalizedTextElement( writer, "rights", DcNS, _copyright );
                  WriteListElement( writer, "type", DcNS, "Bag", types );
                  WriteListElement( writer, "date", DcNS, "Seq", dates );
                  WriteListElement( writer, "subject", DcNS, "Bag", keywords );
                  // User props are emitted inside the Description for their own namespace, after
                  // the built-in properties.
                  userProps.Where( userProp => userProp.Namespace == DcNS ).ToList().ForEach( userProp => 
                    WriteElement( writer, userProp.Name, DcNS, userProp.Value ) );
                }
              }
              writer.WriteEndElement();

              writer.WriteStartElement( "Description", RdfNS );
              {
                writer.WriteAttributeString( "xmlns", "xmp", String.Empty, XmpNS );
                writer.WriteAttributeString( "about", RdfNS, String.Empty );
                {
                  // Dates that were never set are stamped with the build time. That stamp is not
                  // stored back into the model, so each build writes a new time.
                  DateTime value = DateTime.UtcNow;
                  // An offset is always written on the dates once a PDF/A level is set, so a
                  // zone-less value is never produced in that case.
                  bool forceOffset = _pdfA != PdfAConformanceLevel.None;
                  WriteElement( writer, "CreateDate", XmpNS, FormatUTC( _createDate ?? value, forceOffset ) );
                  WriteElement( writer, "ModifyDate", XmpNS, FormatUTC( _modifyDate ?? value, forceOffset ) );
                  WriteElement( writer, "MetadataDate", XmpNS, FormatUTC( _metadataDate ?? value, forceOffset ) );
                  WriteElement( writer, "CreatorTool", XmpNS, _creatorTool );
                  userProps.Where( userProp => userProp.Namespace == XmpNS ).ToList().ForEach( userProp =>
                    WriteElement( writer, userProp.Name, XmpNS, userProp.Value ) );
                }
              }
              writer.WriteEndElement();

              writer.WriteStartElement( "Description", RdfNS );
              {
                writer.WriteAttributeString( "xmlns", "pdf", String.Empty, PdfNS );
                writer.WriteAttributeString( "about", RdfNS, String.Empty );
                {
                  WriteElement( writer, "Producer", PdfNS, _producer );
                  // PDFVersion is written only while attached to a document. Detached metadata
                  // omits it.
                  if ( Owner._doc != null )
                    WriteElement( writer, "PDFVersion", PdfNS, Owner._doc.PdfVersion );
                  userProps.Where( userProp => userProp.Namespace == PdfNS ).ToList().ForEach( userProp =>
                    WriteElement( writer, userProp.Name, PdfNS, userProp.Value ) );
                }
              }
              writer.WriteEndElement();

              // The pdfx Description is emitted only when at least one pdfx user prop exists, so
              // no empty block is written.
              if ( userProps.Any( userProp => userProp.Namespace == PdfxNamespace ) )
              {
                writer.WriteStartElement( "Description", RdfNS );
                {
                  writer.WriteAttributeString( "xmlns", "pdfx", String.Empty, PdfxNamespace );
                  writer.WriteAttributeString( "about", RdfNS, String.Empty );
                  {
                    userProps.Where( userProp => userProp.Namespace == PdfxNamespace ).ToList().ForEach( userProp =>
                      WriteElement( writer, userProp.Name, PdfxNamespace, userProp.Value ) );
                  }
                }
                writer.WriteEndElement();
              }

              if ( _pdfA != PdfAConformanceLevel.None )
              {
                // Any _pdfA value that is not a key of PdfConformanceLevels throws
                // KeyNotFoundException here, during stream build rather than in the setter.
                Tuple<string, int> values = PdfConformanceLevels[_pdfA];
                string conformance = values.Item1;
                int part = values.Item2;

                writer.WriteStartElement( "Description", RdfNS );
                {
                  writer.WriteAttributeString( "xmlns", "pdfaid", String.Empty, PdfaidNS );
                  writer.WriteAttributeString( "about", RdfNS, String.Empty );
                  {
                    WriteElement( writer, "part", PdfaidNS, part.ToString() );
                    // Levels whose table entry has no conformance letter, such as PdfA4, write
                    // only the part.
                    if ( !String.IsNullOrEmpty( conformance ) )
                      WriteElement( writer, "conformance", PdfaidNS, conformance );
                    if ( !String.IsNullOrEmpty( _pdfARev ) )
                      WriteElement( writer, "rev", PdfaidNS, _pdfARev );
                  }
                }
                writer.WriteEndElement();
              }

              // The PDF/UA block is written only when a part is set. Setting PdfUaRev alone emits
              // nothing.
              if ( _pdfUa.HasValue )
              {
                writer.WriteStartElement( "Description", RdfNS );
                {
                  writer.WriteAttributeString( "xmlns", "pdfuaid", String.Empty, PdfuaidNS );
                  writer.WriteAttributeString( "about", RdfNS, String.Empty );
                  {
                    WriteElement( writer, "part", PdfuaidNS, _pdfUa.Value.ToString() );
                    if ( !String.IsNullOrEmpty( _pdfURev ) )
                      WriteElement( writer, "rev", PdfuaidNS, _pdfURev );
                  }
                }
                writer.WriteEndElement();
              }
            }
            writer.WriteEndElement();
          }
          writer.WriteEndElement();
          // The packet trailer records the read-only flag: 'r' when ReadOnly is set, 'w'
          // otherwise.
          writer.WriteProcessingInstruction( "xpacket", String.Format( "end='{0}'", _readOnly ? 'r' : 'w' ) );
          writer.Flush();
        }
        // Rewound so callers read the packet from the start.
        ms.Seek( 0, SeekOrigin.Begin );
        return ms;
      }

      public void AddUserProp( string @namespace, string name, string value )
      {
        userProps.Add( new UserProp( @namespace, name, value ) );
      }

      private PdfAConformanceLevel _pdfA = PdfAConformanceLevel.None;

      /// <summary>
      /// Gets or sets the PDF/A conformance level.
      /// </summary>
      /// <exception cref="ArgumentException">
      /// Thrown if the setter value is not in the <see cref="PdfAConformanceLevel"/> enumeration.
      /// </exception>
      public PdfAConformanceLevel PdfA2
      {
        get
        {
          return _pdfA;
        }
        set
        {
          // Each setter returns early on an unchanged value, so assigning the same value does not
          // mark the document changed.
          if ( _pdfA == value )
            return;
          _pdfA = value;
          Owner.SetChanged();
        }
      }

      private string _pdfARev;

      /// <summary>
      /// Gets or sets the PDF/A revision.
      /// </summary>
      public string PdfRev2
      {
        get
        {
          return _pdfARev;
        }
        set
        {
          if ( _pdfARev == value )
            return;
          _pdfARev = value;
          Owner.SetChanged();
        }
      }

      private int? _pdfUa;

      /// <summary>
      /// Gets or sets the PDF/UA part.
      /// </summary>
      public int? PdfUa2
      {
        get
        {
          return _pdfUa;
        }
        set
        {
          if ( _pdfUa == value )
            return;
          _pdfUa = value;
          Owner.SetChanged();
        }
      }

      private string _pdfURev;

      /// <summary>
      /// Gets or sets the PDF/UA revision.
      /// </summary>
      public string PdfUaRev2
      {
        get
        {
          return _pdfURev;
        }
        set
        {
          if ( _pdfURev == value )
            return;
          _pdfURev = value;
          Owner.SetChanged();
        }
      }

      /// <summary>
      /// Gets or sets the PDF producer.
      /// </summary>
      public string Producer2
      {
        get
        {
          return _producer;
        }
        set
        {
          if ( _producer == value )
            return;
          _producer = value;
          Owner.SetChanged();
        }
      }

      private string _title;

      /// <summary>
      /// Gets or sets the PDF document's title.
      /// </summary>
      public string Title2
      {
        get
        {
          return _title;
        }
        set
        {
          if ( _title == value )
            return;
          _title = value;
          Owner.SetChanged();
        }
      }

      private string _description;

      /// <summary>
      /// Gets or sets the PDF document's description.
      /// </summary>
      public string Description2
      {
        get
        {
          return _description;
        }
        set
        {
          if ( _description == value )
            return;
          _description = value;
          Owner.SetChanged();
        }
      }

      private string _coverage;

      /// <summary>
      /// Gets or sets the PDF document's coverage.
      /// </summary>
      public string Coverage2
      {
        get
        {
          return _coverage;
        }
        set
        {
          if ( _coverage == value )
            return;
          _coverage = value;
          Owner.SetChanged();
        }
      }

      private string _identifier;

      /// <summary>
      /// Gets or sets the PDF document's identifier.
      /// </summary>
      public string Identifier2
      {
        get
        {
          return _identifier;
        }
        set
        {
          if ( _identifier == value )
            return;
          _identifier = value;
          Owner.SetChanged();
        }
      }

      private string _copyright;

      /// <summary>
      /// Gets or sets the PDF document's copyright.
      /// </summary>
      public string Copyright2
      {
        get
        {
          return _copyright;
        }
        set
        {
          if ( _copyright == value )
            return;
          _copyright = value;
          Owner.SetChanged();
        }
      }

      private string _source;

      /// <summary>
      /// Gets or sets the PDF document's source.
      /// </summary>
      public string Source2
      {
        get
        {
          return _source;
        }
        set
        {
          if ( _source == value )
            return;
          _source = value;
          Owner.SetChanged();
        }
      }

      private DateTime? _createDate;

      /// <summary>
      /// Gets or sets the date and time the document was originally created.
      /// </summary>
      public DateTime? CreateDate2
      {
        get
        {
          return _createDate;
        }
        set
        {
          // Nullable DateTime equality compares ticks only. A new value that differs only in Kind
          // counts as equal, does not replace the stored Kind and does not mark the document
          // changed.
          if ( _createDate == value )
            return;
          _createDate = value;
          Owner.SetChanged();
        }
      }

      private DateTime? _modifyDate;
      /// <summary>
      /// Gets or sets the date and time the document was last modified.
      /// </summary>
      public DateTime? ModifyDate2
      {
        get
        {
          return _modifyDate;
        }
        set
        {
          if ( _modifyDate == value )
            return;
          _modifyDate = value;
          Owner.SetChanged();
        }
      }

      private DateTime? _metadataDate;

      /// <summary>
      /// Gets or sets the date and time that any metadata for this resource was last changed.
      /// </summary>
      public DateTime? MetadataDate2
      {
        get
        {
          return _metadataDate;
        }
        set
        {
          if ( _metadataDate == value )
            return;
          _metadataDate = value;
          Owner.SetChanged();
        }
      }

      private string _creatorTool;

      /// <summary>
      /// Gets or sets the name of the first known tool used to create the resource.
      /// </summary>
      public string CreatorTool2
      {
        get
        {
          return _creatorTool;
        }
        set
        {
          if ( _creatorTool == value )
            return;
          _creatorTool = value;
          Owner.SetChanged();
        }
      }

      private bool _readOnly;

      /// <summary>
      /// Gets or sets a value indicating whether the document should be saved with a read-only metadata stream.
      /// </summary>
      /// <remarks>
      /// When set to <c>true</c>, the document will be saved with a read-only metadata stream. 
      /// This means that by adding an incremental update to the PDF document you can set/change the following metadata: 
      /// <see cref="Metadata.Producer"/>, <see cref="Metadata.CreatorTool"/>, and user metadata, 
      /// see <see cref="Metadata.Creators"/>, <see cref="Metadata.Keywords"/>, <see cref="Metadata.Contributors"/>, 
      /// <see cref="Metadata.Languages"/>, <see cref="Metadata.Publishers"/>, <see cref="Metadata.Relations"/>, 
      /// <see cref="Metadata.Types"/>, <see cref="Metadata.Dates"/>, <see cref="Metadata.UserProps"/>.
      /// </remarks>
      public bool ReadOnly2
      {
        get
        {
          return _readOnly;
        }
        set
        {
          if ( _readOnly == value )
            return;
          _readOnly = value;
          Owner.SetChanged();
        }
      }

      public static XmpModel CreateEmpty( Metadata metadata )
      {
        return new XmpModel( metadata );
      }

      public static XmpModel Parse( Metadata metadata, PdfStreamObjectBase pdfStreamObject )
      {
        XmpModel ret = new XmpModel( metadata );

        using ( PdfStreamInfo streamInfo = pdfStreamObject.GetStreamInfo() )
        {
          Stream metadataStream = streamInfo?.Stream;
          if ( metadataStream != null )
          {
            // Any parse failure is swallowed. Fields read before the failure keep their values,
            // and the rest stay at their defaults. Producer keeps the library default only if the
            // failure happens before pdf:Producer is read.
            try
            {
              XmlDocument xml = new XmlDocument();
              xml.XmlResolver = null;
              // Rewinds because the stream may have been read before.
              metadataStream.Seek( 0, SeekOrigin.Begin );
              xml.Load( metadataStream );
              XmlNamespaceManager nsMgr = new XmlNamespaceManager( xml.NameTable );
              nsMgr.AddNamespace( "dc", DcNS );
              nsMgr.AddNamespace( "rdf", RdfNS );
              nsMgr.AddNamespace( "xmp", XmpNS );
              nsMgr.AddNamespace( "x", XbNS );
              nsMgr.AddNamespace( "pdf", PdfNS );
              nsMgr.AddNamespace( "pdfuaid", PdfuaidNS );
              nsMgr.AddNamespace( "pdfaid", PdfaidNS );

              ret._coverage = GetValue( xml, "dc:coverage", nsMgr );
              ret._identifier = GetValue( xml, "dc:identifier", nsMgr );
              ret._source = GetValue( xml, "dc:source", nsMgr );
              // Reads only the first rdf:li, so any other language alternatives are dropped. On
              // write a single x-default entry is emitted.
              ret._title = GetValue( xml, "dc:title/rdf:Alt/rdf:li", nsMgr );
              ret.LoadCollection( xml, "dc:creator/rdf:Seq/rdf:li", nsMgr, ret.creators );
              ret._description = GetValue( xml, "dc:description/rdf:Alt/rdf:li", nsMgr );
              ret.LoadCollection( xml, "dc:contributor/rdf:Bag/rdf:li", nsMgr, ret.contributors );
              ret.LoadCollection( xml, "dc:language/rdf:Bag/rdf:li", nsMgr, ret.languages );
              ret.LoadCollection( xml, "dc:publisher/rdf:Bag/rdf:li", nsMgr, ret.publishers );
              ret.LoadCollection( xml, "dc:relation/rdf:Bag/rdf:li", nsMgr, ret.relations );
              ret._copyright = GetValue( xml, "dc:rights/rdf:Alt/rdf:li", nsMgr );
              ret.LoadCollection( xml, "dc:type/rdf:Bag/rdf:li", nsMgr, ret.types );
              ret.LoadCollection( xml, "dc:date/rdf:Seq/rdf:li", nsMgr, ret.dates );
              ret.LoadCollection( xml, "dc:subject/rdf:Bag/rdf:li", nsMgr, ret.keywords );

              ret._createDate = GetDateTime( xml, "xmp:CreateDate", nsMgr );
              ret._modifyDate = GetDateTime( xml, "xmp:ModifyDate", nsMgr );
              ret._metadataDate = GetDateTime( xml, "xmp:MetadataDate", nsMgr );
              ret._creatorTool = GetValue( xml, "xmp:CreatorTool", nsMgr );

              // Overwrites the library producer set in the constructor. A stored packet without
              // pdf:Producer leaves Producer null.
              ret._producer = GetValue( xml, "pdf:Producer", nsMgr );

              ret._pdfUa = GetInt( xml, "pdfuaid:part", nsMgr );
              if ( ret._pdfUa == null )
                ret._pdfUa = GetIntAttribute( xml, "pdfuaid:part", nsMgr );

              // element first, attribute as a fallback
              ret._pdfURev = GetValue( xml, "pdfuaid:rev", nsMgr );
              if ( string.IsNullOrEmpty( ret._pdfURev ) )
                ret._pdfURev = GetAttributeValue( xml, "pdfuaid:rev", nsMgr );

              // The PDF/A part may appear as an element or as an attribute, so both forms are
              // read. A non-integer part is treated as absent, which leaves the level None.
              int? part = GetInt( xml, "pdfaid:part", nsMgr );
              if ( part == null )
                part = GetIntAttribute( xml, "pdfaid:part", nsMgr );

              string conformance = GetValue( xml, "pdfaid:conformance", nsMgr );
              if ( String.IsNullOrEmpty( conformance ) )
                conformance = GetAttributeValue( xml, "pdfaid:conformance", nsMgr );
              string rev = GetValue( xml, "pdfaid:rev", nsMgr );
              if ( String.IsNullOrEmpty( rev ) )
                rev = GetAttributeValue( xml, "pdfaid:rev", nsMgr );
              ret._pdfARev = rev;

              // Stays None when no part was found or no table entry matches the part and
              // conformance pair.
              ret._pdfA = PdfAConformanceLevel.None;
              if ( part != null )
              {
                // Normalizes empty to null because the table stores a missing conformance letter
                // as null, not "".
                if ( String.IsNullOrEmpty( conformance ) )
                  conformance = null;
                // The match is ordinal and case-sensitive, so a conformance of "a" maps to no
                // level and the level stays None. An empty conformance is turned into null above,
                // so it matches the entries that store null. For example, part 4 with no
                // conformance gives PdfA4, and part 4 with "E" gives PdfA4e.
                foreach ( var kv in PdfConformanceLevels )
                {
                  if ( kv.Value.Item1 == conformance && kv.Value.Item2 == part )
                  {
                    ret._pdfA = kv.Key;
                    break;
                  }
                }
              }

              XmlNodeList list = xml.SelectNodes( DescriptionPath + "*", nsMgr );
              if ( list != null )
              {
                // Same as LoadCollection: parsed user props must not mark the document changed.
                ret.userProps.CollectionChanged -= ret.UserProps_CollectionChanged;
                foreach ( XmlNode node in list )
                {
                  // Only elements in the dc, xmp and pdf namespaces whose local names are not
                  // already modelled become user props. Elements in any other namespace, including
                  // pdfx, pdfaid and pdfuaid, are not kept here. The namespace key is matched
                  // ignoring case. Local names are matched ignoring case for dc, but
                  // case-sensitively for xmp and pdf.
                  if ( KnownUserProps.TryGetValue( node.NamespaceURI, out var localNames )
                    && !localNames.Contains( node.LocalName ) )
                  {
                    // Uses the unvalidated factory, because parsed props can have any local name
                    // and the public constructor only accepts the four standard namespaces.
                    ret.userProps.Add( UserProp.Create( node.NamespaceURI, node.LocalName, node.InnerText ) );
                  }
                }
                ret.userProps.CollectionChanged += ret.UserProps_CollectionChanged;
              }
            }
            catch
            {
              // ignore errors at parsing the metadata stream
            }
          }
        }

        return ret;
      }

      private ObservableCollection<String> CreateCollection()
      {
        ObservableCollection<string> ret = new ObservableCollection<string>();
        ret.CollectionChanged += UserProps_CollectionChanged;
        return ret;
      }
    }

    /// <summary>
    /// Names the properties already modelled by typed fields. Parse uses it to decide which
    /// elements count as user props.
    /// </summary>
    static private readonly Dictionary<string, HashSet<string>> KnownUserProps
      = new Dictionary<string, HashSet<string>>( StringComparer.OrdinalIgnoreCase )
      {
        {
          DcNS,
          new HashSet<string>( StringComparer.OrdinalIgnoreCase )
          {
            "format", "coverage", "identifier", "source", "title", "creator", "description",
            "contributor", "language", "publisher", "relation", "rights", "type", "date", "subject"
          }
        },
        {
          XmpNS,
          new HashSet<string>()
          {
            "CreateDate", "ModifyDate", "MetadataDate", "CreatorTool"
          }
        },
        {
          PdfNS,
          new HashSet<string>()
          {
            "Producer", "PDFVersion"
          }
        },
      };

    /// <summary>
    /// Formats a date and time as an XMP date string, optionally forcing a UTC offset.
    /// </summary>
    public static string FormatUTC( DateTime dateTime, bool forceTimeZoneOffset )
    {
      // The "s" format never carries a zone, so the suffix is added below. A Local or Unspecified
      // value is taken to be in OutputTimeZone, or in the machine zone when that is null. With a
      // -5 hour offset the result ends in "-05:00". An Unspecified value is treated the same as
      // Local.
      var ret = dateTime.ToString( "s" );
      if ( dateTime.Kind != DateTimeKind.Utc)
      {
        TimeSpan offset;
        if ( OutputTimeZone != null )
        {
          offset = OutputTimeZone.GetUtcOffset( dateTime );
        }
        else
        {
          offset = TimeZoneInfo.Local.GetUtcOffset( dateTime );
        }
        // A zero offset adds no suffix unless forced, so a non-UTC value in a UTC+0 zone is
        // written with no zone at all.
        if ( forceTimeZoneOffset || offset.TotalMilliseconds != 0 )
        {
          // TimeSpan "hh" drops the sign, so the sign is added separately. For example, -03:30
          // becomes "-" plus "03:30".
          ret += ( offset.TotalMilliseconds >= 0 ? "+" : "-" ) + offset.ToString( "hh':'mm" );
        }
      }
      else
      {
        // A UTC value gets no "Z" suffix. It gets "+00:00" only when an offset is forced.
        if ( forceTimeZoneOffset )
          ret += "+00:00";
      }
      return ret;
    }

    /// <summary>
    /// Maps each level to its conformance letter and part number. Parse searches it in reverse, so
    /// each letter and part pair must stay unique.
    /// </summary>
    private static readonly Dictionary<PdfAConformanceLevel, Tuple<string, int>> PdfConformanceLevels
      = new Dictionary<PdfAConformanceLevel, Tuple<string, int>>()
      {
        { PdfAConformanceLevel.None, Tuple.Create( (string) null, 0 ) },
        { PdfAConformanceLevel.PdfA1a, Tuple.Create("A", 1 ) },
        { PdfAConformanceLevel.PdfA1b, Tuple.Create("B", 1 ) },
        { PdfAConformanceLevel.PdfA2a, Tuple.Create("A", 2 ) },
        { PdfAConformanceLevel.PdfA2b, Tuple.Create("B", 2 ) },
        { PdfAConformanceLevel.PdfA2u, Tuple.Create("U", 2 ) },
        { PdfAConformanceLevel.PdfA3a, Tuple.Create("A", 3 ) },
        { PdfAConformanceLevel.PdfA3b, Tuple.Create("B", 3 ) },
        { PdfAConformanceLevel.PdfA3u, Tuple.Create("U", 3 ) },
        { PdfAConformanceLevel.PdfA4, Tuple.Create( (string) null, 4 ) },
        { PdfAConformanceLevel.PdfA4e, Tuple.Create("E", 4 ) },
        { PdfAConformanceLevel.PdfA4f, Tuple.Create("F", 4 ) },
      };

  }
}

/*
 * Defines a protocol buffer message whose payload is one of ten submessage kinds (error, book,
 * chunk, resource, located, text, link, toc, pdf, pdf page), stored in a single object slot and
 * tagged by a case enum. The typed properties read and write that slot, and the copy, equality,
 * hash, size, write and merge members branch on the case tag so that only the active kind is
 * touched. Writing goes from WriteTo into InternalWriteTo, and reading goes from Parser or
 * MergeFrom(CodedInputStream) into InternalMergeFrom. CalculateSize has to agree with what
 * InternalWriteTo emits. Fields the parser does not recognize are kept in an unknown-field set and
 * written out again after the known kind.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;

namespace FenleNo.Books.Proto;

#region Messages
/// <summary>
/// Makes the debugger show the text from ToString instead of the type name, and nq drops the
/// surrounding quotes.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class Response : IMessage<Response>
    , IBufferMessage
{
    /// <summary>
    /// Shared by all callers. The factory gives the parser a fresh empty Response for each parse,
    /// and InternalMergeFrom then fills it.
    /// </summary>
    private static readonly MessageParser<Response> _parser = new MessageParser<Response>(() => new Response());
    /// <summary>
    /// Holds fields read from the wire whose tags are not handled below. It stays null until such a
    /// field is seen, which is why the write, size and hash paths check it for null.
    /// </summary>
    private UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageParser<Response> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor {
        // Looks the message up by position: it is the second message type (index 1) in the file
        // descriptor held by BookReflection. The index therefore depends on the order of messages
        // in that descriptor.
        get { return global::FenleNo.Books.Proto.BookReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor {
        // Lets code that holds only an IMessage reach the same static descriptor.
        get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Response() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Response(Response other) : this() {
      // Deep-copies only the active kind. Each branch clones the submessage so that later edits to
      // the copy do not reach the source, and assigning through the property also sets the case
      // tag. With KindCase None no branch runs and the copy has no kind.
      switch (other.KindCase) {
        case KindOneofCase.Error:
          Error = other.Error.Clone();
          break;
        case KindOneofCase.Book:
          Book = other.Book.Clone();
          break;
        case KindOneofCase.Chunk:
          Chunk = other.Chunk.Clone();
          break;
        case KindOneofCase.Resource:
          Resource = other.Resource.Clone();
          break;
        case KindOneofCase.Located:
          Located = other.Located.Clone();
          break;
        case KindOneofCase.Text:
          Text = other.Text.Clone();
          break;
        case KindOneofCase.Link:
          Link = other.Link.Clone();
          break;
        case KindOneofCase.Toc:
          Toc = other.Toc.Clone();
          break;
        case KindOneofCase.Pdf:
          Pdf = other.Pdf.Clone();
          break;
        case KindOneofCase.PdfPage:
          PdfPage = other.PdfPage.Clone();
          break;
      }

      // Unknown fields are cloned as well, so the copy keeps the fields the parser could not map.
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Response Clone() {
        // Delegates to the copy constructor, so Clone gives the same deep copy of the active kind
        // and the unknown fields.
        return new Response(this);
    }

    /// <summary>Field number for the "error" field.</summary>
    public const int ErrorFieldNumber = 1;
    /// <summary>
    /// The ten kind properties all share one slot. The getter returns the stored object only when
    /// the case tag matches, and null otherwise, so reading Book while an Error is set yields null
    /// rather than a failed cast.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.Error Error {
      get { return kindCase_ == KindOneofCase.Error ? (global::FenleNo.Books.Proto.Error) kind_ : null; }
      // Setting a value replaces whatever kind was stored. Setting null resets the tag to None and
      // empties the slot, so assigning null to Error on a message that holds a Toc clears the Toc
      // as well.
      set {
        kind_ = value;
        kindCase_ = value == null ? KindOneofCase.None : KindOneofCase.Error;
      }
    }

    /// <summary>Field number for the "book" field.</summary>
    public const int BookFieldNumber = 2;
    /// <summary>
    /// Field 2 uses the same shared-slot rules as Error and goes on the wire with tag byte 18.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.Book Book {
      get { return kindCase_ == KindOneofCase.Book ? (global::FenleNo.Books.Proto.Book) kind_ : null; }
      set {
        kind_ = value;
        kindCase_ = value == null ? KindOneofCase.None : KindOneofCase.Book;
      }
    }

    /// <summary>Field number for the "chunk" field.</summary>
    public const int ChunkFieldNumber = 3;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.Chunk Chunk {
      get { return kindCase_ == KindOneofCase.Chunk ? (global::FenleNo.Books.Proto.Chunk) kind_ : null; }
      set {
        kind_ = value;
        kindCase_ = value == null ? KindOneofCase.None : KindOneofCase.Chunk;
      }
    }

    /// <summary>Field number for the "resource" field.</summary>
    public const int ResourceFieldNumber = 4;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.Resource Resource {
      get { return kindCase_ == KindOneofCase.Resource ? (global::FenleNo.Books.Proto.Resource) kind_ : null; }
      set {
        kind_ = value;
        kindCase_ = value == null ? KindOneofCase.None : KindOneofCase.Resource;
      }
    }

    /// <summary>Field number for the "located" field.</summary>
    public const int LocatedFieldNumber = 5;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.Located Located {
      get { return kindCase_ == KindOneofCase.Located ? (global::FenleNo.Books.Proto.Located) kind_ : null; }
      set {
        kind_ = value;
        kindCase_ = value == null ? KindOneofCase.None : KindOneofCase.Located;
      }
    }

    /// <summary>Field number for the "text" field.</summary>
    public const int TextFieldNumber = 6;
    /// <summary>
    /// The property is named Text but typed TextAt. Its case value is KindOneofCase.Text.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.TextAt Text {
      get { return kindCase_ == KindOneofCase.Text ? (global::FenleNo.Books.Proto.TextAt) kind_ : null; }
      set {
        kind_ = value;
        kindCase_ = value == null ? KindOneofCase.None : KindOneofCase.Text;
      }
    }

    /// <summary>Field number for the "link" field.</summary>
    public const int LinkFieldNumber = 7;
    /// <summary>
    /// The property is named Link but typed LinkTarget.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.LinkTarget Link {
      get { return kindCase_ == KindOneofCase.Link ? (global::FenleNo.Books.Proto.LinkTarget) kind_ : null; }
      set {
        kind_ = value;
        kindCase_ = value == null ? KindOneofCase.None : KindOneofCase.Link;
      }
    }

    /// <summary>Field number for the "toc" field.</summary>
    public const int TocFieldNumber = 8;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.Toc Toc {
      get { return kindCase_ == KindOneofCase.Toc ? (global::FenleNo.Books.Proto.Toc) kind_ : null; }
      set {
        kind_ = value;
        kindCase_ = value == null ? KindOneofCase.None : KindOneofCase.Toc;
      }
    }

    /// <summary>Field number for the "pdf" field.</summary>
    public const int PdfFieldNumber = 9;
    /// <summary>
    /// The property is named Pdf but typed PdfInfo. The separate PdfPage kind is field 10.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.PdfInfo Pdf {
      get { return kindCase_ == KindOneofCase.Pdf ? (global::FenleNo.Books.Proto.PdfInfo) kind_ : null; }
      set {
        kind_ = value;
        kindCase_ = value == null ? KindOneofCase.None : KindOneofCase.Pdf;
      }
    }

    /// <summary>Field number for the "pdf_page" field.</summary>
    public const int PdfPageFieldNumber = 10;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.PdfPage PdfPage {
      get { return kindCase_ == KindOneofCase.PdfPage ? (global::FenleNo.Books.Proto.PdfPage) kind_ : null; }
      set {
        kind_ = value;
        kindCase_ = value == null ? KindOneofCase.None : KindOneofCase.PdfPage;
      }
    }

    /// <summary>
    /// The single storage slot for whichever kind is active. Its runtime type matches kindCase_ as
    /// long as it is written only through the kind properties, ClearKind or the merge paths, which
    /// set both together.
    /// </summary>
    private object kind_;
    /// <summary>Enum of possible cases for the "kind" oneof.</summary>
    public enum KindOneofCase {
      /// <summary>
      /// Each value equals the field number of the matching field, and None = 0 means no kind is
      /// set. GetHashCode mixes this number in directly.
      /// </summary>
      None = 0,
      Error = 1,
      Book = 2,
      Chunk = 3,
      Resource = 4,
      Located = 5,
      Text = 6,
      Link = 7,
      Toc = 8,
      Pdf = 9,
      PdfPage = 10,
    }
    /// <summary>
    /// Starts at None, so a new or cleared Response reports no kind and writes no kind field.
    /// </summary>
    private KindOneofCase kindCase_ = KindOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public KindOneofCase KindCase {
      // Callers switch on this to find which property holds the payload. It changes only through
      // the setters, ClearKind or merging.
      get { return kindCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearKind() {
      // Resets the tag and the slot together so that the tag never points at a stale object.
      kindCase_ = KindOneofCase.None;
      kind_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // An argument that is not a Response becomes null through as, and Equals(Response) returns
      // false for it.
      return Equals(other as Response);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(Response other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Each getter yields null unless its kind is active, so these checks compare only the active
      // payloads. Two messages holding different kinds fail at the first active one, because
      // object.Equals of a value and null is false.
      if (!object.Equals(Error, other.Error)) return false;
      if (!object.Equals(Book, other.Book)) return false;
      if (!object.Equals(Chunk, other.Chunk)) return false;
      if (!object.Equals(Resource, other.Resource)) return false;
      if (!object.Equals(Located, other.Located)) return false;
      if (!object.Equals(Text, other.Text)) return false;
      if (!object.Equals(Link, other.Link)) return false;
      if (!object.Equals(Toc, other.Toc)) return false;
      if (!object.Equals(Pdf, other.Pdf)) return false;
      if (!object.Equals(PdfPage, other.PdfPage)) return false;
      if (KindCase != other.KindCase) return false;
      // This resolves to the static object.Equals, so two null sets count as equal. Two messages
      // with the same kind and payload still differ if their unrecognized fields differ.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the active payload's hash, then the case number, then any unknown
      // fields. With no kind and no unknown fields the result is 1 ^ 0 = 1. With a Book whose hash
      // is h, it is 1 ^ h ^ 2, so the case number enters just as Equals also compares KindCase.
      int hash = 1;
      if (kindCase_ == KindOneofCase.Error) hash ^= Error.GetHashCode();
      if (kindCase_ == KindOneofCase.Book) hash ^= Book.GetHashCode();
      if (kindCase_ == KindOneofCase.Chunk) hash ^= Chunk.GetHashCode();
      if (kindCase_ == KindOneofCase.Resource) hash ^= Resource.GetHashCode();
      if (kindCase_ == KindOneofCase.Located) hash ^= Located.GetHashCode();
      if (kindCase_ == KindOneofCase.Text) hash ^= Text.GetHashCode();
      if (kindCase_ == KindOneofCase.Link) hash ^= Link.GetHashCode();
      if (kindCase_ == KindOneofCase.Toc) hash ^= Toc.GetHashCode();
      if (kindCase_ == KindOneofCase.Pdf) hash ^= Pdf.GetHashCode();
      if (kindCase_ == KindOneofCase.PdfPage) hash ^= PdfPage.GetHashCode();
      hash ^= (int) kindCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
        // Renders the message through the protobuf JsonFormatter's diagnostic mode, and this is
        // the text the debugger display shows.
        return JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output) {
        // Hands the stream to the library, which calls InternalWriteTo below through
        // IBufferMessage.
        output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output) {
      // Writes only the active kind. Each tag byte is the field number shifted left three bits
      // plus wire type 2 (length-delimited): Error is (1 << 3) | 2 = 10 and PdfPage is (10 << 3) |
      // 2 = 82. WriteMessage then writes the length prefix and the submessage.
      if (kindCase_ == KindOneofCase.Error) {
        output.WriteRawTag(10);
        output.WriteMessage(Error);
      }
      if (kindCase_ == KindOneofCase.Book) {
        output.WriteRawTag(18);
        output.WriteMessage(Book);
      }
      if (kindCase_ == KindOneofCase.Chunk) {
        output.WriteRawTag(26);
        output.WriteMessage(Chunk);
      }
      if (kindCase_ == KindOneofCase.Resource) {
        output.WriteRawTag(34);
        output.WriteMessage(Resource);
      }
      if (kindCase_ == KindOneofCase.Located) {
        output.WriteRawTag(42);
        output.WriteMessage(Located);
      }
      if (kindCase_ == KindOneofCase.Text) {
        output.WriteRawTag(50);
        output.WriteMessage(Text);
      }
      if (kindCase_ == KindOneofCase.Link) {
        output.WriteRawTag(58);
        output.WriteMessage(Link);
      }
      if (kindCase_ == KindOneofCase.Toc) {
        output.WriteRawTag(66);
        output.WriteMessage(Toc);
      }
      if (kindCase_ == KindOneofCase.Pdf) {
        output.WriteRawTag(74);
        output.WriteMessage(Pdf);
      }
      if (kindCase_ == KindOneofCase.PdfPage) {
        output.WriteRawTag(82);
        output.WriteMessage(PdfPage);
      }
      // Unknown fields go last, after the known kind, so they survive a read-then-write round
      // trip.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must match what InternalWriteTo emits. The leading 1 is the tag byte: each field number
      // here is at most 15, so (n << 3) | 2 stays below 128 and fits in one varint byte, while a
      // field numbered 16 or higher would need two. ComputeMessageSize adds the length prefix and
      // the submessage body.
      int size = 0;
      if (kindCase_ == KindOneofCase.Error) {
        size += 1 + CodedOutputStream.ComputeMessageSize(Error);
      }
      if (kindCase_ == KindOneofCase.Book) {
        size += 1 + CodedOutputStream.ComputeMessageSize(Book);
      }
      if (kindCase_ == KindOneofCase.Chunk) {
        size += 1 + CodedOutputStream.ComputeMessageSize(Chunk);
      }
      if (kindCase_ == KindOneofCase.Resource) {
        size += 1 + CodedOutputStream.ComputeMessageSize(Resource);
      }
      if (kindCase_ == KindOneofCase.Located) {
        size += 1 + CodedOutputStream.ComputeMessageSize(Located);
      }
      if (kindCase_ == KindOneofCase.Text) {
        size += 1 + CodedOutputStream.ComputeMessageSize(Text);
      }
      if (kindCase_ == KindOneofCase.Link) {
        size += 1 + CodedOutputStream.ComputeMessageSize(Link);
      }
      if (kindCase_ == KindOneofCase.Toc) {
        size += 1 + CodedOutputStream.ComputeMessageSize(Toc);
      }
      if (kindCase_ == KindOneofCase.Pdf) {
        size += 1 + CodedOutputStream.ComputeMessageSize(Pdf);
      }
      if (kindCase_ == KindOneofCase.PdfPage) {
        size += 1 + CodedOutputStream.ComputeMessageSize(PdfPage);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Response other) {
      // A null source leaves this message unchanged.
      if (other == null) {
        return;
      }
      // Merges by kind. When the source's kind is already active here, its fields merge into the
      // existing payload. When the kinds differ, the getter returns null, so a new empty payload
      // is created and assigned, which replaces the current kind: merging a Toc response into one
      // holding a Book leaves only the Toc.
      switch (other.KindCase) {
        case KindOneofCase.Error:
          if (Error == null) {
            Error = new global::FenleNo.Books.Proto.Error();
          }
          Error.MergeFrom(other.Error);
          break;
        case KindOneofCase.Book:
          if (Book == null) {
            Book = new global::FenleNo.Books.Proto.Book();
          }
          Book.MergeFrom(other.Book);
          break;
        case KindOneofCase.Chunk:
          if (Chunk == null) {
            Chunk = new global::FenleNo.Books.Proto.Chunk();
          }
          Chunk.MergeFrom(other.Chunk);
          break;
        case KindOneofCase.Resource:
          if (Resource == null) {
            Resource = new global::FenleNo.Books.Proto.Resource();
          }
          Resource.MergeFrom(other.Resource);
          break;
        case KindOneofCase.Located:
          if (Located == null) {
            Located = new global::FenleNo.Books.Proto.Located();
          }
          Located.MergeFrom(other.Located);
          break;
        case KindOneofCase.Text:
          if (Text == null) {
            Text = new global::FenleNo.Books.Proto.TextAt();
          }
          Text.MergeFrom(other.Text);
          break;
        case KindOneofCase.Link:
          if (Link == null) {
            Link = new global::FenleNo.Books.Proto.LinkTarget();
          }
          Link.MergeFrom(other.Link);
          break;
        case KindOneofCase.Toc:
          if (Toc == null) {
            Toc = new global::FenleNo.Books.Proto.Toc();
          }
          Toc.MergeFrom(other.Toc);
          break;
        case KindOneofCase.Pdf:
          if (Pdf == null) {
            Pdf = new global::FenleNo.Books.Proto.PdfInfo();
          }
          Pdf.MergeFrom(other.Pdf);
          break;
        case KindOneofCase.PdfPage:
          if (PdfPage == null) {
            PdfPage = new global::FenleNo.Books.Proto.PdfPage();
          }
          PdfPage.MergeFrom(other.PdfPage);
          break;
      }

      // Unknown fields from both sides are combined, and this also runs when the source has no
      // kind.
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input) {
        // Reads through the library, which calls InternalMergeFrom. Existing content is merged
        // into, not cleared first.
        input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length-limited submessage, and
      // that ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of a tag are the wire type, and type 4 marks the end of a group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Tags not listed below are kept in the unknown-field set rather than dropped. This
            // includes a known field number sent with another wire type, such as field 1 as a
            // varint (tag 8).
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
              global::FenleNo.Books.Proto.Error subBuilder = new global::FenleNo.Books.Proto.Error();
              // When the same kind is already active, its contents are copied into the new builder
              // first, so a repeated field 1 merges with the earlier one. Otherwise the builder
              // starts empty and the assignment replaces whatever kind was set.
              if (kindCase_ == KindOneofCase.Error) {
                subBuilder.MergeFrom(Error);
              }
              // Reads the length prefix, then fills the builder from exactly that many bytes.
              input.ReadMessage(subBuilder);
              // Assigning through the property also sets the case tag to Error.
              Error = subBuilder;
              break;
          }
          // The remaining kinds follow the same pattern, keyed by tag byte (field number times 8
          // plus 2): 18 Book, 26 Chunk, 34 Resource, 42 Located, 50 Text, 58 Link, 66 Toc, 74 Pdf,
          // 82 PdfPage.
          case 18: {
              global::FenleNo.Books.Proto.Book subBuilder = new global::FenleNo.Books.Proto.Book();
              if (kindCase_ == KindOneofCase.Book) {
                subBuilder.MergeFrom(Book);
              }
              input.ReadMessage(subBuilder);
              Book = subBuilder;
              break;
          }
          case 26: {
              global::FenleNo.Books.Proto.Chunk subBuilder = new global::FenleNo.Books.Proto.Chunk();
              if (kindCase_ == KindOneofCase.Chunk) {
                subBuilder.MergeFrom(Chunk);
              }
              input.ReadMessage(subBuilder);
              Chunk = subBuilder;
              break;
          }
          case 34: {
              global::FenleNo.Books.Proto.Resource subBuilder = new global::FenleNo.Books.Proto.Resource();
              if (kindCase_ == KindOneofCase.Resource) {
                subBuilder.MergeFrom(Resource);
              }
              input.ReadMessage(subBuilder);
              Resource = subBuilder;
              break;
          }
          case 42: {
              global::FenleNo.Books.Proto.Located subBuilder = new global::FenleNo.Books.Proto.Located();
              if (kindCase_ == KindOneofCase.Located) {
                subBuilder.MergeFrom(Located);
              }
              input.ReadMessage(subBuilder);
              Located = subBuilder;
              break;
          }
          case 50: {
              global::FenleNo.Books.Proto.TextAt subBuilder = new global::FenleNo.Books.Proto.TextAt();
              if (kindCase_ == KindOneofCase.Text) {
                subBuilder.MergeFrom(Text);
              }
              input.ReadMessage(subBuilder);
              Text = subBuilder;
              break;
          }
          case 58: {
              global::FenleNo.Books.Proto.LinkTarget subBuilder = new global::FenleNo.Books.Proto.LinkTarget();
              if (kindCase_ == KindOneofCase.Link) {
                subBuilder.MergeFrom(Link);
              }
              input.ReadMessage(subBuilder);
              Link = subBuilder;
              break;
          }
          case 66: {
              global::FenleNo.Books.Proto.Toc subBuilder = new global::FenleNo.Books.Proto.Toc();
              if (kindCase_ == KindOneofCase.Toc) {
                subBuilder.MergeFrom(Toc);
              }
              input.ReadMessage(subBuilder);
              Toc = subBuilder;
              break;
          }
          case 74: {
              global::FenleNo.Books.Proto.PdfInfo subBuilder = new global::FenleNo.Books.Proto.PdfInfo();
              if (kindCase_ == KindOneofCase.Pdf) {
                subBuilder.MergeFrom(Pdf);
              }
              input.ReadMessage(subBuilder);
              Pdf = subBuilder;
              break;
          }
          // This is the last of the ten kinds. When several kinds appear in one input, each later
          // one replaces the earlier, so the last kind read is the one kept.
          case 82: {
              global::FenleNo.Books.Proto.PdfPage subBuilder = new global::FenleNo.Books.Proto.PdfPage();
              if (kindCase_ == KindOneofCase.PdfPage) {
                subBuilder.MergeFrom(PdfPage);
              }
              input.ReadMessage(subBuilder);
              PdfPage = subBuilder;
              break;
          }
      }
      }
    }
}

#endregion


#pragma warning restore 1591, 0612, 3021, 8981

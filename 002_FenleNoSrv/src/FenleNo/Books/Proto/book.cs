/*
 * Two serialized message types are defined here: a set of twelve style values for a text run
 * (size, font class, family, weight, flags, baseline, color, orientation) and an image record with
 * an id, an alt string, and sizes in plain, em and percent units. Writing goes from WriteTo
 * through WriteRawMessage into InternalWriteTo, which emits only the fields that differ from their
 * defaults, in field-number order, and then any unknown fields kept from an earlier parse.
 * CalculateSize repeats the same tests so that its byte count matches what is written. Parsing
 * goes from MergeFrom(CodedInputStream) through ReadRawMessage into InternalMergeFrom, which reads
 * tags until the input ends and stores unrecognized ones in the unknown-field set. Merging from
 * another instance copies only that instance's non-default fields.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenleNo.Books.Proto {

  #region Messages

  /// <summary>
  /// Each of the twelve fields has a zero-like default that is never written to the wire, and the
  /// debugger shows an instance through the JSON text that ToString returns.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class RunStyle : pb::IMessage<RunStyle>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The one shared parser builds every parsed RunStyle from an empty instance, so fields that
    /// are absent from the input keep their defaults.
    /// </summary>
    private static readonly pb::MessageParser<RunStyle> _parser = new pb::MessageParser<RunStyle>(() => new RunStyle());
    /// <summary>
    /// Holds fields whose tags InternalMergeFrom does not recognize, with their payloads. It stays
    /// null until the first such field arrives, and Equals, GetHashCode, InternalWriteTo,
    /// CalculateSize and both MergeFrom methods all accept a null here.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<RunStyle> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 21 must match this message's position in the message list of BookReflection's file
      // descriptor. If that order changes and this index does not, this property returns the
      // descriptor of a different message.
      get { return global::FenleNo.Books.Proto.BookReflection.Descriptor.MessageTypes[21]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RunStyle() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RunStyle(RunStyle other) : this() {
      size_ = other.size_;
      fontClass_ = other.fontClass_;
      family_ = other.family_;
      weight_ = other.weight_;
      italic_ = other.italic_;
      underline_ = other.underline_;
      strike_ = other.strike_;
      baseline_ = other.baseline_;
      color_ = other.color_;
      uprightCombine_ = other.uprightCombine_;
      orientation_ = other.orientation_;
      smallCaps_ = other.smallCaps_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public RunStyle Clone() {
      return new RunStyle(this);
    }

    /// <summary>Field number for the "size" field.</summary>
    public const int SizeFieldNumber = 1;
    /// <summary>
    /// Zero counts as unset and is not written. Because -0F compares equal to 0F it is also
    /// skipped, while NaN is not equal to zero and is written.
    /// </summary>
    private float size_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public float Size {
      get { return size_; }
      set {
        size_ = value;
      }
    }

    /// <summary>Field number for the "font_class" field.</summary>
    public const int FontClassFieldNumber = 2;
    /// <summary>
    /// Unspecified is the default; a run with this value writes nothing for field 2, and reading it
    /// back yields Unspecified again.
    /// </summary>
    private global::FenleNo.Books.Proto.FontClass fontClass_ = global::FenleNo.Books.Proto.FontClass.Unspecified;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.FontClass FontClass {
      get { return fontClass_; }
      set {
        fontClass_ = value;
      }
    }

    /// <summary>Field number for the "family" field.</summary>
    public const int FamilyFieldNumber = 3;
    /// <summary>
    /// Starts as an empty string and is never null, because the setter passes the value through
    /// CheckNotNull, which throws ArgumentNullException on null. An empty family counts as unset.
    /// </summary>
    private string family_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Family {
      get { return family_; }
      set {
        family_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "weight" field.</summary>
    public const int WeightFieldNumber = 4;
    /// <summary>
    /// Encoded as a varint, so small values are short: 400 needs nine bits and takes two bytes,
    /// plus one tag byte.
    /// </summary>
    private uint weight_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint Weight {
      get { return weight_; }
      set {
        weight_ = value;
      }
    }

    /// <summary>Field number for the "italic" field.</summary>
    public const int ItalicFieldNumber = 5;
    private bool italic_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Italic {
      get { return italic_; }
      set {
        italic_ = value;
      }
    }

    /// <summary>Field number for the "underline" field.</summary>
    public const int UnderlineFieldNumber = 6;
    private bool underline_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Underline {
      get { return underline_; }
      set {
        underline_ = value;
      }
    }

    /// <summary>Field number for the "strike" field.</summary>
    public const int StrikeFieldNumber = 7;
    private bool strike_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Strike {
      get { return strike_; }
      set {
        strike_ = value;
      }
    }

    /// <summary>Field number for the "baseline" field.</summary>
    public const int BaselineFieldNumber = 8;
    private global::FenleNo.Books.Proto.Baseline baseline_ = global::FenleNo.Books.Proto.Baseline.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.Baseline Baseline {
      get { return baseline_; }
      set {
        baseline_ = value;
      }
    }

    /// <summary>Field number for the "color" field.</summary>
    public const int ColorFieldNumber = 9;
    /// <summary>
    /// Any 32-bit value is allowed. As a varint, a value with the top bit set, such as 0xFFFFFFFF,
    /// takes five bytes plus the tag, six in all.
    /// </summary>
    private uint color_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint Color {
      get { return color_; }
      set {
        color_ = value;
      }
    }

    /// <summary>Field number for the "upright_combine" field.</summary>
    public const int UprightCombineFieldNumber = 10;
    private bool uprightCombine_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool UprightCombine {
      get { return uprightCombine_; }
      set {
        uprightCombine_ = value;
      }
    }

    /// <summary>Field number for the "orientation" field.</summary>
    public const int OrientationFieldNumber = 11;
    /// <summary>
    /// HorizontalLtr is this field's default, so a run with that orientation writes nothing for
    /// field 11.
    /// </summary>
    private global::FenleNo.Books.Proto.Orientation orientation_ = global::FenleNo.Books.Proto.Orientation.HorizontalLtr;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNo.Books.Proto.Orientation Orientation {
      get { return orientation_; }
      set {
        orientation_ = value;
      }
    }

    /// <summary>Field number for the "small_caps" field.</summary>
    public const int SmallCapsFieldNumber = 12;
    private bool smallCaps_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool SmallCaps {
      get { return smallCaps_; }
      set {
        smallCaps_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as RunStyle);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(RunStyle other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Floats are compared by their bit patterns, so two NaNs with the same bits are equal, and
      // 0F and -0F are not.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Size, other.Size)) return false;
      if (FontClass != other.FontClass) return false;
      // The string operator compares by value, not by reference, so two separately read but
      // identical family names match.
      if (Family != other.Family) return false;
      if (Weight != other.Weight) return false;
      if (Italic != other.Italic) return false;
      if (Underline != other.Underline) return false;
      if (Strike != other.Strike) return false;
      if (Baseline != other.Baseline) return false;
      if (Color != other.Color) return false;
      if (UprightCombine != other.UprightCombine) return false;
      if (Orientation != other.Orientation) return false;
      if (SmallCaps != other.SmallCaps) return false;
      // Unknown fields count as well, so two runs with identical known values but different
      // unrecognized data are not equal. The static Equals returns true when both sets are null.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each non-default field. Skipping defaults keeps equal
      // messages at equal hashes. Because bool true hashes to 1, Italic and Underline both true
      // cancel out (1 ^ 1 ^ 1 = 1), giving the same hash as a run with neither; Equals still tells
      // them apart.
      int hash = 1;
      if (Size != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Size);
      if (FontClass != global::FenleNo.Books.Proto.FontClass.Unspecified) hash ^= FontClass.GetHashCode();
      if (Family.Length != 0) hash ^= Family.GetHashCode();
      if (Weight != 0) hash ^= Weight.GetHashCode();
      if (Italic != false) hash ^= Italic.GetHashCode();
      if (Underline != false) hash ^= Underline.GetHashCode();
      if (Strike != false) hash ^= Strike.GetHashCode();
      if (Baseline != global::FenleNo.Books.Proto.Baseline.None) hash ^= Baseline.GetHashCode();
      if (Color != 0) hash ^= Color.GetHashCode();
      if (UprightCombine != false) hash ^= UprightCombine.GetHashCode();
      if (Orientation != global::FenleNo.Books.Proto.Orientation.HorizontalLtr) hash ^= Orientation.GetHashCode();
      if (SmallCaps != false) hash ^= SmallCaps.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls back into InternalWriteTo below through IBufferMessage, so all byte
      // layout lives there.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 13 is field 1 shifted left by three with wire type 5, a fixed 32-bit value, and four
      // bytes of float follow.
      if (Size != 0F) {
        output.WriteRawTag(13);
        output.WriteFloat(Size);
      }
      if (FontClass != global::FenleNo.Books.Proto.FontClass.Unspecified) {
        // Tag 16 is field 2 with wire type 0, so the enum's integer value follows as a varint.
        output.WriteRawTag(16);
        output.WriteEnum((int) FontClass);
      }
      if (Family.Length != 0) {
        // Tag 26 is field 3 with wire type 2, so WriteString writes a length prefix and then the
        // UTF-8 bytes.
        output.WriteRawTag(26);
        output.WriteString(Family);
      }
      if (Weight != 0) {
        // Tags 32 through 96 in steps of eight are fields 4 to 12, each with wire type 0, so every
        // value from here on is a varint, including the bools.
        output.WriteRawTag(32);
        output.WriteUInt32(Weight);
      }
      if (Italic != false) {
        output.WriteRawTag(40);
        output.WriteBool(Italic);
      }
      if (Underline != false) {
        output.WriteRawTag(48);
        output.WriteBool(Underline);
      }
      if (Strike != false) {
        output.WriteRawTag(56);
        output.WriteBool(Strike);
      }
      if (Baseline != global::FenleNo.Books.Proto.Baseline.None) {
        output.WriteRawTag(64);
        output.WriteEnum((int) Baseline);
      }
      if (Color != 0) {
        output.WriteRawTag(72);
        output.WriteUInt32(Color);
      }
      if (UprightCombine != false) {
        output.WriteRawTag(80);
        output.WriteBool(UprightCombine);
      }
      if (Orientation != global::FenleNo.Books.Proto.Orientation.HorizontalLtr) {
        output.WriteRawTag(88);
        output.WriteEnum((int) Orientation);
      }
      if (SmallCaps != false) {
        output.WriteRawTag(96);
        output.WriteBool(SmallCaps);
      }
      if (_unknownFields != null) {
        // Unknown fields are written after all known ones, so a parse and rewrite keeps them but
        // not their position in the original stream.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // This must count exactly the bytes InternalWriteTo emits, under the same conditions; a test
      // changed in one method and not the other makes the counted length wrong. Each leading 1 is
      // the tag byte, which is one byte because every field number here is below 16.
      int size = 0;
      if (Size != 0F) {
        // One tag byte plus four fixed bytes, whatever the float value.
        size += 1 + 4;
      }
      if (FontClass != global::FenleNo.Books.Proto.FontClass.Unspecified) {
        // ComputeEnumSize gives the varint length of the integer; a negative enum number is
        // sign-extended and takes ten bytes.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) FontClass);
      }
      if (Family.Length != 0) {
        // ComputeStringSize includes the length prefix, so "abc" counts 1 + 3 bytes, and with the
        // tag the field takes five.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Family);
      }
      if (Weight != 0) {
        // Weight 400 gives ComputeUInt32Size 2, so this adds three bytes.
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(Weight);
      }
      if (Italic != false) {
        // A true bool always encodes as the single byte 1.
        size += 1 + 1;
      }
      if (Underline != false) {
        size += 1 + 1;
      }
      if (Strike != false) {
        size += 1 + 1;
      }
      if (Baseline != global::FenleNo.Books.Proto.Baseline.None) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Baseline);
      }
      if (Color != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(Color);
      }
      if (UprightCombine != false) {
        size += 1 + 1;
      }
      if (Orientation != global::FenleNo.Books.Proto.Orientation.HorizontalLtr) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Orientation);
      }
      if (SmallCaps != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        // Unknown fields add their own encoded size, matching the bytes that InternalWriteTo
        // copies out at the end.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(RunStyle other) {
      // Merging from null leaves this instance unchanged.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so a merge can never clear a field. Merging a run with
      // Italic false into one with Italic true leaves it true.
      if (other.Size != 0F) {
        Size = other.Size;
      }
      if (other.FontClass != global::FenleNo.Books.Proto.FontClass.Unspecified) {
        FontClass = other.FontClass;
      }
      if (other.Family.Length != 0) {
        Family = other.Family;
      }
      if (other.Weight != 0) {
        Weight = other.Weight;
      }
      if (other.Italic != false) {
        Italic = other.Italic;
      }
      if (other.Underline != false) {
        Underline = other.Underline;
      }
      if (other.Strike != false) {
        Strike = other.Strike;
      }
      if (other.Baseline != global::FenleNo.Books.Proto.Baseline.None) {
        Baseline = other.Baseline;
      }
      if (other.Color != 0) {
        Color = other.Color;
      }
      if (other.UprightCombine != false) {
        UprightCombine = other.UprightCombine;
      }
      if (other.Orientation != global::FenleNo.Books.Proto.Orientation.HorizontalLtr) {
        Orientation = other.Orientation;
      }
      if (other.SmallCaps != false) {
        SmallCaps = other.SmallCaps;
      }
      // The other run's unknown fields are added to this run's set; this call may create the set
      // when this instance had none.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom below. Nothing is reset first, so parsing into an
      // instance that already has values overlays the input on them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        // A low three bits of 4 mark an end-group tag; returning here leaves that tag for the
        // caller that opened the group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Unrecognized tags land here with their payload, including a known field number sent
            // with another wire type. Field 1 sent as a varint arrives with tag 8, not 13, so it
            // is kept as unknown and Size stays unchanged.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 13: {
            // If the same tag appears twice, the later value overwrites the earlier one.
            Size = input.ReadFloat();
            break;
          }
          case 16: {
            // The cast does not check the number, so a value missing from FontClass is kept as its
            // integer and written back unchanged.
            FontClass = (global::FenleNo.Books.Proto.FontClass) input.ReadEnum();
            break;
          }
          case 26: {
            // ReadString reads the length prefix and decodes that many bytes as UTF-8.
            Family = input.ReadString();
            break;
          }
          case 32: {
            Weight = input.ReadUInt32();
            break;
          }
          case 40: {
            Italic = input.ReadBool();
            break;
          }
          case 48: {
            Underline = input.ReadBool();
            break;
          }
          case 56: {
            Strike = input.ReadBool();
            break;
          }
          case 64: {
            Baseline = (global::FenleNo.Books.Proto.Baseline) input.ReadEnum();
            break;
          }
          case 72: {
            Color = input.ReadUInt32();
            break;
          }
          case 80: {
            UprightCombine = input.ReadBool();
            break;
          }
          case 88: {
            Orientation = (global::FenleNo.Books.Proto.Orientation) input.ReadEnum();
            break;
          }
          case 96: {
            SmallCaps = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// An image record with an id, an alt string, two unsigned sizes and four float sizes, all
  /// defaulting to empty or zero, with the same write, size, merge and parse path as RunStyle.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class Image : pb::IMessage<Image>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Parsed images start empty, so absent fields keep their empty or zero defaults.
    /// </summary>
    private static readonly pb::MessageParser<Image> _parser = new pb::MessageParser<Image>(() => new Image());
    /// <summary>
    /// Null until an unrecognized tag is read; every method that touches it accepts null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<Image> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 22 must track this message's place in BookReflection's message list, just after
      // RunStyle at 21.
      get { return global::FenleNo.Books.Proto.BookReflection.Descriptor.MessageTypes[22]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Image() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Image(Image other) : this() {
      id_ = other.id_;
      width_ = other.width_;
      height_ = other.height_;
      alt_ = other.alt_;
      widthEm_ = other.widthEm_;
      heightEm_ = other.heightEm_;
      widthPercent_ = other.widthPercent_;
      heightPercent_ = other.heightPercent_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Image Clone() {
      return new Image(this);
    }

    /// <summary>Field number for the "id" field.</summary>
    public const int IdFieldNumber = 1;
    /// <summary>
    /// Never null: the setter rejects null through CheckNotNull, and an empty id counts as unset
    /// and is not written.
    /// </summary>
    private string id_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Id {
      get { return id_; }
      set {
        id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "width" field.</summary>
    public const int WidthFieldNumber = 2;
    /// <summary>
    /// Zero counts as unset. As a varint, 1200 takes two bytes, three with its tag.
    /// </summary>
    private uint width_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint Width {
      get { return width_; }
      set {
        width_ = value;
      }
    }

    /// <summary>Field number for the "height" field.</summary>
    public const int HeightFieldNumber = 3;
    private uint height_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint Height {
      get { return height_; }
      set {
        height_ = value;
      }
    }

    /// <summary>Field number for the "alt" field.</summary>
    public const int AltFieldNumber = 4;
    private string alt_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Alt {
      get { return alt_; }
      set {
        alt_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "width_em" field.</summary>
    public const int WidthEmFieldNumber = 5;
    /// <summary>
    /// The four float sizes are each written as fixed 32-bit values, so a non-zero one always costs
    /// five bytes, tag included.
    /// </summary>
    private float widthEm_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public float WidthEm {
      get { return widthEm_; }
      set {
        widthEm_ = value;
      }
    }

    /// <summary>Field number for the "height_em" field.</summary>
    public const int HeightEmFieldNumber = 6;
    private float heightEm_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public float HeightEm {
      get { return heightEm_; }
      set {
        heightEm_ = value;
      }
    }

    /// <summary>Field number for the "width_percent" field.</summary>
    public const int WidthPercentFieldNumber = 7;
    private float widthPercent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public float WidthPercent {
      get { return widthPercent_; }
      set {
        widthPercent_ = value;
      }
    }

    /// <summary>Field number for the "height_percent" field.</summary>
    public const int HeightPercentFieldNumber = 8;
    private float heightPercent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public float HeightPercent {
      get { return heightPercent_; }
      set {
        heightPercent_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as Image);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(Image other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Id != other.Id) return false;
      if (Width != other.Width) return false;
      if (Height != other.Height) return false;
      if (Alt != other.Alt) return false;
      // The four float sizes are compared by bit pattern, so NaN can equal NaN and 0F differs from
      // -0F.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(WidthEm, other.WidthEm)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(HeightEm, other.HeightEm)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(WidthPercent, other.WidthPercent)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(HeightPercent, other.HeightPercent)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // uint hashes to its own value, so equal non-zero Width and Height cancel: both at 100 give
      // 100 ^ 100 = 0, the same contribution as both unset. Equals still separates such images.
      if (Id.Length != 0) hash ^= Id.GetHashCode();
      if (Width != 0) hash ^= Width.GetHashCode();
      if (Height != 0) hash ^= Height.GetHashCode();
      if (Alt.Length != 0) hash ^= Alt.GetHashCode();
      if (WidthEm != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(WidthEm);
      if (HeightEm != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(HeightEm);
      if (WidthPercent != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(WidthPercent);
      if (HeightPercent != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(HeightPercent);
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 10 is field 1 with wire type 2: a length prefix and then the UTF-8 bytes of the id.
      if (Id.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Id);
      }
      if (Width != 0) {
        // Tags 16 and 24 are fields 2 and 3 with wire type 0, so both sizes are varints.
        output.WriteRawTag(16);
        output.WriteUInt32(Width);
      }
      if (Height != 0) {
        output.WriteRawTag(24);
        output.WriteUInt32(Height);
      }
      if (Alt.Length != 0) {
        // Tag 34 is field 4 with wire type 2, a length-delimited string.
        output.WriteRawTag(34);
        output.WriteString(Alt);
      }
      if (WidthEm != 0F) {
        // Tags 45, 53, 61 and 69 are fields 5 to 8 with wire type 5, so each is followed by four
        // fixed bytes.
        output.WriteRawTag(45);
        output.WriteFloat(WidthEm);
      }
      if (HeightEm != 0F) {
        output.WriteRawTag(53);
        output.WriteFloat(HeightEm);
      }
      if (WidthPercent != 0F) {
        output.WriteRawTag(61);
        output.WriteFloat(WidthPercent);
      }
      if (HeightPercent != 0F) {
        output.WriteRawTag(69);
        output.WriteFloat(HeightPercent);
      }
      if (_unknownFields != null) {
        // Unknown fields go after all known fields, as in RunStyle.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must count the same bytes, under the same tests, as InternalWriteTo above; every tag here
      // fits in one byte because the field numbers are at most 8.
      int size = 0;
      if (Id.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
      }
      if (Width != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(Width);
      }
      if (Height != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(Height);
      }
      if (Alt.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Alt);
      }
      if (WidthEm != 0F) {
        // Each non-zero float size adds one tag byte and four value bytes.
        size += 1 + 4;
      }
      if (HeightEm != 0F) {
        size += 1 + 4;
      }
      if (WidthPercent != 0F) {
        size += 1 + 4;
      }
      if (HeightPercent != 0F) {
        size += 1 + 4;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Image other) {
      // Merging from null changes nothing.
      if (other == null) {
        return;
      }
      // Only non-empty or non-zero values are copied, so merging cannot reset a field to its
      // default.
      if (other.Id.Length != 0) {
        Id = other.Id;
      }
      if (other.Width != 0) {
        Width = other.Width;
      }
      if (other.Height != 0) {
        Height = other.Height;
      }
      if (other.Alt.Length != 0) {
        Alt = other.Alt;
      }
      if (other.WidthEm != 0F) {
        WidthEm = other.WidthEm;
      }
      if (other.HeightEm != 0F) {
        HeightEm = other.HeightEm;
      }
      if (other.WidthPercent != 0F) {
        WidthPercent = other.WidthPercent;
      }
      if (other.HeightPercent != 0F) {
        HeightPercent = other.HeightPercent;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Parsing overlays the input on whatever this image already holds; nothing is cleared first.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 ends a group, so parsing stops here and hands the tag back to the enclosing
        // reader.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // A tag that matches no case, including a known field number with an unexpected wire
            // type, is kept in the unknown-field set with its payload.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If the id appears more than once, the last occurrence wins.
            Id = input.ReadString();
            break;
          }
          case 16: {
            Width = input.ReadUInt32();
            break;
          }
          case 24: {
            Height = input.ReadUInt32();
            break;
          }
          case 34: {
            Alt = input.ReadString();
            break;
          }
          case 45: {
            // ReadFloat consumes exactly four bytes, matching wire type 5 in tag 45.
            WidthEm = input.ReadFloat();
            break;
          }
          case 53: {
            HeightEm = input.ReadFloat();
            break;
          }
          case 61: {
            WidthPercent = input.ReadFloat();
            break;
          }
          case 69: {
            HeightPercent = input.ReadFloat();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code

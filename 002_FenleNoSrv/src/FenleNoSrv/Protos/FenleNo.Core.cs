/*
 * Two protobuf message classes, BackupModifyRequest and BackupSetEnabledRequest, hold request
 * fields: a source path, lists of destinations and file backup rules, optional replace and delete
 * rules, a watch flag, an interval, and an enabled flag. Each class keeps its values in private
 * fields behind properties and gives the same set of operations: clone, compare, hash, size,
 * write, read and merge. Writing goes from WriteTo to InternalWriteTo, and reading goes from
 * MergeFrom(CodedInputStream) to InternalMergeFrom. InternalMergeFrom dispatches on wire tags and
 * keeps any tag it does not recognize in _unknownFields, which InternalWriteTo writes back out, so
 * those fields survive a read and write. In BackupModifyRequest, fields 4 to 7 record presence in
 * the _hasBits0 mask, so a value set equal to its default is still written. A string or a false
 * bool counts as absent.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenleNoSrv.Protos {

#region Messages
    /// <summary>
    /// BackupModifyRequest is a message in which fields 1 to 3 are implicit-presence and repeated
    /// fields, and fields 4 to 7 carry explicit presence through _hasBits0.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class BackupModifyRequest : pb::IMessage<BackupModifyRequest>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One shared parser that builds each instance through the parameterless constructor before it
    /// merges bytes into it.
    /// </summary>
    private static readonly pb::MessageParser<BackupModifyRequest> _parser = new pb::MessageParser<BackupModifyRequest>(() => new BackupModifyRequest());
    /// <summary>
    /// Stays null until a tag that has no case is read or merged in; the hashing, writing and
    /// sizing code checks for null before it uses this field.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence mask for the optional fields: bit 1 is FileReplaceRule, 2 is FileDeleteRule, 4 is
    /// FileSystemWatchEnabled and 8 is WalkingThroughIntervalSecs.
    /// </summary>
    private int _hasBits0;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<BackupModifyRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks the descriptor up by position in the reflection descriptor's message list, so the
      // index must match where this message sits in that list.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[225]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupModifyRequest() {
    }

    /// <summary>
    /// Copy constructor. It copies _hasBits0 first so the copy reports the same fields as set, even
    /// where a set value equals its default.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupModifyRequest(BackupModifyRequest other) : this() {
      _hasBits0 = other._hasBits0;
      sourcePath_ = other.sourcePath_;
      // The lists are taken through Clone instead of by assigning the same RepeatedField instance,
      // so adding to or removing from the copy's list leaves the source's list as it was.
      destinations_ = other.destinations_.Clone();
      fileBackupRules_ = other.fileBackupRules_.Clone();
      fileReplaceRule_ = other.fileReplaceRule_;
      fileDeleteRule_ = other.fileDeleteRule_;
      fileSystemWatchEnabled_ = other.fileSystemWatchEnabled_;
      walkingThroughIntervalSecs_ = other.walkingThroughIntervalSecs_;
      // Unknown fields are copied as well, so a clone writes the same extra bytes as its source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupModifyRequest Clone() {
      return new BackupModifyRequest(this);
    }

    /// <summary>Field number for the "source_path" field.</summary>
    public const int SourcePathFieldNumber = 1;
    /// <summary>
    /// Starts as an empty string and never holds null, because the setter rejects null. Empty means
    /// "not set" when writing, sizing, hashing and merging.
    /// </summary>
    private string sourcePath_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SourcePath {
      get { return sourcePath_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, so a caller that wants the field
        // cleared must assign an empty string.
        sourcePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "destinations" field.</summary>
    public const int DestinationsFieldNumber = 2;
    /// <summary>
    /// Tag 18 is field 2 shifted left by 3, ORed with wire type 2 (length-delimited), so each
    /// destination is written as a separate nested message.
    /// </summary>
    private static readonly pb::FieldCodec<global::FenleNoSrv.Protos.BackupDestination> _repeated_destinations_codec
        = pb::FieldCodec.ForMessage(18, global::FenleNoSrv.Protos.BackupDestination.Parser);
    private readonly pbc::RepeatedField<global::FenleNoSrv.Protos.BackupDestination> destinations_ = new pbc::RepeatedField<global::FenleNoSrv.Protos.BackupDestination>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::FenleNoSrv.Protos.BackupDestination> Destinations {
      get { return destinations_; }
    }

    /// <summary>Field number for the "fileBackupRules" field.</summary>
    public const int FileBackupRulesFieldNumber = 3;
    /// <summary>
    /// Tag 26 is (3 &lt;&lt; 3) | 2: each FileBackupRule is written as its own length-delimited
    /// entry under field 3.
    /// </summary>
    private static readonly pb::FieldCodec<global::FenleNoSrv.Protos.FileBackupRule> _repeated_fileBackupRules_codec
        = pb::FieldCodec.ForMessage(26, global::FenleNoSrv.Protos.FileBackupRule.Parser);
    private readonly pbc::RepeatedField<global::FenleNoSrv.Protos.FileBackupRule> fileBackupRules_ = new pbc::RepeatedField<global::FenleNoSrv.Protos.FileBackupRule>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::FenleNoSrv.Protos.FileBackupRule> FileBackupRules {
      get { return fileBackupRules_; }
    }

    /// <summary>Field number for the "fileReplaceRule" field.</summary>
    public const int FileReplaceRuleFieldNumber = 4;
    /// <summary>
    /// Returned by the getter while bit 1 is clear, so an unset request reads as Skip without being
    /// Skip on the wire.
    /// </summary>
    private readonly static global::FenleNoSrv.Protos.FileReplaceRule FileReplaceRuleDefaultValue = global::FenleNoSrv.Protos.FileReplaceRule.Skip;

    private global::FenleNoSrv.Protos.FileReplaceRule fileReplaceRule_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.FileReplaceRule FileReplaceRule {
      // Reads through the presence bit: with bit 1 clear, the value in fileReplaceRule_ is
      // ignored, even if a cleared field once held another value.
      get { if ((_hasBits0 & 1) != 0) { return fileReplaceRule_; } else { return FileReplaceRuleDefaultValue; } }
      set {
        // Setting any value, Skip included, marks the field present, so the value is written out
        // after that.
        _hasBits0 |= 1;
        fileReplaceRule_ = value;
      }
    }
    /// <summary>Gets whether the "fileReplaceRule" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasFileReplaceRule {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "fileReplaceRule" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearFileReplaceRule() {
      // Only the presence bit is cleared. The stored value stays in place, but the getter goes
      // back to the default.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "fileDeleteRule" field.</summary>
    public const int FileDeleteRuleFieldNumber = 5;
    /// <summary>
    /// With bit 2 clear the getter answers Delete, so readers cannot tell "unset" from "explicitly
    /// Delete" except through HasFileDeleteRule.
    /// </summary>
    private readonly static global::FenleNoSrv.Protos.FileDeleteRule FileDeleteRuleDefaultValue = global::FenleNoSrv.Protos.FileDeleteRule.Delete;

    private global::FenleNoSrv.Protos.FileDeleteRule fileDeleteRule_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.FileDeleteRule FileDeleteRule {
      get { if ((_hasBits0 & 2) != 0) { return fileDeleteRule_; } else { return FileDeleteRuleDefaultValue; } }
      set {
        _hasBits0 |= 2;
        fileDeleteRule_ = value;
      }
    }
    /// <summary>Gets whether the "fileDeleteRule" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasFileDeleteRule {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "fileDeleteRule" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearFileDeleteRule() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "fileSystemWatchEnabled" field.</summary>
    public const int FileSystemWatchEnabledFieldNumber = 6;
    private readonly static bool FileSystemWatchEnabledDefaultValue = false;

    private bool fileSystemWatchEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool FileSystemWatchEnabled {
      // Returns false while bit 4 is clear. Setting false sets the bit, so an explicit false is
      // sent, whereas for an implicit-presence bool it would be dropped.
      get { if ((_hasBits0 & 4) != 0) { return fileSystemWatchEnabled_; } else { return FileSystemWatchEnabledDefaultValue; } }
      set {
        _hasBits0 |= 4;
        fileSystemWatchEnabled_ = value;
      }
    }
    /// <summary>Gets whether the "fileSystemWatchEnabled" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasFileSystemWatchEnabled {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "fileSystemWatchEnabled" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearFileSystemWatchEnabled() {
      _hasBits0 &= ~4;
    }

    /// <summary>Field number for the "walkingThroughIntervalSecs" field.</summary>
    public const int WalkingThroughIntervalSecsFieldNumber = 7;
    private readonly static long WalkingThroughIntervalSecsDefaultValue = 0L;

    private long walkingThroughIntervalSecs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public long WalkingThroughIntervalSecs {
      // Returns 0 while bit 8 is clear. The value is not range-checked here, so a negative count
      // is stored and written as given.
      get { if ((_hasBits0 & 8) != 0) { return walkingThroughIntervalSecs_; } else { return WalkingThroughIntervalSecsDefaultValue; } }
      set {
        _hasBits0 |= 8;
        walkingThroughIntervalSecs_ = value;
      }
    }
    /// <summary>Gets whether the "walkingThroughIntervalSecs" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasWalkingThroughIntervalSecs {
      get { return (_hasBits0 & 8) != 0; }
    }
    /// <summary>Clears the value of the "walkingThroughIntervalSecs" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearWalkingThroughIntervalSecs() {
      _hasBits0 &= ~8;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // A non-BackupModifyRequest or null becomes null through the as-cast and is rejected by the
      // typed overload.
      return Equals(other as BackupModifyRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(BackupModifyRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The comparisons go through the property getters, so an unset optional field is compared by
      // its default value and not by its presence bit.
      if (SourcePath != other.SourcePath) return false;
      // Repeated fields are compared by their element-wise Equals, so the same elements in a
      // different order make two requests unequal.
      if(!destinations_.Equals(other.destinations_)) return false;
      if(!fileBackupRules_.Equals(other.fileBackupRules_)) return false;
      if (FileReplaceRule != other.FileReplaceRule) return false;
      if (FileDeleteRule != other.FileDeleteRule) return false;
      if (FileSystemWatchEnabled != other.FileSystemWatchEnabled) return false;
      if (WalkingThroughIntervalSecs != other.WalkingThroughIntervalSecs) return false;
      // Unknown fields take part in equality, so two requests with the same known fields but
      // different unrecognized tags are unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Folds in each field with XOR, starting from 1. Optional fields are mixed in only when
      // their presence bit is set, and the string only when it is non-empty.
      int hash = 1;
      if (SourcePath.Length != 0) hash ^= SourcePath.GetHashCode();
      hash ^= destinations_.GetHashCode();
      hash ^= fileBackupRules_.GetHashCode();
      if (HasFileReplaceRule) hash ^= FileReplaceRule.GetHashCode();
      if (HasFileDeleteRule) hash ^= FileDeleteRule.GetHashCode();
      if (HasFileSystemWatchEnabled) hash ^= FileSystemWatchEnabled.GetHashCode();
      if (HasWalkingThroughIntervalSecs) hash ^= WalkingThroughIntervalSecs.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as diagnostic JSON text for logging and the debugger display.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands the message to the stream, which writes the fields through InternalWriteTo.
      output.WriteRawMessage(this);
    }
    /// <summary>
    /// Writes the fields in field-number order, followed by unknown fields. Each tag is (field
    /// number &lt;&lt; 3) | wire type, as in 32 = (4 &lt;&lt; 3) | 0 for the varint
    /// FileReplaceRule.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // The source path is skipped when empty, so an empty path produces no bytes and reads back
      // as empty.
      if (SourcePath.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(SourcePath);
      }
      // Each list element is written with its codec's tag. An empty list writes nothing.
      destinations_.WriteTo(ref output, _repeated_destinations_codec);
      fileBackupRules_.WriteTo(ref output, _repeated_fileBackupRules_codec);
      // The optional fields are written only when their presence bit is set, whatever their value.
      if (HasFileReplaceRule) {
        output.WriteRawTag(32);
        output.WriteEnum((int) FileReplaceRule);
      }
      if (HasFileDeleteRule) {
        output.WriteRawTag(40);
        output.WriteEnum((int) FileDeleteRule);
      }
      if (HasFileSystemWatchEnabled) {
        output.WriteRawTag(48);
        output.WriteBool(FileSystemWatchEnabled);
      }
      if (HasWalkingThroughIntervalSecs) {
        output.WriteRawTag(56);
        output.WriteInt64(WalkingThroughIntervalSecs);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Must account for exactly what InternalWriteTo writes, because length prefixes for nested
    /// messages rely on it. Each tag below takes one byte because every field number is at most 15.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // For a 5-character ASCII path, ComputeStringSize gives 1 length byte plus 5, so the field
      // adds 1 + 6 = 7 bytes.
      if (SourcePath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SourcePath);
      }
      size += destinations_.CalculateSize(_repeated_destinations_codec);
      size += fileBackupRules_.CalculateSize(_repeated_fileBackupRules_codec);
      if (HasFileReplaceRule) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) FileReplaceRule);
      }
      if (HasFileDeleteRule) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) FileDeleteRule);
      }
      if (HasFileSystemWatchEnabled) {
        // One tag byte and one byte for the bool varint, whether the value is true or false.
        size += 1 + 1;
      }
      if (HasWalkingThroughIntervalSecs) {
        // The varint size of the value. A negative long always takes 10 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(WalkingThroughIntervalSecs);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Merges another request into this one. A null argument is ignored.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(BackupModifyRequest other) {
      if (other == null) {
        return;
      }
      // An empty source path in other cannot clear this one. With this = "a" and other = "", the
      // result stays "a".
      if (other.SourcePath.Length != 0) {
        SourcePath = other.SourcePath;
      }
      // Lists are appended, not replaced: merging 2 destinations into a request that has 1 leaves
      // 3.
      destinations_.Add(other.destinations_);
      fileBackupRules_.Add(other.fileBackupRules_);
      // Optional fields are copied only when set in other, and they go through the setters, which
      // also set this request's presence bits.
      if (other.HasFileReplaceRule) {
        FileReplaceRule = other.FileReplaceRule;
      }
      if (other.HasFileDeleteRule) {
        FileDeleteRule = other.FileDeleteRule;
      }
      if (other.HasFileSystemWatchEnabled) {
        FileSystemWatchEnabled = other.FileSystemWatchEnabled;
      }
      if (other.HasWalkingThroughIntervalSecs) {
        WalkingThroughIntervalSecs = other.WalkingThroughIntervalSecs;
      }
      // Combines both unknown-field sets, so unrecognized data from either request is kept.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    /// <summary>
    /// Reads tags until ReadTag returns 0 at the end of the input. A scalar field that appears more
    /// than once keeps the last value read.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 ends a group, so reading stops here, and control returns to whatever message
        // or group contains this one.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // A tag with no matching case is stored rather than dropped, so its bytes can be
            // written back unchanged.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            SourcePath = input.ReadString();
            break;
          }
          case 18: {
            // AddEntriesFrom appends one element for each occurrence of tag 18, so repeated
            // occurrences accumulate.
            destinations_.AddEntriesFrom(ref input, _repeated_destinations_codec);
            break;
          }
          case 26: {
            fileBackupRules_.AddEntriesFrom(ref input, _repeated_fileBackupRules_codec);
            break;
          }
          case 32: {
            // The C# cast does not check that the number is a defined member, so an unrecognized
            // enum number is kept as a raw value.
            FileReplaceRule = (global::FenleNoSrv.Protos.FileReplaceRule) input.ReadEnum();
            break;
          }
          case 40: {
            FileDeleteRule = (global::FenleNoSrv.Protos.FileDeleteRule) input.ReadEnum();
            break;
          }
          case 48: {
            FileSystemWatchEnabled = input.ReadBool();
            break;
          }
          case 56: {
            // Tag 56 is (7 << 3) | 0: the interval is read as a varint int64.
            WalkingThroughIntervalSecs = input.ReadInt64();
            break;
          }
        }
      }
    }
  }

    /// <summary>
    /// BackupSetEnabledRequest has two implicit-presence fields only. There is no presence mask, so
    /// default values are indistinguishable from absent ones.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class BackupSetEnabledRequest : pb::IMessage<BackupSetEnabledRequest>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<BackupSetEnabledRequest> _parser = new pb::MessageParser<BackupSetEnabledRequest>(() => new BackupSetEnabledRequest());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<BackupSetEnabledRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Descriptor position in the same reflection list, one past BackupModifyRequest's.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[226]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupSetEnabledRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupSetEnabledRequest(BackupSetEnabledRequest other) : this() {
      // Both fields are plain values and are copied directly. Only the unknown fields go through
      // Clone.
      sourcePath_ = other.sourcePath_;
      isEnabled_ = other.isEnabled_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupSetEnabledRequest Clone() {
      return new BackupSetEnabledRequest(this);
    }

    /// <summary>Field number for the "source_path" field.</summary>
    public const int SourcePathFieldNumber = 1;
    private string sourcePath_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SourcePath {
      get { return sourcePath_; }
      set {
        sourcePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "is_enabled" field.</summary>
    public const int IsEnabledFieldNumber = 2;
    /// <summary>
    /// With no presence bit, false is treated as unset: it is never written and never copied by
    /// MergeFrom.
    /// </summary>
    private bool isEnabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsEnabled {
      get { return isEnabled_; }
      set {
        isEnabled_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as BackupSetEnabledRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(BackupSetEnabledRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (SourcePath != other.SourcePath) return false;
      if (IsEnabled != other.IsEnabled) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (SourcePath.Length != 0) hash ^= SourcePath.GetHashCode();
      // The bool is folded into the hash only when it is true, which matches how it is written.
      if (IsEnabled != false) hash ^= IsEnabled.GetHashCode();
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
      // Tag 10 is (1 << 3) | 2 for the length-delimited path. The field is omitted when empty.
      if (SourcePath.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(SourcePath);
      }
      // Tag 16 is (2 << 3) | 0. Only true is written, so a request with IsEnabled false serializes
      // the same as one where it was never set.
      if (IsEnabled != false) {
        output.WriteRawTag(16);
        output.WriteBool(IsEnabled);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (SourcePath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SourcePath);
      }
      // One tag byte and one byte for the bool value, counted only when true.
      if (IsEnabled != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(BackupSetEnabledRequest other) {
      if (other == null) {
        return;
      }
      if (other.SourcePath.Length != 0) {
        SourcePath = other.SourcePath;
      }
      // Because false is treated as absent, merging a request with IsEnabled false cannot turn
      // true back to false. The target keeps its true.
      if (other.IsEnabled != false) {
        IsEnabled = other.IsEnabled;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Same loop as in BackupModifyRequest: it stops when ReadTag returns 0 or at an end-group
      // tag, and stores any tag it does not recognize.
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            SourcePath = input.ReadString();
            break;
          }
          // A later occurrence of tag 16 overwrites an earlier one, so a false on the wire does
          // take effect while parsing, unlike in MergeFrom.
          case 16: {
            IsEnabled = input.ReadBool();
            break;
          }
        }
      }
    }
  }

#endregion

}

#endregion Designer generated code

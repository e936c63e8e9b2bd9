/*
 * Defines two protobuf messages, BackupSyncPreviewReplica and BackupSyncPreviewItem, and converts
 * each between objects and the protobuf binary wire format. BackupSyncPreviewReplica holds a path,
 * two bools, eight ulong values and an optional refusal reason. BackupSyncPreviewItem holds a
 * relative path, a replica string and a Kind enum. For both, InternalWriteTo emits only
 * non-default fields in ascending field-number order, and CalculateSize must predict exactly those
 * bytes. InternalMergeFrom reads tags until input ends and dispatches each one to a field setter.
 * Tags it does not recognise are kept in _unknownFields so they survive cloning, merging, equality
 * checks and re-serialisation.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenleNoSrv.Protos {

    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class BackupSyncPreviewReplica : pb::IMessage<BackupSyncPreviewReplica>
        , pb::IBufferMessage
    {
      /// <summary>
      /// One shared parser per type: its factory builds an empty message, which the parser then
      /// fills through MergeFrom, so parsing starts from all-default values.
      /// </summary>
      private static readonly pb::MessageParser<BackupSyncPreviewReplica> _parser = new pb::MessageParser<BackupSyncPreviewReplica>(() => new BackupSyncPreviewReplica());
      /// <summary>
      /// Stays null until a tag with no matching case is read or merged in. Null keeps it out of
      /// the hash and adds no bytes to the output.
      /// </summary>
      private pb::UnknownFieldSet _unknownFields;

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public static pb::MessageParser<BackupSyncPreviewReplica> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public static pbr::MessageDescriptor Descriptor {
        // Looked up by position 232 in the file-level descriptor's message list, so this depends
        // on that list's order and on FenleNoReflection's static initialisation.
        get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[232]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public BackupSyncPreviewReplica() {
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public BackupSyncPreviewReplica(BackupSyncPreviewReplica other) : this() {
        // Every field is a string, bool or ulong, so plain assignment gives the copy its own
        // values; strings are immutable, so sharing them between copies is harmless.
        path_ = other.path_;
        isSource_ = other.isSource_;
        onlyHere_ = other.onlyHere_;
        missingHere_ = other.missingHere_;
        differ_ = other.differ_;
        same_ = other.same_;
        foldersOnlyHere_ = other.foldersOnlyHere_;
        refusalReason_ = other.refusalReason_;
        wouldDelete_ = other.wouldDelete_;
        unverified_ = other.unverified_;
        onlySyncsOnScan_ = other.onlySyncsOnScan_;
        // Unknown fields are cloned rather than shared, so merging more unknown data into the copy
        // leaves the source unchanged.
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public BackupSyncPreviewReplica Clone() {
        return new BackupSyncPreviewReplica(this);
      }

      /// <summary>Field number for the "path" field.</summary>
      public const int PathFieldNumber = 1;
      /// <summary>
      /// Starts empty and can never become null: the setter throws ArgumentNullException for null.
      /// An empty path is treated as unset and is not written.
      /// </summary>
      private string path_ = "";
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public string Path {
        get { return path_; }
        set {
          path_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      /// <summary>Field number for the "isSource" field.</summary>
      public const int IsSourceFieldNumber = 2;
      /// <summary>
      /// A plain bool with no presence tracking: false is the default, so it is never written and a
      /// reader cannot tell false from absent.
      /// </summary>
      private bool isSource_;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public bool IsSource {
        get { return isSource_; }
        set {
          isSource_ = value;
        }
      }

      /// <summary>Field number for the "onlyHere" field.</summary>
      public const int OnlyHereFieldNumber = 3;
      /// <summary>
      /// A zero value here is indistinguishable from absent on the wire, because only non-zero
      /// values are serialised. The same holds for every ulong field in this message.
      /// </summary>
      private ulong onlyHere_;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public ulong OnlyHere {
        get { return onlyHere_; }
        set {
          onlyHere_ = value;
        }
      }

      /// <summary>Field number for the "missingHere" field.</summary>
      public const int MissingHereFieldNumber = 4;
      private ulong missingHere_;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public ulong MissingHere {
        get { return missingHere_; }
        set {
          missingHere_ = value;
        }
      }

      /// <summary>Field number for the "differ" field.</summary>
      public const int DifferFieldNumber = 5;
      private ulong differ_;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public ulong Differ {
        get { return differ_; }
        set {
          differ_ = value;
        }
      }

      /// <summary>Field number for the "same" field.</summary>
      public const int SameFieldNumber = 6;
      private ulong same_;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public ulong Same {
        get { return same_; }
        set {
          same_ = value;
        }
      }

      /// <summary>Field number for the "foldersOnlyHere" field.</summary>
      public const int FoldersOnlyHereFieldNumber = 7;
      private ulong foldersOnlyHere_;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public ulong FoldersOnlyHere {
        get { return foldersOnlyHere_; }
        set {
          foldersOnlyHere_ = value;
        }
      }

      /// <summary>Field number for the "refusalReason" field.</summary>
      public const int RefusalReasonFieldNumber = 8;
      /// <summary>
      /// Null means unset; this field tracks presence explicitly. Any assigned string, even an
      /// empty one, makes HasRefusalReason true and gets written.
      /// </summary>
      private string refusalReason_;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public string RefusalReason {
        // When unset, reads return RefusalReasonDefaultValue instead of null, so callers who must
        // know whether a reason was sent should check HasRefusalReason.
        get { return refusalReason_ ?? RefusalReasonDefaultValue; }
        set {
          refusalReason_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }
      /// <summary>Gets whether the "refusalReason" field is set</summary>
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public bool HasRefusalReason {
        get { return refusalReason_ != null; }
      }
      /// <summary>Clears the value of the "refusalReason" field</summary>
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public void ClearRefusalReason() {
        // Setting the field back to null removes it from serialisation, size and hash.
        refusalReason_ = null;
      }

      /// <summary>Field number for the "wouldDelete" field.</summary>
      public const int WouldDeleteFieldNumber = 9;
      /// <summary>
      /// Field 9 follows the same rule as the other ulong fields: zero is omitted when writing and
      /// skipped when merging.
      /// </summary>
      private ulong wouldDelete_;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public ulong WouldDelete {
        get { return wouldDelete_; }
        set {
          wouldDelete_ = value;
        }
      }

      /// <summary>Field number for the "unverified" field.</summary>
      public const int UnverifiedFieldNumber = 10;
      private ulong unverified_;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public ulong Unverified {
        get { return unverified_; }
        set {
          unverified_ = value;
        }
      }

      /// <summary>Field number for the "onlySyncsOnScan" field.</summary>
      public const int OnlySyncsOnScanFieldNumber = 11;
      /// <summary>
      /// Field 11, written with tag 88, which is 11 &lt;&lt; 3 with varint wire type 0. As with
      /// IsSource, false is never written.
      /// </summary>
      private bool onlySyncsOnScan_;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public bool OnlySyncsOnScan {
        get { return onlySyncsOnScan_; }
        set {
          onlySyncsOnScan_ = value;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public override bool Equals(object other) {
        // The as cast yields null for any other type, and the typed overload returns false for
        // null.
        return Equals(other as BackupSyncPreviewReplica);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public bool Equals(BackupSyncPreviewReplica other) {
        // A null argument is never equal; the reference check that follows is a shortcut for
        // comparing an instance with itself.
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        // Fields are compared one by one, and the first difference returns false. The ulong and
        // bool fields compare by value, and the strings compare by content through the string
        // equality operator.
        if (Path != other.Path) return false;
        if (IsSource != other.IsSource) return false;
        if (OnlyHere != other.OnlyHere) return false;
        if (MissingHere != other.MissingHere) return false;
        if (Differ != other.Differ) return false;
        if (Same != other.Same) return false;
        if (FoldersOnlyHere != other.FoldersOnlyHere) return false;
        if (RefusalReason != other.RefusalReason) return false;
        if (WouldDelete != other.WouldDelete) return false;
        if (Unverified != other.Unverified) return false;
        if (OnlySyncsOnScan != other.OnlySyncsOnScan) return false;
        // Messages whose known fields match still differ if they carry different unrecognised
        // data.
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public override int GetHashCode() {
        // Starts at 1 and XORs in the hash of each non-default field only, so a message with all
        // fields at defaults and no unknown fields hashes to 1.
        int hash = 1;
        if (Path.Length != 0) hash ^= Path.GetHashCode();
        if (IsSource != false) hash ^= IsSource.GetHashCode();
        if (OnlyHere != 0UL) hash ^= OnlyHere.GetHashCode();
        if (MissingHere != 0UL) hash ^= MissingHere.GetHashCode();
        if (Differ != 0UL) hash ^= Differ.GetHashCode();
        if (Same != 0UL) hash ^= Same.GetHashCode();
        if (FoldersOnlyHere != 0UL) hash ^= FoldersOnlyHere.GetHashCode();
        // Uses presence rather than content, so a refusal reason that was set contributes even
        // when it is the default string.
        if (HasRefusalReason) hash ^= RefusalReason.GetHashCode();
        if (WouldDelete != 0UL) hash ^= WouldDelete.GetHashCode();
        if (Unverified != 0UL) hash ^= Unverified.GetHashCode();
        if (OnlySyncsOnScan != false) hash ^= OnlySyncsOnScan.GetHashCode();
        if (_unknownFields != null) {
          hash ^= _unknownFields.GetHashCode();
        }
        return hash;
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public override string ToString() {
        // Produces protobuf JSON for debugging, as the DebuggerDisplay attribute shows.
        return pb::JsonFormatter.ToDiagnosticString(this);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public void WriteTo(pb::CodedOutputStream output) {
        // Routes through WriteRawMessage to the IBufferMessage.InternalWriteTo path below, so
        // there is a single serialisation routine.
        output.WriteRawMessage(this);
      }
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
        // Each raw tag is (field number << 3) | wire type. 10 = 1 << 3 | 2 marks Path as
        // length-delimited; 16 = 2 << 3 | 0 marks IsSource as a varint. Every field number here is
        // 15 or less, so each tag fits in one byte.
        if (Path.Length != 0) {
          output.WriteRawTag(10);
          output.WriteString(Path);
        }
        if (IsSource != false) {
          output.WriteRawTag(16);
          output.WriteBool(IsSource);
        }
        if (OnlyHere != 0UL) {
          output.WriteRawTag(24);
          output.WriteUInt64(OnlyHere);
        }
        if (MissingHere != 0UL) {
          // 32 = 4 << 3 | 0: field 4, a varint. Tags 24 to 56 and 72 to 80 follow the same pattern
          // for the other ulong fields.
          output.WriteRawTag(32);
          output.WriteUInt64(MissingHere);
        }
        if (Differ != 0UL) {
          output.WriteRawTag(40);
          output.WriteUInt64(Differ);
        }
        if (Same != 0UL) {
          output.WriteRawTag(48);
          output.WriteUInt64(Same);
        }
        if (FoldersOnlyHere != 0UL) {
          output.WriteRawTag(56);
          output.WriteUInt64(FoldersOnlyHere);
        }
        // Written whenever present, unlike Path, so an explicitly empty reason still costs two
        // bytes: the tag 66 = 8 << 3 | 2 and a zero length.
        if (HasRefusalReason) {
          output.WriteRawTag(66);
          output.WriteString(RefusalReason);
        }
        if (WouldDelete != 0UL) {
          output.WriteRawTag(72);
          output.WriteUInt64(WouldDelete);
        }
        if (Unverified != 0UL) {
          output.WriteRawTag(80);
          output.WriteUInt64(Unverified);
        }
        if (OnlySyncsOnScan != false) {
          output.WriteRawTag(88);
          output.WriteBool(OnlySyncsOnScan);
        }
        // Unrecognised fields are appended after all known ones, in the order they were read.
        if (_unknownFields != null) {
          _unknownFields.WriteTo(ref output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public int CalculateSize() {
        // Must match InternalWriteTo byte for byte. Each leading 1 is the one-byte tag. For
        // example, Path "abc" adds 1 + (1 length byte + 3) = 5.
        int size = 0;
        if (Path.Length != 0) {
          size += 1 + pb::CodedOutputStream.ComputeStringSize(Path);
        }
        if (IsSource != false) {
          // A bool is always one tag byte plus one varint byte.
          size += 1 + 1;
        }
        if (OnlyHere != 0UL) {
          // Varint length grows with magnitude: OnlyHere = 300 needs 2 bytes, so this adds 3,
          // while any value up to 127 adds 2.
          size += 1 + pb::CodedOutputStream.ComputeUInt64Size(OnlyHere);
        }
        if (MissingHere != 0UL) {
          size += 1 + pb::CodedOutputStream.ComputeUInt64Size(MissingHere);
        }
        if (Differ != 0UL) {
          size += 1 + pb::CodedOutputStream.ComputeUInt64Size(Differ);
        }
        if (Same != 0UL) {
          size += 1 + pb::CodedOutputStream.ComputeUInt64Size(Same);
        }
        if (FoldersOnlyHere != 0UL) {
          size += 1 + pb::CodedOutputStream.ComputeUInt64Size(FoldersOnlyHere);
        }
        if (HasRefusalReason) {
          // Mirrors the presence rule in InternalWriteTo: counted whenever set, even when empty.
          size += 1 + pb::CodedOutputStream.ComputeStringSize(RefusalReason);
        }
        if (WouldDelete != 0UL) {
          size += 1 + pb::CodedOutputStream.ComputeUInt64Size(WouldDelete);
        }
        if (Unverified != 0UL) {
          size += 1 + pb::CodedOutputStream.ComputeUInt64Size(Unverified);
        }
        if (OnlySyncsOnScan != false) {
          size += 1 + 1;
        }
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public void MergeFrom(BackupSyncPreviewReplica other) {
        // Merging null is a no-op rather than an error.
        if (other == null) {
          return;
        }
        // Only non-default values in other overwrite this message. A zero, false or empty value in
        // other can never reset a field that is already set here.
        if (other.Path.Length != 0) {
          Path = other.Path;
        }
        if (other.IsSource != false) {
          IsSource = other.IsSource;
        }
        if (other.OnlyHere != 0UL) {
          OnlyHere = other.OnlyHere;
        }
        if (other.MissingHere != 0UL) {
          MissingHere = other.MissingHere;
        }
        if (other.Differ != 0UL) {
          Differ = other.Differ;
        }
        if (other.Same != 0UL) {
          Same = other.Same;
        }
        if (other.FoldersOnlyHere != 0UL) {
          FoldersOnlyHere = other.FoldersOnlyHere;
        }
        // Presence decides, so a reason explicitly set to empty in other replaces a non-empty
        // reason here.
        if (other.HasRefusalReason) {
          RefusalReason = other.RefusalReason;
        }
        if (other.WouldDelete != 0UL) {
          WouldDelete = other.WouldDelete;
        }
        if (other.Unverified != 0UL) {
          Unverified = other.Unverified;
        }
        if (other.OnlySyncsOnScan != false) {
          OnlySyncsOnScan = other.OnlySyncsOnScan;
        }
        // Unknown fields from both messages are combined, not replaced.
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public void MergeFrom(pb::CodedInputStream input) {
        // Delegates to InternalMergeFrom below, so fields already set are overwritten only by
        // fields present in the input.
        input.ReadRawMessage(this);
      }
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
        uint tag;
        // ReadTag returns 0 at the end of the input or the current length limit, which ends the
        // loop.
        while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 closes a group; returning leaves that tag to the caller that opened the
        // group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        // Matches on the whole tag, so a known field number with an unexpected wire type falls to
        // default. For example, field 1 sent as varint tag 8 is kept as an unknown field, not read
        // as Path.
        switch(tag) {
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            case 10: {
              // If a field appears more than once, each occurrence overwrites the last, so the
              // final value wins.
              Path = input.ReadString();
              break;
            }
            case 16: {
              IsSource = input.ReadBool();
              break;
            }
            case 24: {
              OnlyHere = input.ReadUInt64();
              break;
            }
            case 32: {
              MissingHere = input.ReadUInt64();
              break;
            }
            case 40: {
              Differ = input.ReadUInt64();
              break;
            }
            case 48: {
              Same = input.ReadUInt64();
              break;
            }
            case 56: {
              FoldersOnlyHere = input.ReadUInt64();
              break;
            }
            case 66: {
              // Any string read here, empty or not, sets presence for RefusalReason.
              RefusalReason = input.ReadString();
              break;
            }
            case 72: {
              WouldDelete = input.ReadUInt64();
              break;
            }
            case 80: {
              Unverified = input.ReadUInt64();
              break;
            }
            case 88: {
              OnlySyncsOnScan = input.ReadBool();
              break;
            }
          }
        }
      }
      /// <summary>
      /// The value RefusalReason returns while the field is unset.
      /// </summary>
      static readonly string RefusalReasonDefaultValue = "";

    }

    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class BackupSyncPreviewItem : pb::IMessage<BackupSyncPreviewItem>
        , pb::IBufferMessage
    {
      /// <summary>
      /// Same pattern as the replica parser: each parse starts from a new BackupSyncPreviewItem
      /// with default values.
      /// </summary>
      private static readonly pb::MessageParser<BackupSyncPreviewItem> _parser = new pb::MessageParser<BackupSyncPreviewItem>(() => new BackupSyncPreviewItem());
      private pb::UnknownFieldSet _unknownFields;

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public static pb::MessageParser<BackupSyncPreviewItem> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public static pbr::MessageDescriptor Descriptor {
        // Position 233 in the same descriptor list, directly after the replica message's 232.
        get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[233]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public BackupSyncPreviewItem() {
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public BackupSyncPreviewItem(BackupSyncPreviewItem other) : this() {
        // Two immutable strings and an enum value, so assignment gives a fully independent copy.
        // Unknown fields are cloned below.
        relativePath_ = other.relativePath_;
        replica_ = other.replica_;
        kind_ = other.kind_;
        _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public BackupSyncPreviewItem Clone() {
        return new BackupSyncPreviewItem(this);
      }

      /// <summary>Field number for the "relativePath" field.</summary>
      public const int RelativePathFieldNumber = 1;
      /// <summary>
      /// Never null: the setter rejects null, and an empty value is not written.
      /// </summary>
      private string relativePath_ = "";
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public string RelativePath {
        get { return relativePath_; }
        set {
          relativePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      /// <summary>Field number for the "replica" field.</summary>
      public const int ReplicaFieldNumber = 2;
      /// <summary>
      /// A plain string here, not a nested BackupSyncPreviewReplica message; it follows the same
      /// non-null, empty-is-unset rules as RelativePath.
      /// </summary>
      private string replica_ = "";
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public string Replica {
        get { return replica_; }
        set {
          replica_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      /// <summary>Field number for the "kind" field.</summary>
      public const int KindFieldNumber = 3;
      /// <summary>
      /// Defaults to OnlyHere because it is the enum's zero value, which proto3 treats as unset.
      /// </summary>
      private global::FenleNoSrv.Protos.BackupSyncPreviewItem.Types.Kind kind_ = global::FenleNoSrv.Protos.BackupSyncPreviewItem.Types.Kind.OnlyHere;
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public global::FenleNoSrv.Protos.BackupSyncPreviewItem.Types.Kind Kind {
        get { return kind_; }
        set {
          kind_ = value;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public override bool Equals(object other) {
        return Equals(other as BackupSyncPreviewItem);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public bool Equals(BackupSyncPreviewItem other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        // Kind compares by its numeric value, so two undefined numbers are equal only if they
        // match exactly.
        if (RelativePath != other.RelativePath) return false;
        if (Replica != other.Replica) return false;
        if (Kind != other.Kind) return false;
        return Equals(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public override int GetHashCode() {
        int hash = 1;
        if (RelativePath.Length != 0) hash ^= RelativePath.GetHashCode();
        if (Replica.Length != 0) hash ^= Replica.GetHashCode();
        // OnlyHere is skipped like any default, so Kind contributes to the hash only when it is
        // MissingHere, Differ or another non-zero value.
        if (Kind != global::FenleNoSrv.Protos.BackupSyncPreviewItem.Types.Kind.OnlyHere) hash ^= Kind.GetHashCode();
        if (_unknownFields != null) {
          hash ^= _unknownFields.GetHashCode();
        }
        return hash;
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public override string ToString() {
        return pb::JsonFormatter.ToDiagnosticString(this);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public void WriteTo(pb::CodedOutputStream output) {
        output.WriteRawMessage(this);
      }
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
        // Tag 10 is field 1 and tag 18 = 2 << 3 | 2 is field 2, both length-delimited strings. Tag
        // 24 below is field 3 as a varint enum.
        if (RelativePath.Length != 0) {
          output.WriteRawTag(10);
          output.WriteString(RelativePath);
        }
        if (Replica.Length != 0) {
          output.WriteRawTag(18);
          output.WriteString(Replica);
        }
        // OnlyHere is never written; a reader sees no field 3 and falls back to 0, which decodes
        // back to OnlyHere.
        if (Kind != global::FenleNoSrv.Protos.BackupSyncPreviewItem.Types.Kind.OnlyHere) {
          output.WriteRawTag(24);
          output.WriteEnum((int) Kind);
        }
        if (_unknownFields != null) {
          _unknownFields.WriteTo(ref output);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public int CalculateSize() {
        int size = 0;
        if (RelativePath.Length != 0) {
          size += 1 + pb::CodedOutputStream.ComputeStringSize(RelativePath);
        }
        if (Replica.Length != 0) {
          size += 1 + pb::CodedOutputStream.ComputeStringSize(Replica);
        }
        if (Kind != global::FenleNoSrv.Protos.BackupSyncPreviewItem.Types.Kind.OnlyHere) {
          // The defined values 0 to 2 each take one varint byte, so a set Kind adds 2 bytes.
          size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Kind);
        }
        if (_unknownFields != null) {
          size += _unknownFields.CalculateSize();
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public void MergeFrom(BackupSyncPreviewItem other) {
        if (other == null) {
          return;
        }
        if (other.RelativePath.Length != 0) {
          RelativePath = other.RelativePath;
        }
        if (other.Replica.Length != 0) {
          Replica = other.Replica;
        }
        // Merging cannot turn a MissingHere or Differ here back into OnlyHere, because OnlyHere in
        // other counts as unset.
        if (other.Kind != global::FenleNoSrv.Protos.BackupSyncPreviewItem.Types.Kind.OnlyHere) {
          Kind = other.Kind;
        }
        _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
      }

      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public void MergeFrom(pb::CodedInputStream input) {
        input.ReadRawMessage(this);
      }
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
        uint tag;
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
              RelativePath = input.ReadString();
              break;
            }
            case 18: {
              Replica = input.ReadString();
              break;
            }
            case 24: {
              // Casting the int to the enum accepts any number, so values outside the three
              // declared ones are stored as numbers and written back unchanged.
              Kind = (global::FenleNoSrv.Protos.BackupSyncPreviewItem.Types.Kind) input.ReadEnum();
              break;
            }
          }
        }
      }

      #region Nested types
      /// <summary>Container for nested types declared in the BackupSyncPreviewItem message type.</summary>
      [global::System.Diagnostics.DebuggerNonUserCode]
      [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
      public static class Types {
        /// <summary>
        /// The wire form of the item's kind. Zero is the default; the OriginalName attributes give
        /// each member's name as declared in the schema.
        /// </summary>
        public enum Kind {
          [pbr::OriginalName("OnlyHere")] OnlyHere = 0,
          [pbr::OriginalName("MissingHere")] MissingHere = 1,
          [pbr::OriginalName("Differ")] Differ = 2,
        }

      }
      #endregion

    }

}
#endregion Designer generated code

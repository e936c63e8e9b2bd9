/*
 * Defines a protobuf message with twelve fields: two strings, three flags, two unsigned counters,
 * three enums and an optional timestamp. Callers set values through the properties. CalculateSize
 * and InternalWriteTo encode the message, and InternalMergeFrom, reached through Parser or
 * MergeFrom(CodedInputStream), decodes it. Every field follows the proto3 rule that a default
 * value (empty string, false, zero, the zero enum member or a null timestamp) is not written, not
 * hashed and not copied by MergeFrom(BackupReplicaStatus). Tags this class does not recognise are
 * kept in _unknownFields, so they survive a parse followed by a write. The equality, hash, write,
 * size and both merge methods each walk the same fields, so a field change must be made in all of
 * them together.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenleNoSrv.Protos {

  #region Messages

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class BackupReplicaStatus : pb::IMessage<BackupReplicaStatus>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One shared parser for all callers. Its factory lambda builds a fresh, empty instance for
    /// each parse, and the parse then fills that instance through InternalMergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<BackupReplicaStatus> _parser = new pb::MessageParser<BackupReplicaStatus>(() => new BackupReplicaStatus());
    /// <summary>
    /// Stays null until an unrecognised tag is read or merged in, and every method that uses it
    /// checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<BackupReplicaStatus> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Returns the descriptor entry at a fixed position in FenleNoReflection's message list. That
      // position must match where this message sits in the schema, or reflection will describe the
      // wrong type.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[220]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Explicit interface member that lets code holding only an IMessage reach the same static
      // descriptor.
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupReplicaStatus() {
      // Runs the optional partial hook declared below. If no other part of this partial class
      // implements it, the call compiles away.
      OnConstruction();
    }

    /// <summary>
    /// Hook for custom initialisation. It runs in both constructors, because the copy constructor
    /// chains to this() before copying.
    /// </summary>
    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupReplicaStatus(BackupReplicaStatus other) : this() {
      path_ = other.path_;
      isSource_ = other.isSource_;
      state_ = other.state_;
      message_ = other.message_;
      // Only the timestamp is deep-cloned, because it is the only mutable reference field. Strings
      // are immutable and the other fields are value types, so plain assignment already gives the
      // copy its own state.
      lastFinishTime_ = other.lastFinishTime_ != null ? other.lastFinishTime_.Clone() : null;
      pendingChanges_ = other.pendingChanges_;
      watcherStatus_ = other.watcherStatus_;
      indexReady_ = other.indexReady_;
      versionScheme_ = other.versionScheme_;
      detection_ = other.detection_;
      openIssues_ = other.openIssues_;
      onlySyncsOnScan_ = other.onlySyncsOnScan_;
      // Unknown fields are cloned as well, so later merges into either message do not leak into
      // the other.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BackupReplicaStatus Clone() {
      // Returns an independent deep copy through the copy constructor, so changing the clone's
      // timestamp leaves this instance untouched.
      return new BackupReplicaStatus(this);
    }

    /// <summary>Field number for the "Path" field.</summary>
    public const int PathFieldNumber = 1;
    /// <summary>
    /// Starts as the empty string rather than null. The Length checks in the hash, write, size and
    /// merge methods depend on that.
    /// </summary>
    private string path_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Path {
      get { return path_; }
      set {
        // Rejects null with an ArgumentNullException. Use "" to clear the field.
        path_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "IsSource" field.</summary>
    public const int IsSourceFieldNumber = 2;
    private bool isSource_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsSource {
      get { return isSource_; }
      set {
        isSource_ = value;
      }
    }

    /// <summary>Field number for the "State" field.</summary>
    public const int StateFieldNumber = 3;
    /// <summary>
    /// The zero member of State is the default, so a message whose state is ReplicaIdle carries no
    /// State bytes on the wire.
    /// </summary>
    private global::FenleNoSrv.Protos.BackupReplicaStatus.Types.State state_ = global::FenleNoSrv.Protos.BackupReplicaStatus.Types.State.ReplicaIdle;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.BackupReplicaStatus.Types.State State {
      get { return state_; }
      set {
        state_ = value;
      }
    }

    /// <summary>Field number for the "Message" field.</summary>
    public const int MessageFieldNumber = 4;
    private string message_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Message {
      get { return message_; }
      set {
        message_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "LastFinishTime" field.</summary>
    public const int LastFinishTimeFieldNumber = 5;
    /// <summary>
    /// Null means the timestamp is absent, and absence is the only default this field has. A
    /// timestamp set to zero is not null, so it is still written.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp lastFinishTime_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp LastFinishTime {
      get { return lastFinishTime_; }
      set {
        lastFinishTime_ = value;
      }
    }

    /// <summary>Field number for the "PendingChanges" field.</summary>
    public const int PendingChangesFieldNumber = 6;
    /// <summary>
    /// Unsigned and encoded as a varint, so small counts take fewer bytes. For example, 5 takes one
    /// byte and 300 takes two.
    /// </summary>
    private uint pendingChanges_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint PendingChanges {
      get { return pendingChanges_; }
      set {
        pendingChanges_ = value;
      }
    }

    /// <summary>Field number for the "WatcherStatus" field.</summary>
    public const int WatcherStatusFieldNumber = 7;
    /// <summary>
    /// This enum type comes from a different message, BackupStatus. Its WatcherOff member is
    /// treated as the default here.
    /// </summary>
    private global::FenleNoSrv.Protos.BackupStatus.Types.FileWatchStatus watcherStatus_ = global::FenleNoSrv.Protos.BackupStatus.Types.FileWatchStatus.WatcherOff;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.BackupStatus.Types.FileWatchStatus WatcherStatus {
      get { return watcherStatus_; }
      set {
        watcherStatus_ = value;
      }
    }

    /// <summary>Field number for the "IndexReady" field.</summary>
    public const int IndexReadyFieldNumber = 8;
    private bool indexReady_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IndexReady {
      get { return indexReady_; }
      set {
        indexReady_ = value;
      }
    }

    /// <summary>Field number for the "VersionScheme" field.</summary>
    public const int VersionSchemeFieldNumber = 9;
    /// <summary>
    /// ObjectId is the zero member of Scheme, so it is the default that is never serialised.
    /// </summary>
    private global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Scheme versionScheme_ = global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Scheme.ObjectId;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Scheme VersionScheme {
      get { return versionScheme_; }
      set {
        versionScheme_ = value;
      }
    }

    /// <summary>Field number for the "Detection" field.</summary>
    public const int DetectionFieldNumber = 10;
    /// <summary>
    /// DetectScan is the zero member of Detection and acts as the default.
    /// </summary>
    private global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Detection detection_ = global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Detection.DetectScan;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Detection Detection {
      get { return detection_; }
      set {
        detection_ = value;
      }
    }

    /// <summary>Field number for the "OpenIssues" field.</summary>
    public const int OpenIssuesFieldNumber = 11;
    private uint openIssues_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint OpenIssues {
      get { return openIssues_; }
      set {
        openIssues_ = value;
      }
    }

    /// <summary>Field number for the "OnlySyncsOnScan" field.</summary>
    public const int OnlySyncsOnScanFieldNumber = 12;
    private bool onlySyncsOnScan_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool OnlySyncsOnScan {
      get { return onlySyncsOnScan_; }
      set {
        onlySyncsOnScan_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as-cast turns any other type, or null, into null, which the typed overload then
      // rejects.
      return Equals(other as BackupReplicaStatus);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(BackupReplicaStatus other) {
      // A null argument is never equal. The same-reference check below skips the field walk for
      // the common self-comparison.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Path != other.Path) return false;
      if (IsSource != other.IsSource) return false;
      if (State != other.State) return false;
      if (Message != other.Message) return false;
      // object.Equals handles the case where either timestamp is null: two nulls are equal, and
      // one null against one set timestamp is not.
      if (!object.Equals(LastFinishTime, other.LastFinishTime)) return false;
      if (PendingChanges != other.PendingChanges) return false;
      if (WatcherStatus != other.WatcherStatus) return false;
      if (IndexReady != other.IndexReady) return false;
      if (VersionScheme != other.VersionScheme) return false;
      if (Detection != other.Detection) return false;
      if (OpenIssues != other.OpenIssues) return false;
      if (OnlySyncsOnScan != other.OnlySyncsOnScan) return false;
      // Unknown fields count toward equality, so two messages with the same known values but
      // different unknown tags are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Only non-default fields are XORed into the hash. Equal messages therefore hash alike, and
      // a message with every field at its default and no unknown fields hashes to 1.
      int hash = 1;
      if (Path.Length != 0) hash ^= Path.GetHashCode();
      if (IsSource != false) hash ^= IsSource.GetHashCode();
      if (State != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.State.ReplicaIdle) hash ^= State.GetHashCode();
      if (Message.Length != 0) hash ^= Message.GetHashCode();
      // Tests the backing field directly so the hash reflects only whether a timestamp is present,
      // before calling its own hash.
      if (lastFinishTime_ != null) hash ^= LastFinishTime.GetHashCode();
      if (PendingChanges != 0) hash ^= PendingChanges.GetHashCode();
      if (WatcherStatus != global::FenleNoSrv.Protos.BackupStatus.Types.FileWatchStatus.WatcherOff) hash ^= WatcherStatus.GetHashCode();
      if (IndexReady != false) hash ^= IndexReady.GetHashCode();
      if (VersionScheme != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Scheme.ObjectId) hash ^= VersionScheme.GetHashCode();
      if (Detection != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Detection.DetectScan) hash ^= Detection.GetHashCode();
      if (OpenIssues != 0) hash ^= OpenIssues.GetHashCode();
      if (OnlySyncsOnScan != false) hash ^= OnlySyncsOnScan.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // ToString gives the diagnostic JSON form, which the DebuggerDisplay attribute on the class
      // shows in the debugger.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to the library, which calls InternalWriteTo below through the IBufferMessage
      // interface.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each field is written only when it is not the default. A message with every field at its
      // default and no unknown fields therefore encodes to zero bytes.
      if (Path.Length != 0) {
        // Each tag is (field number << 3) | wire type. Path is field 1 with the length-delimited
        // wire type 2, so the tag is 8 + 2 = 10. IsSource is field 2 with varint wire type 0, so
        // its tag is 16.
        output.WriteRawTag(10);
        output.WriteString(Path);
      }
      if (IsSource != false) {
        output.WriteRawTag(16);
        output.WriteBool(IsSource);
      }
      if (State != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.State.ReplicaIdle) {
        output.WriteRawTag(24);
        // Enums are written as their int value. For example, ReplicaHeld is sent as the bytes 24
        // and 3.
        output.WriteEnum((int) State);
      }
      if (Message.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(Message);
      }
      if (lastFinishTime_ != null) {
        // The timestamp is field 5 with length-delimited wire type 2, giving tag 42. WriteMessage
        // puts its length before its own fields.
        output.WriteRawTag(42);
        output.WriteMessage(LastFinishTime);
      }
      if (PendingChanges != 0) {
        output.WriteRawTag(48);
        output.WriteUInt32(PendingChanges);
      }
      if (WatcherStatus != global::FenleNoSrv.Protos.BackupStatus.Types.FileWatchStatus.WatcherOff) {
        output.WriteRawTag(56);
        output.WriteEnum((int) WatcherStatus);
      }
      if (IndexReady != false) {
        output.WriteRawTag(64);
        output.WriteBool(IndexReady);
      }
      if (VersionScheme != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Scheme.ObjectId) {
        output.WriteRawTag(72);
        output.WriteEnum((int) VersionScheme);
      }
      if (Detection != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Detection.DetectScan) {
        output.WriteRawTag(80);
        output.WriteEnum((int) Detection);
      }
      if (OpenIssues != 0) {
        output.WriteRawTag(88);
        output.WriteUInt32(OpenIssues);
      }
      if (OnlySyncsOnScan != false) {
        output.WriteRawTag(96);
        output.WriteBool(OnlySyncsOnScan);
      }
      // Unknown fields are written last, after all known fields, in the order they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Path.Length != 0) {
        // Every tag here fits in a single byte because all field numbers are below 16, which gives
        // the leading 1. For example, Path "abc" costs 1 tag byte, 1 length byte and 3 data bytes,
        // so 5 in all.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Path);
      }
      if (IsSource != false) {
        // A bool always costs one tag byte and one value byte. The conditions in this method must
        // mirror InternalWriteTo, or the length written before an embedded copy of this message
        // will be wrong.
        size += 1 + 1;
      }
      if (State != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.State.ReplicaIdle) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) State);
      }
      if (Message.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Message);
      }
      if (lastFinishTime_ != null) {
        // ComputeMessageSize includes the timestamp's own length prefix as well as its body.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastFinishTime);
      }
      if (PendingChanges != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(PendingChanges);
      }
      if (WatcherStatus != global::FenleNoSrv.Protos.BackupStatus.Types.FileWatchStatus.WatcherOff) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) WatcherStatus);
      }
      if (IndexReady != false) {
        size += 1 + 1;
      }
      if (VersionScheme != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Scheme.ObjectId) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) VersionScheme);
      }
      if (Detection != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Detection.DetectScan) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Detection);
      }
      if (OpenIssues != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(OpenIssues);
      }
      if (OnlySyncsOnScan != false) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        // The unknown fields report their own size, tags included, so no extra tag byte is added
        // for them.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(BackupReplicaStatus other) {
      // Merging from null does nothing.
      if (other == null) {
        return;
      }
      if (other.Path.Length != 0) {
        // Only non-default values overwrite. This means a merge can never clear a field: if other
        // has IsSource false, a true IsSource here stays true.
        Path = other.Path;
      }
      if (other.IsSource != false) {
        IsSource = other.IsSource;
      }
      if (other.State != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.State.ReplicaIdle) {
        State = other.State;
      }
      if (other.Message.Length != 0) {
        Message = other.Message;
      }
      // When other has a timestamp, it is merged into the existing one field by field rather than
      // replacing it. One is created first if this message has none.
      if (other.lastFinishTime_ != null) {
        if (lastFinishTime_ == null) {
          LastFinishTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        LastFinishTime.MergeFrom(other.LastFinishTime);
      }
      if (other.PendingChanges != 0) {
        PendingChanges = other.PendingChanges;
      }
      if (other.WatcherStatus != global::FenleNoSrv.Protos.BackupStatus.Types.FileWatchStatus.WatcherOff) {
        WatcherStatus = other.WatcherStatus;
      }
      if (other.IndexReady != false) {
        IndexReady = other.IndexReady;
      }
      if (other.VersionScheme != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Scheme.ObjectId) {
        VersionScheme = other.VersionScheme;
      }
      if (other.Detection != global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Detection.DetectScan) {
        Detection = other.Detection;
      }
      if (other.OpenIssues != 0) {
        OpenIssues = other.OpenIssues;
      }
      if (other.OnlySyncsOnScan != false) {
        OnlySyncsOnScan = other.OnlySyncsOnScan;
      }
      // Unknown fields from both messages are combined, and a null on either side is allowed.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // The library reads from the stream and calls InternalMergeFrom below. Reading into an
      // instance that already has values merges into it rather than resetting it.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // A tag of 0 means the input has ended. Fields may arrive in any order, and a scalar that
      // appears more than once keeps its last value.
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 is an end-group marker. Hitting it stops the read and leaves the fields
      // decoded so far in place.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // The switch matches the whole tag, wire type included. A known field number sent with
            // an unexpected wire type, such as tag 8 for Path, therefore lands here and is kept as
            // an unknown field.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            Path = input.ReadString();
            break;
          }
          case 16: {
            IsSource = input.ReadBool();
            break;
          }
          case 24: {
            // The int is cast without any range check, so a number outside the declared members,
            // such as 7, is kept as that raw value and written back out unchanged.
            State = (global::FenleNoSrv.Protos.BackupReplicaStatus.Types.State) input.ReadEnum();
            break;
          }
          case 34: {
            Message = input.ReadString();
            break;
          }
          case 42: {
            // Like MergeFrom, a repeated timestamp field merges into the existing timestamp
            // instead of replacing it.
            if (lastFinishTime_ == null) {
              LastFinishTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(LastFinishTime);
            break;
          }
          case 48: {
            PendingChanges = input.ReadUInt32();
            break;
          }
          case 56: {
            WatcherStatus = (global::FenleNoSrv.Protos.BackupStatus.Types.FileWatchStatus) input.ReadEnum();
            break;
          }
          case 64: {
            IndexReady = input.ReadBool();
            break;
          }
          case 72: {
            VersionScheme = (global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Scheme) input.ReadEnum();
            break;
          }
          case 80: {
            Detection = (global::FenleNoSrv.Protos.BackupReplicaStatus.Types.Detection) input.ReadEnum();
            break;
          }
          case 88: {
            OpenIssues = input.ReadUInt32();
            break;
          }
          case 96: {
            OnlySyncsOnScan = input.ReadBool();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the BackupReplicaStatus message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static partial class Types {
      /// <summary>
      /// The value 0 is the default and is never written. The OriginalName attribute records the
      /// schema name that JSON formatting uses.
      /// </summary>
      public enum State {
        [pbr::OriginalName("ReplicaIdle")] ReplicaIdle = 0,
        [pbr::OriginalName("ReplicaScanning")] ReplicaScanning = 1,
        [pbr::OriginalName("ReplicaOffline")] ReplicaOffline = 2,
        [pbr::OriginalName("ReplicaHeld")] ReplicaHeld = 3,
        [pbr::OriginalName("ReplicaError")] ReplicaError = 4,
      }

      /// <summary>
      /// The C# member names drop the prefix that the schema names carry, for example ObjectId for
      /// SchemeObjectId. JSON output uses the OriginalName value.
      /// </summary>
      public enum Scheme {
        [pbr::OriginalName("SchemeObjectId")] ObjectId = 0,
        [pbr::OriginalName("SchemePathMtime")] PathMtime = 1,
      }

      /// <summary>
      /// DetectScan, the value 0, is the default that InternalWriteTo and CalculateSize skip.
      /// </summary>
      public enum Detection {
        [pbr::OriginalName("DetectScan")] DetectScan = 0,
        [pbr::OriginalName("DetectScanAndEvents")] DetectScanAndEvents = 1,
        [pbr::OriginalName("DetectWatch")] DetectWatch = 2,
      }

    }
    #endregion

  }

  #endregion

}

#endregion Designer generated code

/*
 * Holds one copy or move task as a protobuf message and converts it to and from the protobuf wire
 * format. The message carries the mode, source and destination paths, a status, per-task file,
 * folder and byte counters, a pause flag, a list of TaskError entries, and optional start and end
 * timestamps. InternalWriteTo and CalculateSize follow the same rules: scalars still at their
 * default value are left out, and each present field costs a tag plus its value. Parsing with
 * InternalMergeFrom and merging with MergeFrom both overwrite scalars, append errors and merge
 * timestamps in place. Fields the parser does not recognise are kept in _unknownFields and written
 * back out.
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
  /// ---------------------------------------------------------------------------
  /// 拷贝 / 移动任务
  /// ---------------------------------------------------------------------------
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed class CopyTask : pb::IMessage<CopyTask>, pb::IBufferMessage {
    /// <summary>
    /// Shared parser whose factory creates a fresh empty CopyTask for each parse, which is then
    /// filled through MergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<CopyTask> _parser = new pb::MessageParser<CopyTask>(() => new CopyTask());
    /// <summary>
    /// Stays null until parsing or merging meets a tag with no matching case; when non-null it
    /// takes part in equality, hashing, sizing and writing.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "task_mode" field.</summary>
    public const int TaskModeFieldNumber = 2;
    /// <summary>
    /// Copy is enum value 0, the proto3 default, so a task in Copy mode writes no bytes for this
    /// field.
    /// </summary>
    private global::FenleNoSrv.Protos.CopyTask.Types.TaskMode taskMode_ = global::FenleNoSrv.Protos.CopyTask.Types.TaskMode.Copy;

    /// <summary>Field number for the "source_path" field.</summary>
    public const int SourcePathFieldNumber = 3;

    /// <summary>Field number for the "dest_path" field.</summary>
    public const int DestPathFieldNumber = 4;

    /// <summary>Field number for the "status" field.</summary>
    public const int StatusFieldNumber = 5;
    /// <summary>
    /// Pending is enum value 0, so a new or reset task omits status on the wire and reads back as
    /// Pending.
    /// </summary>
    private global::FenleNoSrv.Protos.CopyTask.Types.TaskStatus status_ = global::FenleNoSrv.Protos.CopyTask.Types.TaskStatus.Pending;

    /// <summary>Field number for the "total_folders" field.</summary>
    public const int TotalFoldersFieldNumber = 6;
    /// <summary>
    /// This and the other ulong counters start at zero, and zero is treated as "absent": such a
    /// field is not written, does not affect the hash and is not copied by MergeFrom.
    /// </summary>
    private ulong totalFolders_;

    /// <summary>Field number for the "total_files" field.</summary>
    public const int TotalFilesFieldNumber = 7;
    private ulong totalFiles_;

    /// <summary>Field number for the "failed_folders" field.</summary>
    public const int FailedFoldersFieldNumber = 8;
    private ulong failedFolders_;

    /// <summary>Field number for the "failed_files" field.</summary>
    public const int FailedFilesFieldNumber = 9;
    private ulong failedFiles_;

    /// <summary>Field number for the "uploaded_files" field.</summary>
    public const int UploadedFilesFieldNumber = 10;
    private ulong uploadedFiles_;

    /// <summary>Field number for the "cancelled_files" field.</summary>
    public const int CancelledFilesFieldNumber = 11;
    private ulong cancelledFiles_;

    /// <summary>Field number for the "skipped_files" field.</summary>
    public const int SkippedFilesFieldNumber = 16;
    private ulong skippedFiles_;

    /// <summary>Field number for the "total_bytes" field.</summary>
    public const int TotalBytesFieldNumber = 12;
    private ulong totalBytes_;

    /// <summary>Field number for the "uploaded_bytes" field.</summary>
    public const int UploadedBytesFieldNumber = 13;
    private ulong uploadedBytes_;

    /// <summary>Field number for the "paused" field.</summary>
    public const int PausedFieldNumber = 14;
    private bool paused_;

    /// <summary>Field number for the "errors" field.</summary>
    public const int ErrorsFieldNumber = 15;
    /// <summary>
    /// Tag 122 is field 15 shifted left three bits with wire type 2 (length-delimited), so each
    /// TaskError is written as its own tagged, length-prefixed entry.
    /// </summary>
    private static readonly pb::FieldCodec<global::FenleNoSrv.Protos.TaskError> _repeated_errors_codec
        = pb::FieldCodec.ForMessage(122, global::FenleNoSrv.Protos.TaskError.Parser);
    /// <summary>
    /// Readonly and never null; callers change the list in place through Errors because there is no
    /// setter.
    /// </summary>
    private readonly pbc::RepeatedField<global::FenleNoSrv.Protos.TaskError> errors_ = new pbc::RepeatedField<global::FenleNoSrv.Protos.TaskError>();

    /// <summary>Field number for the "start_time" field.</summary>
    public const int StartTimeFieldNumber = 17;
    /// <summary>
    /// Null means the timestamp is not set, which differs from a zero Timestamp: a null value is
    /// skipped on write, while a set one is written even if its seconds and nanos are zero.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp startTime_;

    /// <summary>Field number for the "end_time" field.</summary>
    public const int EndTimeFieldNumber = 18;
    private global::Google.Protobuf.WellKnownTypes.Timestamp endTime_;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<CopyTask> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The descriptor is taken by position from the message list of the FenleNoReflection file
      // descriptor, so this index must match where CopyTask sits in that list.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[95]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CopyTask() {
    }

    /// <summary>
    /// The copy constructor gives the new object its own errors list and its own timestamp
    /// instances, so later changes to either object do not affect the other; strings are shared
    /// because they are immutable.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CopyTask(CopyTask other) : this() {
      taskMode_ = other.taskMode_;
      sourcePath_ = other.sourcePath_;
      destPath_ = other.destPath_;
      status_ = other.status_;
      totalFolders_ = other.totalFolders_;
      totalFiles_ = other.totalFiles_;
      failedFolders_ = other.failedFolders_;
      failedFiles_ = other.failedFiles_;
      uploadedFiles_ = other.uploadedFiles_;
      cancelledFiles_ = other.cancelledFiles_;
      skippedFiles_ = other.skippedFiles_;
      totalBytes_ = other.totalBytes_;
      uploadedBytes_ = other.uploadedBytes_;
      paused_ = other.paused_;
      errors_ = other.errors_.Clone();
      // A null timestamp stays null in the copy instead of becoming an empty Timestamp, so the
      // copy reports the same presence as the source.
      startTime_ = other.startTime_ != null ? other.startTime_.Clone() : null;
      endTime_ = other.endTime_ != null ? other.endTime_.Clone() : null;
      // Unknown fields are copied too, so a clone writes back any data it does not understand.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CopyTask Clone() {
      // Clone creates a new object through the copy constructor, so it has the same independence
      // from the source.
      return new CopyTask(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.CopyTask.Types.TaskMode TaskMode {
      get { return taskMode_; }
      set {
        taskMode_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SourcePath {
      get { return sourcePath_; }
      set {
        // Assigning null throws rather than storing it. This keeps the path strings non-null, so
        // checks such as SourcePath.Length elsewhere need no null test.
        sourcePath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>
    /// The empty string is the default and counts as "not set": it is neither written nor merged.
    /// </summary>
    private string sourcePath_ = "";

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string DestPath {
      get { return destPath_; }
      set {
        destPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    private string destPath_ = "";

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.CopyTask.Types.TaskStatus Status {
      get { return status_; }
      set {
        status_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong TotalFolders {
      get { return totalFolders_; }
      set {
        totalFolders_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong TotalFiles {
      get { return totalFiles_; }
      set {
        totalFiles_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong FailedFolders {
      get { return failedFolders_; }
      set {
        failedFolders_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong FailedFiles {
      get { return failedFiles_; }
      set {
        failedFiles_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong UploadedFiles {
      get { return uploadedFiles_; }
      set {
        uploadedFiles_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong CancelledFiles {
      get { return cancelledFiles_; }
      set {
        cancelledFiles_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong SkippedFiles {
      get { return skippedFiles_; }
      set {
        skippedFiles_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong TotalBytes {
      get { return totalBytes_; }
      set {
        totalBytes_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong UploadedBytes {
      get { return uploadedBytes_; }
      set {
        uploadedBytes_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Paused {
      get { return paused_; }
      set {
        paused_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::FenleNoSrv.Protos.TaskError> Errors {
      // The getter always returns the same list instance; add or remove TaskError entries on it
      // directly.
      get { return errors_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp StartTime {
      get { return startTime_; }
      set {
        // Null is accepted here and clears the start time; a non-null value is stored by
        // reference, not copied.
        startTime_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp EndTime {
      get { return endTime_; }
      set {
        endTime_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // Any argument that is not a CopyTask becomes null through the cast and therefore compares
      // unequal.
      return Equals(other as CopyTask);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(CopyTask other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared one by one, and the method returns false at the first difference.
      if (TaskMode != other.TaskMode) return false;
      if (SourcePath != other.SourcePath) return false;
      if (DestPath != other.DestPath) return false;
      if (Status != other.Status) return false;
      if (TotalFolders != other.TotalFolders) return false;
      if (TotalFiles != other.TotalFiles) return false;
      if (FailedFolders != other.FailedFolders) return false;
      if (FailedFiles != other.FailedFiles) return false;
      if (UploadedFiles != other.UploadedFiles) return false;
      if (CancelledFiles != other.CancelledFiles) return false;
      if (SkippedFiles != other.SkippedFiles) return false;
      if (TotalBytes != other.TotalBytes) return false;
      if (UploadedBytes != other.UploadedBytes) return false;
      if (Paused != other.Paused) return false;
      // Compares the error lists element by element in order, so the same errors in a different
      // order are unequal.
      if(!errors_.Equals(other.errors_)) return false;
      // object.Equals counts two null timestamps as equal and a null against a set timestamp as
      // unequal.
      if (!object.Equals(StartTime, other.StartTime)) return false;
      if (!object.Equals(EndTime, other.EndTime)) return false;
      // Unknown fields also count, so two tasks with identical known fields but different unknown
      // data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only the fields that differ from their default, so an empty
      // CopyTask hashes to 1 XOR the hash of the empty error list.
      int hash = 1;
      if (TaskMode != global::FenleNoSrv.Protos.CopyTask.Types.TaskMode.Copy) hash ^= TaskMode.GetHashCode();
      if (SourcePath.Length != 0) hash ^= SourcePath.GetHashCode();
      if (DestPath.Length != 0) hash ^= DestPath.GetHashCode();
      if (Status != global::FenleNoSrv.Protos.CopyTask.Types.TaskStatus.Pending) hash ^= Status.GetHashCode();
      if (TotalFolders != 0UL) hash ^= TotalFolders.GetHashCode();
      if (TotalFiles != 0UL) hash ^= TotalFiles.GetHashCode();
      if (FailedFolders != 0UL) hash ^= FailedFolders.GetHashCode();
      if (FailedFiles != 0UL) hash ^= FailedFiles.GetHashCode();
      if (UploadedFiles != 0UL) hash ^= UploadedFiles.GetHashCode();
      if (CancelledFiles != 0UL) hash ^= CancelledFiles.GetHashCode();
      if (SkippedFiles != 0UL) hash ^= SkippedFiles.GetHashCode();
      if (TotalBytes != 0UL) hash ^= TotalBytes.GetHashCode();
      if (UploadedBytes != 0UL) hash ^= UploadedBytes.GetHashCode();
      if (Paused != false) hash ^= Paused.GetHashCode();
      // The error list is always mixed in, even when empty, because RepeatedField supplies its own
      // content-based hash.
      hash ^= errors_.GetHashCode();
      if (startTime_ != null) hash ^= StartTime.GetHashCode();
      if (endTime_ != null) hash ^= EndTime.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Produces the diagnostic JSON form of the message, which is useful for logs and the
      // debugger view named in the class attribute.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage sends the write through the buffer path, which ends up in InternalWriteTo
      // below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 16 is field 2 with wire type 0 (varint); the enum is written as its integer value.
      if (TaskMode != global::FenleNoSrv.Protos.CopyTask.Types.TaskMode.Copy) {
        output.WriteRawTag(16);
        output.WriteEnum((int) TaskMode);
      }
      if (SourcePath.Length != 0) {
        // Tag 26 is field 3 with wire type 2; WriteString writes a length prefix followed by the
        // UTF-8 bytes.
        output.WriteRawTag(26);
        output.WriteString(SourcePath);
      }
      if (DestPath.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(DestPath);
      }
      if (Status != global::FenleNoSrv.Protos.CopyTask.Types.TaskStatus.Pending) {
        output.WriteRawTag(40);
        output.WriteEnum((int) Status);
      }
      if (TotalFolders != 0UL) {
        output.WriteRawTag(48);
        output.WriteUInt64(TotalFolders);
      }
      if (TotalFiles != 0UL) {
        output.WriteRawTag(56);
        output.WriteUInt64(TotalFiles);
      }
      if (FailedFolders != 0UL) {
        output.WriteRawTag(64);
        output.WriteUInt64(FailedFolders);
      }
      if (FailedFiles != 0UL) {
        output.WriteRawTag(72);
        output.WriteUInt64(FailedFiles);
      }
      if (UploadedFiles != 0UL) {
        output.WriteRawTag(80);
        output.WriteUInt64(UploadedFiles);
      }
      if (CancelledFiles != 0UL) {
        output.WriteRawTag(88);
        output.WriteUInt64(CancelledFiles);
      }
      if (TotalBytes != 0UL) {
        output.WriteRawTag(96);
        output.WriteUInt64(TotalBytes);
      }
      if (UploadedBytes != 0UL) {
        output.WriteRawTag(104);
        output.WriteUInt64(UploadedBytes);
      }
      // A bool is written only when true, so a false pause flag costs no bytes.
      if (Paused != false) {
        output.WriteRawTag(112);
        output.WriteBool(Paused);
      }
      // Writes each TaskError with tag 122 in list order; an empty list writes nothing.
      errors_.WriteTo(ref output, _repeated_errors_codec);
      // Fields are written in field-number order, so SkippedFiles (16) comes after errors (15)
      // even though it is declared earlier.
      if (SkippedFiles != 0UL) {
        // Field 16 with wire type 0 gives tag 128, which does not fit in one varint byte, so it is
        // split into 128 (low bits 0 plus a continuation bit) and 1.
        output.WriteRawTag(128, 1);
        output.WriteUInt64(SkippedFiles);
      }
      if (startTime_ != null) {
        // Field 17 with wire type 2 gives tag 138, which is written as the two varint bytes 138
        // and 1.
        output.WriteRawTag(138, 1);
        output.WriteMessage(StartTime);
      }
      if (endTime_ != null) {
        output.WriteRawTag(146, 1);
        output.WriteMessage(EndTime);
      }
      // Unknown fields go last, after all known fields.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must match InternalWriteTo byte for byte, with the same default checks and tag widths,
      // because the size is used to size buffers and length prefixes.
      int size = 0;
      if (TaskMode != global::FenleNoSrv.Protos.CopyTask.Types.TaskMode.Copy) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) TaskMode);
      }
      if (SourcePath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SourcePath);
      }
      if (DestPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DestPath);
      }
      if (Status != global::FenleNoSrv.Protos.CopyTask.Types.TaskStatus.Pending) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Status);
      }
      if (TotalFolders != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(TotalFolders);
      }
      if (TotalFiles != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(TotalFiles);
      }
      if (FailedFolders != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(FailedFolders);
      }
      if (FailedFiles != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(FailedFiles);
      }
      if (UploadedFiles != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(UploadedFiles);
      }
      if (CancelledFiles != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(CancelledFiles);
      }
      if (SkippedFiles != 0UL) {
        // 2 rather than 1 because the tag for field 16 takes two varint bytes; the same applies to
        // the two timestamp fields.
        size += 2 + pb::CodedOutputStream.ComputeUInt64Size(SkippedFiles);
      }
      if (TotalBytes != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(TotalBytes);
      }
      if (UploadedBytes != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(UploadedBytes);
      }
      if (Paused != false) {
        // One byte for tag 112 and one byte for the true value.
        size += 1 + 1;
      }
      size += errors_.CalculateSize(_repeated_errors_codec);
      if (startTime_ != null) {
        // ComputeMessageSize covers the length prefix and the nested Timestamp body; the 2 is the
        // two-byte tag for field 17.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(StartTime);
      }
      if (endTime_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(EndTime);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(CopyTask other) {
      // Merging from null does nothing rather than throwing.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so a merge can never reset a field. For example, if
      // this task has TotalFiles 5 and other has 0, the result keeps 5.
      if (other.TaskMode != global::FenleNoSrv.Protos.CopyTask.Types.TaskMode.Copy) {
        TaskMode = other.TaskMode;
      }
      if (other.SourcePath.Length != 0) {
        SourcePath = other.SourcePath;
      }
      if (other.DestPath.Length != 0) {
        DestPath = other.DestPath;
      }
      if (other.Status != global::FenleNoSrv.Protos.CopyTask.Types.TaskStatus.Pending) {
        Status = other.Status;
      }
      if (other.TotalFolders != 0UL) {
        TotalFolders = other.TotalFolders;
      }
      if (other.TotalFiles != 0UL) {
        TotalFiles = other.TotalFiles;
      }
      if (other.FailedFolders != 0UL) {
        FailedFolders = other.FailedFolders;
      }
      if (other.FailedFiles != 0UL) {
        FailedFiles = other.FailedFiles;
      }
      if (other.UploadedFiles != 0UL) {
        UploadedFiles = other.UploadedFiles;
      }
      if (other.CancelledFiles != 0UL) {
        CancelledFiles = other.CancelledFiles;
      }
      if (other.SkippedFiles != 0UL) {
        SkippedFiles = other.SkippedFiles;
      }
      if (other.TotalBytes != 0UL) {
        TotalBytes = other.TotalBytes;
      }
      if (other.UploadedBytes != 0UL) {
        UploadedBytes = other.UploadedBytes;
      }
      if (other.Paused != false) {
        Paused = other.Paused;
      }
      // Errors are appended, not replaced, so merging the same source twice duplicates its
      // entries.
      errors_.Add(other.errors_);
      if (other.startTime_ != null) {
        // When only other has a start time, an empty Timestamp is created first, and other's
        // seconds and nanos are then merged into it.
        if (startTime_ == null) {
          StartTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        StartTime.MergeFrom(other.StartTime);
      }
      if (other.endTime_ != null) {
        if (endTime_ == null) {
          EndTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        EndTime.MergeFrom(other.EndTime);
      }
      // Unknown fields from both sides are combined rather than one set replacing the other.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage reads from the stream and dispatches to InternalMergeFrom, merging into the
      // current contents rather than clearing them first.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group; returning here lets the caller handle it.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
            default:
              // Unrecognised tags are kept, including a known field number that arrives with a
              // different wire type, since its tag then matches no case.
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
          case 16: {
            // The integer is cast directly, so an enum number with no named member is kept as that
            // raw value.
            TaskMode = (global::FenleNoSrv.Protos.CopyTask.Types.TaskMode) input.ReadEnum();
            break;
          }
          case 26: {
            // If a field appears more than once, the last value read wins, as with every scalar
            // case here.
            SourcePath = input.ReadString();
            break;
          }
          case 34: {
            DestPath = input.ReadString();
            break;
          }
          case 40: {
            Status = (global::FenleNoSrv.Protos.CopyTask.Types.TaskStatus) input.ReadEnum();
            break;
          }
          case 48: {
            TotalFolders = input.ReadUInt64();
            break;
          }
          case 56: {
            TotalFiles = input.ReadUInt64();
            break;
          }
          case 64: {
            FailedFolders = input.ReadUInt64();
            break;
          }
          case 72: {
            FailedFiles = input.ReadUInt64();
            break;
          }
          case 80: {
            UploadedFiles = input.ReadUInt64();
            break;
          }
          case 88: {
            CancelledFiles = input.ReadUInt64();
            break;
          }
          case 96: {
            TotalBytes = input.ReadUInt64();
            break;
          }
          case 104: {
            UploadedBytes = input.ReadUInt64();
            break;
          }
          case 112: {
            Paused = input.ReadBool();
            break;
          }
          case 122: {
            // Each occurrence of tag 122 adds TaskError entries to the end of the list, matching
            // the append behaviour of MergeFrom.
            errors_.AddEntriesFrom(ref input, _repeated_errors_codec);
            break;
          }
          case 128: {
            // ReadTag returns the whole decoded varint, so the two-byte tag for field 16 arrives
            // here as 128.
            SkippedFiles = input.ReadUInt64();
            break;
          }
          case 138: {
            // The timestamp is created on first sight and reused after that, so repeated
            // occurrences merge into one instance.
            if (startTime_ == null) {
              StartTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(StartTime);
            break;
          }
          case 146: {
            if (endTime_ == null) {
              EndTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(EndTime);
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the CopyTask message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static class Types {
      /// <summary>
      /// Copy is 0 and is therefore the default mode on a new or parsed task.
      /// </summary>
      public enum TaskMode {
        [pbr::OriginalName("Copy")] Copy = 0,
        [pbr::OriginalName("Move")] Move = 1,
      }

      /// <summary>
      /// Pending is 0 and is therefore the default status; the parser does not check the numeric
      /// order of the other values against any workflow.
      /// </summary>
      public enum TaskStatus {
        [pbr::OriginalName("Pending")] Pending = 0,
        [pbr::OriginalName("Scanning")] Scanning = 1,
        [pbr::OriginalName("Scanned")] Scanned = 2,
        [pbr::OriginalName("Completed")] Completed = 3,
        [pbr::OriginalName("Failed")] Failed = 4,
      }

    }
    #endregion
  }

  #endregion

}

#endregion Designer generated code

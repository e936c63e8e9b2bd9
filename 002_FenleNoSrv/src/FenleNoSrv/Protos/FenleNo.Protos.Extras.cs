/*
 * Defines two protocol buffer messages. The first is a record with thirteen fields: scalars,
 * strings, enums, an optional timestamp, an optional string with explicit presence and a repeated
 * string list. The second is a list that carries those records as repeated field 1. Each class
 * writes only non-default fields in field-number order and parses by switching on wire tags. Any
 * tag it does not recognize goes into an unknown-field set, which is written back out and counted
 * in equality and size. The list encodes and decodes each element through a message codec built on
 * the record's parser.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using Google.Protobuf.WellKnownTypes;

namespace FenleNoSrv.Protos;

[DebuggerDisplay("{ToString(),nq}")]
public sealed class BackupSyncIssue : IMessage<BackupSyncIssue>, IEquatable<BackupSyncIssue>, IDeepCloneable<BackupSyncIssue>, IBufferMessage
{
    /// <summary>
    /// Builds empty instances through the parameterless constructor; the list's codec also uses
    /// this parser to create each element it reads.
    /// </summary>
    private static readonly MessageParser<BackupSyncIssue> _parser = new MessageParser<BackupSyncIssue>(() => new BackupSyncIssue());
    /// <summary>
    /// Returned by the getter when conflictCopyPath_ is null, so callers never see null even when
    /// the field is absent.
    /// </summary>
    private static readonly string ConflictCopyPathDefaultValue = "";
    /// <summary>
    /// Tag 90 is (11 &lt;&lt; 3) | 2, meaning field 11 with length-delimited encoding; every path
    /// is written with its own copy of this tag.
    /// </summary>
    private static readonly FieldCodec<string> _repeated_affectedPaths_codec = FieldCodec.ForString(90u);

    /// <summary>
    /// These numbers must match the tags in InternalWriteTo and InternalMergeFrom, where tag =
    /// (number &lt;&lt; 3) | wire type.
    /// </summary>
    public const int IdFieldNumber = 1;
    public const int KindFieldNumber = 2;
    public const int RelativePathFieldNumber = 3;
    public const int ReplicaFieldNumber = 4;
    public const int DetailFieldNumber = 5;
    public const int TimeFieldNumber = 6;
    public const int ResolvedFieldNumber = 7;
    public const int AffectedCountFieldNumber = 8;
    public const int ConflictCopyPathFieldNumber = 9;
    public const int ResolutionFieldNumber = 10;
    public const int AffectedPathsFieldNumber = 11;
    public const int DeleteRuleFieldNumber = 12;
    public const int AffectedFoldersFieldNumber = 13;

    /// <summary>
    /// Stays null until a tag outside the switch is read or merged in, so messages without extra
    /// data carry no set.
    /// </summary>
    private UnknownFieldSet _unknownFields;
    private ulong id_;
    private Types.Kind kind_;
    private string relativePath_ = "";
    private string replica_ = "";
    private string detail_ = "";
    private Timestamp time_;
    private bool resolved_;
    private uint affectedCount_;
    /// <summary>
    /// Unlike the other strings this has no initializer: null means the field is absent, which lets
    /// an explicit empty string be told apart from unset.
    /// </summary>
    private string conflictCopyPath_;
    private string resolution_ = "";
    /// <summary>
    /// Readonly, yet reassigned by the copy constructor, which is the only place a new list
    /// instance is attached.
    /// </summary>
    private readonly RepeatedField<string> affectedPaths_ = new RepeatedField<string>();
    private FileDeleteRule deleteRule_;
    private uint affectedFolders_;

    public static MessageParser<BackupSyncIssue> Parser => _parser;

    /// <summary>
    /// Looks the descriptor up by position in the shared file descriptor's message list, so that
    /// position must stay in step with that list.
    /// </summary>
    public static MessageDescriptor Descriptor => FenleNoReflection.Descriptor.MessageTypes[227];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public BackupSyncIssue()
    {
    }

    /// <summary>
    /// Strings are immutable and are shared. The timestamp, the path list and the unknown fields
    /// are copied, so mutating the clone leaves the source untouched.
    /// </summary>
    public BackupSyncIssue(BackupSyncIssue other) : this()
    {
        id_ = other.id_;
        kind_ = other.kind_;
        relativePath_ = other.relativePath_;
        replica_ = other.replica_;
        detail_ = other.detail_;
        time_ = other.time_ != null ? other.time_.Clone() : null;
        resolved_ = other.resolved_;
        affectedCount_ = other.affectedCount_;
        conflictCopyPath_ = other.conflictCopyPath_;
        resolution_ = other.resolution_;
        affectedPaths_ = other.affectedPaths_.Clone();
        deleteRule_ = other.deleteRule_;
        affectedFolders_ = other.affectedFolders_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public BackupSyncIssue Clone() => new BackupSyncIssue(this);

    public ulong Id
    {
        get => id_;
        set => id_ = value;
    }

    public Types.Kind Kind
    {
        get => kind_;
        set => kind_ = value;
    }

    public string RelativePath
    {
        get => relativePath_;
        // CheckNotNull throws on null, so the three plain strings always hold a value and their
        // Length checks elsewhere are safe.
        set => relativePath_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public string Replica
    {
        get => replica_;
        set => replica_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public string Detail
    {
        get => detail_;
        set => detail_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public Timestamp Time
    {
        get => time_;
        // Unlike the string setters this accepts null, which marks the timestamp absent so it is
        // neither written nor hashed.
        set => time_ = value;
    }

    public bool Resolved
    {
        get => resolved_;
        set => resolved_ = value;
    }

    public uint AffectedCount
    {
        get => affectedCount_;
        set => affectedCount_ = value;
    }

    public string ConflictCopyPath
    {
        get => conflictCopyPath_ ?? ConflictCopyPathDefaultValue;
        set => conflictCopyPath_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public bool HasConflictCopyPath => conflictCopyPath_ != null;

    /// <summary>
    /// After clearing, the getter returns the empty default, HasConflictCopyPath is false and field
    /// 9 is no longer written.
    /// </summary>
    public void ClearConflictCopyPath()
    {
        conflictCopyPath_ = null;
    }

    public string Resolution
    {
        get => resolution_;
        set => resolution_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    /// <summary>
    /// Only a getter is offered; callers add or remove paths on the returned list in place.
    /// </summary>
    public RepeatedField<string> AffectedPaths => affectedPaths_;

    public FileDeleteRule DeleteRule
    {
        get => deleteRule_;
        set => deleteRule_ = value;
    }

    public uint AffectedFolders
    {
        get => affectedFolders_;
        set => affectedFolders_ = value;
    }

    public override bool Equals(object other) => Equals(other as BackupSyncIssue);

    /// <summary>
    /// Fields are compared through their getters, so an absent ConflictCopyPath and an empty one
    /// compare equal here. object.Equals copes with Time being null on either side. The path lists
    /// must match element by element in order.
    /// </summary>
    public bool Equals(BackupSyncIssue other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(other, this))
            return true;

        return Id == other.Id
            && Kind == other.Kind
            && RelativePath == other.RelativePath
            && Replica == other.Replica
            && Detail == other.Detail
            && object.Equals(Time, other.Time)
            && Resolved == other.Resolved
            && AffectedCount == other.AffectedCount
            && ConflictCopyPath == other.ConflictCopyPath
            && Resolution == other.Resolution
            && affectedPaths_.Equals(other.affectedPaths_)
            && DeleteRule == other.DeleteRule
            && AffectedFolders == other.AffectedFolders
            && object.Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// XOR-combines only non-default fields, so an instance with every field at its default hashes
    /// to 1 XOR the empty path list's hash. HasConflictCopyPath gates field 9 here, while Equals
    /// uses the getter.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = 1;
        if (Id != 0UL) hash ^= Id.GetHashCode();
        // Conflict is the zero value, so it counts as the default and is skipped like zero numbers
        // and empty strings.
        if (Kind != Types.Kind.Conflict) hash ^= Kind.GetHashCode();
        if (RelativePath.Length != 0) hash ^= RelativePath.GetHashCode();
        if (Replica.Length != 0) hash ^= Replica.GetHashCode();
        if (Detail.Length != 0) hash ^= Detail.GetHashCode();
        if (time_ != null) hash ^= Time.GetHashCode();
        if (Resolved) hash ^= Resolved.GetHashCode();
        if (AffectedCount != 0U) hash ^= AffectedCount.GetHashCode();
        if (HasConflictCopyPath) hash ^= ConflictCopyPath.GetHashCode();
        if (Resolution.Length != 0) hash ^= Resolution.GetHashCode();
        hash ^= affectedPaths_.GetHashCode();
        if (DeleteRule != default(FileDeleteRule)) hash ^= DeleteRule.GetHashCode();
        if (AffectedFolders != 0U) hash ^= AffectedFolders.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    /// <summary>
    /// Renders the message as diagnostic JSON; the DebuggerDisplay attribute on the class shows
    /// this text.
    /// </summary>
    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    /// <summary>
    /// Routes the stream through the buffer-based InternalWriteTo below rather than writing fields
    /// here.
    /// </summary>
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    /// <summary>
    /// Writes fields in ascending number order, each guarded by the same default test as
    /// CalculateSize. For example, Id = 5 emits tag 8 ((1 &lt;&lt; 3) | 0, varint) followed by byte
    /// 5.
    /// </summary>
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Id != 0UL)
        {
            output.WriteRawTag(8);
            output.WriteUInt64(Id);
        }
        if (Kind != Types.Kind.Conflict)
        {
            output.WriteRawTag(16);
            output.WriteEnum((int)Kind);
        }
        if (RelativePath.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(RelativePath);
        }
        if (Replica.Length != 0)
        {
            output.WriteRawTag(34);
            output.WriteString(Replica);
        }
        if (Detail.Length != 0)
        {
            output.WriteRawTag(42);
            output.WriteString(Detail);
        }
        if (time_ != null)
        {
            output.WriteRawTag(50);
            // WriteMessage prefixes the nested timestamp with its length, which is why tag 50 uses
            // wire type 2.
            output.WriteMessage(Time);
        }
        if (Resolved)
        {
            output.WriteRawTag(56);
            output.WriteBool(Resolved);
        }
        if (AffectedCount != 0U)
        {
            output.WriteRawTag(64);
            output.WriteUInt32(AffectedCount);
        }
        if (HasConflictCopyPath)
        {
            output.WriteRawTag(74);
            output.WriteString(ConflictCopyPath);
        }
        if (Resolution.Length != 0)
        {
            output.WriteRawTag(82);
            output.WriteString(Resolution);
        }
        // Writes each path as tag 90 plus a length-prefixed string; an empty list writes nothing.
        affectedPaths_.WriteTo(ref output, _repeated_affectedPaths_codec);
        if (DeleteRule != default(FileDeleteRule))
        {
            output.WriteRawTag(96);
            output.WriteEnum((int)DeleteRule);
        }
        if (AffectedFolders != 0U)
        {
            output.WriteRawTag(104);
            output.WriteUInt32(AffectedFolders);
        }
        // Unrecognized data read earlier is appended last, so it survives a parse-then-write round
        // trip.
        _unknownFields?.WriteTo(ref output);
    }

    /// <summary>
    /// Must mirror InternalWriteTo exactly, or the buffer sized from this value will not fit the
    /// written bytes. Each "1 +" is the tag byte: numbers 1 to 15 with any wire type give tags
    /// below 128, which fit one varint byte.
    /// </summary>
    public int CalculateSize()
    {
        int size = 0;
        if (Id != 0UL) size += 1 + CodedOutputStream.ComputeUInt64Size(Id);
        if (Kind != Types.Kind.Conflict) size += 1 + CodedOutputStream.ComputeEnumSize((int)Kind);
        if (RelativePath.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(RelativePath);
        if (Replica.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Replica);
        if (Detail.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Detail);
        if (time_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(Time);
        // A true bool costs one tag byte (56) plus one value byte.
        if (Resolved) size += 2;
        if (AffectedCount != 0U) size += 1 + CodedOutputStream.ComputeUInt32Size(AffectedCount);
        if (HasConflictCopyPath) size += 1 + CodedOutputStream.ComputeStringSize(ConflictCopyPath);
        if (Resolution.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Resolution);
        size += affectedPaths_.CalculateSize(_repeated_affectedPaths_codec);
        if (DeleteRule != default(FileDeleteRule)) size += 1 + CodedOutputStream.ComputeEnumSize((int)DeleteRule);
        if (AffectedFolders != 0U) size += 1 + CodedOutputStream.ComputeUInt32Size(AffectedFolders);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// Copies a scalar or string only when the source holds a non-default value, so a merge never
    /// resets a field. For example, if other.Resolved is false, this.Resolved stays true.
    /// </summary>
    public void MergeFrom(BackupSyncIssue other)
    {
        if (other is null)
            return;

        if (other.Id != 0UL) Id = other.Id;
        if (other.Kind != Types.Kind.Conflict) Kind = other.Kind;
        if (other.RelativePath.Length != 0) RelativePath = other.RelativePath;
        if (other.Replica.Length != 0) Replica = other.Replica;
        if (other.Detail.Length != 0) Detail = other.Detail;
        // Merges the source timestamp into the existing one field by field, creating it first when
        // absent, rather than replacing the reference.
        if (other.time_ != null)
        {
            if (time_ == null)
                Time = new Timestamp();
            Time.MergeFrom(other.Time);
        }
        if (other.Resolved) Resolved = other.Resolved;
        if (other.AffectedCount != 0U) AffectedCount = other.AffectedCount;
        // Presence decides here, so a source explicitly set to an empty string still overwrites a
        // non-empty local value.
        if (other.HasConflictCopyPath) ConflictCopyPath = other.ConflictCopyPath;
        if (other.Resolution.Length != 0) Resolution = other.Resolution;
        // Appends rather than replaces, so merging the same source twice leaves every path in the
        // list twice.
        affectedPaths_.Add(other.affectedPaths_);
        if (other.DeleteRule != default(FileDeleteRule)) DeleteRule = other.DeleteRule;
        if (other.AffectedFolders != 0U) AffectedFolders = other.AffectedFolders;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    /// <summary>
    /// ReadTag returns 0 at end of input, which ends the loop; later occurrences of a scalar field
    /// overwrite earlier ones.
    /// </summary>
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0U)
        {
            // Wire type 4 is an end-group marker; returning here lets an enclosing group-encoded
            // parse continue from that point.
            if ((tag & 7U) == 4U)
                return;

            switch (tag)
            {
                case 8:
                    Id = input.ReadUInt64();
                    break;
                case 16:
                    // The cast accepts any integer, so numbers outside the declared Kind members
                    // are kept as raw enum values.
                    Kind = (Types.Kind)input.ReadEnum();
                    break;
                case 26:
                    RelativePath = input.ReadString();
                    break;
                case 34:
                    Replica = input.ReadString();
                    break;
                case 42:
                    Detail = input.ReadString();
                    break;
                case 50:
                    // A second occurrence of tag 50 merges into the timestamp already present
                    // instead of discarding it.
                    if (time_ == null)
                        Time = new Timestamp();
                    input.ReadMessage(Time);
                    break;
                case 56:
                    Resolved = input.ReadBool();
                    break;
                case 64:
                    AffectedCount = input.ReadUInt32();
                    break;
                case 74:
                    // Reading sets presence even when the string is empty, so HasConflictCopyPath
                    // becomes true.
                    ConflictCopyPath = input.ReadString();
                    break;
                case 82:
                    Resolution = input.ReadString();
                    break;
                case 90:
                    // Each occurrence of tag 90 adds one more path, so entries accumulate in wire
                    // order.
                    affectedPaths_.AddEntriesFrom(ref input, _repeated_affectedPaths_codec);
                    break;
                case 96:
                    DeleteRule = (FileDeleteRule)input.ReadEnum();
                    break;
                case 104:
                    AffectedFolders = input.ReadUInt32();
                    break;
                default:
                    // Any other tag, including a known field sent with an unexpected wire type, is
                    // stored raw and written back out later.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

    public static class Types
    {
        /// <summary>
        /// Conflict, at zero, is the default value; it is never written and is what an absent field
        /// 2 decodes to.
        /// </summary>
        public enum Kind
        {
            [OriginalName("Conflict")] Conflict = 0,
            [OriginalName("HeldDeletes")] HeldDeletes = 1,
            [OriginalName("StaleReplica")] StaleReplica = 2,
            [OriginalName("NameCaseClash")] NameCaseClash = 3,
            [OriginalName("ModifiedVsDeleted")] ModifiedVsDeleted = 4,
            [OriginalName("IndexRebuilt")] IndexRebuilt = 5,
            [OriginalName("ReplaceFailed")] ReplaceFailed = 6,
            [OriginalName("RenameCollision")] RenameCollision = 7,
            [OriginalName("CreatedOnBoth")] CreatedOnBoth = 8,
            [OriginalName("NotComparable")] NotComparable = 9,
            [OriginalName("DeletionsNotMirrored")] DeletionsNotMirrored = 10,
            [OriginalName("UnverifiedPairs")] UnverifiedPairs = 11,
            [OriginalName("HeldChanges")] HeldChanges = 12,
            [OriginalName("SharedReplica")] SharedReplica = 13,
        }
    }
}

[DebuggerDisplay("{ToString(),nq}")]
public sealed class BackupSyncIssueList : IMessage<BackupSyncIssueList>, IEquatable<BackupSyncIssueList>, IDeepCloneable<BackupSyncIssueList>, IBufferMessage
{
    private static readonly MessageParser<BackupSyncIssueList> _parser = new MessageParser<BackupSyncIssueList>(() => new BackupSyncIssueList());
    /// <summary>
    /// Tag 10 is (1 &lt;&lt; 3) | 2: each issue is written as a length-prefixed nested message and
    /// read back with BackupSyncIssue.Parser.
    /// </summary>
    private static readonly FieldCodec<BackupSyncIssue> _repeated_issues_codec = FieldCodec.ForMessage(10u, BackupSyncIssue.Parser);

    public const int IssuesFieldNumber = 1;

    private UnknownFieldSet _unknownFields;
    private readonly RepeatedField<BackupSyncIssue> issues_ = new RepeatedField<BackupSyncIssue>();

    public static MessageParser<BackupSyncIssueList> Parser => _parser;

    public static MessageDescriptor Descriptor => FenleNoReflection.Descriptor.MessageTypes[228];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public BackupSyncIssueList()
    {
    }

    /// <summary>
    /// Clones the repeated field, and RepeatedField.Clone deep-clones IDeepCloneable elements, so
    /// each issue in the copy is a separate instance.
    /// </summary>
    public BackupSyncIssueList(BackupSyncIssueList other) : this()
    {
        issues_ = other.issues_.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public BackupSyncIssueList Clone() => new BackupSyncIssueList(this);

    public RepeatedField<BackupSyncIssue> Issues => issues_;

    public override bool Equals(object other) => Equals(other as BackupSyncIssueList);

    public bool Equals(BackupSyncIssueList other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(other, this))
            return true;

        // Delegates to the element-wise comparison of the two issue lists in order, then compares
        // unknown fields.
        return issues_.Equals(other.issues_)
            && object.Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        int hash = 1;
        // Always mixed in, even for an empty list, unlike the default-gated fields of
        // BackupSyncIssue.
        hash ^= issues_.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // Each issue is sized and length-prefixed by the codec before its own fields are written.
        issues_.WriteTo(ref output, _repeated_issues_codec);
        _unknownFields?.WriteTo(ref output);
    }

    public int CalculateSize()
    {
        // Includes one tag byte, the length prefix and the body of every issue, matching what
        // InternalWriteTo emits.
        int size = issues_.CalculateSize(_repeated_issues_codec);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    public void MergeFrom(BackupSyncIssueList other)
    {
        if (other is null)
            return;

        // Appends the source's issues after the existing ones; nothing is deduplicated.
        issues_.Add(other.issues_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    /// <summary>
    /// Stops on end of input or an end-group tag, like the record's parser.
    /// </summary>
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0U)
        {
            if ((tag & 7U) == 4U)
                return;

            // Every occurrence of tag 10 yields one more issue, parsed and appended in wire order.
            if (tag == 10U)
                issues_.AddEntriesFrom(ref input, _repeated_issues_codec);
            else
                _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
        }
    }
}

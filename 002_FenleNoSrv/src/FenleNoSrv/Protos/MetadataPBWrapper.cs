/*
 * Defines three protobuf messages and their wire-format handling: a map from unsigned 64-bit keys
 * to strings with a separate unsigned count, a record holding a timestamp, a lifetime in seconds
 * and a length, and a string-keyed map whose values are those records. Each class follows the same
 * path: parsing goes through its static Parser into InternalMergeFrom, which dispatches on wire
 * tags, and serializing goes through WriteTo into InternalWriteTo, whose output CalculateSize must
 * predict byte for byte. DirCacheTable reaches DirCacheItem only through its map codec, which
 * parses each value with DirCacheItem.Parser. Tags the classes do not recognise are kept in an
 * unknown-field set and written back, so a round trip keeps them.
 */
using System;
using Google.Protobuf;
using Google.Protobuf.Collections;

namespace FenleNoSrv.Protos;

/// <summary>
/// The map and LocalOpenFileCount are independent fields; nothing in this class sets the count from
/// the map's size, so they agree only if callers keep them in step.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class OpenFileTable : IMessage<OpenFileTable>, IMessage, IEquatable<OpenFileTable>, IDeepCloneable<OpenFileTable>, IBufferMessage
{

    /// <summary>
    /// Stays null until a tag outside the known fields is parsed or merged in; every method that
    /// reads it checks for null first.
    /// </summary>
    private UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "OpenFileTable" field.</summary>
    public const int OpenFileTable_FieldNumber = 1;
    /// <summary>Field number for the "LocalOpenFileCount" field.</summary>
    public const int LocalOpenFileCountFieldNumber = 2;
    private ulong localOpenFileCount_;
    /// <summary>
    /// The factory gives the parser a fresh empty instance, which it then fills through
    /// InternalMergeFrom.
    /// </summary>
    private static readonly MessageParser<OpenFileTable> _parser = new MessageParser<OpenFileTable>(() => new OpenFileTable());

    public static MessageParser<OpenFileTable> Parser { get { return _parser; } }

    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor
    {
        // The descriptor is looked up by position in the shared reflection descriptor's message
        // list, so this index must match the message's position in the schema.
        get { return FenleNoReflection.Descriptor.MessageTypes[165]; }
    }

    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public OpenFileTable()
    {

    }

    /// <summary>
    /// Constructor
    /// </summary>
    public OpenFileTable(OpenFileTable other) : this()
    {
        // MapField.Clone yields a separate map, so adding or removing entries on the copy leaves
        // the source untouched; the string values are immutable and can be shared.
        openFileTable_ = other.openFileTable_.Clone();
        localOpenFileCount_ = other.localOpenFileCount_;
        // The unknown fields are copied too, so the clone serializes to the same bytes as the
        // source.
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Clone
    /// </summary>
    public OpenFileTable Clone()
    {
        return new OpenFileTable(this);
    }

    /// <summary>
    /// Each map entry is a nested record with tag 10 (field 1, length-delimited); inside it the key
    /// uses tag 8 (field 1, varint) and the value uses tag 18 (field 2, length-delimited), with an
    /// empty string as the value default.
    /// </summary>
    private static readonly MapField<ulong, string>.Codec _map_openFileTable_codec = new MapField<ulong, string>.Codec(FieldCodec.ForUInt64(8), FieldCodec.ForString(18, ""), 10);
    private readonly MapField<ulong, string> openFileTable_ = new MapField<ulong, string>();
    /// <summary>
    /// There is no setter, so the map is never null; callers add and remove entries on this
    /// instance directly.
    /// </summary>
    public MapField<ulong, string> OpenFileTable_
    {
        get { return openFileTable_; }
    }

    public ulong LocalOpenFileCount
    {
        get { return localOpenFileCount_; }
        set
        {
            localOpenFileCount_ = value;
        }
    }

    public override bool Equals(object other)
    {
        return Equals(other as OpenFileTable);
    }

    public bool Equals(OpenFileTable other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // Map equality compares keys and values, not insertion order.
        if (!OpenFileTable_.Equals(other.OpenFileTable_)) return false;
        if (LocalOpenFileCount != other.LocalOpenFileCount) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        int hash = 1;
        // The map's hash is always mixed in, while a zero count is skipped; since two zero counts
        // are equal, this keeps the hash consistent with Equals.
        hash ^= OpenFileTable_.GetHashCode();
        if (LocalOpenFileCount != 0UL) hash ^= LocalOpenFileCount.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // Map entries are written first as tag-10 records, then the count, then any unknown
        // fields; CalculateSize adds up the same pieces in the same way.
        openFileTable_.WriteTo(ref output, _map_openFileTable_codec);
        // A zero count is omitted because parsing a message without tag 16 already leaves it at
        // zero.
        if (LocalOpenFileCount != 0UL)
        {
            // Tag 16 is field 2 with wire type 0 (varint): (2 << 3) | 0.
            output.WriteRawTag(16);
            output.WriteUInt64(LocalOpenFileCount);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        int size = 0;
        size += openFileTable_.CalculateSize(_map_openFileTable_codec);
        if (LocalOpenFileCount != 0UL)
        {
            // One tag byte plus the varint length; for example, a count of 300 takes two varint
            // bytes, so it adds 3.
            size += 1 + CodedOutputStream.ComputeUInt64Size(LocalOpenFileCount);
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    public void MergeFrom(OpenFileTable other)
    {
        if (other == null)
        {
            return;
        }
        // Entries from other are added, and a key present in both takes other's value.
        openFileTable_.MergeFrom(other.openFileTable_);
        // A zero in other counts as unset, so merging can raise or change the count but can never
        // reset it to zero.
        if (other.LocalOpenFileCount != 0UL)
        {
            LocalOpenFileCount = other.LocalOpenFileCount;
        }
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint num;
        // ReadTag returns 0 at the end of the input, which ends the loop.
        while ((num = input.ReadTag()) != 0)
        {
            if ((num & 7u) == 4u)
            {
                // Abort on any end group tag.
                return;
            }
            switch (num)
            {
                case 10:
                    {
                        // Each tag-10 record holds one map entry, so entries accumulate across
                        // repeated tags; if a key repeats, the later entry replaces the earlier
                        // one.
                        openFileTable_.AddEntriesFrom(ref input, _map_openFileTable_codec);
                        break;
                    }
                case 16:
                    {
                        // If tag 16 appears more than once, the last value wins.
                        LocalOpenFileCount = input.ReadUInt64();
                        break;
                    }
                default:
                    // Any other tag, including one with a known field number but an unexpected
                    // wire type, is kept as an unknown field rather than rejected.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

}

/// <summary>
/// Message with a timestamp, a lifetime in seconds and a length; a null timestamp means the field
/// is absent, which is different from a timestamp of zero.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class DirCacheItem : IMessage<DirCacheItem>, IMessage, IEquatable<DirCacheItem>, IDeepCloneable<DirCacheItem>, IBufferMessage
{

    private UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "InsertTime" field.</summary>
    public const int InsertTimeFieldNumber = 1;
    private Google.Protobuf.WellKnownTypes.Timestamp insertTime_;
    /// <summary>Field number for the "TimeToLiveSecs" field.</summary>
    public const int TimeToLiveSecsFieldNumber = 2;
    private ulong timeToLiveSecs_;
    /// <summary>Field number for the "ReferencedSubfileLen" field.</summary>
    public const int ReferencedSubfileLenFieldNumber = 3;
    private ulong referencedSubfileLen_;
    private static readonly MessageParser<DirCacheItem> _parser = new MessageParser<DirCacheItem>(() => new DirCacheItem());

    public static MessageParser<DirCacheItem> Parser { get { return _parser; } }

    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor
    {
        get { return FenleNoReflection.Descriptor.MessageTypes[166]; }
    }

    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DirCacheItem()
    {

    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DirCacheItem(DirCacheItem other) : this()
    {
        // The timestamp is cloned rather than shared, so changing the copy's timestamp in place
        // does not change the source.
        insertTime_ = other.insertTime_ != null ? other.insertTime_.Clone() : null;
        timeToLiveSecs_ = other.timeToLiveSecs_;
        referencedSubfileLen_ = other.referencedSubfileLen_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Clone
    /// </summary>
    public DirCacheItem Clone()
    {
        return new DirCacheItem(this);
    }

    public Google.Protobuf.WellKnownTypes.Timestamp InsertTime
    {
        get { return insertTime_; }
        set
        {
            insertTime_ = value;
        }
    }

    public ulong TimeToLiveSecs
    {
        get { return timeToLiveSecs_; }
        set
        {
            timeToLiveSecs_ = value;
        }
    }

    public ulong ReferencedSubfileLen
    {
        get { return referencedSubfileLen_; }
        set
        {
            referencedSubfileLen_ = value;
        }
    }

    public override bool Equals(object other)
    {
        return Equals(other as DirCacheItem);
    }

    public bool Equals(DirCacheItem other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        // The static object.Equals treats two null timestamps as equal and a null and a non-null
        // one as different.
        if (!Equals(InsertTime, other.InsertTime)) return false;
        if (TimeToLiveSecs != other.TimeToLiveSecs) return false;
        if (ReferencedSubfileLen != other.ReferencedSubfileLen) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        int hash = 1;
        // The timestamp is mixed in only when it is present, which matches Equals treating two
        // absent timestamps as equal.
        if (insertTime_ != null) hash ^= InsertTime.GetHashCode();
        if (TimeToLiveSecs != 0UL) hash ^= TimeToLiveSecs.GetHashCode();
        if (ReferencedSubfileLen != 0UL) hash ^= ReferencedSubfileLen.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (insertTime_ != null)
        {
            // Tag 10 is field 1, length-delimited; WriteMessage writes the timestamp's size before
            // its bytes.
            output.WriteRawTag(10);
            output.WriteMessage(InsertTime);
        }
        if (TimeToLiveSecs != 0UL)
        {
            // Tags 16 and 24 are fields 2 and 3 as varints, and each is skipped when zero for the
            // same reason as in OpenFileTable.
            output.WriteRawTag(16);
            output.WriteUInt64(TimeToLiveSecs);
        }
        if (ReferencedSubfileLen != 0UL)
        {
            output.WriteRawTag(24);
            output.WriteUInt64(ReferencedSubfileLen);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        int size = 0;
        if (insertTime_ != null)
        {
            // ComputeMessageSize counts both the length prefix and the nested bytes, and the 1
            // covers the tag.
            size += 1 + CodedOutputStream.ComputeMessageSize(InsertTime);
        }
        if (TimeToLiveSecs != 0UL)
        {
            size += 1 + CodedOutputStream.ComputeUInt64Size(TimeToLiveSecs);
        }
        if (ReferencedSubfileLen != 0UL)
        {
            size += 1 + CodedOutputStream.ComputeUInt64Size(ReferencedSubfileLen);
        }
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    public void MergeFrom(DirCacheItem other)
    {
        if (other == null)
        {
            return;
        }
        if (other.insertTime_ != null)
        {
            // An empty timestamp is created first so the source's fields are merged into it one by
            // one, instead of this instance sharing the source's timestamp object.
            if (insertTime_ == null)
            {
                InsertTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            // Timestamp merging also skips zero fields, so merging an all-zero timestamp leaves an
            // existing one unchanged.
            InsertTime.MergeFrom(other.InsertTime);
        }
        if (other.TimeToLiveSecs != 0UL)
        {
            TimeToLiveSecs = other.TimeToLiveSecs;
        }
        if (other.ReferencedSubfileLen != 0UL)
        {
            ReferencedSubfileLen = other.ReferencedSubfileLen;
        }
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint num;
        while ((num = input.ReadTag()) != 0)
        {
            if ((num & 7u) == 4u)
            {
                // Abort on any end group tag.
                return;
            }
            switch (num)
            {
                case 10:
                    {
                        // Reading into the existing timestamp means a repeated tag 10 merges into
                        // the earlier value instead of replacing it.
                        if (insertTime_ == null)
                        {
                            InsertTime = new global::Google.Protobuf.WellKnownTypes.Timestamp();
                        }
                        input.ReadMessage(InsertTime);
                        break;
                    }
                case 16:
                    {
                        // For both scalar fields a repeated tag overwrites the earlier value, and
                        // a zero read from the input is stored as is, unlike
                        // MergeFrom(DirCacheItem).
                        TimeToLiveSecs = input.ReadUInt64();
                        break;
                    }
                case 24:
                    {
                        ReferencedSubfileLen = input.ReadUInt64();
                        break;
                    }
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

}

/// <summary>
/// Map from string keys to DirCacheItem records; the items are stored and serialized as nested
/// messages.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class DirCacheTable : IMessage<DirCacheTable>, IMessage, IEquatable<DirCacheTable>, IDeepCloneable<DirCacheTable>, IBufferMessage
{

    private UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "DirCacheTable" field.</summary>
    public const int DirCacheTable_FieldNumber = 1;
    private static readonly MessageParser<DirCacheTable> _parser = new MessageParser<DirCacheTable>(() => new DirCacheTable());

    public static MessageParser<DirCacheTable> Parser { get { return _parser; } }

    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor
    {
        get { return FenleNoReflection.Descriptor.MessageTypes[167]; }
    }

    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor
    {
        get { return Descriptor; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DirCacheTable()
    {

    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DirCacheTable(DirCacheTable other) : this()
    {
        dirCacheTable_ = other.dirCacheTable_.Clone();
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Clone
    /// </summary>
    public DirCacheTable Clone()
    {
        return new DirCacheTable(this);
    }

    /// <summary>
    /// Entries use tag 10, with keys as field 1 (tag 10, string) and values as field 2 (tag 18,
    /// length-delimited message parsed by DirCacheItem.Parser).
    /// </summary>
    private static readonly MapField<string, DirCacheItem>.Codec _map_dirCacheTable_codec = new MapField<string, DirCacheItem>.Codec(FieldCodec.ForString(10, ""), FieldCodec.ForMessage(18, DirCacheItem.Parser), 10);
    /// <summary>
    /// Read-only and never null; callers change entries through DirCacheTable_, and cloning copies
    /// the DirCacheItem values as well.
    /// </summary>
    private readonly MapField<string, DirCacheItem> dirCacheTable_ = new MapField<string, DirCacheItem>();
    public MapField<string, DirCacheItem> DirCacheTable_
    {
        get { return dirCacheTable_; }
    }

    public override bool Equals(object other)
    {
        return Equals(other as DirCacheTable);
    }

    public bool Equals(DirCacheTable other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        if (!DirCacheTable_.Equals(other.DirCacheTable_)) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        int hash = 1;
        // Map equality and hashing include every entry's DirCacheItem, so changing a stored item
        // in place changes this table's hash too.
        hash ^= DirCacheTable_.GetHashCode();
        if (_unknownFields != null)
        {
            hash ^= _unknownFields.GetHashCode();
        }
        return hash;
    }

    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // The map is the only known field, so each entry is written as a tag-10 record, followed
        // by any unknown fields.
        dirCacheTable_.WriteTo(ref output, _map_dirCacheTable_codec);
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        int size = 0;
        size += dirCacheTable_.CalculateSize(_map_dirCacheTable_codec);
        if (_unknownFields != null)
        {
            size += _unknownFields.CalculateSize();
        }
        return size;
    }

    public void MergeFrom(DirCacheTable other)
    {
        if (other == null)
        {
            return;
        }
        // For a key present in both tables, this table ends up with the item from other, which
        // replaces the entry rather than merging the two items field by field.
        dirCacheTable_.MergeFrom(other.dirCacheTable_);
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint num;
        while ((num = input.ReadTag()) != 0)
        {
            if ((num & 7u) == 4u)
            {
                // Abort on any end group tag.
                return;
            }
            switch (num)
            {
                case 10:
                    {
                        // Each tag-10 record adds one entry, and its value is parsed as a full
                        // DirCacheItem, including that item's own unknown fields.
                        dirCacheTable_.AddEntriesFrom(ref input, _map_dirCacheTable_codec);
                        break;
                    }
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

}

/*
 * Holds the cloud API connection and transfer settings as one protobuf message (thread counts,
 * read lengths in KiB, buffer pool size in MiB, query rate, two proxies, HTTP/TLS switches and
 * upper limits) and converts them to and from the protobuf binary format. Fields 1 to 9 have
 * implicit presence: a zero, false or null value counts as unset and is never written. Fields 10
 * to 21 track presence through bits in _hasBits0, or through a null string, so an explicit zero or
 * false survives a round trip. Parsing runs MergeFrom(CodedInputStream) into InternalMergeFrom,
 * which dispatches on tags to the property setters, and writing runs WriteTo into InternalWriteTo,
 * with CalculateSize mirroring the same conditions. The copy constructor,
 * MergeFrom(CloudAPIConfig), Equals and GetHashCode follow the same presence rules, and
 * unrecognised fields are kept in _unknownFields and written back after the known ones.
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
  /// The debugger shows the JSON text from ToString, without surrounding quotes because of nq.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class CloudAPIConfig : pb::IMessage<CloudAPIConfig>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One parser is shared by all callers, and its factory gives each parse a fresh empty instance
    /// for MergeFrom to fill.
    /// </summary>
    private static readonly pb::MessageParser<CloudAPIConfig> _parser = new pb::MessageParser<CloudAPIConfig>(() => new CloudAPIConfig());
    /// <summary>
    /// Stays null until a field arrives whose tag matches no case in InternalMergeFrom, so a
    /// parse-then-write round trip keeps bytes this class does not understand.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits: 1 maxUploadThreads, 2 insecureTls, 4 useHttpDownload, 8 supportDirectLink, 16
    /// supportDirectDownloadUrl, 32 maxDownloadThreadsLimit, 64 maxBufferPoolSizeMBLimit, 128
    /// maxQueriesPerSecondLimit, 256 useMultithreadDownloaderForCopy. A set bit makes the getter
    /// return the stored field, and a clear bit makes it return the static default.
    /// </summary>
    private int _hasBits0;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<CloudAPIConfig> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Reflection data comes from entry 138 of the message types in FenleNoReflection's file
      // descriptor. The index must match this message's position there, or reflection and JSON
      // formatting would describe a different message.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[138]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public CloudAPIConfig() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public CloudAPIConfig(CloudAPIConfig other) : this() {
      // Copying the presence bits along with the raw backing fields gives the copy the same Has*
      // answers, including for fields that were cleared but still hold an old hidden value.
      _hasBits0 = other._hasBits0;
      maxDownloadThreads_ = other.maxDownloadThreads_;
      minReadLengthKB_ = other.minReadLengthKB_;
      maxReadLengthKB_ = other.maxReadLengthKB_;
      defaultReadLengthKB_ = other.defaultReadLengthKB_;
      maxBufferPoolSizeMB_ = other.maxBufferPoolSizeMB_;
      maxQueriesPerSecond_ = other.maxQueriesPerSecond_;
      forceIpv4_ = other.forceIpv4_;
      // Proxies are cloned rather than shared, so editing a nested ProxyInfo on the copy leaves
      // the source unchanged, and a null proxy stays null.
      apiProxy_ = other.apiProxy_ != null ? other.apiProxy_.Clone() : null;
      dataProxy_ = other.dataProxy_ != null ? other.dataProxy_.Clone() : null;
      customUserAgent_ = other.customUserAgent_;
      maxUploadThreads_ = other.maxUploadThreads_;
      insecureTls_ = other.insecureTls_;
      useHttpDownload_ = other.useHttpDownload_;
      supportDirectLink_ = other.supportDirectLink_;
      supportDirectDownloadUrl_ = other.supportDirectDownloadUrl_;
      maxDownloadThreadsLimit_ = other.maxDownloadThreadsLimit_;
      maxBufferPoolSizeMBLimit_ = other.maxBufferPoolSizeMBLimit_;
      maxQueriesPerSecondLimit_ = other.maxQueriesPerSecondLimit_;
      useMultithreadDownloaderForCopy_ = other.useMultithreadDownloaderForCopy_;
      // The unknown fields are cloned as well, so the copy writes the same extra bytes as the
      // source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public CloudAPIConfig Clone() {
      // Returns a deep copy by way of the copy constructor, with separate proxy and unknown-field
      // objects.
      return new CloudAPIConfig(this);
    }

    /// <summary>Field number for the "maxDownloadThreads" field.</summary>
    public const int MaxDownloadThreadsFieldNumber = 1;
    /// <summary>
    /// Implicit presence: 0 is the unset value, and InternalWriteTo omits the field entirely while
    /// it holds 0.
    /// </summary>
    private uint maxDownloadThreads_;
    /// <summary>
    /// Threads used to send requests for one job.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint MaxDownloadThreads {
      get { return maxDownloadThreads_; }
      set {
        maxDownloadThreads_ = value;
      }
    }

    /// <summary>Field number for the "minReadLengthKB" field.</summary>
    public const int MinReadLengthKBFieldNumber = 2;
    private ulong minReadLengthKB_;
    /// <summary>
    /// The minimal downloading data length for download thread to read in one task, unit KiB. This will limit the number of files opened concurrently.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ulong MinReadLengthKB {
      get { return minReadLengthKB_; }
      set {
        minReadLengthKB_ = value;
      }
    }

    /// <summary>Field number for the "maxReadLengthKB" field.</summary>
    public const int MaxReadLengthKBFieldNumber = 3;
    private ulong maxReadLengthKB_;
    /// <summary>
    /// The maximum downloading data length for download thread to read in one task, unit KiB. This will limit the maximum size of buffer allocated for one task. The allocated buffer will be returned to buffer pool after the task finishes.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ulong MaxReadLengthKB {
      get { return maxReadLengthKB_; }
      set {
        maxReadLengthKB_ = value;
      }
    }

    /// <summary>Field number for the "defaultReadLengthKB" field.</summary>
    public const int DefaultReadLengthKBFieldNumber = 4;
    private ulong defaultReadLengthKB_;
    /// <summary>
    /// When there is not enough buffer in the buffer pool, allocate a new one with this length, unit KiB. 
    /// If any buffer occupied more memory than this length, it will not be cached in the buffer pool, and will be released to runtime immediately.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ulong DefaultReadLengthKB {
      get { return defaultReadLengthKB_; }
      set {
        defaultReadLengthKB_ = value;
      }
    }

    /// <summary>Field number for the "maxBufferPoolSizeMB" field.</summary>
    public const int MaxBufferPoolSizeMBFieldNumber = 5;
    /// <summary>
    /// Implicit presence: 0 is the unset value and also the value the description gives meaning to,
    /// so the wire form cannot tell the two apart.
    /// </summary>
    private ulong maxBufferPoolSizeMB_;
    /// <summary>
    /// The maximum size of buffer pool, unit MiB. 0 to use half the computer's memory.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ulong MaxBufferPoolSizeMB {
      get { return maxBufferPoolSizeMB_; }
      set {
        maxBufferPoolSizeMB_ = value;
      }
    }

    /// <summary>Field number for the "maxQueriesPerSecond" field.</summary>
    public const int MaxQueriesPerSecondFieldNumber = 6;
    /// <summary>
    /// Zero is the unset value. Equals and GetHashCode handle this double through the bitwise
    /// comparer rather than ==.
    /// </summary>
    private double maxQueriesPerSecond_;
    /// <summary>
    /// The maximum number of queries per second.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double MaxQueriesPerSecond {
      get { return maxQueriesPerSecond_; }
      set {
        maxQueriesPerSecond_ = value;
      }
    }

    /// <summary>Field number for the "forceIpv4" field.</summary>
    public const int ForceIpv4FieldNumber = 7;
    /// <summary>
    /// False is the unset value, so only true is ever written to the wire.
    /// </summary>
    private bool forceIpv4_;
    /// <summary>
    /// Whether to force the service to connect to API using IPv4. Default value is false, connect to any available address.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool ForceIpv4 {
      get { return forceIpv4_; }
      set {
        forceIpv4_ = value;
      }
    }

    /// <summary>Field number for the "apiProxy" field.</summary>
    public const int ApiProxyFieldNumber = 8;
    /// <summary>
    /// Null means the field is absent. The setter accepts null, and a null proxy is skipped by
    /// writing, sizing, hashing and merging.
    /// </summary>
    private global::FenleNoSrv.Protos.ProxyInfo apiProxy_;
    /// <summary>
    /// Using proxy for API connection, none means don't use scan local proxy, missing means use local proxy.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::FenleNoSrv.Protos.ProxyInfo ApiProxy {
      get { return apiProxy_; }
      set {
        apiProxy_ = value;
      }
    }

    /// <summary>Field number for the "dataProxy" field.</summary>
    public const int DataProxyFieldNumber = 9;
    private global::FenleNoSrv.Protos.ProxyInfo dataProxy_;
    /// <summary>
    /// Using proxy for data connection, none means don't use scan local proxy, missing means use local proxy.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::FenleNoSrv.Protos.ProxyInfo DataProxy {
      get { return dataProxy_; }
      set {
        dataProxy_ = value;
      }
    }

    /// <summary>Field number for the "customUserAgent" field.</summary>
    public const int CustomUserAgentFieldNumber = 10;
    /// <summary>
    /// Returned by the getter whenever the backing field is null.
    /// </summary>
    private static readonly string CustomUserAgentDefaultValue = "";

    /// <summary>
    /// Null here is the only marker of "unset" for this field; there is no presence bit for it.
    /// </summary>
    private string customUserAgent_;
    /// <summary>
    /// Custom HTTP User-Agent header. Leave unset or empty to use the language's default.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string CustomUserAgent {
      // The fallback keeps callers from ever reading null from this property.
      get { return customUserAgent_ ?? CustomUserAgentDefaultValue; }
      set {
        // CheckNotNull throws ArgumentNullException for null, so ClearCustomUserAgent is the only
        // way to unset the field.
        customUserAgent_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "customUserAgent" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasCustomUserAgent {
      // Presence depends only on the backing field being non-null, whatever the content of the
      // string.
      get { return customUserAgent_ != null; }
    }
    /// <summary>Clears the value of the "customUserAgent" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearCustomUserAgent() {
      // After this, the getter returns the default, and the field is left out of writing, sizing
      // and hashing.
      customUserAgent_ = null;
    }

    /// <summary>Field number for the "maxUploadThreads" field.</summary>
    public const int MaxUploadThreadsFieldNumber = 11;
    /// <summary>
    /// Returned by the getter while bit 1 of _hasBits0 is clear.
    /// </summary>
    private static readonly uint MaxUploadThreadsDefaultValue = 0;

    private uint maxUploadThreads_;
    /// <summary>
    /// Threads used to send requests for one job.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint MaxUploadThreads {
      // While bit 1 is clear, the getter returns MaxUploadThreadsDefaultValue even if the backing
      // field still holds an older value, for example after ClearMaxUploadThreads.
      get { if ((_hasBits0 & 1) != 0) { return maxUploadThreads_; } else { return MaxUploadThreadsDefaultValue; } }
      set {
        // Setting marks the field present even for 0. MaxUploadThreads = 0 is therefore written as
        // tag 88 followed by 0, unlike MaxDownloadThreads = 0, which is omitted.
        _hasBits0 |= 1;
        maxUploadThreads_ = value;
      }
    }
    /// <summary>Gets whether the "maxUploadThreads" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasMaxUploadThreads {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "maxUploadThreads" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearMaxUploadThreads() {
      // Only the presence bit is cleared. The stored value stays, but the getter hides it, and
      // WriteTo, CalculateSize and GetHashCode skip the field.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "insecureTls" field.</summary>
    public const int InsecureTlsFieldNumber = 12;
    private static readonly bool InsecureTlsDefaultValue = false;

    private bool insecureTls_;
    /// <summary>
    /// Skip HTTPS/TLS certificate validation (insecure). Default false.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool InsecureTls {
      // Same pattern as MaxUploadThreads, using bit 2. The following bool and limit properties
      // repeat it with bits 4 up to 256, each with its own Has and Clear members.
      get { if ((_hasBits0 & 2) != 0) { return insecureTls_; } else { return InsecureTlsDefaultValue; } }
      set {
        _hasBits0 |= 2;
        insecureTls_ = value;
      }
    }
    /// <summary>Gets whether the "insecureTls" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasInsecureTls {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "insecureTls" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearInsecureTls() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "useHttpDownload" field.</summary>
    public const int UseHttpDownloadFieldNumber = 13;
    private static readonly bool UseHttpDownloadDefaultValue = false;

    private bool useHttpDownload_;
    /// <summary>
    /// Force using HTTP (not HTTPS) for downloads. Default false.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool UseHttpDownload {
      // Bit 4 of _hasBits0 controls whether the stored value or UseHttpDownloadDefaultValue is
      // returned.
      get { if ((_hasBits0 & 4) != 0) { return useHttpDownload_; } else { return UseHttpDownloadDefaultValue; } }
      set {
        _hasBits0 |= 4;
        useHttpDownload_ = value;
      }
    }
    /// <summary>Gets whether the "useHttpDownload" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasUseHttpDownload {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "useHttpDownload" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearUseHttpDownload() {
      _hasBits0 &= ~4;
    }

    /// <summary>Field number for the "supportDirectLink" field.</summary>
    public const int SupportDirectLinkFieldNumber = 14;
    private static readonly bool SupportDirectLinkDefaultValue = false;

    private bool supportDirectLink_;
    /// <summary>
    /// Allow direct file links for downloads. Default disabled.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool SupportDirectLink {
      // Bit 8 of _hasBits0 controls whether the stored value or SupportDirectLinkDefaultValue is
      // returned.
      get { if ((_hasBits0 & 8) != 0) { return supportDirectLink_; } else { return SupportDirectLinkDefaultValue; } }
      set {
        _hasBits0 |= 8;
        supportDirectLink_ = value;
      }
    }
    /// <summary>Gets whether the "supportDirectLink" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasSupportDirectLink {
      get { return (_hasBits0 & 8) != 0; }
    }
    /// <summary>Clears the value of the "supportDirectLink" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearSupportDirectLink() {
      _hasBits0 &= ~8;
    }

    /// <summary>Field number for the "supportDirectDownloadUrl" field.</summary>
    public const int SupportDirectDownloadUrlFieldNumber = 15;
    private static readonly bool SupportDirectDownloadUrlDefaultValue = false;

    private bool supportDirectDownloadUrl_;
    /// <summary>
    /// Add direct "file.Url" in listings. Default disabled.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool SupportDirectDownloadUrl {
      // Bit 16 of _hasBits0 controls whether the stored value or
      // SupportDirectDownloadUrlDefaultValue is returned.
      get { if ((_hasBits0 & 16) != 0) { return supportDirectDownloadUrl_; } else { return SupportDirectDownloadUrlDefaultValue; } }
      set {
        _hasBits0 |= 16;
        supportDirectDownloadUrl_ = value;
      }
    }
    /// <summary>Gets whether the "supportDirectDownloadUrl" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasSupportDirectDownloadUrl {
      get { return (_hasBits0 & 16) != 0; }
    }
    /// <summary>Clears the value of the "supportDirectDownloadUrl" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearSupportDirectDownloadUrl() {
      _hasBits0 &= ~16;
    }

    /// <summary>Field number for the "maxDownloadThreadsLimit" field.</summary>
    public const int MaxDownloadThreadsLimitFieldNumber = 18;
    private static readonly uint MaxDownloadThreadsLimitDefaultValue = 0;

    private uint maxDownloadThreadsLimit_;
    /// <summary>
    /// Upper bound for maxDownloadThreads (0 = no limit).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint MaxDownloadThreadsLimit {
      // Bit 32. This class only stores the limit: no setter here compares MaxDownloadThreads
      // against it.
      get { if ((_hasBits0 & 32) != 0) { return maxDownloadThreadsLimit_; } else { return MaxDownloadThreadsLimitDefaultValue; } }
      set {
        _hasBits0 |= 32;
        maxDownloadThreadsLimit_ = value;
      }
    }
    /// <summary>Gets whether the "maxDownloadThreadsLimit" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasMaxDownloadThreadsLimit {
      get { return (_hasBits0 & 32) != 0; }
    }
    /// <summary>Clears the value of the "maxDownloadThreadsLimit" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearMaxDownloadThreadsLimit() {
      _hasBits0 &= ~32;
    }

    /// <summary>Field number for the "maxBufferPoolSizeMBLimit" field.</summary>
    public const int MaxBufferPoolSizeMBLimitFieldNumber = 19;
    private static readonly ulong MaxBufferPoolSizeMBLimitDefaultValue = 0UL;

    private ulong maxBufferPoolSizeMBLimit_;
    /// <summary>
    /// Upper bound for max buffer pool size (0 = no limit).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ulong MaxBufferPoolSizeMBLimit {
      // Bit 64. Like the other limits, it is stored only, and MaxBufferPoolSizeMB is not checked
      // against it here.
      get { if ((_hasBits0 & 64) != 0) { return maxBufferPoolSizeMBLimit_; } else { return MaxBufferPoolSizeMBLimitDefaultValue; } }
      set {
        _hasBits0 |= 64;
        maxBufferPoolSizeMBLimit_ = value;
      }
    }
    /// <summary>Gets whether the "maxBufferPoolSizeMBLimit" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasMaxBufferPoolSizeMBLimit {
      get { return (_hasBits0 & 64) != 0; }
    }
    /// <summary>Clears the value of the "maxBufferPoolSizeMBLimit" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearMaxBufferPoolSizeMBLimit() {
      _hasBits0 &= ~64;
    }

    /// <summary>Field number for the "maxQueriesPerSecondLimit" field.</summary>
    public const int MaxQueriesPerSecondLimitFieldNumber = 20;
    private static readonly double MaxQueriesPerSecondLimitDefaultValue = 0D;

    private double maxQueriesPerSecondLimit_;
    /// <summary>
    /// Upper bound for max queries per second (0 = no limit).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public double MaxQueriesPerSecondLimit {
      // Bit 128. An unset limit reads as 0D, the same as one explicitly set to 0, and only
      // HasMaxQueriesPerSecondLimit tells them apart.
      get { if ((_hasBits0 & 128) != 0) { return maxQueriesPerSecondLimit_; } else { return MaxQueriesPerSecondLimitDefaultValue; } }
      set {
        _hasBits0 |= 128;
        maxQueriesPerSecondLimit_ = value;
      }
    }
    /// <summary>Gets whether the "maxQueriesPerSecondLimit" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasMaxQueriesPerSecondLimit {
      get { return (_hasBits0 & 128) != 0; }
    }
    /// <summary>Clears the value of the "maxQueriesPerSecondLimit" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearMaxQueriesPerSecondLimit() {
      _hasBits0 &= ~128;
    }

    /// <summary>Field number for the "useMultithreadDownloaderForCopy" field.</summary>
    public const int UseMultithreadDownloaderForCopyFieldNumber = 21;
    private static readonly bool UseMultithreadDownloaderForCopyDefaultValue = false;

    private bool useMultithreadDownloaderForCopy_;
    /// <summary>
    /// Use multi-thread downloader for direct copy even without hash data.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool UseMultithreadDownloaderForCopy {
      // Bit 256, the highest bit used in _hasBits0.
      get { if ((_hasBits0 & 256) != 0) { return useMultithreadDownloaderForCopy_; } else { return UseMultithreadDownloaderForCopyDefaultValue; } }
      set {
        _hasBits0 |= 256;
        useMultithreadDownloaderForCopy_ = value;
      }
    }
    /// <summary>Gets whether the "useMultithreadDownloaderForCopy" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool HasUseMultithreadDownloaderForCopy {
      get { return (_hasBits0 & 256) != 0; }
    }
    /// <summary>Clears the value of the "useMultithreadDownloaderForCopy" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearUseMultithreadDownloaderForCopy() {
      _hasBits0 &= ~256;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // Any object that is not a CloudAPIConfig, including null, becomes null through the as cast
      // and compares unequal.
      return Equals(other as CloudAPIConfig);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(CloudAPIConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared through their getters, so the effective value counts, not presence. An
      // explicit field set to its default and one never set both read as the default and compare
      // equal.
      if (MaxDownloadThreads != other.MaxDownloadThreads) return false;
      if (MinReadLengthKB != other.MinReadLengthKB) return false;
      if (MaxReadLengthKB != other.MaxReadLengthKB) return false;
      if (DefaultReadLengthKB != other.DefaultReadLengthKB) return false;
      if (MaxBufferPoolSizeMB != other.MaxBufferPoolSizeMB) return false;
      // The bitwise comparer compares raw bit patterns, so NaN equals NaN, while 0.0 and -0.0
      // count as different.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(MaxQueriesPerSecond, other.MaxQueriesPerSecond)) return false;
      if (ForceIpv4 != other.ForceIpv4) return false;
      // object.Equals handles null on either side and otherwise delegates to ProxyInfo.Equals, so
      // two absent proxies are equal.
      if (!object.Equals(ApiProxy, other.ApiProxy)) return false;
      if (!object.Equals(DataProxy, other.DataProxy)) return false;
      // String == compares content ordinally, and both sides fall back to the default when unset.
      if (CustomUserAgent != other.CustomUserAgent) return false;
      if (MaxUploadThreads != other.MaxUploadThreads) return false;
      if (InsecureTls != other.InsecureTls) return false;
      if (UseHttpDownload != other.UseHttpDownload) return false;
      if (SupportDirectLink != other.SupportDirectLink) return false;
      if (SupportDirectDownloadUrl != other.SupportDirectDownloadUrl) return false;
      if (MaxDownloadThreadsLimit != other.MaxDownloadThreadsLimit) return false;
      if (MaxBufferPoolSizeMBLimit != other.MaxBufferPoolSizeMBLimit) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(MaxQueriesPerSecondLimit, other.MaxQueriesPerSecondLimit)) return false;
      if (UseMultithreadDownloaderForCopy != other.UseMultithreadDownloaderForCopy) return false;
      // This two-argument call resolves to the static object.Equals, so two null unknown-field
      // sets compare equal, and the unknown fields take part in equality.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // The hash starts at 1, and each contributing field XORs in its own hash. Implicit fields at
      // their default and explicit fields without a presence bit are skipped. Example: with only
      // MaxDownloadThreads = 4, uint.GetHashCode gives 4, so the result is 1 ^ 4 = 5.
      int hash = 1;
      if (MaxDownloadThreads != 0) hash ^= MaxDownloadThreads.GetHashCode();
      if (MinReadLengthKB != 0UL) hash ^= MinReadLengthKB.GetHashCode();
      if (MaxReadLengthKB != 0UL) hash ^= MaxReadLengthKB.GetHashCode();
      if (DefaultReadLengthKB != 0UL) hash ^= DefaultReadLengthKB.GetHashCode();
      if (MaxBufferPoolSizeMB != 0UL) hash ^= MaxBufferPoolSizeMB.GetHashCode();
      // Uses the same bitwise comparer as Equals, so NaN hashes consistently.
      if (MaxQueriesPerSecond != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(MaxQueriesPerSecond);
      if (ForceIpv4 != false) hash ^= ForceIpv4.GetHashCode();
      if (apiProxy_ != null) hash ^= ApiProxy.GetHashCode();
      if (dataProxy_ != null) hash ^= DataProxy.GetHashCode();
      // Explicit fields contribute only when present, which is a different test from the value
      // comparison that Equals uses.
      if (HasCustomUserAgent) hash ^= CustomUserAgent.GetHashCode();
      if (HasMaxUploadThreads) hash ^= MaxUploadThreads.GetHashCode();
      if (HasInsecureTls) hash ^= InsecureTls.GetHashCode();
      if (HasUseHttpDownload) hash ^= UseHttpDownload.GetHashCode();
      if (HasSupportDirectLink) hash ^= SupportDirectLink.GetHashCode();
      if (HasSupportDirectDownloadUrl) hash ^= SupportDirectDownloadUrl.GetHashCode();
      if (HasMaxDownloadThreadsLimit) hash ^= MaxDownloadThreadsLimit.GetHashCode();
      if (HasMaxBufferPoolSizeMBLimit) hash ^= MaxBufferPoolSizeMBLimit.GetHashCode();
      if (HasMaxQueriesPerSecondLimit) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(MaxQueriesPerSecondLimit);
      if (HasUseMultithreadDownloaderForCopy) hash ^= UseMultithreadDownloaderForCopy.GetHashCode();
      // Unknown fields change the hash only when at least one was read.
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // JsonFormatter's diagnostic mode produces JSON text that includes any unknown fields rather
      // than failing on them.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage reaches InternalWriteTo through the IBufferMessage interface.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields go out in ascending field-number order. Each one-byte tag is (field number << 3) |
      // wire type: for example, 8 is field 1 as a varint, and implicit fields are written only
      // when non-default.
      if (MaxDownloadThreads != 0) {
        output.WriteRawTag(8);
        output.WriteUInt32(MaxDownloadThreads);
      }
      if (MinReadLengthKB != 0UL) {
        output.WriteRawTag(16);
        output.WriteUInt64(MinReadLengthKB);
      }
      if (MaxReadLengthKB != 0UL) {
        output.WriteRawTag(24);
        output.WriteUInt64(MaxReadLengthKB);
      }
      if (DefaultReadLengthKB != 0UL) {
        output.WriteRawTag(32);
        output.WriteUInt64(DefaultReadLengthKB);
      }
      if (MaxBufferPoolSizeMB != 0UL) {
        output.WriteRawTag(40);
        output.WriteUInt64(MaxBufferPoolSizeMB);
      }
      if (MaxQueriesPerSecond != 0D) {
        // 49 is (6 << 3) | 1, field 6 as a fixed 64-bit value, which is how a double is sent.
        output.WriteRawTag(49);
        output.WriteDouble(MaxQueriesPerSecond);
      }
      if (ForceIpv4 != false) {
        output.WriteRawTag(56);
        output.WriteBool(ForceIpv4);
      }
      // 66 is (8 << 3) | 2, a length-delimited field. WriteMessage writes the nested size first,
      // then the ProxyInfo bytes.
      if (apiProxy_ != null) {
        output.WriteRawTag(66);
        output.WriteMessage(ApiProxy);
      }
      if (dataProxy_ != null) {
        output.WriteRawTag(74);
        output.WriteMessage(DataProxy);
      }
      // Explicit fields are written whenever present, even at their default value, so
      // HasInsecureTls with false still emits 96 followed by 0.
      if (HasCustomUserAgent) {
        output.WriteRawTag(82);
        output.WriteString(CustomUserAgent);
      }
      if (HasMaxUploadThreads) {
        output.WriteRawTag(88);
        output.WriteUInt32(MaxUploadThreads);
      }
      if (HasInsecureTls) {
        output.WriteRawTag(96);
        output.WriteBool(InsecureTls);
      }
      if (HasUseHttpDownload) {
        output.WriteRawTag(104);
        output.WriteBool(UseHttpDownload);
      }
      if (HasSupportDirectLink) {
        output.WriteRawTag(112);
        output.WriteBool(SupportDirectLink);
      }
      if (HasSupportDirectDownloadUrl) {
        output.WriteRawTag(120);
        output.WriteBool(SupportDirectDownloadUrl);
      }
      if (HasMaxDownloadThreadsLimit) {
        // Field 18 needs a two-byte tag: 18 << 3 is 144, which exceeds 127, so the varint is 144
        // (the low seven bits with the continuation bit set) followed by 1.
        output.WriteRawTag(144, 1);
        output.WriteUInt32(MaxDownloadThreadsLimit);
      }
      if (HasMaxBufferPoolSizeMBLimit) {
        output.WriteRawTag(152, 1);
        output.WriteUInt64(MaxBufferPoolSizeMBLimit);
      }
      if (HasMaxQueriesPerSecondLimit) {
        // (20 << 3) | 1 is 161, a fixed 64-bit double, likewise encoded as two varint bytes.
        output.WriteRawTag(161, 1);
        output.WriteDouble(MaxQueriesPerSecondLimit);
      }
      if (HasUseMultithreadDownloaderForCopy) {
        output.WriteRawTag(168, 1);
        output.WriteBool(UseMultithreadDownloaderForCopy);
      }
      // Unknown fields are written after all known ones.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Must test the same conditions as InternalWriteTo in the same way. Otherwise a parent's
      // length prefix would disagree with the bytes actually written.
      int size = 0;
      if (MaxDownloadThreads != 0) {
        // One tag byte plus the varint length. For example, 300 encodes in two varint bytes, so
        // this adds 3.
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MaxDownloadThreads);
      }
      if (MinReadLengthKB != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(MinReadLengthKB);
      }
      if (MaxReadLengthKB != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(MaxReadLengthKB);
      }
      if (DefaultReadLengthKB != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(DefaultReadLengthKB);
      }
      if (MaxBufferPoolSizeMB != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(MaxBufferPoolSizeMB);
      }
      if (MaxQueriesPerSecond != 0D) {
        // A double always takes 8 bytes plus one tag byte, whatever its value.
        size += 1 + 8;
      }
      if (ForceIpv4 != false) {
        // A bool is a one-byte varint plus a one-byte tag.
        size += 1 + 1;
      }
      if (apiProxy_ != null) {
        // ComputeMessageSize includes the nested message's own length prefix.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ApiProxy);
      }
      if (dataProxy_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DataProxy);
      }
      if (HasCustomUserAgent) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CustomUserAgent);
      }
      if (HasMaxUploadThreads) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MaxUploadThreads);
      }
      if (HasInsecureTls) {
        size += 1 + 1;
      }
      if (HasUseHttpDownload) {
        size += 1 + 1;
      }
      if (HasSupportDirectLink) {
        size += 1 + 1;
      }
      if (HasSupportDirectDownloadUrl) {
        size += 1 + 1;
      }
      if (HasMaxDownloadThreadsLimit) {
        // Fields 18 to 21 use the two-byte tags written above, hence 2 instead of 1.
        size += 2 + pb::CodedOutputStream.ComputeUInt32Size(MaxDownloadThreadsLimit);
      }
      if (HasMaxBufferPoolSizeMBLimit) {
        size += 2 + pb::CodedOutputStream.ComputeUInt64Size(MaxBufferPoolSizeMBLimit);
      }
      if (HasMaxQueriesPerSecondLimit) {
        size += 2 + 8;
      }
      if (HasUseMultithreadDownloaderForCopy) {
        size += 2 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(CloudAPIConfig other) {
      // Merging from null leaves this instance unchanged.
      if (other == null) {
        return;
      }
      // Implicit fields are copied only when non-default in other, so a merge can never reset them
      // to zero or false. Assign the property directly to do that.
      if (other.MaxDownloadThreads != 0) {
        MaxDownloadThreads = other.MaxDownloadThreads;
      }
      if (other.MinReadLengthKB != 0UL) {
        MinReadLengthKB = other.MinReadLengthKB;
      }
      if (other.MaxReadLengthKB != 0UL) {
        MaxReadLengthKB = other.MaxReadLengthKB;
      }
      if (other.DefaultReadLengthKB != 0UL) {
        DefaultReadLengthKB = other.DefaultReadLengthKB;
      }
      if (other.MaxBufferPoolSizeMB != 0UL) {
        MaxBufferPoolSizeMB = other.MaxBufferPoolSizeMB;
      }
      if (other.MaxQueriesPerSecond != 0D) {
        MaxQueriesPerSecond = other.MaxQueriesPerSecond;
      }
      if (other.ForceIpv4 != false) {
        ForceIpv4 = other.ForceIpv4;
      }
      // The nested proxy is merged field by field into the existing one rather than replaced. A
      // new empty ProxyInfo is created first when this side has none, so the two messages never
      // share the instance.
      if (other.apiProxy_ != null) {
        if (apiProxy_ == null) {
          ApiProxy = new global::FenleNoSrv.Protos.ProxyInfo();
        }
        ApiProxy.MergeFrom(other.ApiProxy);
      }
      if (other.dataProxy_ != null) {
        if (dataProxy_ == null) {
          DataProxy = new global::FenleNoSrv.Protos.ProxyInfo();
        }
        DataProxy.MergeFrom(other.DataProxy);
      }
      // Explicit fields are copied whenever present in other, even at default values. Fields
      // absent in other leave this side untouched.
      if (other.HasCustomUserAgent) {
        CustomUserAgent = other.CustomUserAgent;
      }
      if (other.HasMaxUploadThreads) {
        MaxUploadThreads = other.MaxUploadThreads;
      }
      if (other.HasInsecureTls) {
        InsecureTls = other.InsecureTls;
      }
      if (other.HasUseHttpDownload) {
        UseHttpDownload = other.UseHttpDownload;
      }
      if (other.HasSupportDirectLink) {
        SupportDirectLink = other.SupportDirectLink;
      }
      if (other.HasSupportDirectDownloadUrl) {
        SupportDirectDownloadUrl = other.SupportDirectDownloadUrl;
      }
      if (other.HasMaxDownloadThreadsLimit) {
        MaxDownloadThreadsLimit = other.MaxDownloadThreadsLimit;
      }
      if (other.HasMaxBufferPoolSizeMBLimit) {
        MaxBufferPoolSizeMBLimit = other.MaxBufferPoolSizeMBLimit;
      }
      if (other.HasMaxQueriesPerSecondLimit) {
        MaxQueriesPerSecondLimit = other.MaxQueriesPerSecondLimit;
      }
      if (other.HasUseMultithreadDownloaderForCopy) {
        UseMultithreadDownloaderForCopy = other.UseMultithreadDownloaderForCopy;
      }
      // Unknown fields from both sides are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage reaches InternalMergeFrom, which reads into the existing values, so the
      // merge rules apply to each parse.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or at the end of an enclosing length-limited
      // message, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 marks the end of a group, so reading stops there instead of treating it as a
      // field.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      // Cases match the full tag, field number and wire type together. A known number sent with
      // another wire type, such as field 1 as length-delimited tag 10, falls to default and is
      // kept as unknown.
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // A repeated scalar in the stream overwrites, so the last occurrence wins. A 0 read here
          // is stored as 0, even though writing would have omitted it.
          case 8: {
            MaxDownloadThreads = input.ReadUInt32();
            break;
          }
          case 16: {
            MinReadLengthKB = input.ReadUInt64();
            break;
          }
          case 24: {
            MaxReadLengthKB = input.ReadUInt64();
            break;
          }
          case 32: {
            DefaultReadLengthKB = input.ReadUInt64();
            break;
          }
          case 40: {
            MaxBufferPoolSizeMB = input.ReadUInt64();
            break;
          }
          // The 8 raw bytes are read as a double, so NaN and -0.0 arrive as sent.
          case 49: {
            MaxQueriesPerSecond = input.ReadDouble();
            break;
          }
          case 56: {
            ForceIpv4 = input.ReadBool();
            break;
          }
          case 66: {
            // If field 8 appears more than once, each occurrence is merged into the same ProxyInfo
            // instance.
            if (apiProxy_ == null) {
              ApiProxy = new global::FenleNoSrv.Protos.ProxyInfo();
            }
            input.ReadMessage(ApiProxy);
            break;
          }
          case 74: {
            if (dataProxy_ == null) {
              DataProxy = new global::FenleNoSrv.Protos.ProxyInfo();
            }
            input.ReadMessage(DataProxy);
            break;
          }
          case 82: {
            CustomUserAgent = input.ReadString();
            break;
          }
          case 88: {
            // The setters used here set the presence bits, so an explicit zero or false read from
            // the stream counts as present.
            MaxUploadThreads = input.ReadUInt32();
            break;
          }
          case 96: {
            InsecureTls = input.ReadBool();
            break;
          }
          case 104: {
            UseHttpDownload = input.ReadBool();
            break;
          }
          case 112: {
            SupportDirectLink = input.ReadBool();
            break;
          }
          case 120: {
            SupportDirectDownloadUrl = input.ReadBool();
            break;
          }
          // ReadTag returns the decoded tag, 144, for the two bytes 144, 1 written above.
          case 144: {
            MaxDownloadThreadsLimit = input.ReadUInt32();
            break;
          }
          case 152: {
            MaxBufferPoolSizeMBLimit = input.ReadUInt64();
            break;
          }
          // 161 is field 20 with wire type 1, the fixed 64-bit double form.
          case 161: {
            MaxQueriesPerSecondLimit = input.ReadDouble();
            break;
          }
          case 168: {
            UseMultithreadDownloaderForCopy = input.ReadBool();
            break;
          }
        }
      }
    }

  }
  #endregion

}

#endregion Designer generated code

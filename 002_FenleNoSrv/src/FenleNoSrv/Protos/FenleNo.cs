/*
 * Defines two protobuf message classes that share the same five fields: two token strings, an
 * unsigned expiry count and two nested ProxyInfo messages. They also share the same wire handling.
 * A field is written only when it differs from its default, after a one-byte tag. Reading uses a
 * tag-driven loop that sends any unmatched tag into an unknown-field set, so that data survives a
 * later write. Equality, hashing, cloning, merging, sizing and writing all walk the same five
 * fields plus that set, so a field added to one of these paths must be added to all of them.
 */
#nullable enable
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace FenleNoSrv.Protos {

/// <summary>
/// Carries a refresh token, an access token, an expiry and two optional proxies. A missing proxy is
/// null, but a missing string reads as "" and a missing expiry as 0, so an absent scalar cannot be
/// told apart from one set to its default.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class LoginXunleiOAuthRequest : pb::IMessage<LoginXunleiOAuthRequest>
    , pb::IBufferMessage
{
    /// <summary>
    /// One parser is shared by all callers; for each parse its factory makes a fresh empty
    /// instance, which InternalMergeFrom then fills.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<LoginXunleiOAuthRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 115 picks this message out of the file descriptor's message list; if it pointed
      // elsewhere, reflection and the diagnostic JSON would describe another message's fields.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[115]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LoginXunleiOAuthRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LoginXunleiOAuthRequest(LoginXunleiOAuthRequest other) : this() {
      refreshToken_ = other.refreshToken_;
      accessToken_ = other.accessToken_;
      expiresIn_ = other.expiresIn_;
      apiProxy_ = other.apiProxy_ != null ? other.apiProxy_.Clone() : null;
      dataProxy_ = other.dataProxy_ != null ? other.dataProxy_.Clone() : null;
      // Unknown fields are cloned too, so the copy writes them back out exactly as the source
      // would.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LoginXunleiOAuthRequest Clone() {
      return new LoginXunleiOAuthRequest(this);
    }

    /// <summary>Field number for the "refresh_token" field.</summary>
    public const int RefreshTokenFieldNumber = 1;
    private string refreshToken_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RefreshToken {
      get { return refreshToken_; }
      set {
        // CheckNotNull throws on null, which keeps the invariant that this field is never null;
        // Length checks elsewhere rely on that invariant.
        refreshToken_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "access_token" field.</summary>
    public const int AccessTokenFieldNumber = 2;
    private string accessToken_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string AccessToken {
      get { return accessToken_; }
      set {
        accessToken_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "expires_in" field.</summary>
    public const int ExpiresInFieldNumber = 3;
    /// <summary>
    /// Zero means unset: it is never written, never hashed and never copied by MergeFrom.
    /// </summary>
    private ulong expiresIn_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong ExpiresIn {
      get { return expiresIn_; }
      set {
        expiresIn_ = value;
      }
    }

    /// <summary>Field number for the "api_proxy" field.</summary>
    public const int ApiProxyFieldNumber = 4;
    /// <summary>
    /// The setter takes null without a check, and assigning null removes the proxy from output,
    /// size, equality and hash.
    /// </summary>
    private global::FenleNoSrv.Protos.ProxyInfo apiProxy_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.ProxyInfo ApiProxy {
      get { return apiProxy_; }
      set {
        apiProxy_ = value;
      }
    }

    /// <summary>Field number for the "data_proxy" field.</summary>
    public const int DataProxyFieldNumber = 5;
    private global::FenleNoSrv.Protos.ProxyInfo dataProxy_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.ProxyInfo DataProxy {
      get { return dataProxy_; }
      set {
        dataProxy_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as LoginXunleiOAuthRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(LoginXunleiOAuthRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (RefreshToken != other.RefreshToken) return false;
      if (AccessToken != other.AccessToken) return false;
      if (ExpiresIn != other.ExpiresIn) return false;
      if (!object.Equals(ApiProxy, other.ApiProxy)) return false;
      if (!object.Equals(DataProxy, other.DataProxy)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // The hash starts at 1 and XORs in only non-default fields, so a field left at its default
      // does not change the hash; this keeps it in step with Equals.
      int hash = 1;
      if (RefreshToken.Length != 0) hash ^= RefreshToken.GetHashCode();
      if (AccessToken.Length != 0) hash ^= AccessToken.GetHashCode();
      if (ExpiresIn != 0UL) hash ^= ExpiresIn.GetHashCode();
      if (apiProxy_ != null) hash ^= ApiProxy.GetHashCode();
      if (dataProxy_ != null) hash ^= DataProxy.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Produces diagnostic JSON of the message, including the token values as they stand.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // The stream calls back into InternalWriteTo through IBufferMessage, so all field encoding
      // lives there.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 10 is field 1 shifted left three bits and OR'd with wire type 2 (length-delimited): 1
      // << 3 | 2 = 10. Likewise, 18 is field 2.
      if (RefreshToken.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(RefreshToken);
      }
      if (AccessToken.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(AccessToken);
      }
      // Tag 24 is field 3 with wire type 0 (varint), 3 << 3 | 0; an expiry of 3600 goes out as
      // byte 24 followed by a two-byte varint.
      if (ExpiresIn != 0UL) {
        output.WriteRawTag(24);
        output.WriteUInt64(ExpiresIn);
      }
      // Tag 34 is field 4 with wire type 2, and WriteMessage puts a length prefix before the
      // nested bytes. A ProxyInfo that is non-null but empty is still written, as tag 34 and
      // length 0.
      if (apiProxy_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(ApiProxy);
      }
      if (dataProxy_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(DataProxy);
      }
      // Unknown fields go last, after all known fields, whatever their original position in the
      // input.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Every present field adds one tag byte, because all five tags are below 128 and so fit in
      // one varint byte. For example, RefreshToken "abc" adds 1 + (1 length byte + 3) = 5, and
      // ExpiresIn 3600 adds 1 + 2 = 3.
      int size = 0;
      if (RefreshToken.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RefreshToken);
      }
      if (AccessToken.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AccessToken);
      }
      if (ExpiresIn != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(ExpiresIn);
      }
      if (apiProxy_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ApiProxy);
      }
      if (dataProxy_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DataProxy);
      }
      // This total must match what InternalWriteTo emits byte for byte, since a parent that nests
      // this message takes its length prefix from this count.
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(LoginXunleiOAuthRequest other) {
      if (other == null) {
        return;
      }
      if (other.RefreshToken.Length != 0) {
        RefreshToken = other.RefreshToken;
      }
      if (other.AccessToken.Length != 0) {
        AccessToken = other.AccessToken;
      }
      if (other.ExpiresIn != 0UL) {
        ExpiresIn = other.ExpiresIn;
      }
      // The other proxy is merged field by field into this one rather than replacing it; a blank
      // ProxyInfo is created first when this side has none.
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
      // Unknown fields from the other are appended to this message's set rather than replacing it.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 once the current message's bytes or the input run out, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        // The low three bits of a tag hold the wire type, and type 4 marks the end of a group, so
        // parsing stops and the enclosing reader handles that marker.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Every tag with no case is kept, including a known field number sent with another
            // wire type; for example, tag 8 (field 1 as a varint) lands here.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If the same string field appears twice in the input, the later value replaces the
            // earlier one.
            RefreshToken = input.ReadString();
            break;
          }
          case 18: {
            AccessToken = input.ReadString();
            break;
          }
          case 24: {
            ExpiresIn = input.ReadUInt64();
            break;
          }
          // If field 4 appears twice, the second copy merges into the existing ApiProxy instead of
          // replacing it, which is the protobuf rule for nested messages.
          case 34: {
            if (apiProxy_ == null) {
              ApiProxy = new global::FenleNoSrv.Protos.ProxyInfo();
            }
            input.ReadMessage(ApiProxy);
            break;
          }
          case 42: {
            if (dataProxy_ == null) {
              DataProxy = new global::FenleNoSrv.Protos.ProxyInfo();
            }
            input.ReadMessage(DataProxy);
            break;
          }
        }
      }
    }

    /// <summary>
    /// The factory lambda supplies the empty instance for each ParseFrom call.
    /// </summary>
    private static readonly pb::MessageParser<LoginXunleiOAuthRequest> _parser = new pb::MessageParser<LoginXunleiOAuthRequest>(() => new LoginXunleiOAuthRequest());
    /// <summary>
    /// Stays null until an unknown tag is read or merged in; every path checks for null before
    /// using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
}

/// <summary>
/// Uses the same field numbers, types and tags as LoginXunleiOAuthRequest, so bytes written by
/// either class parse into the other with every field intact.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class LoginXunleiOpenOAuthRequest : pb::IMessage<LoginXunleiOpenOAuthRequest>
    , pb::IBufferMessage
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<LoginXunleiOpenOAuthRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 116 is this message's own slot in the descriptor list and must stay matched to it.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[116]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LoginXunleiOpenOAuthRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LoginXunleiOpenOAuthRequest(LoginXunleiOpenOAuthRequest other) : this() {
      refreshToken_ = other.refreshToken_;
      accessToken_ = other.accessToken_;
      expiresIn_ = other.expiresIn_;
      // A null proxy in the source stays null in the copy rather than becoming an empty ProxyInfo.
      apiProxy_ = other.apiProxy_ != null ? other.apiProxy_.Clone() : null;
      dataProxy_ = other.dataProxy_ != null ? other.dataProxy_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LoginXunleiOpenOAuthRequest Clone() {
      return new LoginXunleiOpenOAuthRequest(this);
    }

    /// <summary>Field number for the "refresh_token" field.</summary>
    public const int RefreshTokenFieldNumber = 1;
    private string refreshToken_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RefreshToken {
      get { return refreshToken_; }
      set {
        // Deserialization also passes through this setter, and ReadString always yields a non-null
        // value.
        refreshToken_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "access_token" field.</summary>
    public const int AccessTokenFieldNumber = 2;
    private string accessToken_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string AccessToken {
      get { return accessToken_; }
      set {
        accessToken_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "expires_in" field.</summary>
    public const int ExpiresInFieldNumber = 3;
    private ulong expiresIn_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ulong ExpiresIn {
      get { return expiresIn_; }
      set {
        expiresIn_ = value;
      }
    }

    /// <summary>Field number for the "api_proxy" field.</summary>
    public const int ApiProxyFieldNumber = 4;
    private global::FenleNoSrv.Protos.ProxyInfo apiProxy_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.ProxyInfo ApiProxy {
      get { return apiProxy_; }
      set {
        // Setting ApiProxy to an empty ProxyInfo differs from setting it to null: an empty
        // ProxyInfo is still serialized and still counts in Equals.
        apiProxy_ = value;
      }
    }

    /// <summary>Field number for the "data_proxy" field.</summary>
    public const int DataProxyFieldNumber = 5;
    private global::FenleNoSrv.Protos.ProxyInfo dataProxy_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::FenleNoSrv.Protos.ProxyInfo DataProxy {
      get { return dataProxy_; }
      set {
        dataProxy_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as LoginXunleiOpenOAuthRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(LoginXunleiOpenOAuthRequest other) {
      // A null argument is never equal, and the object overload also sends any other type here as
      // null.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (RefreshToken != other.RefreshToken) return false;
      if (AccessToken != other.AccessToken) return false;
      if (ExpiresIn != other.ExpiresIn) return false;
      if (!object.Equals(ApiProxy, other.ApiProxy)) return false;
      if (!object.Equals(DataProxy, other.DataProxy)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // XOR makes the hash independent of field order, so two messages whose non-default fields
      // hold swapped but equal hashes can collide; Equals still tells them apart.
      int hash = 1;
      if (RefreshToken.Length != 0) hash ^= RefreshToken.GetHashCode();
      if (AccessToken.Length != 0) hash ^= AccessToken.GetHashCode();
      if (ExpiresIn != 0UL) hash ^= ExpiresIn.GetHashCode();
      if (apiProxy_ != null) hash ^= ApiProxy.GetHashCode();
      if (dataProxy_ != null) hash ^= DataProxy.GetHashCode();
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
      // Writes the raw fields with no outer length prefix; framing is left to the caller.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // An empty string writes nothing at all, so on the wire an empty token and a missing token
      // are identical.
      if (RefreshToken.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(RefreshToken);
      }
      if (AccessToken.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(AccessToken);
      }
      if (ExpiresIn != 0UL) {
        output.WriteRawTag(24);
        output.WriteUInt64(ExpiresIn);
      }
      if (apiProxy_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(ApiProxy);
      }
      if (dataProxy_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(DataProxy);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // For example, empty tokens, an expiry of 3600 and no proxies give a total of 1 + 2 = 3
      // bytes.
      int size = 0;
      if (RefreshToken.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RefreshToken);
      }
      if (AccessToken.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AccessToken);
      }
      if (ExpiresIn != 0UL) {
        size += 1 + pb::CodedOutputStream.ComputeUInt64Size(ExpiresIn);
      }
      if (apiProxy_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ApiProxy);
      }
      if (dataProxy_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DataProxy);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(LoginXunleiOpenOAuthRequest other) {
      // A null other returns early, so no unknown-field merge takes place.
      if (other == null) {
        return;
      }
      if (other.RefreshToken.Length != 0) {
        RefreshToken = other.RefreshToken;
      }
      if (other.AccessToken.Length != 0) {
        AccessToken = other.AccessToken;
      }
      if (other.ExpiresIn != 0UL) {
        ExpiresIn = other.ExpiresIn;
      }
      // Merging into an existing proxy keeps any of its fields that the other's proxy leaves at
      // default.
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
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads onto the current contents rather than clearing them first, so parsing into a
      // populated message merges with it.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // Stopping on an end-group tag leaves any bytes after it unread for the caller.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Storing unmatched tags here lets the message round-trip fields this class has no
            // case for.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            RefreshToken = input.ReadString();
            break;
          }
          case 18: {
            AccessToken = input.ReadString();
            break;
          }
          case 24: {
            // ReadUInt64 decodes a varint of up to ten bytes, which covers the full ulong range.
            ExpiresIn = input.ReadUInt64();
            break;
          }
          case 34: {
            if (apiProxy_ == null) {
              ApiProxy = new global::FenleNoSrv.Protos.ProxyInfo();
            }
            input.ReadMessage(ApiProxy);
            break;
          }
          case 42: {
            // Creating the proxy before ReadMessage means a zero-length entry still leaves a
            // non-null, empty DataProxy.
            if (dataProxy_ == null) {
              DataProxy = new global::FenleNoSrv.Protos.ProxyInfo();
            }
            input.ReadMessage(DataProxy);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Built once per type and shared by every Parser caller.
    /// </summary>
    private static readonly pb::MessageParser<LoginXunleiOpenOAuthRequest> _parser = new pb::MessageParser<LoginXunleiOpenOAuthRequest>(() => new LoginXunleiOpenOAuthRequest());
    /// <summary>
    /// Holds the skipped tags in the order they were read, and writes them back after the known
    /// fields.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
}

}

#endregion Designer generated code

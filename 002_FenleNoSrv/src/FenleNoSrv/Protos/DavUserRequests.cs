/*
 * Defines two protobuf request messages, AddDavUserRequest and ModifyDavUserRequest, that carry
 * the same six DAV user fields: user name, password, root path and three flags for read-only,
 * enabled and guest. Each class keeps its field values in private backing fields and tracks which
 * optional fields are present, using null for strings and bits in _hasBits0 for booleans. WriteTo
 * and MergeFrom(CodedInputStream) hand the stream to the protobuf runtime, which calls back into
 * InternalWriteTo and InternalMergeFrom. CalculateSize has to count exactly the fields that
 * InternalWriteTo emits. The two classes differ only in how the password tracks presence: in
 * AddDavUserRequest an empty password is treated as absent, while ModifyDavUserRequest records
 * whether a password was set at all, even an empty one.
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
  /// DAV user administration.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class AddDavUserRequest : pb::IMessage<AddDavUserRequest>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory creates an empty AddDavUserRequest for each parse, so callers
    /// can use Parser.ParseFrom without constructing an instance first.
    /// </summary>
    private static readonly pb::MessageParser<AddDavUserRequest> _parser = new pb::MessageParser<AddDavUserRequest>(() => new AddDavUserRequest());
    /// <summary>
    /// Holds tags that InternalMergeFrom does not recognise, so they can be written back out
    /// unchanged; it stays null until the first unknown field is read.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Presence bits for the three boolean fields: bit 1 is read_only, bit 2 is enabled and bit 4
    /// is guest. A cleared bit makes the getter return the default false, whatever value the
    /// backing field holds.
    /// </summary>
    private int _hasBits0;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<AddDavUserRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this message's descriptor by position 247 in the generated file descriptor, so
      // this index must match where the message is declared in the schema.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[247]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AddDavUserRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AddDavUserRequest(AddDavUserRequest other) : this() {
      // Copies the presence bits together with the raw backing fields, so an unset field stays
      // unset in the copy. The strings can be shared between the two objects because .NET strings
      // are immutable.
      _hasBits0 = other._hasBits0;
      userName_ = other.userName_;
      password_ = other.password_;
      rootPath_ = other.rootPath_;
      readOnly_ = other.readOnly_;
      enabled_ = other.enabled_;
      guest_ = other.guest_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AddDavUserRequest Clone() {
      return new AddDavUserRequest(this);
    }

    /// <summary>Field number for the "user_name" field.</summary>
    public const int UserNameFieldNumber = 1;
    /// <summary>
    /// user_name has no presence tracking: an empty string means "not set" and is neither written
    /// nor merged.
    /// </summary>
    private string userName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string UserName {
      get { return userName_; }
      set {
        userName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "password" field.</summary>
    public const int PasswordFieldNumber = 2;
    private string password_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Password {
      get { return password_; }
      set {
        password_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "root_path" field.</summary>
    public const int RootPathFieldNumber = 3;
    private readonly static string RootPathDefaultValue = "";

    /// <summary>
    /// A null value means root_path was never set. This is what allows an explicitly set empty
    /// string to be told apart from an absent field.
    /// </summary>
    private string rootPath_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RootPath {
      // Returns "" when the field is unset, so callers never receive null. Use HasRootPath to tell
      // an unset field from an empty one.
      get { return rootPath_ ?? RootPathDefaultValue; }
      set {
        rootPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "root_path" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasRootPath {
      get { return rootPath_ != null; }
    }
    /// <summary>Clears the value of the "root_path" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearRootPath() {
      rootPath_ = null;
    }

    /// <summary>Field number for the "read_only" field.</summary>
    public const int ReadOnlyFieldNumber = 4;
    private readonly static bool ReadOnlyDefaultValue = false;

    private bool readOnly_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool ReadOnly {
      // Returns the stored value only when bit 1 is set. After ClearReadOnly the getter reports
      // false even if readOnly_ still holds true.
      get { if ((_hasBits0 & 1) != 0) { return readOnly_; } else { return ReadOnlyDefaultValue; } }
      set {
        // Setting the field always marks it present, even when the value is false. An explicit
        // false is therefore serialized as tag 32 followed by 0, rather than being dropped.
        _hasBits0 |= 1;
        readOnly_ = value;
      }
    }
    /// <summary>Gets whether the "read_only" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasReadOnly {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "read_only" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearReadOnly() {
      // Clears only the presence bit and leaves readOnly_ untouched; the getter and the serializer
      // both ignore the stale value.
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "enabled" field.</summary>
    public const int EnabledFieldNumber = 5;
    private readonly static bool EnabledDefaultValue = false;

    private bool enabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Enabled {
      get { if ((_hasBits0 & 2) != 0) { return enabled_; } else { return EnabledDefaultValue; } }
      set {
        _hasBits0 |= 2;
        enabled_ = value;
      }
    }
    /// <summary>Gets whether the "enabled" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasEnabled {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "enabled" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearEnabled() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "guest" field.</summary>
    public const int GuestFieldNumber = 6;
    private readonly static bool GuestDefaultValue = false;

    private bool guest_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Guest {
      get { if ((_hasBits0 & 4) != 0) { return guest_; } else { return GuestDefaultValue; } }
      set {
        _hasBits0 |= 4;
        guest_ = value;
      }
    }
    /// <summary>Gets whether the "guest" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasGuest {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "guest" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearGuest() {
      _hasBits0 &= ~4;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The `as` cast turns an object of any other type into null, and the typed overload returns
      // false for null.
      return Equals(other as AddDavUserRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AddDavUserRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Fields are compared through their getters, so an unset field and one explicitly set to its
      // default compare equal. For example, an unset ReadOnly equals a ReadOnly set to false.
      if (UserName != other.UserName) return false;
      if (Password != other.Password) return false;
      if (RootPath != other.RootPath) return false;
      if (ReadOnly != other.ReadOnly) return false;
      if (Enabled != other.Enabled) return false;
      if (Guest != other.Guest) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each field that is non-empty or marked present.
      // Because XOR does not depend on order, the fields can be combined in any order.
      int hash = 1;
      if (UserName.Length != 0) hash ^= UserName.GetHashCode();
      if (Password.Length != 0) hash ^= Password.GetHashCode();
      if (HasRootPath) hash ^= RootPath.GetHashCode();
      if (HasReadOnly) hash ^= ReadOnly.GetHashCode();
      if (HasEnabled) hash ^= Enabled.GetHashCode();
      if (HasGuest) hash ^= Guest.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Produces a diagnostic JSON rendering of every field, including the password and any
      // unknown fields.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // The runtime wraps the stream in a WriteContext and calls InternalWriteTo, so the
      // field-writing logic lives only there.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field-number order. Each tag is (field number << 3) | wire
      // type, which gives 10, 18 and 26 for the length-delimited strings (wire type 2) and 32, 40
      // and 48 for the varint booleans (wire type 0).
      if (UserName.Length != 0) {
        // UserName "admin" is encoded as 10, 5 and then the five UTF-8 bytes, for seven bytes in
        // total.
        output.WriteRawTag(10);
        output.WriteString(UserName);
      }
      if (Password.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Password);
      }
      if (HasRootPath) {
        output.WriteRawTag(26);
        output.WriteString(RootPath);
      }
      if (HasReadOnly) {
        // Written whenever bit 1 is set. ReadOnly = true becomes the bytes 32, 1, and an explicit
        // false becomes 32, 0.
        output.WriteRawTag(32);
        output.WriteBool(ReadOnly);
      }
      if (HasEnabled) {
        output.WriteRawTag(40);
        output.WriteBool(Enabled);
      }
      if (HasGuest) {
        output.WriteRawTag(48);
        output.WriteBool(Guest);
      }
      // Unknown fields are emitted after all known fields, preserving whatever the parser
      // collected.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (UserName.Length != 0) {
        // One byte for the tag plus the length prefix plus the UTF-8 bytes. For "admin" that is 1
        // + (1 + 5) = 7, matching what InternalWriteTo emits.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(UserName);
      }
      if (Password.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Password);
      }
      if (HasRootPath) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RootPath);
      }
      if (HasReadOnly) {
        // A one-byte tag plus a one-byte varint, because a bool always encodes as 0 or 1.
        size += 1 + 1;
      }
      if (HasEnabled) {
        size += 1 + 1;
      }
      if (HasGuest) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AddDavUserRequest other) {
      // Merging from null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // Only fields that are present in the other message overwrite this one. An empty UserName or
      // Password in the source can never clear a non-empty value here.
      if (other.UserName.Length != 0) {
        UserName = other.UserName;
      }
      if (other.Password.Length != 0) {
        Password = other.Password;
      }
      if (other.HasRootPath) {
        // Copies an explicitly set empty root path as well, because presence is judged by
        // HasRootPath and not by the string's length.
        RootPath = other.RootPath;
      }
      if (other.HasReadOnly) {
        ReadOnly = other.ReadOnly;
      }
      if (other.HasEnabled) {
        Enabled = other.Enabled;
      }
      if (other.HasGuest) {
        Guest = other.Guest;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // The runtime wraps the stream in a ParseContext and calls InternalMergeFrom. Values read
      // from the stream are merged into the existing field values rather than replacing the whole
      // message.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop. A field that appears more
      // than once is simply overwritten, so its last occurrence wins.
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 marks the end of a group. Returning at that point hands control back to the
      // caller that is parsing the enclosing group.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not matched below, including a known field number arriving with an
            // unexpected wire type, is stored and later re-emitted by InternalWriteTo.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Goes through the property setter, so a parsed empty string is stored as-is. For
            // root_path the field is marked present even when the value is empty.
            UserName = input.ReadString();
            break;
          }
          case 18: {
            Password = input.ReadString();
            break;
          }
          case 26: {
            RootPath = input.ReadString();
            break;
          }
          case 32: {
            // The setter marks bit 1 present, so a parsed false is kept as an explicit value and
            // will be written out again.
            ReadOnly = input.ReadBool();
            break;
          }
          case 40: {
            Enabled = input.ReadBool();
            break;
          }
          case 48: {
            Guest = input.ReadBool();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Carries the same six fields and tags as AddDavUserRequest. The difference is that password has
  /// explicit presence here, so a request can leave the password out entirely or deliberately send
  /// an empty one.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class ModifyDavUserRequest : pb::IMessage<ModifyDavUserRequest>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<ModifyDavUserRequest> _parser = new pb::MessageParser<ModifyDavUserRequest>(() => new ModifyDavUserRequest());
    private pb::UnknownFieldSet _unknownFields;
    private int _hasBits0;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ModifyDavUserRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Descriptor position 248 must match this message's place in the generated file descriptor.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[248]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ModifyDavUserRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ModifyDavUserRequest(ModifyDavUserRequest other) : this() {
      // Copies presence bits and backing fields just as AddDavUserRequest does; a null password_
      // stays null, so "no password given" carries over to the copy.
      _hasBits0 = other._hasBits0;
      userName_ = other.userName_;
      password_ = other.password_;
      rootPath_ = other.rootPath_;
      readOnly_ = other.readOnly_;
      enabled_ = other.enabled_;
      guest_ = other.guest_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ModifyDavUserRequest Clone() {
      return new ModifyDavUserRequest(this);
    }

    /// <summary>Field number for the "user_name" field.</summary>
    public const int UserNameFieldNumber = 1;
    private string userName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string UserName {
      get { return userName_; }
      set {
        userName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "password" field.</summary>
    public const int PasswordFieldNumber = 2;
    private readonly static string PasswordDefaultValue = "";

    /// <summary>
    /// Null means no password was supplied, while "" means an empty password was supplied
    /// explicitly.
    /// </summary>
    private string password_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Password {
      // Returns "" for an absent password. Check HasPassword before treating an empty value as a
      // real one.
      get { return password_ ?? PasswordDefaultValue; }
      set {
        password_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "password" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasPassword {
      // True after any assignment to Password, including an empty string or a value parsed from
      // tag 18.
      get { return password_ != null; }
    }
    /// <summary>Clears the value of the "password" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearPassword() {
      // Returns the password to the absent state, so it is no longer written, hashed or merged.
      password_ = null;
    }

    /// <summary>Field number for the "root_path" field.</summary>
    public const int RootPathFieldNumber = 3;
    private readonly static string RootPathDefaultValue = "";

    private string rootPath_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RootPath {
      get { return rootPath_ ?? RootPathDefaultValue; }
      set {
        rootPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "root_path" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasRootPath {
      get { return rootPath_ != null; }
    }
    /// <summary>Clears the value of the "root_path" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearRootPath() {
      rootPath_ = null;
    }

    /// <summary>Field number for the "read_only" field.</summary>
    public const int ReadOnlyFieldNumber = 4;
    private readonly static bool ReadOnlyDefaultValue = false;

    private bool readOnly_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool ReadOnly {
      get { if ((_hasBits0 & 1) != 0) { return readOnly_; } else { return ReadOnlyDefaultValue; } }
      set {
        _hasBits0 |= 1;
        readOnly_ = value;
      }
    }
    /// <summary>Gets whether the "read_only" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasReadOnly {
      get { return (_hasBits0 & 1) != 0; }
    }
    /// <summary>Clears the value of the "read_only" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearReadOnly() {
      _hasBits0 &= ~1;
    }

    /// <summary>Field number for the "enabled" field.</summary>
    public const int EnabledFieldNumber = 5;
    private readonly static bool EnabledDefaultValue = false;

    private bool enabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Enabled {
      get { if ((_hasBits0 & 2) != 0) { return enabled_; } else { return EnabledDefaultValue; } }
      set {
        _hasBits0 |= 2;
        enabled_ = value;
      }
    }
    /// <summary>Gets whether the "enabled" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasEnabled {
      get { return (_hasBits0 & 2) != 0; }
    }
    /// <summary>Clears the value of the "enabled" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearEnabled() {
      _hasBits0 &= ~2;
    }

    /// <summary>Field number for the "guest" field.</summary>
    public const int GuestFieldNumber = 6;
    private readonly static bool GuestDefaultValue = false;

    private bool guest_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Guest {
      get { if ((_hasBits0 & 4) != 0) { return guest_; } else { return GuestDefaultValue; } }
      set {
        _hasBits0 |= 4;
        guest_ = value;
      }
    }
    /// <summary>Gets whether the "guest" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasGuest {
      get { return (_hasBits0 & 4) != 0; }
    }
    /// <summary>Clears the value of the "guest" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearGuest() {
      _hasBits0 &= ~4;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ModifyDavUserRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ModifyDavUserRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (UserName != other.UserName) return false;
      // Compares through the getter, so an absent password and an explicit empty one compare equal
      // here, even though they serialize differently.
      if (Password != other.Password) return false;
      if (RootPath != other.RootPath) return false;
      if (ReadOnly != other.ReadOnly) return false;
      if (Enabled != other.Enabled) return false;
      if (Guest != other.Guest) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (UserName.Length != 0) hash ^= UserName.GetHashCode();
      // Hashes the password whenever it is present, including when the string is empty.
      if (HasPassword) hash ^= Password.GetHashCode();
      if (HasRootPath) hash ^= RootPath.GetHashCode();
      if (HasReadOnly) hash ^= ReadOnly.GetHashCode();
      if (HasEnabled) hash ^= Enabled.GetHashCode();
      if (HasGuest) hash ^= Guest.GetHashCode();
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
      if (UserName.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(UserName);
      }
      // An explicitly set empty password is still written, as the two bytes 18, 0.
      // AddDavUserRequest would skip the same value.
      if (HasPassword) {
        output.WriteRawTag(18);
        output.WriteString(Password);
      }
      if (HasRootPath) {
        output.WriteRawTag(26);
        output.WriteString(RootPath);
      }
      if (HasReadOnly) {
        output.WriteRawTag(32);
        output.WriteBool(ReadOnly);
      }
      if (HasEnabled) {
        output.WriteRawTag(40);
        output.WriteBool(Enabled);
      }
      if (HasGuest) {
        output.WriteRawTag(48);
        output.WriteBool(Guest);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (UserName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(UserName);
      }
      // Must follow the same HasPassword test as InternalWriteTo. An empty but present password
      // contributes 1 + 1 = 2 bytes.
      if (HasPassword) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Password);
      }
      if (HasRootPath) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(RootPath);
      }
      if (HasReadOnly) {
        size += 1 + 1;
      }
      if (HasEnabled) {
        size += 1 + 1;
      }
      if (HasGuest) {
        size += 1 + 1;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ModifyDavUserRequest other) {
      if (other == null) {
        return;
      }
      if (other.UserName.Length != 0) {
        UserName = other.UserName;
      }
      // Unlike AddDavUserRequest, a present empty password in the source does overwrite this
      // message's password.
      if (other.HasPassword) {
        Password = other.Password;
      }
      if (other.HasRootPath) {
        RootPath = other.RootPath;
      }
      if (other.HasReadOnly) {
        ReadOnly = other.ReadOnly;
      }
      if (other.HasEnabled) {
        Enabled = other.Enabled;
      }
      if (other.HasGuest) {
        Guest = other.Guest;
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
      while ((tag = input.ReadTag()) != 0) {
      // Same end-of-group check as AddDavUserRequest: wire type 4 returns control to the enclosing
      // parser.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Unrecognised tags are kept so that a round trip reproduces them after the known
            // fields.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            UserName = input.ReadString();
            break;
          }
          case 18: {
            // Assigning through the setter marks the password present, even when the encoded
            // string has length zero.
            Password = input.ReadString();
            break;
          }
          case 26: {
            RootPath = input.ReadString();
            break;
          }
          case 32: {
            ReadOnly = input.ReadBool();
            break;
          }
          case 40: {
            Enabled = input.ReadBool();
            break;
          }
          case 48: {
            Guest = input.ReadBool();
            break;
          }
        }
      }
    }

  }

#endregion

}

#endregion Designer generated code

/*
 * Defines three protobuf message types: a result carrying a repeated list of FenleNoPlan messages,
 * a request naming a plan with an optional coupon code, and a payment record with user, plan, a
 * string-to-string map of payment methods and three optional strings. In each type, WriteTo passes
 * the stream to WriteRawMessage, which calls back into InternalWriteTo.
 * MergeFrom(CodedInputStream) passes it to ReadRawMessage, which calls InternalMergeFrom.
 * CalculateSize uses the same presence tests as InternalWriteTo, so the size it predicts matches
 * the bytes written. Unrecognised fields are kept in _unknownFields and written back out, so a
 * parse followed by a re-encode keeps them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenleNoSrv.Protos {
  /// <summary>
  /// Result holding the list of available fenleno plans; an empty list encodes to zero bytes.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class GetFenleNoPlansResult : pb::IMessage<GetFenleNoPlansResult>
      , pb::IMessage
      , global::System.IEquatable<GetFenleNoPlansResult>
      , pb::IDeepCloneable<GetFenleNoPlansResult>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser; its factory creates an empty message, which parsing then fills through
    /// MergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<GetFenleNoPlansResult> _parser = new pb::MessageParser<GetFenleNoPlansResult>(() => new GetFenleNoPlansResult());
    /// <summary>
    /// Holds fields read from the wire under tags this type does not handle. It stays null until
    /// the first such field arrives, which is why the size, hash and write steps test it before
    /// use.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public static pb::MessageParser<GetFenleNoPlansResult> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this type's schema by its position in the file-level descriptor's message list.
      // The index has to match that position, or reflection and JSON output would describe another
      // message.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[173]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    
    /// <summary>
    /// Codec for the repeated plans. Tag 10 is (1 &lt;&lt; 3) | 2, which is field 1 with wire type
    /// 2 (length-delimited), and each plan is parsed with FenleNoPlan.Parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::FenleNoSrv.Protos.FenleNoPlan> _repeated_plans_codec
        = pb::FieldCodec.ForMessage(10, global::FenleNoSrv.Protos.FenleNoPlan.Parser);
    /// <summary>
    /// Only the copy constructor replaces this list. Everywhere else, callers change its contents
    /// through Plans, which has no setter.
    /// </summary>
    private readonly pbc::RepeatedField<global::FenleNoSrv.Protos.FenleNoPlan> plans_ = new pbc::RepeatedField<global::FenleNoSrv.Protos.FenleNoPlan>();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public GetFenleNoPlansResult() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public GetFenleNoPlansResult(GetFenleNoPlansResult other) : this() {
      // The repeated field is cloned so the copy and the original never share one list;
      // FenleNoPlan entries are messages and are cloned too.
      plans_ = other.plans_.Clone();
      // Unknown fields are cloned too, so the copy gets its own set rather than sharing the
      // original's.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public GetFenleNoPlansResult Clone() {
      // Goes through the copy constructor, so the plans are deep-copied as well.
      return new GetFenleNoPlansResult(this);
    }

    /// <summary>Field number for the "plans" field.</summary>
    public const int PlansFieldNumber = 1;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public pbc::RepeatedField<global::FenleNoSrv.Protos.FenleNoPlan> Plans {
      get { return plans_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public override bool Equals(object other) {
      return Equals(other as GetFenleNoPlansResult);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public bool Equals(GetFenleNoPlansResult other) {
      // A null argument is never equal, and the same instance is equal without comparing any
      // fields.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // RepeatedField equality compares element by element in order, so the same plans in a
      // different order make the messages unequal.
      if(!plans_.Equals(other.plans_)) return false;
      // Unknown fields take part in equality: two messages with identical plans still differ if
      // only one of them kept an unrecognised field.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the list hash and, when present, the unknown-field hash, covering
      // the same parts that Equals compares.
      int hash = 1;
      hash ^= plans_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public override string ToString() {
      // Renders the message as JSON text for logs and for the debugger display set on the class;
      // this is not the wire format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls back into InternalWriteTo below, which holds the actual field
      // encoding.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Writes one tag-10 length-delimited record per plan, in list order.
      plans_.WriteTo(ref output, _repeated_plans_codec);
      if (_unknownFields != null) {
        // Unknown fields are written after all known ones, so their original position among the
        // known fields is not kept.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public int CalculateSize() {
      int size = 0;
      // Each plan costs one tag byte, its length varint and its own encoded size. For example, a
      // plan that encodes to 5 bytes adds 1 + 1 + 5 = 7.
      size += plans_.CalculateSize(_repeated_plans_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void MergeFrom(GetFenleNoPlansResult other) {
      if (other == null) {
        return;
      }
      // Plans from other are appended after the existing ones with no matching, so merging the
      // same result twice lists each plan twice.
      plans_.Add(other.plans_);
      // Unknown fields from both messages are combined into this one.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage drives InternalMergeFrom below. Fields already set are kept, and the
      // stream's content is merged on top of them.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads tags until ReadTag returns 0, which happens at the end of the input or at the end of
      // the current length-limited message.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of a tag hold the wire type. Type 4 is end-group, which closes a group
      // this message is nested in, so reading stops there.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not handled below, including a plan sent under a different wire type, is
            // stored as an unknown field instead of failing the parse.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Each tag-10 record adds one plan, so plans spread over several records in the stream
            // all end up in the list.
            plans_.AddEntriesFrom(ref input, _repeated_plans_codec);
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Request to join a plan. PlanId is a plain string where "" means not given, while CouponCode is
  /// optional and tracks its own presence.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class JoinPlanRequest : pb::IMessage<JoinPlanRequest>
      , pb::IMessage
      , global::System.IEquatable<JoinPlanRequest>
      , pb::IDeepCloneable<JoinPlanRequest>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<JoinPlanRequest> _parser = new pb::MessageParser<JoinPlanRequest>(() => new JoinPlanRequest());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public static pb::MessageParser<JoinPlanRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public static pbr::MessageDescriptor Descriptor {
      // Same lookup as in the other messages, at this message's own position in the descriptor's
      // message list.
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[174]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    
    /// <summary>
    /// Plain string field: it defaults to "" and is never null, since the setter rejects null. A
    /// value of "" is not written to the wire.
    /// </summary>
    private string planId_ = "";
    /// <summary>Field number for the "coupon_code" field.</summary>
    public const int CouponCodeFieldNumber = 2;
    /// <summary>
    /// null here means the coupon code is absent. Any non-null value, even "", counts as present
    /// and is encoded.
    /// </summary>
    private string couponCode_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public JoinPlanRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public JoinPlanRequest(JoinPlanRequest other) : this() {
      // Fields are copied directly rather than through the getters, so an absent coupon code stays
      // null instead of turning into "". Strings are immutable, so sharing the references is
      // enough.
      planId_ = other.planId_;
      couponCode_ = other.couponCode_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public JoinPlanRequest Clone() {
      return new JoinPlanRequest(this);
    }

    /// <summary>Field number for the "plan_id" field.</summary>
    public const int PlanIdFieldNumber = 1;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public string PlanId {
      get { return planId_; }
      set {
        // CheckNotNull throws ArgumentNullException on null. This field has no Clear member, so
        // assigning "" is how it is left unset.
        planId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public string CouponCode {
      // An absent coupon reads as "", so use HasCouponCode to tell absent from empty.
      get { return couponCode_ ?? ""; }
      set {
        couponCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "coupon_code" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public bool HasCouponCode {
      get { return couponCode_ != null; }
    }
    /// <summary>Clears the value of the "coupon_code" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void ClearCouponCode() {
      // Setting the field back to null is the only way to mark it absent; assigning "" keeps it
      // present.
      couponCode_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public override bool Equals(object other) {
      return Equals(other as JoinPlanRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public bool Equals(JoinPlanRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (PlanId != other.PlanId) return false;
      if (CouponCode != other.CouponCode) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public override int GetHashCode() {
      int hash = 1;
      // A PlanId of "" is skipped, matching the way the default value is left out of the encoding.
      if (PlanId.Length != 0) hash ^= PlanId.GetHashCode();
      if (HasCouponCode) hash ^= CouponCode.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Field 1 is written only when non-empty: tag 10, which is (1 << 3) | 2, then the length and
      // the UTF-8 bytes.
      if (PlanId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(PlanId);
      }
      // The coupon code is written whenever present, even as "", under tag 18, which is (2 << 3) |
      // 2. An empty but present value costs 2 bytes: the tag and a zero length.
      if (HasCouponCode) {
        output.WriteRawTag(18);
        output.WriteString(CouponCode);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public int CalculateSize() {
      int size = 0;
      if (PlanId.Length != 0) {
        // Tag byte plus length-prefixed UTF-8: a PlanId of "p1" gives 1 + (1 + 2) = 4 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PlanId);
      }
      if (HasCouponCode) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CouponCode);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void MergeFrom(JoinPlanRequest other) {
      if (other == null) {
        return;
      }
      // An empty PlanId in other does not overwrite this one, because "" cannot be told apart from
      // unset. A present coupon code, even "", does overwrite.
      if (other.PlanId.Length != 0) {
        PlanId = other.PlanId;
      }
      if (other.HasCouponCode) {
        CouponCode = other.CouponCode;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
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
            // If field 1 occurs more than once in the stream, the last value read wins.
            PlanId = input.ReadString();
            break;
          }
          // Reading a coupon code, even an empty one, marks it present, because the value goes
          // through the setter.
          case 18: {
            CouponCode = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  ///支付信息
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class PaymentInfo : pb::IMessage<PaymentInfo>
      , pb::IMessage
      , global::System.IEquatable<PaymentInfo>
      , pb::IDeepCloneable<PaymentInfo>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<PaymentInfo> _parser = new pb::MessageParser<PaymentInfo>(() => new PaymentInfo());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public static pb::MessageParser<PaymentInfo> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::FenleNoSrv.Protos.FenleNoReflection.Descriptor.MessageTypes[175]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }
    
    /// <summary>Field number for the "user_id" field.</summary>
    public const int UserIdFieldNumber = 1;
    /// <summary>
    /// UserId and PlanId are plain strings: "" is their default, is not written to the wire, and is
    /// not copied by MergeFrom.
    /// </summary>
    private string userId_ = "";
    /// <summary>Field number for the "plan_id" field.</summary>
    public const int PlanIdFieldNumber = 2;
    private string planId_ = "";
    /// <summary>Field number for the "payment_methods" field.</summary>
    public const int PaymentMethodsFieldNumber = 3;
    /// <summary>
    /// Map codec. Inside each entry the key uses tag 10 and the value tag 18. Each entry is its own
    /// tag-26 record, which is (3 &lt;&lt; 3) | 2, for field 3.
    /// </summary>
    private static readonly pbc::MapField<string, string>.Codec _map_paymentMethods_codec
        = new pbc::MapField<string, string>.Codec(pb::FieldCodec.ForString(10), pb::FieldCodec.ForString(18), 26);
    /// <summary>
    /// The map instance lives as long as the message. Callers change its entries through
    /// PaymentMethods, which has no setter.
    /// </summary>
    private readonly pbc::MapField<string, string> paymentMethods_ = new pbc::MapField<string, string>();
    /// <summary>Field number for the "coupon_code" field.</summary>
    public const int CouponCodeFieldNumber = 4;
    /// <summary>
    ///优惠码
    /// </summary>
    private string couponCode_;
    /// <summary>Field number for the "machine_id" field.</summary>
    public const int MachineIdFieldNumber = 5;
    /// <summary>
    ///机器码
    /// </summary>
    private string machineId_;
    /// <summary>Field number for the "check_code" field.</summary>
    public const int CheckCodeFieldNumber = 6;
    /// <summary>
    /// Like the coupon and machine codes, null means absent. Presence, not emptiness, decides
    /// whether the field is sent.
    /// </summary>
    private string checkCode_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public PaymentInfo() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public PaymentInfo(PaymentInfo other) : this() {
      userId_ = other.userId_;
      planId_ = other.planId_;
      // The map is cloned, so adding to the copy's payment methods leaves the original's map
      // unchanged.
      paymentMethods_ = other.paymentMethods_.Clone();
      couponCode_ = other.couponCode_;
      machineId_ = other.machineId_;
      checkCode_ = other.checkCode_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public PaymentInfo Clone() {
      return new PaymentInfo(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public string UserId {
      get { return userId_; }
      set {
        // The setter rejects null with ArgumentNullException; assign "" to leave the user unset.
        userId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public string PlanId {
      get { return planId_; }
      set {
        planId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>
    /// Returns the live map. Entries added here are encoded by InternalWriteTo and counted by
    /// CalculateSize.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public pbc::MapField<string, string> PaymentMethods {
      get { return paymentMethods_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public string CouponCode {
      get { return couponCode_ ?? ""; }
      set {
        couponCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "coupon_code" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public bool HasCouponCode {
      get { return couponCode_ != null; }
    }
    /// <summary>Clears the value of the "coupon_code" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void ClearCouponCode() {
      couponCode_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public string MachineId {
      // An absent machine id reads as ""; HasMachineId tells the two cases apart.
      get { return machineId_ ?? ""; }
      set {
        machineId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "machine_id" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public bool HasMachineId {
      get { return machineId_ != null; }
    }
    /// <summary>Clears the value of the "machine_id" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void ClearMachineId() {
      machineId_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public string CheckCode {
      // Same presence rule as the coupon code and machine id: a "" from the getter may mean the
      // field is absent.
      get { return checkCode_ ?? ""; }
      set {
        checkCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }
    /// <summary>Gets whether the "check_code" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public bool HasCheckCode {
      get { return checkCode_ != null; }
    }
    /// <summary>Clears the value of the "check_code" field</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void ClearCheckCode() {
      checkCode_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public override bool Equals(object other) {
      return Equals(other as PaymentInfo);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public bool Equals(PaymentInfo other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (UserId != other.UserId) return false;
      if (PlanId != other.PlanId) return false;
      // MapField equality compares entries by key and value, regardless of the order they were
      // added in.
      if (!PaymentMethods.Equals(other.PaymentMethods)) return false;
      if (CouponCode != other.CouponCode) return false;
      if (MachineId != other.MachineId) return false;
      if (CheckCode != other.CheckCode) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public override int GetHashCode() {
      int hash = 1;
      if (UserId.Length != 0) hash ^= UserId.GetHashCode();
      if (PlanId.Length != 0) hash ^= PlanId.GetHashCode();
      // The map's hash is always mixed in, even when the map is empty.
      hash ^= PaymentMethods.GetHashCode();
      if (HasCouponCode) hash ^= CouponCode.GetHashCode();
      if (HasMachineId) hash ^= MachineId.GetHashCode();
      if (HasCheckCode) hash ^= CheckCode.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (UserId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(UserId);
      }
      if (PlanId.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(PlanId);
      }
      // Map entries are written between field 2 and field 4, keeping the output in field-number
      // order. Each entry becomes its own tag-26 record.
      paymentMethods_.WriteTo(ref output, _map_paymentMethods_codec);
      if (HasCouponCode) {
        output.WriteRawTag(34);
        output.WriteString(CouponCode);
      }
      if (HasMachineId) {
        output.WriteRawTag(42);
        output.WriteString(MachineId);
      }
      if (HasCheckCode) {
        output.WriteRawTag(50);
        output.WriteString(CheckCode);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public int CalculateSize() {
      int size = 0;
      if (UserId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(UserId);
      }
      if (PlanId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PlanId);
      }
      // One entry "a" -> "b" encodes as key tag, length, 'a', value tag, length, 'b' (6 bytes).
      // Adding the entry tag and a length byte gives 8 in total.
      size += paymentMethods_.CalculateSize(_map_paymentMethods_codec);
      if (HasCouponCode) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CouponCode);
      }
      if (HasMachineId) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(MachineId);
      }
      if (HasCheckCode) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CheckCode);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void MergeFrom(PaymentInfo other) {
      if (other == null) {
        return;
      }
      if (other.UserId.Length != 0) {
        UserId = other.UserId;
      }
      if (other.PlanId.Length != 0) {
        PlanId = other.PlanId;
      }
      // Entries from other are added, and a key that is already present takes other's value.
      paymentMethods_.MergeFrom(other.paymentMethods_);
      if (other.HasCouponCode) {
        CouponCode = other.CouponCode;
      }
      if (other.HasMachineId) {
        MachineId = other.MachineId;
      }
      if (other.HasCheckCode) {
        CheckCode = other.CheckCode;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", "")]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Unknown tags are kept rather than dropped, so re-encoding the message writes them
            // again.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            UserId = input.ReadString();
            break;
          }
          case 18: {
            PlanId = input.ReadString();
            break;
          }
          case 26: {
            // Each tag-26 record holds one entry, and a key seen again replaces the earlier value.
            paymentMethods_.AddEntriesFrom(ref input, _map_paymentMethods_codec);
            break;
          }
          case 34: {
            CouponCode = input.ReadString();
            break;
          }
          case 42: {
            MachineId = input.ReadString();
            break;
          }
          // A check code read from the stream, even "", is marked present. A later tag-50 record
          // replaces the earlier value.
          case 50: {
            CheckCode = input.ReadString();
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code

using Google.Protobuf.WellKnownTypes;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace FenleNoSrv.Protos;

[DebuggerDisplay("{ToString(),nq}")]
public sealed class JoinPlanResult : IMessage<JoinPlanResult>, IMessage, IEquatable<JoinPlanResult>, IDeepCloneable<JoinPlanResult>, IBufferMessage
{
    private static readonly MessageParser<JoinPlanResult> _parser = new MessageParser<JoinPlanResult>(() => new JoinPlanResult());

    private UnknownFieldSet _unknownFields;

    public const int SuccessFieldNumber = 1;
    private bool success_;

    public const int BalanceFieldNumber = 2;
    private double balance_;

    public const int PlanNameFieldNumber = 3;
    private string planName_ = "";

    public const int PlanDescriptionFieldNumber = 4;
    private string planDescription_ = "";

    public const int ExpireTimeFieldNumber = 5;
    private Timestamp expireTime_;

    public const int PaymentInfoFieldNumber = 6;
    private PaymentInfo paymentInfo_;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<JoinPlanResult> Parser => _parser;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => FenleNoReflection.Descriptor.MessageTypes[176];

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public JoinPlanResult()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public JoinPlanResult(JoinPlanResult other) : this()
    {
        success_ = other.success_;
        balance_ = other.balance_;
        planName_ = other.planName_;
        planDescription_ = other.planDescription_;
        expireTime_ = other.expireTime_ != null ? other.expireTime_.Clone() : null;
        paymentInfo_ = other.paymentInfo_ != null ? other.paymentInfo_.Clone() : null;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public JoinPlanResult Clone()
    {
        return new JoinPlanResult(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Success
    {
        get => success_;
        set => success_ = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public double Balance
    {
        get => balance_;
        set => balance_ = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string PlanName
    {
        get => planName_;
        set => planName_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string PlanDescription
    {
        get => planDescription_;
        set => planDescription_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public Timestamp ExpireTime
    {
        get => expireTime_;
        set => expireTime_ = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public PaymentInfo PaymentInfo
    {
        get => paymentInfo_;
        set => paymentInfo_ = value;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as JoinPlanResult);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(JoinPlanResult other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        if (Success != other.Success) return false;
        if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(Balance, other.Balance)) return false;
        if (PlanName != other.PlanName) return false;
        if (PlanDescription != other.PlanDescription) return false;
        if (!Equals(ExpireTime, other.ExpireTime)) return false;
        if (!Equals(PaymentInfo, other.PaymentInfo)) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (Success) hash ^= Success.GetHashCode();
        if (Balance != 0d) hash ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(Balance);
        if (PlanName.Length != 0) hash ^= PlanName.GetHashCode();
        if (PlanDescription.Length != 0) hash ^= PlanDescription.GetHashCode();
        if (expireTime_ != null) hash ^= ExpireTime.GetHashCode();
        if (paymentInfo_ != null) hash ^= PaymentInfo.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Success)
        {
            output.WriteRawTag(8);
            output.WriteBool(Success);
        }
        if (Balance != 0d)
        {
            output.WriteRawTag(17);
            output.WriteDouble(Balance);
        }
        if (PlanName.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(PlanName);
        }
        if (PlanDescription.Length != 0)
        {
            output.WriteRawTag(34);
            output.WriteString(PlanDescription);
        }
        if (expireTime_ != null)
        {
            output.WriteRawTag(42);
            output.WriteMessage(ExpireTime);
        }
        if (paymentInfo_ != null)
        {
            output.WriteRawTag(50);
            output.WriteMessage(PaymentInfo);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int size = 0;
        if (Success) size += 2;
        if (Balance != 0d) size += 9;
        if (PlanName.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(PlanName);
        if (PlanDescription.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(PlanDescription);
        if (expireTime_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(ExpireTime);
        if (paymentInfo_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(PaymentInfo);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(JoinPlanResult other)
    {
        if (other is null)
        {
            return;
        }
        if (other.Success) Success = other.Success;
        if (other.Balance != 0d) Balance = other.Balance;
        if (other.PlanName.Length != 0) PlanName = other.PlanName;
        if (other.PlanDescription.Length != 0) PlanDescription = other.PlanDescription;
        if (other.expireTime_ != null)
        {
            if (expireTime_ == null)
            {
                ExpireTime = new Timestamp();
            }
            ExpireTime.MergeFrom(other.ExpireTime);
        }
        if (other.paymentInfo_ != null)
        {
            if (paymentInfo_ == null)
            {
                PaymentInfo = new PaymentInfo();
            }
            PaymentInfo.MergeFrom(other.PaymentInfo);
        }
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                case 8:
                    Success = input.ReadBool();
                    break;
                case 17:
                    Balance = input.ReadDouble();
                    break;
                case 26:
                    PlanName = input.ReadString();
                    break;
                case 34:
                    PlanDescription = input.ReadString();
                    break;
                case 42:
                    if (expireTime_ == null)
                    {
                        ExpireTime = new Timestamp();
                    }
                    input.ReadMessage(ExpireTime);
                    break;
                case 50:
                    if (paymentInfo_ == null)
                    {
                        PaymentInfo = new PaymentInfo();
                    }
                    input.ReadMessage(PaymentInfo);
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}

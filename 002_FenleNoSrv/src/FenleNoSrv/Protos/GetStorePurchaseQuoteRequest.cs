using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace FenleNoSrv.Protos;

/// <summary>
/// Gets the price quote and coupon information for a specific product id.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class GetStorePurchaseQuoteRequest : IMessage<GetStorePurchaseQuoteRequest>, IMessage, IEquatable<GetStorePurchaseQuoteRequest>, IDeepCloneable<GetStorePurchaseQuoteRequest>, IBufferMessage
{
    private static readonly MessageParser<GetStorePurchaseQuoteRequest> _parser = new MessageParser<GetStorePurchaseQuoteRequest>(() => new GetStorePurchaseQuoteRequest());

    private static readonly string CouponCodeDefaultValue = "";

    private UnknownFieldSet _unknownFields;

    public const int ProductIdFieldNumber = 1;
    private string productId_ = "";

    public const int CouponCodeFieldNumber = 2;
    private string couponCode_;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<GetStorePurchaseQuoteRequest> Parser => _parser;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor Descriptor => FenleNoReflection.Descriptor.MessageTypes[177];

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => Descriptor;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public GetStorePurchaseQuoteRequest()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public GetStorePurchaseQuoteRequest(GetStorePurchaseQuoteRequest other) : this()
    {
        productId_ = other.productId_;
        couponCode_ = other.couponCode_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public GetStorePurchaseQuoteRequest Clone()
    {
        return new GetStorePurchaseQuoteRequest(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string ProductId
    {
        get => productId_;
        set => productId_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    /// <summary>
    /// Optional coupon code provided by the caller.
    /// </summary>
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string CouponCode
    {
        get => couponCode_ ?? CouponCodeDefaultValue;
        set => couponCode_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool HasCouponCode => couponCode_ != null;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void ClearCouponCode()
    {
        couponCode_ = null;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as GetStorePurchaseQuoteRequest);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(GetStorePurchaseQuoteRequest other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(other, this))
        {
            return true;
        }
        if (ProductId != other.ProductId) return false;
        if (CouponCode != other.CouponCode) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int hash = 1;
        if (ProductId.Length != 0) hash ^= ProductId.GetHashCode();
        if (HasCouponCode) hash ^= CouponCode.GetHashCode();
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
        if (ProductId.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(ProductId);
        }
        if (HasCouponCode)
        {
            output.WriteRawTag(18);
            output.WriteString(CouponCode);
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
        if (ProductId.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(ProductId);
        if (HasCouponCode) size += 1 + CodedOutputStream.ComputeStringSize(CouponCode);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(GetStorePurchaseQuoteRequest other)
    {
        if (other is null)
        {
            return;
        }
        if (other.ProductId.Length != 0) ProductId = other.ProductId;
        if (other.HasCouponCode) CouponCode = other.CouponCode;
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
                case 10:
                    ProductId = input.ReadString();
                    break;
                case 18:
                    CouponCode = input.ReadString();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}

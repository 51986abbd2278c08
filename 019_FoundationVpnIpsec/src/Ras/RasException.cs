/*
 * Exception carrying a RAS error code. The code is mirrored into HResult and kept under the
 * "ErrorCode" key across serialization; constructors without a code leave ErrorCode at zero.
 */
using System;
using System.Runtime.Serialization;
using Foundation.Annotations;

namespace Foundation.Vpn.Ipsec.Ras;

[Serializable]
public class RasException : Exception
{
    private int _errorCode;

    public RasException()
    {
    }

    public RasException(string message)
        : base(message)
    {
    }

    public RasException(string message, int errorCode)
        : base(message)
    {
        _errorCode = errorCode;
        HResult = _errorCode;
    }

    public RasException(string message, int errorCode, Exception innerException)
        : base(message, innerException)
    {
        _errorCode = errorCode;
        HResult = _errorCode;
    }

    public RasException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected RasException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // Restores both the code and HResult from the value stored by GetObjectData.
        _errorCode = (int) info.GetValue("ErrorCode", typeof(int));
        HResult = _errorCode;
    }

    public int ErrorCode => _errorCode;

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        Check.NotNull(info, nameof(info));
        base.GetObjectData(info, context);
        // The base data is written first, then the code under the key the deserializing
        // constructor reads.
        info.AddValue("ErrorCode", _errorCode, typeof(int));
    }
}

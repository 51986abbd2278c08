/*
 * Declares the app_error meta-event, a cloneable, serializable record of an exception. It holds
 * the time the error happened, the app and framework versions, and the exception path. It also
 * keeps the exception's own details and the same details for its base exception, along with hashes
 * of their string forms and a bag of extra notes. Attributes on the properties control their
 * encoding: some keys are renamed and some values are written as strings or Unix time.
 */
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Coding;
using Foundation.Common.Data.Declarative;
using Foundation.Common.Diagnostics;
using Foundation.Tracking.Declarative;
using System;
using System.Runtime.Serialization;

namespace Foundation.Tracking
{
    [EventMetadata("app_error")]
    public interface IAppError: IMetaEvent<IAppError>, ICloneable<IAppError>, ISerializable
    {
        /// <summary>
        /// The time is written as a Unix timestamp counted in milliseconds, not as a
        /// DateTimeOffset.
        /// </summary>
        [ToUnixTime(Kind =UnixTimeKind.Milliseconds)]
        DateTimeOffset Time { get; set; }
        /// <summary>
        /// The versions and the exception path are converted to strings when the event is encoded.
        /// </summary>
        [ToString]
        Version AppVersion { get; set; }
        [ToString]
        [PropertyMetadata("fx_version")]
        Version FrameworkVersion { get; set; }

        [ToString]
        ExceptionPath Path { get; set; }
        String Origin { get; set; }
        Int32 OriginHash { get; set; }

        [PropertyMetadata("type")]
        String ExceptionTypeName { get; set; }
        String Message { get; set; }

        [PropertyMetadata("string")]
        String ToString { get; set; }

        [PropertyMetadata("string_hash")]
        Int32 ToStringHash { get; set; }
        String Source { get; set; }
        Int32 Code { get; set; }

        [PropertyMetadata("base_type")]
        String BaseExceptionType { get; set; }
        Int32 BaseCode { get; set; }
        String BaseMessage { get; set; }

        [PropertyMetadata("base_string")]
        String BaseToString { get; set; }

        [PropertyMetadata("base_string_hash")]
        Int32 BaseToStringHash { get; set; }

        [PropertyMetadata("notes")]
        DynamicBag Details { get; set; }
    }
}

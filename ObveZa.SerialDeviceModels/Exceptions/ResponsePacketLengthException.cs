using System;

namespace ObveZa.SerialDeviceModels.Exceptions;

/// <summary>
/// Exception class for response packet has invalid length
/// </summary>
public class ResponsePacketLengthException : Exception
{
    /// <summary>
    /// Only the parameterless constructor uses this default. Constructors taking a message pass it
    /// to the base unchanged, so callers wanting the actual length or bounds reported must build
    /// that message themselves.
    /// </summary>
    private const string DefaultError = "Packet length is outside of expected bounds";
        
    /// <summary>
    /// Generic no message constructor
    /// </summary>
    public ResponsePacketLengthException() : base(DefaultError) { }
        
    /// <summary>
    /// Exception constructor with message
    /// </summary>
    /// <param name="message">Custom message export</param>
    public ResponsePacketLengthException(string message) : base(message) { }
        
    /// <summary>
    /// Exception cosntructor with inner exception and message
    /// </summary>
    /// <param name="message">Custom message storage</param>
    /// <param name="inner">Reference to inner exception context</param>
    public ResponsePacketLengthException(string message, Exception inner) : base(message, inner) { }
}

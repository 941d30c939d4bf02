using System;

namespace ObveZa.SerialDeviceModels.Exceptions;

/// <summary>
/// Exception for failure of checksum calculation
/// </summary>
public class ChecksumCalculationException : Exception
{
    /// <summary>
    /// This message is used only by the parameterless constructor, so an exception thrown without a
    /// message still carries readable text.
    /// </summary>
    private const string DefaultErrorMessage = "Checksum calculation failed";

    /// <summary>
    /// Generic no message constructor
    /// </summary>
    public ChecksumCalculationException() : base(DefaultErrorMessage) { }
    
    /// <summary>
    /// Exception constructor with message
    /// </summary>
    /// <param name="message">Custom message export</param>
    public ChecksumCalculationException(string message) : base(message) { }
    
    /// <summary>
    /// Exception cosntructor with inner exception and message
    /// </summary>
    /// <param name="message">Custom message storage</param>
    /// <param name="inner">Reference to inner exception context</param>
    public ChecksumCalculationException(string message, Exception inner) : base(message, inner) { }
}

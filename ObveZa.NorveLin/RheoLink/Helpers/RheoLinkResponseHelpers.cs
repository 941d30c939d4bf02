using System;
using System.Collections.Generic;
using System.Linq;
using ObveZa.NorveLin.RheoLink.CommandSet;
using ObveZa.SerialDeviceModels.Helpers;
using ObveZa.UnitModels;
namespace ObveZa.NorveLin.RheoLink.Helpers;
/// <summary>
/// Provides helper methods for processing RheoLink responses.
/// </summary>
public static class RheoLinkResponseHelpers
{
    /// <summary>
    /// Gets the required number of I2C bytes for a valid RheoLink response.
    /// </summary>
    public const int RequiredI2CBytes = 3;
    /// <summary>
    /// Gets the default number of bytes to request from an RheoLink device.
    /// </summary>
    public const int DefaultBytesToRequest = 1;
    /// <summary>
    /// Gets the expected length of responses from RheoLink devices.
    /// </summary>
    private const int ExpectedResponseLength = 1;
    /// <summary>
    /// Gets the number of required I2C device address bytes.
    /// </summary>
    private const int I2CDeviceAddressBytes = 1;
    /// <summary>
    /// Gets the number of required I2C overhead bytes.
    /// </summary>
    public const int I2CResponseOverheadBytes = 2;
    /// <summary>
    /// Processes the response data from the RheoLink device and decodes it according to whether it comes from I2C.
    /// </summary>
    /// <param name="responseData">The raw response data received from the RheoLink device.</param>
    /// <returns>The decoded byte array representing the RheoLink response.</returns>
    public static Result<byte[]> ProcessResponseData(byte[] responseData)
    {
        // A UART reply of three or more bytes also takes the I2C path. It must pass the checksum
        // to be returned.
        if (responseData.Length < RequiredI2CBytes)
        {
            // If the response size is not sufficient for I2C, then we can just return it as is.
            // Because it can be passed to process UART data to get the intended response.
            return responseData;
        }
        // We may still be dealing with a UART response wrapped in I2C data.
        return DecodeI2CResponse(responseData);
    }
    
    /// <summary>
    /// Decodes the I2C response bytes from an RheoLink device.
    /// </summary>
    /// <param name="responseData">The response data received from the RheoLink device.</param>
    /// <returns>The decoded byte array representing the I2C response data.</returns>
    /// <exception cref="ArgumentException">Thrown when the response data size is smaller than the minimum required length.</exception>
    /// <exception cref="Exception">Thrown when the determined checksum doesn't match the response data.</exception>
    public static Result<byte[]> DecodeI2CResponse(byte[] responseData)
    {
        // Expected frame: address byte, data bytes, checksum byte. For 4 bytes, bytesToTake = 4 -
        // 2 = 2, so bytes 1 and 2 are data and byte 3 is the checksum. The checksum covers the
        // converted address plus the data.
        int responseLength = responseData.Length;
        // Validate that the data size is large enough to contain valid I2C response data.
        if (responseLength < RequiredI2CBytes)
        {
            // The response is too short to contain valid I2C response data.
            string failureMessage = $"RheoLink I2C responses require {RequiredI2CBytes} bytes of data.";
            // Returned inside the Result rather than thrown.
            var exception = new ArgumentException(failureMessage, nameof(responseData));
            return new Result<byte[]>(exception);
        }
        // Create a new collection to store both the address byte and related data.
        List<byte> checksumData = new List<byte>();
        // Calculate the address and add it to the collection.
        // Must shift address bits by 1 to get the correct address representation.
        byte address = responseData.First().GetReadByteAsDeviceAddress();
        // Add the address to the collection.
        checksumData.Add(address);
        // Calculate the number of bytes to take from the response data.
        // Done so we don't have to worry about arbitrary number of response data bytes.
        int bytesToTake = responseLength - I2CResponseOverheadBytes;
        // Skip the first byte and take the rest of the bytes.
        var data = responseData.Skip(I2CDeviceAddressBytes).Take(bytesToTake);
        // Add the data bytes to the collection.
        checksumData.AddRange(data);
        // Calculate the checksum of the address and data bytes.
        byte checksum = checksumData.CalculateChecksum();
        // The last byte is the expected checksum.
        byte expectedChecksum = responseData.Last();
        // Validate if the checksum doesn't match the expected checksum.
        if (expectedChecksum != checksum)
        {
            // Handle the checksum mismatch error.
            string failureMessage = $"RheoLink I2C checksums do not match.";
            var exception = new Exception(failureMessage);
            return new Result<byte[]>(exception);
        }
        // Return the response bytes.
        // Notice we don't include the address in the data since it is just
        // a protocol detail and therefore isn't part of the intended response.
        return data.ToArray();
    }
    
    /// <summary>
    /// Values not defined in RheoLinkErrorStatus are treated as NoError, so only defined codes are
    /// reported as errors. Because a byte is passed, Enum.IsDefined throws ArgumentException unless
    /// the enum's underlying type is byte.
    /// </summary>
    public static RheoLinkErrorStatus DecodeStatus(byte statusByte)
    {
        bool isValidEnum = Enum.IsDefined(typeof(RheoLinkErrorStatus), statusByte);
        if (!isValidEnum)
        {
            // Default to no error.
            return RheoLinkErrorStatus.NoError;
        }
        return (RheoLinkErrorStatus)statusByte;
    }
    
    /// <summary>
    /// The decoded reply must hold exactly one byte. Zero or several bytes are an error, not a
    /// truncation.
    /// </summary>
    public static Result<byte> GetSingleStatusByte(byte[] decodedByteArray)
    {
        int length = decodedByteArray.Length;
        if (length != ExpectedResponseLength)
        {
            string failureMessage = 
                $"Unable to get status byte, expected {ExpectedResponseLength} byte but received {length} bytes.";
            var exception = 
                new ArgumentOutOfRangeException(nameof(decodedByteArray), failureMessage);
            return new Result<byte>(exception);
        }
        byte statusByte = decodedByteArray.Single();
        return statusByte;
    }
}

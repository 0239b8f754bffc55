/// <summary>
/// Conversion Utilities
/// </summary>
internal static class CharByteDecoder
{
    /// <summary>
    /// byte LUT
    /// </summary>
    private static readonly Dictionary<char, byte> _byteLUT = "0123456789ABCDEF"
        .Select((c, i) => new KeyValuePair<char, byte>(c, (byte)i))
        .ToDictionary(o => o.Key, o => o.Value);

    /// <summary>
    /// Converts the string to an array of hexadecimal byte values.
    /// There must be an even number of characters in the string, and each character
    /// pair, starting at the most significant, must represent a valid hexadecimal byte e.g.
    /// "0f0a" = {0x0f, 0x0a}.
    /// </summary>
    /// <param name="value">Hexadecimal string to convert.</param>
    /// <returns>The converted array.</returns>
    public static byte[] Decode(string value)
    {
        if (value == null) return null;
        byte[] hexaArray = new byte[value.Length / 2];
        for (int i = 0; i < hexaArray.Length; i++) hexaArray[i] = (byte)((GetByte(value[i * 2]) << 4) | GetByte(value[i * 2 + 1]));
        return hexaArray;
    }

    /// <summary>
    /// Gets the byte value of a hexadecimal character.
    /// </summary>
    /// <param name="hexChar">
    /// Hexadecimal character to convert.
    /// </param>
    /// <returns>
    /// The get byte.
    /// </returns>
    /// <exception cref="System.ArgumentException">
    /// The string contains an invalid hexadecimal character
    /// </exception>
    private static byte GetByte(char hexChar)
    {
        if (!_byteLUT.TryGetValue(char.ToUpper(hexChar), out var b)) throw new ArgumentException($"The character '{hexChar}' is not a valid hexadecimal value");
        return b;
    }
}

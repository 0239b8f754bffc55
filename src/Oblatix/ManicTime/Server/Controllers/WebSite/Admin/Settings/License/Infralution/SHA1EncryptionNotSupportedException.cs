namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution;

public class SHA1EncryptionNotSupportedException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SHA1EncryptionNotSupportedException"/> class.
    /// </summary>
    public SHA1EncryptionNotSupportedException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SHA1EncryptionNotSupportedException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    public SHA1EncryptionNotSupportedException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SHA1EncryptionNotSupportedException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="inner">The inner.</param>
    public SHA1EncryptionNotSupportedException(string message, Exception inner) : base(message, inner)
    {
    }
}

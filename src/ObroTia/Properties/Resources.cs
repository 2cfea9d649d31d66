namespace ObroTia.Properties
{
    /// <summary>
    /// The maker's hidden mail password and key are not part of this source: empty placeholders.
    /// </summary>
    internal static class Resources
    {
        internal static string MailPasswort = "";
        internal static byte[] ObroTiaKrypto = new byte[0];
    }
}

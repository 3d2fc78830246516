namespace MagnuM
{
    public interface ICryptoService
    {
        /// <summary>
        /// Each operation takes a string key; one pair works on Base64 text.
        /// </summary>
        string DencryptString(string str, string key);
        string EncryptString(string str, string key);

        string DencryptBase64String(string base64, string key);

        string EncryptBase64String(string str, string key);
    }
}

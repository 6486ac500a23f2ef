/*
 * A line reader that decrypts each line with Crypter and, like the base reader, returns null at
 * end of stream.
 */
namespace BrataRen.Framework.Services.Analytics.Lib.File
{
    public class EncryptedLocalReader : LocalFileReader
    {
        private Crypter _crypter;
        public EncryptedLocalReader(string i_fileName, string i_key, byte[] i_iv) : base(i_fileName)
        {
            _crypter = new Crypter(i_key, i_iv);
        }

        public override string ReadLine ()
        {
            if (!m_reader.EndOfStream)
                return _crypter.decrypt(m_reader.ReadLine());
            return null;
        }
    }
}

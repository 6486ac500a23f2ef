/*
 * Returns the MD5 digest of a string as 32 uppercase hex characters.
 */
namespace BrataRen.Framework.Services.Analytics.Lib
{
    using System.Security.Cryptography;
    using System.Text;

    public class MD5Tool
    {
        public MD5Tool()
        {
        }

        public static string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns every non-ASCII character into '?', so strings that differ only
            // in those characters produce the same hash.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
			
            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

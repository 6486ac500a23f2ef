/*
 * Reads a text file line by line, returning null at end of stream. A missing file is first created
 * empty, so a new path reads as empty instead of throwing FileNotFoundException.
 */
namespace BrataRen.Framework.Services.Analytics.Lib.File
{
    using System.IO;
    
    public class LocalFileReader
    {
        private readonly string m_fileName;
        protected readonly StreamReader m_reader;

        public LocalFileReader(string i_fileName)
        {
            m_fileName = i_fileName;
            if (!File.Exists(m_fileName))
            {
                File.CreateText(m_fileName).Close();
            }
            m_reader = File.OpenText(m_fileName);
        }
        
        /// <summary>
        /// Closes the reader during finalization if the owner never called Close.
        /// </summary>
        ~LocalFileReader()
        {
            Close();
        }
        
        public virtual string ReadLine()
        {   
            if (!m_reader.EndOfStream)
                return m_reader.ReadLine();
            return null;
        }
        
        public virtual string ReadToEnd()
        {   
            if (!m_reader.EndOfStream)
                return m_reader.ReadToEnd();
            return null;
        }        
        
        public void Close()
        {
            m_reader.Close();
        }       
    }
}

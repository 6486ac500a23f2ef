/*
 * Writes text lines to a file that it creates or truncates on construction. Output is flushed
 * after every write.
 */
namespace BrataRen.Framework.Services.Analytics.Lib.File
{
    using System.IO;
    
    public class LocalFileWriter
    {
        private readonly string m_fileName;
        protected readonly StreamWriter m_writer;

        public LocalFileWriter(string i_fileName)
        {
            m_fileName = i_fileName;
            // CreateText truncates an existing file, so earlier contents are lost as soon as the
            // writer is created.
            m_writer = File.CreateText(m_fileName);
            // With AutoFlush on, each WriteLine is on disk before it returns. DictionaryFile.Write
            // relies on this before copying its .tmp files.
            m_writer.AutoFlush = true;
        }
        
        ~LocalFileWriter()
        {
            Close();
        }
        
        public virtual void WriteLine(string i_line)
        {   
            m_writer.WriteLine(i_line);
        }
        
        public void Close()
        {
            m_writer.Close();
        }     
    }
}

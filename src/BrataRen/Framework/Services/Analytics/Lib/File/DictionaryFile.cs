/*
 * Keeps a string-to-string dictionary in memory and saves it as one encrypted JSON line. A
 * separate encrypted signature file holds the MD5 hex of salt + JSON + salt. The constructor loads
 * both files. Any read error or signature mismatch discards what was read and starts with an empty
 * dictionary. Setters change only memory unless flush is true, while Remove always writes. Write
 * stages both files as .tmp copies before replacing the real ones. A single semaphore serializes
 * Load, PutData, Remove and Write, while the getters and HasKey read without it.
 */
namespace BrataRen.Framework.Services.Analytics.Lib.File
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Newtonsoft.Json;
    using System.Threading;
    using System.Text;
    
    /// <summary>
    /// Keeps a persisted copy of the passed in dictionary
    /// </summary>
    public class DictionaryFile
    {
        /// <summary>
        /// One key and one IV serve both files of every instance. Files written with any other key
        /// or IV fail to decrypt, and Load then starts empty.
        /// </summary>
        private static readonly string encryptionkey = "YOUR_ENCRYPTION_KEY_HEX";
        private static readonly byte[] encryptioniv = new byte[]
        {
            0x3, 0x4, 0x1, 0x2, 0x2, 0x0, 0x4, 0x3, 0xC, 0x21, 0x11, 0xD, 0x2A, 0x17, 0xB, 0x5
        };        

        /* Reference to where the file resides on disk. */
        private readonly string _filePath;

        /* Reference to where the signature file resides on disk. */
        private readonly string _fileSignaturePath;

        /* File own salt. */
        private readonly string _fileSalt;
        
        /* Stores the data on memory.*/
        private Dictionary<string, string> _dataDict;

        /* Single access control mechanism. */
        private Semaphore semaphore;
        
        /// <param name="fileName">File name.</param>
        /// <param name="signatureFileName">Signature file name.</param>
        /// <param name="fileSalt">Encryption salt.</param>
        public DictionaryFile(string fileName, string signatureFileName = "", string fileSalt = "")
        {
            // A one-slot semaphore, which is not reentrant. PutData and Remove therefore release
            // it before calling Write, since Write waits on the same semaphore.
            semaphore = new Semaphore(1, 1);
            
            /* Parsing constructor arguments. */
            _filePath = Application.persistentDataPath + "/" + fileName;
            
            // An empty signature name puts the signature beside the data file, for example
            // gram_analytics_store.signature.
            if (signatureFileName == string.Empty)
                _fileSignaturePath = Application.persistentDataPath + "/" + fileName + ".signature";
            else
                _fileSignaturePath = Application.persistentDataPath + "/" + signatureFileName;
            
            // By default the salt is the MD5 of the file name. Each store therefore has its own
            // salt, and one store's signature does not validate another store's contents.
            if (fileSalt == string.Empty)
                _fileSalt = MD5Tool.CalculateMD5Hash(fileName);
            else
                _fileSalt = fileSalt;
             
            // The constructor loads synchronously, so creating an instance blocks on disk reads
            // and decryption.
            Load();
        }

        private void Load()
        {
            // On first launch, the reader constructors create both files empty, so both first
            // reads return null. The hash of salt + salt is then compared with a null signature,
            // the result is false, and the dictionary starts empty.
            semaphore.WaitOne();

            StringBuilder _hashInput = new StringBuilder();
            bool isFileValid;
            
            EncryptedLocalReader dictionaryFileReader = null;
            EncryptedLocalReader signatureFileReader = null;

            try
            {
                dictionaryFileReader = new EncryptedLocalReader(_filePath, encryptionkey, encryptioniv);
                signatureFileReader = new EncryptedLocalReader(_fileSignaturePath, encryptionkey, encryptioniv);
                
                /* Parsing dictionary file. */
                var signatureContent = signatureFileReader.ReadLine();
                var dictionaryContent = dictionaryFileReader.ReadLine();
                
                _hashInput.Append(_fileSalt);
                // Every line is hashed, but each line replaces _dataDict, so only the last line's
                // JSON is kept. Write produces exactly one line.
                while (dictionaryContent != null)
                {
                    _dataDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(dictionaryContent);
                    _hashInput.Append(dictionaryContent);
                    dictionaryContent = dictionaryFileReader.ReadLine();
                }
                _hashInput.Append(_fileSalt);
                
                /* Validate file */
                isFileValid = MD5Tool.CalculateMD5Hash(_hashInput.ToString()).Equals(signatureContent);
                
                Debug.Log("[GA, Persistence: " + _filePath + "] Successfully restored.");
            }
            catch (Exception ex)
            {
                // Any exception counts as an invalid file: a file that cannot be opened, bad
                // Base64, a bad key or padding, or malformed JSON.
                isFileValid = false;

                Debug.LogError("[GA, " +
                               "Persistence: " +
                               _filePath +
                               "] Error reading file. First launch?");

                Debug.LogError(ex);
            }
            finally
            {
                // Each reader is closed in its own try block, so an error closing the first still
                // lets the second close.
                if (dictionaryFileReader != null)
                    try
                    {
                        dictionaryFileReader.Close();
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("[Persistence: " + 
                            _filePath + 
                            "] Error closing StreamReader.");
                        Debug.LogError(ex);
                    }
                if (signatureFileReader != null)
                    try
                    {
                        signatureFileReader.Close();
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("[Persistence: " + 
                            _fileSignaturePath + 
                            "] Error closing StreamReader.");
                        Debug.LogError(ex);
                    }
            }
            
            // Only a matching signature keeps the parsed dictionary. Otherwise, anything partly
            // parsed is replaced by an empty dictionary.
            if (isFileValid)
            {
                semaphore.Release();
                return;
            }

            Debug.LogError("[GA, Persistence: " + _filePath + "] Failed.");
            
            _dataDict = new Dictionary<string, string>();
            
            semaphore.Release();
        }
               
        public bool HasKey(string key)
        {
            return _dataDict.ContainsKey(key);
        }
        
        /// <summary>
        /// Every typed setter stores the value's ToString() text, and the matching getter parses
        /// that text back.
        /// </summary>
        public void SetFloat(string key, float val, bool flush = false)
        {
            PutData(key, val.ToString(), flush);
        }

        public void SetLong(string key, long val, bool flush = false)
        {
            PutData(key, val.ToString(), flush);
        }
        
        public void SetInt(string key, int val, bool flush = false)
        {
            PutData(key, val.ToString(), flush);
        }
        
        public void SetString(string key, string val, bool flush = false)
        {
            PutData(key, val, flush);
        }
        
        public void SetBool(string key, bool val, bool flush = false)
        {
            // Booleans are stored as "True" or "False", which bool.Parse accepts.
            PutData(key, val.ToString(), flush);
        }

        /// <summary>
        /// A missing key returns the given default. Text that does not parse as the requested type
        /// throws FormatException, for example a value stored with SetString and read with
        /// GetFloat.
        /// </summary>
        public float GetFloat(string key, float def)
        {           
            if (_dataDict.ContainsKey(key))
                return float.Parse(_dataDict[key]);
            
            return def;
        }
        
        public long GetLong(string key, long def)
        {
            if (_dataDict.ContainsKey(key))
                return long.Parse(_dataDict[key]);

            return def;
        }
        
        public int GetInt(string key, int def)
        {
            if (_dataDict.ContainsKey(key))
                return int.Parse(_dataDict[key]);
            
            return def;
        }
        
        public string GetString(string key, string def)
        {
            if (_dataDict.ContainsKey(key))
                return _dataDict[key];
            
            return def;
        }
        
        public bool GetBool(string key, bool def)
        {
            if (_dataDict.ContainsKey(key))
                return bool.Parse(_dataDict[key]);

            return def;
        }
                
        /// <summary>
        /// Writes to disk even when the key was not present.
        /// </summary>
        public void Remove(string key)
        {
	        semaphore.WaitOne ();
            if (_dataDict.ContainsKey(key))	
                _dataDict.Remove(key);
            semaphore.Release ();

            /* Forcing data storage. */
            Write();
        }
        
        /// <summary>
        /// Removing an existing key before Add makes this an overwrite, so Add never meets a
        /// duplicate. With flush set to false, the change stays in memory until the next Write,
        /// Remove or flushed setter.
        /// </summary>
        private void PutData(string key, string val, bool flush)
        {
            semaphore.WaitOne();
            
            if (_dataDict.ContainsKey(key))
                _dataDict.Remove(key);
            
            _dataDict.Add(key, val);  

            semaphore.Release();
            
            if (flush) 
                Write();
        }

        /// <summary>
        /// Rewrites the whole dictionary each time. The signature hashes exactly the JSON string
        /// that is written. Example: with salt S and content {"a":"1"}, the signature line is MD5(S
        /// + {"a":"1"} + S).
        /// </summary>
        public void Write()
        {
            semaphore.WaitOne();

            StringBuilder _hashInput = new StringBuilder();
            EncryptedLocalWriter dictionaryFileWriter = null;
            EncryptedLocalWriter signatureFileWriter = null;

            try
            {
                /* This aims at a filesystem support issue were files that started writting, would never finish but remained. */
                dictionaryFileWriter = new EncryptedLocalWriter(_filePath + ".tmp", encryptionkey, encryptioniv);
                signatureFileWriter = new EncryptedLocalWriter(_fileSignaturePath + ".tmp", encryptionkey, encryptioniv);

                _hashInput.Append(_fileSalt);
                var dictionaryFileContent = JsonConvert.SerializeObject(_dataDict);
                _hashInput.Append(dictionaryFileContent);
                dictionaryFileWriter.WriteLine(dictionaryFileContent);
                _hashInput.Append(_fileSalt);
                signatureFileWriter.WriteLine(MD5Tool.CalculateMD5Hash(_hashInput.ToString()));

                // File.Copy without overwrite throws if the target exists, so both real files are
                // deleted first. AutoFlush has already put the full .tmp contents on disk before
                // the copy.
                System.IO.File.Delete(_filePath);
                System.IO.File.Delete(_fileSignaturePath);
                System.IO.File.Copy(_filePath + ".tmp", _filePath);
                System.IO.File.Copy(_fileSignaturePath + ".tmp", _fileSignaturePath);
            }
            catch (Exception ex)
            {
                Debug.LogError("[GA, Persistence: " + 
                    _filePath + 
                    "] Error writing.");
                Debug.LogError(ex);
            }
            finally
            {
                // The .tmp files are removed in the finally block, whether or not the copy
                // succeeded.
                if (dictionaryFileWriter != null)
                {
                    try
                    {
                        dictionaryFileWriter.Close();
                        System.IO.File.Delete(_filePath + ".tmp");
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("[Persistence: " + 
                            _filePath + ".tmp" + 
                            "] Error closing StreamWriter.");
                        Debug.LogError(ex);
                    }
                }
                if (signatureFileWriter != null)
                {
                    try
                    {
                        signatureFileWriter.Close();
                        System.IO.File.Delete(_fileSignaturePath + ".tmp");
                    }
                    catch (Exception ex)
                    {
                        Debug.Log("[Persistence: " + 
                            _fileSignaturePath + ".tmp" + 
                            "] Error closing StreamWriter.");
                        Debug.LogError(ex);
                    }
                }
            }
            
            // Every exception above is caught, so this Release always runs and later callers are
            // not left waiting.
            semaphore.Release();
        }
    }
}

/*
 * Holds a list of SMS messages and saves it as XML, either plain or encrypted with Windows data
 * protection for the current user. A protected save serializes into memory, encrypts the bytes and
 * writes only the encrypted bytes. Load reads the whole file, decrypts it and deserializes it, and
 * replaces Items only on success. Load reads only the protected format: plain XML from
 * SaveUnProtected fails to decrypt, so Load returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Logger;

namespace iMobility.Model
{
  [Serializable]
  public class SMSMessages
  {
    #region Constants

    static readonly IAppLog _log = new AppLog("", true);
    /// <summary>
    /// The same bytes must be passed to both Protect and Unprotect, so changing this array makes
    /// existing protected files unreadable.
    /// </summary>
    static readonly byte[] s_additionalEntropy = { 0x00, 0x00, 0x00, 0x00, 0x00 };

    #endregion

    #region Properties

    [XmlArray("Items")]
    public List<SMSMessage> Items { get; set; }

    #endregion

    #region Encryption

    /// <summary>
    /// Returns null on failure instead of throwing, and callers check for null.
    /// </summary>
    private byte[] Protect(byte[] data)
    {
      // Encrypt the data using DataProtectionScope.CurrentUser. The result can 
      // be decrypted only by the same current user. 
      try
      {
        return ProtectedData.Protect(data, s_additionalEntropy, DataProtectionScope.CurrentUser);
      }
      catch (CryptographicException e)
      {
        _log.Error(e);
        return null;
      }
    }

    private byte[] Unprotect(byte[] data)
    {
      // Decrypt the data using DataProtectionScope.CurrentUser. 
      try
      {
        return ProtectedData.Unprotect(data, s_additionalEntropy, DataProtectionScope.CurrentUser);
      }
      catch (CryptographicException e)
      {
        _log.Error(e);
        return null;
      }
    }

    /// <summary>
    /// Returns null for a missing or empty file. Only EndOfStreamException is caught here; other IO
    /// errors propagate to Load, which logs them.
    /// </summary>
    private byte[] ReadBinaryFile(string filename)
    {
      byte[] data = null;
      if (File.Exists(filename))
      {
        BinaryReader reader = new BinaryReader(File.Open(filename, FileMode.Open));
        try
        {
          long length = reader.BaseStream.Length;
          var buffer = new byte[length];
          int byteRead = reader.Read(buffer, 0, (int)length);
          if (byteRead != 0)
          {
            data = buffer;
          }
        }
        catch (EndOfStreamException e)
        {
          _log.Error(e);
        }
        finally
        {
          // The reader, and with it the file handle, is closed in finally, so it is released even
          // when reading throws.
          reader.Close();
        }
      }

      return data;
    }

    /// <summary>
    /// Failures are logged and rethrown to the caller.
    /// </summary>
    private void SaveBinaryFile(string filename, byte[] data)
    {
      try
      {
        // FileMode.Create truncates any existing file before writing.
        using (var writer = new BinaryWriter(File.Open(filename, FileMode.Create)))
        {
          writer.Write(data);
        }
      }
      catch (Exception ex)
      {

        _log.Error(ex);
        // Rethrowing lets SaveProtected's caller see a failed write.
        throw;
      }
    }

    /// <summary>
    /// Returns null when the file is missing or empty or cannot be decrypted. The caller owns and
    /// disposes the returned stream.
    /// </summary>
    private Stream UnProtectFile(string filename)
    {
      Stream memoryStream = null;
      // Read protected data.
      byte[] data = ReadBinaryFile(filename);
      if (data != null)
      {
        byte[] unprotectedData = Unprotect(data);
        if (unprotectedData != null)
        {
          memoryStream = new MemoryStream(unprotectedData);
        }
      }
      return memoryStream;
    }

    /// <summary>
    /// Writes plain XML.
    /// </summary>
    public void SaveUnProtected(string filename)
    {
      var serializer = new XmlSerializer(typeof(SMSMessages));
      // Any serialization or IO exception reaches the caller.
      using (var stream = new StreamWriter(filename))
      {
        serializer.Serialize(stream, this);
      }
    }

    public void SaveProtected(string filename)
    {
      // The XML is serialized in memory and only the encrypted bytes are written to disk.
      var serializer = new XmlSerializer(typeof(SMSMessages));
      using (var buffer = new MemoryStream())
      using (var writer = new StreamWriter(buffer))
      {
        serializer.Serialize(writer, this);
        // The flush moves buffered text into the MemoryStream; without it, ToArray could return
        // incomplete XML.
        writer.Flush();
        byte[] protectedData = Protect(buffer.ToArray());
        if (protectedData == null)
        {
          // Throwing before SaveBinaryFile leaves any existing file on disk untouched when
          // encryption fails.
          throw new CryptographicException("Unable to encrypt the messages.");
        }
        SaveBinaryFile(filename, protectedData);
      }
    }

    #endregion

    #region Load

    public bool Load(string filename)
    {
      bool loaded = false;
      SMSMessages smsMessages = null;
      if (File.Exists(filename))
      {
        try
        {
          // A null stream is allowed here: using skips Dispose on null, and the check below skips
          // parsing.
          using (Stream memoryStream = UnProtectFile(filename))
          {
            if (memoryStream != null)
            {

              // With character checking off, text containing characters outside the XML character
              // range can still be read back.
              var readerSettings = new XmlReaderSettings
              {
                CheckCharacters = false
              };
              XmlReader reader = XmlReader.Create(memoryStream, readerSettings);
              try
              {
                var serializer = new XmlSerializer(typeof(SMSMessages));
                smsMessages = (SMSMessages)serializer.Deserialize(reader);
              }
              finally
              {
                if (reader != null)
                {
                  ((IDisposable)reader).Dispose();
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          // Any failure is logged and the method returns false with Items unchanged.
          _log.Error(ex);
        }
      }
      if (smsMessages != null)
      {
        Items = smsMessages.Items;
        loaded = true;
      }
      return loaded;
    }

    #endregion
  }
}

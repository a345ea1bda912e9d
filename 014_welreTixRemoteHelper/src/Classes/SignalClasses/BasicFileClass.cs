/*
 * Describes a file moved in chunks, for reading and for writing. Reading uses Name as the path and
 * advances Skipped by each chunk size; writing uses Directory as the full path, preallocating Size
 * zero bytes with SaveFile and then appending chunks with SaveToFile until Skipped reaches Size.
 */
using System;
using System.IO;

namespace welreTix.RemoteHelper.Classes.SignalClasses;

public class BasicFileClass
{
    public Guid Id { get; set; }
    public string Directory { get; set; }
    public string Name { get; set; }
    public long Size { get; set; }
    public long Skipped { get; set; }
    public int CurrentPosition { get; set; }
    
    internal bool IsLocked { get; set; }
    
    /// <summary>
    /// Seeks to Skipped and reads up to size bytes into a new buffer; Skipped grows by size even
    /// when fewer bytes arrive, leaving the rest zero. Three calls with size 1000 read from offsets
    /// 0, 1000 and 2000.
    /// </summary>
    public byte[] ReadFilePart(int size)
    {
        CurrentPosition++;
        FileStream fileStream = new FileStream(Name, FileMode.Open, FileAccess.Read);
        byte[] book = new byte[size];
        fileStream.Seek(Skipped, SeekOrigin.Begin);
        fileStream.Read(book, 0, size);
        fileStream.Close();
        Skipped += size;
        return book;
    }
    
    
    public bool CanRead()
    {
        try
        {
            byte[] book = new byte[1];
            FileStream fileStream = new FileStream(Name, FileMode.Open, FileAccess.Read);
            fileStream.Read(book, 0, 1);
            fileStream.Close();
            return true;
        }
        catch
        {
            return false;
        }   
    }

    /// <summary>
    /// Returns false instead of throwing when the path can't become a DirectoryInfo.
    /// </summary>
    public bool IsPathAvaliable(string path)
    {
        DirectoryInfo info = null;
        try
        {
            info = new DirectoryInfo(path);
        }
        catch
        {
        }
        
        return info != null?info.Exists: false;
    }

    /// <summary>
    /// Directory + Name is plain concatenation, so Directory needs its trailing separator; an
    /// existing read-only file throws.
    /// </summary>
    public bool IsFileNExist()
    {
        if (File.Exists(Directory + Name))
        {
            var info = new FileInfo(Directory + Name);
            if (info.IsReadOnly)
            {
                throw new Exception("Cannot take");
            }
            
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Recreates the file at Directory filled with Size zero bytes; with isRewrite a failed delete
    /// returns false, while a failed create throws.
    /// </summary>
    public bool SaveFile(bool isRewrite)
    {
        if (isRewrite)
        {
            try
            {
                File.Delete(Directory);
            }
            catch
            {
                return false;
            }
        }

        try
        {
            using var stream = File.Open(Directory, FileMode.Create, FileAccess.Write);
            stream.Write(new byte[Size]);
            return true;
        }
        catch
        {
            throw new Exception("Cannot take");
        }
    }

    private FileStream _write;
    
    /// <summary>
    /// Keeps one write stream open across calls, writing from offset 0 onward, and closes it once
    /// Skipped reaches Size.
    /// </summary>
    public bool SaveToFile(ReadOnlyMemory<byte> val)
    {
        try
        {
           if (_write == null)
           {
               _write = File.Open(Directory, FileMode.Open, FileAccess.Write);
           }
           _write.Write(val.Span);
           strt++;
            Skipped += val.Length;

            if (Skipped >= Size)
            {
                _write.Close();
            }
            
            return true;
        }
        catch (Exception e)
        {
            throw new Exception("Cannot take");
        }
    }

    private int strt;
}

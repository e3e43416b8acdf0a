/*
 * Builds a tree of HashFile and HashDirectory nodes for one file or a whole directory, and
 * rebuilds such a tree from its text form. Hash and HashSynchronous follow the same steps: take
 * the instance lock, measure the total bytes, then walk the tree with DoHashDirectory and
 * DoHashFile, which add each file's length to the count that Progress divides by the total. Hash
 * runs the walk on a thread-pool task, so Progress can be polled while it runs. The static Extract
 * methods parse type, depth, name and hash records, using a stack of open directories to attach
 * each entry to its parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Text;
using UnityEngine;

public class Hasher
{
    /// <summary>
    /// Allows one run per instance; both entry points throw LockException while it is set and clear
    /// it in finally, even when hashing throws.
    /// </summary>
    private bool _isLocked;
    public bool IsLocked => _isLocked;

    private long _hashedSize;
    private long _totalHashSize;
    /// <summary>
    /// Ratio of bytes hashed to bytes expected, e.g. 300 of 1200 gives 0.25; a zero total, as for
    /// an empty directory or file or before any run, reports 1 instead of dividing by zero.
    /// </summary>
    public float Progress => _totalHashSize != 0 ? _hashedSize / (float)_totalHashSize : 1;

    /// <summary>
    /// The total size is measured on the caller's thread before the task starts, so Progress has
    /// its denominator from the first poll; a missing path makes File.GetAttributes throw inside
    /// the try, so the lock is still released.
    /// </summary>
    public async Task<HashFile> Hash(string path)
    {
        if (_isLocked) { throw new LockException("The hasher is already hashing something, create another hasher, if you want to hash two things simultaneously."); }
        _isLocked = true;
        try
        {
            var attributes = File.GetAttributes(path);
            bool isDirectory = attributes.HasFlag(FileAttributes.Directory);
            _hashedSize = 0;
            _totalHashSize = isDirectory ?
                    GetDirectorySize(new DirectoryInfo(path)) :
                    new FileInfo(path).Length;

            HashFile hashFile = null;
            await Task.Run(() =>
            {
                if (isDirectory)
                {
                    hashFile = DoHashDirectory(new DirectoryInfo(path));
                }
                else
                {
                    hashFile = DoHashFile(new FileInfo(path));
                }
            });

            return hashFile;
        }
        finally
        {
            _isLocked = false;
        }
    }
    /// <summary>
    /// Same steps as Hash but on the calling thread, so during the run Progress can only be read
    /// from another thread.
    /// </summary>
    public HashFile HashSynchronous(string path)
    {
        if (_isLocked) { throw new LockException("The hasher is already hashing something, create another hasher, if you want to hash two things simultaneously."); }
        _isLocked = true;
        try
        {
            var attributes = File.GetAttributes(path);
            bool isDirectory = attributes.HasFlag(FileAttributes.Directory);
            _hashedSize = 0;
            _totalHashSize = isDirectory ?
                    GetDirectorySize(new DirectoryInfo(path)) :
                    new FileInfo(path).Length;

            HashFile hashFile = null;
            if (isDirectory)
            {
                hashFile = DoHashDirectory(new DirectoryInfo(path));
            }
            else
            {
                hashFile = DoHashFile(new FileInfo(path));
            }

            return hashFile;
        }
        finally
        {
            _isLocked = false;
        }
    }

    #region Extraction
    //  Using:  (Do not write the comments after "//")
    //  Hasher.ExtractFromString("....");   //  Will return the HashFile object stored in the string, using StreamReader
    public static HashFile ExtractFromFile(string filePath)
    {
        // A missing file returns null rather than throwing; ExtractFromStreamReader disposes the
        // reader.
        if (!File.Exists(filePath)) { return null; }
        return ExtractFromStreamReader(new StreamReader(filePath));
    }
    public static HashFile ExtractFromString(string str, Encoding encoding)
    {
        // Null or empty text gives null; otherwise the string is written to a memory stream and
        // read back with the given encoding, which a byte order mark may override.
        if (string.IsNullOrEmpty(str)) { return null; }
        return ExtractFromStreamReader(new StreamReader(GenerateStreamFromString(str), encoding, true));
    }
    /// <summary>
    /// Records follow one another with no separator: the type char 'f' or 'd', one Separators.Tab
    /// per depth level, the name up to the next Separators.Tab, that separator, then 32 hash chars.
    /// A parse error is logged, not thrown, and the root built so far (or null) is returned; the
    /// reader is closed in every case.
    /// </summary>
    private static HashFile ExtractFromStreamReader(StreamReader streamReader)
    {
        // Holds the open directories from the root down; its count equals the depth a child of the
        // top entry would have.
        Stack<HashDirectory> arborecenceStack = new Stack<HashDirectory>();
        HashFile rootNode = null;
        char readChar;
        // rdPos is used only for the position given in the error message.
        int rdPos = 0;
        try
        {
            while (!streamReader.EndOfStream)
            {
                readChar = (char)streamReader.Read();   //  Here we will read the type stored
                rdPos++;
                if (readChar != 'f' && readChar != 'd')
                    throw new KeyNotFoundException($"Unknown key for precising if it is a file or a directory. (found \"{readChar}\" at position {rdPos} instead)");
                bool isDir = readChar == 'd';
                int indentation = 0;
                while ((ushort)streamReader.Peek() == (ushort)Separators.Tab)
                {
                    indentation++;
                    streamReader.Read();
                    rdPos++;
                }

                // Popping down to the record's depth leaves its parent on top: after root at depth
                // 0 and sub at depth 1, a file at depth 1 pops sub and is added to root.
                while (indentation < arborecenceStack.Count)    //  while we aren't in the good indentation
                    arborecenceStack.Pop();

                // The do-while takes at least one char, so the name is never empty, and stops
                // before the next separator or at the end of the stream.
                string name = "";
                do
                {
                    readChar = (char)streamReader.Read();
                    rdPos++;
                    name += readChar;
                } while (streamReader.Peek() != -1 && (ushort)streamReader.Peek() != (ushort)Separators.Tab);
                // Consumes the separator between name and hash.
                streamReader.Read();

                char[] hashChars = new char[32];    //  Getting 32 chars subsequently (hash)
                streamReader.Read(hashChars, 0, 32);
                rdPos += 32;

                byte[] hash = HashFile.CharsToHash(hashChars);

                //  Calling the constructor of HashFile/HashDirectory
                if (isDir)
                {
                    HashDirectory directory = new HashDirectory(name, hash);
                    if (indentation > 0)    //  if this is the enfant of another HashDirectory, well, the parent is on top of the stack
                        arborecenceStack.Peek().AddChildWithoutUpdatingHash(directory);
                    arborecenceStack.Push(directory);   //  this new HashDirectory is put in the stack
                    if (rootNode is null)   //  and if this is the first one extracted, it is going to be the rootNode
                        rootNode = directory;
                }
                else
                {
                    // Files are never pushed, so a following record can't become a file's child.
                    HashFile hashFile = new HashFile(name, hash);
                    if (indentation > 0)    //  a file at depth 0 is the root itself, with no parent
                        arborecenceStack.Peek().AddChildWithoutUpdatingHash(hashFile);
                    if (rootNode is null)   //  same here
                        rootNode = hashFile;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
        finally
        {
            streamReader.Close();
            streamReader.Dispose();
        }

        return rootNode;
    }
    /// <summary>
    /// The writer is flushed but not disposed, since disposing it would close the memory stream,
    /// and Position is reset to 0 so reading starts at the first byte; StreamWriter writes UTF-8
    /// here whatever encoding the reader is later given.
    /// </summary>
    private static Stream GenerateStreamFromString(string s)
    {
        MemoryStream stream = new MemoryStream();
        StreamWriter writer = new StreamWriter(stream);
        writer.Write(s);
        writer.Flush();
        stream.Position = 0;
        return stream;
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Progress advances by a file's length only after its HashFile has been built, so it moves in
    /// whole-file steps.
    /// </summary>
    private HashFile DoHashFile(FileInfo fileInfo)
    {
        HashFile hashFile = new HashFile(fileInfo);
        _hashedSize += fileInfo.Length;
        return hashFile;
    }
    /// <summary>
    /// Recurses into subdirectories before files and passes the children to HashDirectory in that
    /// order; each file's length is counted once, matching the total from GetDirectorySize.
    /// </summary>
    private HashDirectory DoHashDirectory(DirectoryInfo baseDirInfo)
    {
        List<HashFile> hashFiles = new List<HashFile>();

        foreach (var dirInfo in baseDirInfo.GetDirectories())
            hashFiles.Add(DoHashDirectory(dirInfo));

        foreach (var fileInfo in baseDirInfo.GetFiles())
            hashFiles.Add(DoHashFile(fileInfo));

        return new HashDirectory(baseDirInfo.Name, hashFiles);
    }

    /// <summary>
    /// Concatenates the byte arrays in list order and hashes the result with SHA-256, e.g. two
    /// 32-byte hashes form a 64-byte input and give one 32-byte digest; reordering the list changes
    /// the digest.
    /// </summary>
    private static byte[] Hash(List<byte[]> hashes)
    {
        var toHash = hashes.Select(bytes => bytes.ToList()).Aggregate(new List<byte>(), (concatenation, next) =>
        {
            concatenation.AddRange(next);
            return concatenation;
        }).ToArray();

        using (var sha256 = SHA256.Create())
        {
            return sha256.ComputeHash(toHash);
        }
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Sums file lengths recursively through every subdirectory; an empty tree gives 0, which
    /// Progress treats as complete.
    /// </summary>
    public static long GetDirectorySize(DirectoryInfo baseDir)
    {
        long size = 0;
        foreach (var fileInfo in baseDir.GetFiles()) { size += fileInfo.Length; }
        foreach (var dirInfo in baseDir.GetDirectories()) { size += GetDirectorySize(dirInfo); }
        return size;
    }

    #endregion
}

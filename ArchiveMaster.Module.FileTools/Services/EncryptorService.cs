/*
 * Encrypts a folder's files with AES under a key derived from the password (content, and file and
 * folder names as hex of their ciphertext), or stores them flat under generated names with a
 * separate encrypted structure file; decrypting restores names, folders and bytes.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;

namespace ArchiveMaster.Services;

public class EncryptorService(EncryptorConfig config) : TwoStepServiceBase<EncryptorConfig>(config)
{
    /// <summary>
    /// Name of the structure file in the encrypted folder. InitializeAsync leaves it out of the
    /// file list, so it is never processed as a data file.
    /// </summary>
    public const string StructureFileName = ".dirstructure";
    /// <summary>
    /// Six-byte marker written at the start of every encrypted file. IsEncryptedFile and Decrypt
    /// compare a file's first bytes with it.
    /// </summary>
    private static readonly byte[] Magic = "AMENC1"u8.ToArray();
    /// <summary>
    /// Created once in InitializeAsync with the password-derived key, mode and padding. Encrypt
    /// sets a new IV on it for each file, and the name mapping reuses the same key.
    /// </summary>
    private Aes aes;
    /// <summary>
    /// The first 8 bytes of the SHA-256 of the key. It is stored in every header so that Decrypt
    /// can detect a wrong password before it reads any ciphertext.
    /// </summary>
    private byte[] keyCheck;
    /// <summary>
    /// The last 16 bytes of that hash, which is one AES block. It is a fixed IV for names, so the
    /// same name always encrypts to the same hex, and a folder shared by many files maps to a
    /// single folder.
    /// </summary>
    private byte[] nameIv;

    /// <summary>Generated flat name → original relative path, kept in the structure file.</summary>
    private Dictionary<string, string> structure = new();

    public bool IsEncrypting { get; init; }

    public List<EncryptorFileInfo> ProcessingFiles { get; private set; }

    /// <summary>
    /// Encrypting reads the raw folder and writes the encrypted one, and decrypting does the
    /// reverse. Every other method works only through SourceDir and TargetDir.
    /// </summary>
    private string SourceDir => IsEncrypting ? Config.RawDir : Config.EncryptedDir;

    private string TargetDir => IsEncrypting ? Config.EncryptedDir : Config.RawDir;

    public override Task InitializeAsync(CancellationToken token)
    {
        if (string.IsNullOrEmpty(Config.Password))
        {
            throw new ArgumentException("密码为空");
        }

        FileHelper.CheckDir(SourceDir, IsEncrypting ? "未加密目录" : "加密后目录");
        if (string.IsNullOrWhiteSpace(TargetDir))
        {
            throw new ArgumentException(IsEncrypting ? "加密后目录为空" : "未加密目录为空");
        }

        aes = Aes.Create();
        // PBKDF2 with SHA-256, 100,000 rounds and a fixed salt gives a 32-byte AES-256 key.
        // Because the salt is fixed, the same password yields the same key on every run, which
        // decryption and name mapping both depend on.
        aes.Key = Rfc2898DeriveBytes.Pbkdf2(Config.Password, "ArchiveMaster"u8, 100_000, HashAlgorithmName.SHA256, 32);
        aes.Mode = Config.CipherMode;
        aes.Padding = Config.PaddingMode;
        var hash = SHA256.HashData(aes.Key);
        keyCheck = hash[..8];
        nameIv = hash[16..];
        // The structure file is always looked for in the encrypted folder. When encrypting, its
        // earlier entries are loaded, so the file written at the end still covers earlier runs.
        // When decrypting, it supplies the original paths.
        var structureFile = Path.Combine(Config.EncryptedDir ?? "", StructureFileName);
        if (Config.EncryptDirectoryStructure && File.Exists(structureFile))
        {
            using var stream = new MemoryStream();
            Decrypt(structureFile, stream);
            structure = JsonSerializer.Deserialize<Dictionary<string, string>>(stream.ToArray());
        }

        // IsEncrypted records whether each file starts with the magic, read from its first bytes.
        ProcessingFiles = FileHelper.EnumerateFiles(SourceDir)
            .Where(f => f.Name != StructureFileName)
            .Select(f => new EncryptorFileInfo(f, SourceDir) { IsEncrypted = IsEncryptedFile(f.FullName) })
            .ToList();
        // Target paths are worked out before execution. A name that cannot be decrypted only
        // unchecks and marks that file, and the rest of the scan goes on.
        foreach (var file in ProcessingFiles)
        {
            try
            {
                file.TargetRelativePath = IsEncrypting ? EncryptPath(file.RelativePath) : DecryptPath(file.RelativePath);
                file.TargetName = Path.GetFileName(file.TargetRelativePath);
            }
            catch (Exception ex) when (ex is CryptographicException or FormatException or KeyNotFoundException)
            {
                file.IsChecked = false;
                file.Error("无法解密文件名：密码错误或不是加密的文件名");
            }
        }

        return Task.CompletedTask;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        // Only checked files are processed, so files unchecked by a name error above are left
        // alone.
        ForEach(ProcessingFiles.Where(f => f.IsChecked).ToList(), file =>
        {
            var target = Path.Combine(TargetDir, file.TargetRelativePath);
            if (File.Exists(target))
            {
                // Skip leaves the existing file and Rename picks a free name. Any other policy
                // falls through, and the overwriting move below replaces the target.
                switch (Config.FilenameDuplicationPolicy)
                {
                    case FilenameDuplicationPolicy.Skip:
                        file.Complete("目标已存在，已跳过");
                        return;
                    case FilenameDuplicationPolicy.Rename:
                        target = FileHelper.GetUniqueFileName(target);
                        break;
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            // The output is written to a temporary file first. If encryption or decryption throws,
            // the target never holds partial output.
            var temp = FileHelper.GetUniqueFileName(target + ".tmp");
            try
            {
                using (var output = File.Create(temp))
                {
                    if (IsEncrypting)
                    {
                        using var input = File.OpenRead(file.Path);
                        Encrypt(input, output);
                    }
                    else
                    {
                        Decrypt(file.Path, output);
                    }
                }

                // After a successful move the temp file no longer exists, so the Delete in finally
                // does nothing. On failure it removes the partial temp file.
                File.Move(temp, target, true);
            }
            finally
            {
                File.Delete(temp);
            }

            // The output gets file.Time as its modified time.
            File.SetLastWriteTime(target, file.Time);
            // The source is removed only when the output path differs from it, so a file is never
            // deleted right after being written over itself.
            if (Config.DeleteSourceFiles && target != file.Path)
            {
                File.Delete(file.Path);
            }
        }, token);
        // Written after all files are done, so it holds every entry that EncryptPath added in this
        // run plus those loaded at initialization.
        if (IsEncrypting && Config.EncryptDirectoryStructure)
        {
            using var output = File.Create(Path.Combine(TargetDir, StructureFileName));
            Encrypt(new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(structure)), output);
        }

        return Task.CompletedTask;
    }

    private static bool IsEncryptedFile(string path)
    {
        using var stream = File.OpenRead(path);
        var head = new byte[Magic.Length];
        // A file shorter than the 6-byte magic counts as not encrypted.
        return stream.Read(head) == head.Length && head.SequenceEqual(Magic);
    }

    /// <summary>Writes the magic, the key check, the IV and the ciphertext.</summary>
    private void Encrypt(Stream input, Stream output)
    {
        // A new random IV for every call means two identical inputs give different ciphertexts.
        // The header is magic (6) + key check (8) + IV (16) = 30 bytes.
        aes.GenerateIV();
        output.Write(Magic);
        output.Write(keyCheck);
        output.Write(aes.IV);
        // leaveOpen is true, so disposing the CryptoStream writes the final padded block without
        // closing the caller's output stream.
        using var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write, true);
        input.CopyTo(crypto);
    }

    private void Decrypt(string source, Stream output)
    {
        using var input = File.OpenRead(source);
        // 6 + 8 + 16 = 30 header bytes must all be present, or the file is rejected.
        var header = new byte[Magic.Length + keyCheck.Length + 16];
        if (input.Read(header) != header.Length || !header.AsSpan(0, Magic.Length).SequenceEqual(Magic))
        {
            throw new CryptographicException("不是加密的文件");
        }

        if (!header.AsSpan(Magic.Length, keyCheck.Length).SequenceEqual(keyCheck))
        {
            throw new CryptographicException("密码错误");
        }

        // The IV is the last 16 header bytes, the ones Encrypt wrote after the key check.
        using var decryptor = aes.CreateDecryptor(aes.Key, header[^16..]);
        using var crypto = new CryptoStream(input, decryptor, CryptoStreamMode.Read);
        crypto.CopyTo(output);
    }

    private string EncryptPath(string relativePath)
    {
        if (Config.EncryptDirectoryStructure)
        {
            // The flat name is the first 32 hex characters (16 bytes) of an HMAC-SHA256 of the
            // relative path, keyed with the AES key. The same path and password always give the
            // same name, so re-encrypting replaces the earlier output and its dictionary entry.
            var name = Convert.ToHexString(HMACSHA256.HashData(aes.Key, Encoding.UTF8.GetBytes(relativePath)))[..32];
            structure[name] = relativePath;
            return name;
        }

        // Each selected path part is encrypted and written as hex, and any mode other than ECB or
        // CFB is treated as CBC. With PKCS7, for example, "a.txt" (5 bytes) pads to 16 bytes,
        // which becomes 32 hex characters.
        return MapPath(relativePath, s => Convert.ToHexString(aes.Mode switch
        {
            CipherMode.ECB => aes.EncryptEcb(Encoding.UTF8.GetBytes(s), aes.Padding),
            CipherMode.CFB => aes.EncryptCfb(Encoding.UTF8.GetBytes(s), nameIv, aes.Padding),
            _ => aes.EncryptCbc(Encoding.UTF8.GetBytes(s), nameIv, aes.Padding),
        }));
    }

    /// <summary>
    /// A part that is not hex throws FormatException, and a name missing from the structure throws
    /// KeyNotFoundException. InitializeAsync catches both.
    /// </summary>
    private string DecryptPath(string relativePath) => Config.EncryptDirectoryStructure
        ? structure[relativePath]
        : MapPath(relativePath, s => Encoding.UTF8.GetString(aes.Mode switch
        {
            CipherMode.ECB => aes.DecryptEcb(Convert.FromHexString(s), aes.Padding),
            CipherMode.CFB => aes.DecryptCfb(Convert.FromHexString(s), nameIv, aes.Padding),
            _ => aes.DecryptCbc(Convert.FromHexString(s), nameIv, aes.Padding),
        }));

    /// <summary>Maps the folder names (when EncryptFolderNames) and the file name (when EncryptFileNames).</summary>
    private string MapPath(string relativePath, Func<string, string> map)
    {
        // Every part except the last is a folder. For example, "a/b/c.jpg" with only folder names
        // enabled maps a and b and keeps c.jpg.
        var parts = relativePath.Split(Path.DirectorySeparatorChar);
        for (int i = 0; i < parts.Length; i++)
        {
            if (i < parts.Length - 1 ? Config.EncryptFolderNames : Config.EncryptFileNames)
            {
                parts[i] = map(parts[i]);
            }
        }

        return Path.Combine(parts);
    }
}

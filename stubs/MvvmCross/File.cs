// Replaces the MvvmCross 6.x file plugin (MvvmCross.Plugin.File) on System.IO, written from the callers.
using System;
using System.IO;
using System.Threading.Tasks;

namespace MvvmCross.Plugin.File
{
    public class TryResult<T>
    {
        public TryResult(bool operationSucceeded, T result)
        {
            OperationSucceeded = operationSucceeded;
            Result = result;
        }
        public bool OperationSucceeded { get; }
        public T Result { get; }
    }

    public interface IMvxFileStore
    {
        string NativePath(string path);
        bool Exists(string path);
        void EnsureFolderExists(string folderPath);
        void WriteFile(string path, string contents);
        void WriteFile(string path, Action<Stream> writeMethod);
        Stream OpenWrite(string path);
        bool TryReadTextFile(string path, out string contents);
        void DeleteFile(string path);
    }

    public interface IMvxFileStoreAsync
    {
        Task<TryResult<byte[]>> TryReadBinaryFileAsync(string path);
    }

    /// <summary>Relative paths live under a base folder (local application data by default); absolute paths are used as given.</summary>
    public class MvxIoFileStore : IMvxFileStore, IMvxFileStoreAsync
    {
        readonly string _basePath;

        public MvxIoFileStore(string basePath = null)
            => _basePath = basePath ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public string NativePath(string path) => Path.IsPathRooted(path) ? path : Path.Combine(_basePath, path);
        public bool Exists(string path) => System.IO.File.Exists(NativePath(path));
        public void EnsureFolderExists(string folderPath) => Directory.CreateDirectory(NativePath(folderPath));

        public void WriteFile(string path, string contents) => WriteFile(path, s =>
        {
            using var w = new StreamWriter(s);
            w.Write(contents);
        });

        /// <summary>Replaces the file with what the method writes.</summary>
        public void WriteFile(string path, Action<Stream> writeMethod)
        {
            var full = NativePath(path);
            var dir = Path.GetDirectoryName(full);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            using var s = System.IO.File.Create(full);
            writeMethod(s);
        }

        /// <summary>Opens (creating if needed) for writing at the start of the existing content.</summary>
        public Stream OpenWrite(string path) => System.IO.File.OpenWrite(NativePath(path));

        public bool TryReadTextFile(string path, out string contents)
        {
            contents = null;
            var full = NativePath(path);
            if (!System.IO.File.Exists(full)) return false;
            contents = System.IO.File.ReadAllText(full);
            return true;
        }

        public void DeleteFile(string path) => System.IO.File.Delete(NativePath(path));

        public async Task<TryResult<byte[]>> TryReadBinaryFileAsync(string path)
        {
            var full = NativePath(path ?? "");
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(full)) return new TryResult<byte[]>(false, null);
            try { return new TryResult<byte[]>(true, await System.IO.File.ReadAllBytesAsync(full)); }
            catch (IOException) { return new TryResult<byte[]>(false, null); }
            catch (UnauthorizedAccessException) { return new TryResult<byte[]>(false, null); }
        }
    }
}

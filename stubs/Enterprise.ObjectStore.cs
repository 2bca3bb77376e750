// Replacement for the product's object store: only the members this component calls, and a plain store of one file per object.
using System;
using System.IO;

namespace Enterprise.ObjectStore
{
    public interface IStoreObject : IDisposable
    {
        Guid Id { get; }
        Stream Stream { get; }
    }

    public interface IObjectStore
    {
        IStoreObject CreateObject();
        IStoreObject OpenObject(Guid id);
        bool Contains(Guid id);
    }

    /// <summary>
    /// Keeps each object as the file &lt;folder&gt;/&lt;id:N&gt;.
    /// </summary>
    public sealed class FileObjectStore : IObjectStore
    {
        private readonly string _folder;

        public FileObjectStore(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(_folder);
        }

        public IStoreObject CreateObject()
        {
            var id = Guid.NewGuid();
            return new FileStoreObject(id, new FileStream(GetPath(id), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read));
        }

        public IStoreObject OpenObject(Guid id)
        {
            return new FileStoreObject(id, new FileStream(GetPath(id), FileMode.Open, FileAccess.ReadWrite, FileShare.Read));
        }

        public bool Contains(Guid id)
        {
            return File.Exists(GetPath(id));
        }

        private string GetPath(Guid id)
        {
            return Path.Combine(_folder, id.ToString("N"));
        }

        private sealed class FileStoreObject : IStoreObject
        {
            public FileStoreObject(Guid id, Stream stream)
            {
                Id = id;
                Stream = stream;
            }

            public Guid Id { get; }

            public Stream Stream { get; }

            public void Dispose()
            {
                Stream.Dispose();
            }
        }
    }
}

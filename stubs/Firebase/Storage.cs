// Stand-in for the Firebase SDK (a server and sign-in service that is not rebuilt here): storage,
// whose files live beside the database's tree.
using System;
using System.Threading.Tasks;
using static Firebase.Database.FirebaseDatabase;

namespace Firebase.Storage
{
    public class FirebaseStorage
    {
        public static FirebaseStorage DefaultInstance { get; } = new FirebaseStorage();
        public StorageReference RootReference => new StorageReference(string.Empty);
    }

    public class StorageReference
    {
        readonly string[] path;

        internal StorageReference(string path)
        {
            this.path = new[] { "files", string.Join("/", split(path)) };
        }

        public StorageReference Child(string child) => new StorageReference(path[1] + "/" + child);

        public Task<byte[]> GetBytesAsync(long maxSize) => run(() => Convert.FromBase64String((string)DefaultInstance.read(path) ?? throw new Exception("no file " + path[1])));

        public Task<StorageMetadata> PutBytesAsync(byte[] data) => run(() => DefaultInstance.write(path, Convert.ToBase64String(data)) ? new StorageMetadata() : null);
    }

    public class StorageMetadata
    {
    }
}

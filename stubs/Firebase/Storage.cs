// Stand-in for the Firebase SDK (a server and sign-in service that is not rebuilt here).
using System;
using System.Threading.Tasks;
using static Firebase.Database.FirebaseDatabase;

namespace Firebase.Storage;

public class FirebaseStorage
{
    public static FirebaseStorage DefaultInstance { get; } = new();
    public StorageReference RootReference => new("");
}

public class StorageReference
{
    readonly string[] s;

    internal StorageReference(string p) => s = new[] { "files", string.Join("/", split(p)) };

    public StorageReference Child(string path) => new(s[1] + "/" + path);

    public Task<byte[]> GetBytesAsync(long maxSize) => run(() => Convert.FromBase64String((string)DefaultInstance.read(s) ?? throw new Exception("no file " + s[1])));

    public Task<StorageMetadata> PutBytesAsync(byte[] data) => run(() => DefaultInstance.write(s, Convert.ToBase64String(data)) ? new StorageMetadata() : null);
}

public class StorageMetadata
{
}

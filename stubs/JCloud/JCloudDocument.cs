// Stand-in for the JCloud iCloud plugin's documents: each document is a file under
// Application.persistentDataPath/iCloud; operations finish at once.
using System.IO;

public class JCloudDocumentOperation
{
    public bool finished { get; internal set; }
    public JCloudDocumentError? error { get; internal set; }
    public object result { get; internal set; }
}

public static class JCloudDocument
{
    private static string PathOf(string path)
    {
        return Path.Combine(UnityEngine.Application.persistentDataPath, "iCloud", path);
    }

    public static JCloudDocumentOperation FileWriteAllBytes(string path, byte[] bytes)
    {
        string file = PathOf(path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, bytes);
        UnityEngine.Debug.Log("[iCloud] document written: " + file);
        // The operation comes back already finished, with the bytes written to a local file rather
        // than to iCloud.
        return new JCloudDocumentOperation { finished = true };
    }

    public static JCloudDocumentOperation FileReadAllBytes(string path)
    {
        string file = PathOf(path);
        if (!File.Exists(file))
        {
            return new JCloudDocumentOperation { finished = true, error = JCloudDocumentError.DocumentNotFound };
        }
        return new JCloudDocumentOperation { finished = true, result = File.ReadAllBytes(file) };
    }
}

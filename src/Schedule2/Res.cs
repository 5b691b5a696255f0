/*
 * Opens an embedded resource from this assembly. It returns the resource stream as is, or, when it
 * starts with the gzip signature, fully decompressed into a MemoryStream the caller owns.
 */
using System.IO;
using System.IO.Compression;

namespace Schedule2;

/// <summary>Opens embedded resources, unpacking them when they were stored gzipped.</summary>
internal static class Res
{
    private static readonly System.Reflection.Assembly Asm = typeof(Res).Assembly;

    public static Stream? Open(string name)
    {
        var stream = Asm.GetManifestResourceStream(name);
        if (stream == null) return null;
        // ReadByte returns -1 at end of stream, so resources shorter than two bytes are returned
        // unchanged; the rewind needs a seekable stream.
        int first = stream.ReadByte();
        int second = stream.ReadByte();
        stream.Position = 0;
        if (first != 0x1f || second != 0x8b) return stream;
        var output = new MemoryStream();
        // Disposing the GZipStream also closes the resource stream, leaving only the MemoryStream,
        // which is rewound to position 0 for reading.
        using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
            gzip.CopyTo(output);
        output.Position = 0;
        return output;
    }
}

/*
 * Tags byte buffers with a 64-byte ASCII header that names a compression scheme, reads that tag
 * back, and hands compression and decompression to codec classes. MakeHeader writes the tag and
 * CheckDataHeader parses it. Compress and Decompress both pass one shared static buffer, allocated
 * on first use by ReserveBuff, to the codec. A successful call returns that shared array rather
 * than a new one, and the next call passes the same array to a codec again. DecompressBuf and
 * CompressBuf instead work into an array the caller supplies, return the codec's int result, and
 * handle only lzma and zip.
 */
using System.Text;
using System;

public sealed class IVADLUtil
{
    /// <summary>
    /// Length of the header that MakeHeader writes and CheckDataHeader reads. It is a mutable
    /// static, so changing it moves both at once.
    /// </summary>
    public static int HEADER_SIZE = 64;

    /// <summary>
    /// Values run from lzma = 0 to raw = 5. raw has no tag of its own and is what CheckDataHeader
    /// returns for anything it cannot identify.
    /// </summary>
    public enum CompressType
    {
        lzma = 0,
        zip,
        flz,
        lz4,
        brotli,
        raw,
    }
    /// <summary>
    /// Shared output array for Compress and Decompress. It is null until ReserveBuff or the first
    /// call to either method.
    /// </summary>
    private static byte[] _buff = null;

    /// <summary>
    /// Returns a zeroed array of HEADER_SIZE bytes that starts with the lowercase scheme name and a
    /// semicolon. For lz4 that is 'l','z','4',';' followed by 60 zero bytes.
    /// </summary>
    public static byte[] MakeHeader(CompressType ct)
    {
        byte[] header = new byte[HEADER_SIZE];

        for (int i = 0; i < header.Length; i++)
        {
            header[i] = 0x00;
        }

        // raw has no case here, so its header stays all zero, which CheckDataHeader reads back as
        // raw.
        switch (ct)
        {
            case CompressType.lzma:
                {
                    string sHeader = "lzma;";
                    var result = Encoding.ASCII.GetBytes(sHeader);
                    Buffer.BlockCopy(result, 0, header, 0, result.Length);
                }
                break;

            case CompressType.zip:
                {
                    string sHeader = "zip;";
                    var result = Encoding.ASCII.GetBytes(sHeader);
                    Buffer.BlockCopy(result, 0, header, 0, result.Length);
                }
                break;

            case CompressType.flz:
                {
                    string sHeader = "flz;";
                    var result = Encoding.ASCII.GetBytes(sHeader);
                    Buffer.BlockCopy(result, 0, header, 0, result.Length);
                }
                break;

            case CompressType.lz4:
                {
                    string sHeader = "lz4;";
                    var result = Encoding.ASCII.GetBytes(sHeader);
                    Buffer.BlockCopy(result, 0, header, 0, result.Length);
                }
                break;

            case CompressType.brotli:
                {
                    string sHeader = "brotli;";
                    var result = Encoding.ASCII.GetBytes(sHeader);
                    Buffer.BlockCopy(result, 0, header, 0, result.Length);
                }
                break;
        }
        return header;
    }
    public static CompressType CheckDataHeader(byte[] d)
    {
        // Data shorter than the header cannot carry a tag, so it is treated as raw.
        if (d.Length < HEADER_SIZE)
            return CompressType.raw;

        StringBuilder sb = new StringBuilder();
        // Collects characters until the first zero byte, the first byte of 128 or above, or the
        // end of the header, whichever comes first.
        for (int i = 0; i < HEADER_SIZE; i++)
        {
            if (d[i] == 0x00 || d[i] >= 128)
                break;
            // The byte is printed as a decimal string, parsed back to an int, and turned into the
            // char with that code. For example, 0x6C becomes "108", then 108, then 'l'.
            sb.Append(System.Convert.ToChar(int.Parse("" + d[i])));
        }
        string sHeader = sb.ToString();

        if (sHeader.Length == 0)
            return CompressType.raw;

        // ";"[0] is the character ';'. sId[0] is the text before the first semicolon, so a name
        // with no semicolon is still matched whole.
        string[] sId = sHeader.Split(";"[0]);
        if (sId[0].Length == 0)
            return CompressType.raw;

        // Trimming and lowercasing let " LZ4" match as lz4.
        string clsId = sId[0].Trim().ToLower();

        if (clsId.Equals("lzma") == true)
            return CompressType.lzma;
        else if (clsId.Equals("zip") == true)
            return CompressType.zip;
        else if (clsId.Equals("flz") == true)
            return CompressType.flz;
        else if (clsId.Equals("lz4") == true)
            return CompressType.lz4;
        else if (clsId.Equals("brotli") == true)
            return CompressType.brotli;

        // Any unrecognised name falls back to raw.
        return CompressType.raw;
    }

    /// <summary>
    /// Allocates 8 * 1024 * 1024 = 8,388,608 bytes, and only when the buffer is missing or empty.
    /// An existing buffer is left as it is.
    /// </summary>
    public static void ReserveBuff()
    {
        if (_buff == null || _buff.Length == 0)
            _buff = new byte[8 * 1024 * 1024];
    }

    /// <summary>
    /// On codec success this returns the shared buffer. On codec failure, for raw, or for any other
    /// unlisted type it returns the input d itself.
    /// </summary>
    public static byte[] Decompress(byte[] d, CompressType t)
    {
        if (_buff == null || _buff.Length == 0)
            ReserveBuff();

        // The buffer is reserved before this check, so even a null input allocates it.
        if (d == null)
            return d;

        switch (t)
        {
            case CompressType.lzma:
                // The lzma codec signals success with a result of 0, while the other codecs return
                // a bool.
                if (lzma.decompressBuffer(d, ref _buff, true, 0) == 0)
                    return _buff;
                else
                    return d;

            case CompressType.zip:
                if (lzip.decompressBuffer(d, ref _buff))
                    return _buff;
                else
                    return d;

            case CompressType.flz:
                if (fLZ.decompressBuffer(d, ref _buff, true, 0))
                    return _buff;
                else
                    return d;

            case CompressType.lz4:
                if (LZ4.decompressBuffer(d, ref _buff, true, 0))
                    return _buff;
                else
                    return d;

            case CompressType.brotli:
                if (brotli.decompressBuffer(d, ref _buff, true, 0))
                    return _buff;
                else
                    return d;

            default:
                return d;
        }
    }

    /// <summary>
    /// The output carries no header; MakeHeader has to be applied separately. For lzma and zip the
    /// shared buffer is returned whatever the codec did. For flz, lz4 and brotli a false result
    /// returns d unchanged.
    /// </summary>
    public static byte[] Compress(byte[] d, CompressType t)
    {
        if (_buff == null || _buff.Length == 0)
            ReserveBuff();

        if (d == null)
            return d;

        switch (t)
        {
            case CompressType.lzma:
                lzma.compressBuffer(d, ref _buff, true);
                return _buff;

            case CompressType.zip:
                lzip.compressBuffer(d, ref _buff, 9);
                return _buff;

            case CompressType.flz:
                if (fLZ.compressBuffer(d, ref _buff, 2, true))
                    return _buff;
                else
                    return d;

            case CompressType.lz4:
                if (LZ4.compressBuffer(d, ref _buff, 9, true))
                    return _buff;
                else
                    return d;

            case CompressType.brotli:
                ulong[] len = new ulong[1];
                if (brotli.compressBuffer(d, ref _buff, len, false, 9, 19, 0, 0))
                    return _buff;
                else
                    return d;

            default:
                return d;
        }
    }

    /// <summary>
    /// Decompresses into the caller's dec and returns the codec's int result. It returns 0 when
    /// either array is null or the type is neither lzma nor zip.
    /// </summary>
    public static int DecompressBuf(byte[] enc, ref byte[] dec, CompressType t)
    {
        if (enc == null || dec == null)
            return 0;

        switch (t)
        {
            case CompressType.lzma:
                return lzma.decompressBufferFixed(enc, ref dec, true, true, 0);

            case CompressType.zip:
                return lzip.decompressBufferFixed(enc, ref dec, true);
        }

        return 0;
    }

    /// <summary>
    /// Compresses into the caller's enc and returns the codec's int result. It returns 0 for null
    /// arrays or for types other than lzma and zip.
    /// </summary>
    public static int CompressBuf(byte[] src, ref byte[] enc, CompressType t)
    {
        if (src == null || enc == null)
            return 0;

        switch (t)
        {
            case CompressType.lzma:
                return lzma.compressBufferFixed(src, ref enc, true, true);

            case CompressType.zip:
                return lzip.compressBufferFixed(src, ref enc, 9, true);
        }

        return 0;
    }
}

/*
 * Turns integer ids into strings read from an embedded manifest resource, keeping decoded results
 * in an id-keyed cache that also serves as the lock. The static constructor inspects the frame
 * that triggered type initialisation and leaves flags and seedState behind. The first cache miss
 * in GetString opens the resource through ChunkReader, reads its header and derives sessionKey.
 * Each lookup then seeks to an id-dependent position, follows redirects, reads a key and payload,
 * runs ByteTransform, optionally masks and decompresses, and builds the text. Once the cache
 * reaches a set size, the resource and key material are released.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static partial class StringResources
{
    /// <summary>
    /// Used only when the header is zero: -1 means each entry stores its own key length, 0 means
    /// entries have no key, any other value is the length of every entry's key.
    /// </summary>
    private static short fixedKeyLength;

    /// <summary>
    /// Assembly public key token, indexed by i &amp; 7 when masking payload bytes; an empty token
    /// is stored as null.
    /// </summary>
    private static byte[] publicKeyToken;

    /// <summary>
    /// Accumulated from caller checks and constants; its value decides the marker return, the token
    /// mask, narrow decoding and numeric replacement in GetString.
    /// </summary>
    private static int integrity;

    /// <summary>
    /// Set on first open of the resource and reused as streamKey on later calls.
    /// </summary>
    private static int sessionKey;

    // cache of already decoded strings
    private static StringMap cache;

    /// <summary>
    /// Non-null when the header is non-zero; one key then serves every entry.
    /// </summary>
    private static byte[] sharedKey;

    /// <summary>
    /// Bits set by the static constructor according to the kind of caller, tested once when the
    /// resource is first opened.
    /// </summary>
    private static ModuleFlags flags;

    /// <summary>
    /// Folded into streamKey on first open and then set to zero, so later reopenings start from
    /// zero.
    /// </summary>
    private static int seedState;

    /// <summary>
    /// Null before the first cache miss and again after the cache-size threshold closes it.
    /// </summary>
    private static ChunkReader reader;

    /// <summary>
    /// StackTrace(1, false) skips this constructor's own frame, so GetFrame(0) is the next frame
    /// up; the declaring type of that method picks exactly one branch, each setting a different
    /// flag bit and folding a different constant into check.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResources()
    {
        int baseValue = -1743527260;
        int offset = -1918047762 - baseValue;

        cache = new StringMap(baseValue + 1918047912 + offset);

        int frameIndex = 1;
        StackTrace trace = new StackTrace(frameIndex, false);
        frameIndex--;
        StackFrame frame = trace.GetFrame(frameIndex);

        int check = -~-~-~~-~(-350098762 - baseValue - offset) ^ -~~-(-~-~-~~(1603844144 + baseValue + offset));
        MethodBase method = frame == null ? null : frame.GetMethod();
        if (frame != null)
            check ^= -~-~~-(-~~(baseValue ^ -2134055441 ^ offset));

        Type caller = method == null ? null : method.DeclaringType;

        if (caller == typeof(RuntimeMethodHandle))
        {
            flags |= (ModuleFlags)4;
            check ^= baseValue + 1918048569 + offset + frameIndex;
        }
        else if (caller == null)
        {
            flags |= (ModuleFlags)1;
            check ^= -~-~~-~-(-~~(baseValue ^ -1837790556 | offset));
        }
        else if (caller.Assembly != typeof(StringResources).Assembly)
        {
            flags = (ModuleFlags)2 | flags;
            check ^= baseValue + -1652717317 + offset;
        }
        else
        {
            check ^= -~~-~-~-~(-1569028105 - baseValue ^ offset) - frameIndex;
            flags = (ModuleFlags)16 | flags;
        }

        // Added rather than assigned, so any value seedState already holds is kept in the sum.
        seedState = check + seedState;
    }

    /// <summary>
    /// Fills target exactly; a tag byte is read before every eight items, its bits consumed from
    /// lowest to highest, a set bit meaning a two-byte back-reference and a clear bit a literal
    /// byte.
    /// </summary>
    private static void Decompress(byte[] source, int sourceIndex, byte[] target)
    {
        int outPos = 0;
        int tags = 0;
        // Starting at 128 makes the first shift reach 256, which forces a tag byte to be read
        // before the first item.
        int tagBit = 128;
        int length = target.Length;

        while (outPos < length)
        {
            if ((tagBit = tagBit << 1) == 256)
            {
                tagBit = 1;
                tags = source[sourceIndex++];
            }

            if ((tags & tagBit) != 0)
            {
                // back reference: length in the high bits, distance in the low 10 bits
                int count = (source[sourceIndex] >> 2) + 3;
                // Example: bytes 0x0C 0x05 give count (12 >> 2) + 3 = 6 and distance 0x0C05 & 1023
                // = 5, so six bytes are copied starting five back; overlapping copies repeat the
                // last five bytes.
                int distance = ((source[sourceIndex] << 8) | source[sourceIndex + 1]) & 1023;
                sourceIndex += 2;

                int back = outPos - distance;
                // A reference before the start of target stops decoding and leaves the remaining
                // bytes zero.
                if (back < 0)
                    return;

                // Counts run 3 to 66, but copying never writes past target's length.
                while (--count >= 0 && outPos < length)
                    target[outPos++] = target[back++];
            }
            else
            {
                // literal byte
                target[outPos++] = source[sourceIndex++];
            }
        }
    }

    /// <summary>
    /// Everything runs under the cache lock, so the shared reader position, keys and cache are
    /// never used by two threads at once.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        int seed = -1781843642;
        int delta = -160005082 - seed;
        int streamKey;
        int position;
        int info;
        byte[] key;
        string result;
        StringMap cacheLock;

        Monitor.Enter(cacheLock = cache);
        try
        {
            // Each pass checks the cache for the current id, so a redirect whose target is already
            // cached returns at once.
            while (true)
            {
                result = cache.Find(id);
                if (result != null)
                    return result;

                if (reader == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    integrity |= -176627420 ^ seed ^ delta;

                    // The resource name is assembled two characters per constant-derived int,
                    // taking its low and high 16 bits.
                    StringBuilder name = new StringBuilder();
                    int pair = 377005103 - seed - delta;
                    name.Append((char)(pair >> 16)).Append((char)pair);
                    pair = -1428737636 + seed ^ delta;
                    name.Append((char)pair).Append((char)(pair >> 16));
                    pair = (seed ^ 714927212) + delta;
                    name.Append((char)pair).Append((char)(pair >> 16));
                    pair = -697064402 - seed ^ delta;
                    name.Append((char)pair).Append((char)(pair >> 16));
                    pair = 696949732 + seed + delta;
                    name.Append((char)pair).Append((char)(pair >> 16));
                    Stream resource = assembly.GetManifestResourceStream(name.ToString());

                    // The caller frame is inspected as in the static constructor, each outcome
                    // toggling bits of integrity.
                    int frameIndex = 1;
                    StackTrace trace = new StackTrace(frameIndex, false);
                    integrity ^= -160002836 - seed ^ delta | frameIndex;
                    frameIndex--;
                    StackFrame frame = trace.GetFrame(frameIndex);
                    MethodBase method = frame == null ? null : frame.GetMethod();
                    integrity ^= frameIndex + ((seed ^ 178228454) + delta);
                    Type caller = method == null ? null : method.DeclaringType;

                    if (frame == null)
                        integrity ^= -160216167 - seed ^ delta;

                    bool suspicious = caller == typeof(RuntimeMethodHandle);
                    integrity ^= (178228358 ^ seed) + delta;

                    if (!suspicious)
                    {
                        suspicious = caller == null;
                        if (suspicious)
                            integrity ^= seed + -891496147 ^ delta;
                    }

                    if (suspicious == (trace != null))
                        integrity = 32 ^ integrity;

                    integrity ^= -159998580 - seed - delta | frameIndex + 1;

                    reader = new ChunkReader(resource);
                    // A zero header means keys are stored per entry, with fixedKeyLength
                    // following; a non-zero header is the byte count of one shared key.
                    short header = (short)(reader.ReadInt16() ^ (short)(-~-~-~~-~(-178250352 ^ seed ^ delta)));
                    if (header == 0)
                        fixedKeyLength = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-(-~~(891280720 - seed | delta))));
                    else
                        sharedKey = reader.ReadBytes(header);

                    AssemblyName assemblyName;
                    try
                    {
                        assemblyName = assembly.GetName();
                    }
                    catch
                    {
                        assemblyName = new AssemblyName(assembly.FullName);
                    }

                    // AssemblyName from GetName, or parsed from FullName when GetName throws.
                    publicKeyToken = assemblyName.GetPublicKeyToken();
                    if (publicKeyToken != null && publicKeyToken.Length == 0)
                        publicKeyToken = null;

                    streamKey = seedState;
                    seedState = 0;

                    // The tick count is mixed into streamKey along with seedState and constants.
                    long ticks = TickSource.TickCount();
                    streamKey ^= (int)ticks;
                    streamKey ^= seed ^ -2064110863 ^ delta;
                    streamKey ^= seed + -890570036 - delta + -~~-~-~-(-~~((178227882 ^ seed) + delta));
                    streamKey ^= ~-~-(-~~-~(-135643343 - seed ^ delta));

                    sessionKey = streamKey;

                    integrity = integrity & -622849780 + seed - delta ^ (-160003670 - seed ^ delta);

                    // When none of the flag bits under this mask were set by the static
                    // constructor, integrity is forced to a fixed value.
                    if (((int)flags & -~-~-~~-~(160005067 + seed | delta)) == 0)
                        integrity = (seed ^ -178204708) - delta;
                }
                else
                {
                    streamKey = sessionKey;
                }

                // This integrity value makes every call return a fixed three-character string
                // without reading or caching anything.
                if (integrity == 891329056 - seed + delta)
                {
                    char[] marker = new char[3];
                    marker[0] = (char)(seed ^ -178228226 ^ delta);
                    marker[1] = '0';
                    marker[2] = (char)(seed + 160005170 + delta);
                    return new string(marker);
                }

                // The entry's offset comes from the id, constants and streamKey; each redirect
                // recomputes it for the new id.
                position = id ^ 1670772745 - seed - delta ^ streamKey;
                position ^= (1030694952 ^ seed) + delta;
                reader.BaseStream().Position = position;

                if (sharedKey != null)
                {
                    key = sharedKey;
                }
                else
                {
                    short keyLength;
                    // A per-entry length is stored XORed with constants and the entry's own
                    // position.
                    if (fixedKeyLength == -1)
                        keyLength = (short)(reader.ReadInt16() ^ -891266340 + seed - delta ^ position);
                    else
                        keyLength = fixedKeyLength;

                    // A zero length leaves the entry without a key.
                    if (keyLength == 0)
                    {
                        key = null;
                    }
                    else
                    {
                        key = reader.ReadBytes(keyLength);
                        // Each key byte is XORed with one byte of sessionKey, cycling low to high:
                        // i = 5 gives (5 & 3) << 3 = 8, the second byte.
                        for (int i = 0; i != key.Length; i++)
                            key[i] ^= (byte)(sessionKey >> ((i & 3) << 3));
                    }
                }

                // One constant value of info marks a redirect; any other value carries the flag
                // bits and payload length and ends the loop.
                info = reader.ReadInt32() ^ position ^ ~-(-~-~-~~-~(-286633431 - seed ^ delta)) ^ streamKey;
                if (info != (178228312 ^ seed | delta))
                    break;

                // the entry redirects to another one
                byte[] redirect = reader.ReadBytes(4);
                id = -808113705 + seed + delta ^ streamKey;
                // The four bytes form an int with byte 1 highest, then 3, 0 and 2, XORed with the
                // negated value computed above; the loop restarts with the result, so the cache
                // entry goes under the final id.
                id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
            }

            // Three flag bits are taken out of info before it is masked down to the payload
            // length.
            bool compressed = (info & -1256198554 - seed + delta) != 0;
            bool narrow = (info & (seed ^ 895513510) - delta) != 0;
            bool noCache = (info & -354414182 + seed - delta) != 0;
            info &= (983534681 ^ seed) + delta;

            // Transform rewrites the payload array in place.
            byte[] data = ByteTransform.Transform(key, reader.ReadBytes(info));

            if ((publicKeyToken != null) != (integrity == -158397268 - seed - delta))
            {
                for (int i = 0; i < info; i++)
                {
                    // The token byte is rotated left by three bits: 0x81 becomes 0x0C.
                    byte mask = publicKeyToken[7 & i];
                    mask = (byte)(mask << 3 | mask >> 5);
                    data[i] = (byte)(data[i] ^ mask);
                }
            }

            // format depends only on integrity and picks the decoding branch and numeric
            // replacement below.
            int format = integrity - 12;
            byte[] output;
            int outputLength;

            if (!compressed)
            {
                output = data;
                outputLength = info;
            }
            else
            {
                // Compressed payloads start with a four-byte output length, byte 1 highest then 0,
                // 3 and 2; the compressed data begins at index 4.
                outputLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                output = new byte[outputLength];
                Decompress(data, 4, output);
            }

            // The narrow form widens each byte to one char; otherwise the bytes are read as UTF-16
            // little-endian.
            if (narrow && format == seed + 161612884 + delta)
            {
                char[] chars = new char[outputLength];
                for (int i = 0; i < outputLength; i++)
                    chars[i] = (char)output[i];
                result = new string(chars);
            }
            else
            {
                result = Encoding.Unicode.GetString(output, 0, output.Length);
            }

            // + binds tighter than <<, so the constant sum including format & 3 is shifted left
            // five bits before being added.
            format += (seed ^ -178228711) - delta + (format & 3) << 5;

            // An unexpected format replaces the text with a number formatted by a one-character
            // format string.
            if (format != seed + 161617012 + delta)
            {
                int number = id + info ^ -159068514 - seed - delta ^ format & (seed + -891283801 ^ delta);
                StringBuilder pattern = new StringBuilder();
                int code = 891285182 - seed + delta;
                pattern.Append((char)(byte)code);
                result = number.ToString(pattern.ToString());
            }

            // With the no-cache bit set, the string is returned neither interned nor stored, so
            // each request decodes it again.
            if (!noCache)
            {
                result = string.Intern(result);
                cache.Put(id, result);

                // At this count the reader and key material are dropped; a later miss repeats the
                // first-use path and reopens the resource.
                if (cache.Count() == (-178228688 ^ seed) - delta)
                {
                    reader.Close();
                    reader = null;
                    publicKeyToken = null;
                    sharedKey = null;
                }
            }

            return result;
        }
        finally
        {
            // Runs for every return inside the try, including cache hits and the marker return.
            Monitor.Exit(cacheLock);
        }
    }

    // stream wrapper
    private sealed class ChunkReader
    {
        /// <summary>
        /// Reads little-endian integers and raw bytes from the resource stream through a four-byte
        /// scratch buffer.
        /// </summary>
        private Stream stream;

        private byte[] buffer;

        public ChunkReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public Stream BaseStream()
        {
            return stream;
        }

        public short ReadInt16()
        {
            Fill(2);
            return (short)(buffer[0] | (buffer[1] << 8));
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked for, and throws
        /// EndOfStreamException if the stream ends first.
        /// </summary>
        private void Fill(int count)
        {
            int done = 0;
            int n = 0;

            if (count == 1)
            {
                n = stream.ReadByte();
                if (n == -1)
                    ThrowEndOfStream();

                buffer[0] = (byte)n;
                return;
            }

            do
            {
                n = stream.Read(buffer, done, count - done);
                if (n == 0)
                    ThrowEndOfStream();

                done += n;
            } while (done < count);
        }

        /// <summary>
        /// Clearing stream before closing means a second Close finds null and does nothing.
        /// </summary>
        public void Close()
        {
            Stream current = stream;

            stream = null;

            if (current != null)
                current.Close();
            buffer = null;
        }

        /// <summary>
        /// Unlike Fill, a short stream does not throw: the array is cut to the bytes actually read,
        /// empty if none.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException();

            byte[] result = new byte[count];
            int read = 0;

            do
            {
                int n = stream.Read(result, read, count);
                if (n == 0)
                    break;
                read += n;
                count -= n;
            } while (count > 0);

            if (read != result.Length)
            {
                byte[] shorter = new byte[read];
                Buffer.BlockCopy(result, 0, shorter, 0, read);
                result = shorter;
            }

            return result;
        }
    }

    // open-addressing map from string id to decoded string
    internal sealed class StringMap
    {
        /// <summary>
        /// Linear-probing table whose size is a power of two, so key &amp; (size - 1) gives the
        /// home slot; a slot with a null Value is empty.
        /// </summary>
        private Slot[] slots;
        private int count;

        public StringMap()
        {
            slots = new Slot[16];
        }

        /// <summary>
        /// The size is the smallest power of two at least 16 and at least twice capacity: capacity
        /// 20 gives 40, so 16, 32, 64. Doubling past int range turns negative and falls back to 16.
        /// </summary>
        public StringMap(int capacity)
        {
            int size = 16;
            capacity <<= 1;
            while (size < capacity && size > 0)
                size <<= 1;
            if (size < 0)
                size = 16;
            slots = new Slot[size];
        }

        public int Count()
        {
            return count;
        }

        /// <summary>
        /// Rehashes into a table twice as large and recounts entries; if doubling overflows, the
        /// table is kept as it is.
        /// </summary>
        private void Grow()
        {
            Slot[] old = slots;
            int oldSize = old.Length;
            int newSize = oldSize * 2;
            if (newSize <= 0)
                return;

            Slot[] grown = new Slot[newSize];
            int filled = 0;
            for (int i = 0; i < oldSize; i++)
            {
                string value = old[i].Value;
                if (value != null)
                {
                    int key = old[i].Key;
                    int index = key & (newSize - 1);
                    while (true)
                    {
                        if (grown[index].Value == null)
                        {
                            grown[index].Value = value;
                            grown[index].Key = key;
                            filled++;
                            break;
                        }
                        index++;
                        if (index >= newSize)
                            index = 0;
                    }
                }
            }
            slots = grown;
            count = filled;
        }

        /// <summary>
        /// Probing stops at a matching key or an empty slot; an empty slot whose default key
        /// matches also yields null, so a miss always returns null.
        /// </summary>
        public string Find(int key)
        {
            Slot[] table = slots;
            int size = table.Length;
            int index = key & (size - 1);
            string result = null;
            while (true)
            {
                if (table[index].Key == key)
                {
                    result = table[index].Value;
                    break;
                }
                if (table[index].Value == null)
                    break;
                index++;
                if (index >= size)
                    index = 0;
            }
            return result;
        }

        /// <summary>
        /// An existing key has its value replaced without changing count; a new key fills the first
        /// empty slot on its probe path.
        /// </summary>
        public void Put(int key, string value)
        {
            Slot[] table = slots;
            int size = table.Length;
            // Growing once count exceeds half the table keeps at least half the slots empty, so
            // probes always reach an empty slot.
            int limit = size >> 1;
            int index = key & (size - 1);
            while (true)
            {
                int existing = table[index].Key;
                bool empty = table[index].Value == null;
                if (existing == key || empty)
                {
                    table[index].Value = value;
                    if (empty)
                    {
                        table[index].Key = key;
                        count++;
                        if (count > limit)
                            Grow();
                    }
                    return;
                }
                index++;
                if (index >= size)
                    index = 0;
            }
        }

        internal struct Slot
        {
            public int Key;
            public string Value;
        }
    }
}

/// <summary>
/// Transforms data in place with a keyed byte stream and returns the same array; key needs at least
/// three bytes.
/// </summary>
internal static class ByteTransform
{
    public static byte[] Transform(byte[] key, byte[] data)
    {
        byte salt = key[1];
        int length = data.Length;
        // Example: length 5 and salt 2 give (5 + 11) ^ (2 + 7) = 16 ^ 9 = 25.
        byte previous = (byte)(length + 11 ^ salt + 7);
        uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort stream = 0;

        for (int i = 0; i < length; i++)
        {
            if ((i & 1) == 0)
            {
                // A linear congruential step; each step's upper 16 bits supply the masks for two
                // bytes, low byte for even i and high byte for odd i.
                state = state * 214013u + 2531011u;
                stream = (ushort)(state >> 16);
            }

            byte mask = (byte)stream;
            stream >>= 8;

            byte current = data[i];
            // + binds tighter than ^, so the previous input byte plus 3 is XORed in; each output
            // therefore depends on the byte before it in the input.
            data[i] = (byte)(current ^ salt ^ previous + 3 ^ mask);
            previous = current;
        }

        return data;
    }
}

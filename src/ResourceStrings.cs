/*
 * Returns strings by integer id, reading them from a manifest resource of this assembly and
 * caching them in a concurrent dictionary. The static constructor inspects the call stack to set
 * callerFlags and a seed in encrypt_int. The first cache miss opens the resource under a lock,
 * reads its header and derives key from that seed, clock ticks and a sequence of state values.
 * Every miss then seeks to a position computed from the id and key and reads a header word giving
 * length and flags. It XORs the bytes with a rolling pad and sometimes the assembly's public key
 * token, optionally decompresses them, and builds the string.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class ResourceStrings {
    /// <summary>
    /// Derived once on the first miss and reused for entry positions and per-entry key bytes.
    /// </summary>
    private static int key;

    /// <summary>
    /// Key bytes shared by all entries; present only when the resource header gives a nonzero
    /// length.
    /// </summary>
    private static byte[] obf;

    private static ConcurrentDictionary<int, string> cache;

    /// <summary>
    /// Accumulates terms from the stack checks in GetString; its final value is compared with fixed
    /// values and becomes the state used when unmasking.
    /// </summary>
    private static int cal;

    /// <summary>
    /// Public key token of this assembly, or null when it has none.
    /// </summary>
    private static byte[] encrypt_byte;

    /// <summary>
    /// Opened on the first miss and closed once the cache reaches a fixed size.
    /// </summary>
    private static ResourceStream stream;

    private static CallerFlags callerFlags;

    /// <summary>
    /// Per-entry key length used when the header length is zero; -1 means each entry stores its own
    /// length.
    /// </summary>
    private static short offset;

    /// <summary>
    /// Seed written by the static constructor, folded into key on first use, then cleared.
    /// </summary>
    private static int encrypt_int;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static ResourceStrings() {
        // Looks at the frame that triggered type initialization. A method declared on
        // RuntimeMethodHandle sets Reflection, a frame without a declaring type is checked with
        // IsRuntimeAsm, and any other frame sets CallerFlags.Trusted. Each branch XORs a different
        // term into tmp_cal, so the seed added to encrypt_int depends on which path ran.
        int tmp_cal;
        var D21 = 1412676319;
        var D26 = -634273453 - D21;

        cache = new ConcurrentDictionary<int, string>();

        // After skipping two frames, index 0 is read; if the stack is shallower, a full trace is
        // taken and frame 1 is used.
        int skipFrames = 2; // skip this frame and the caller's frame
        var st = new StackTrace(skipFrames, false);
        int frameNum = skipFrames - 2;
        var frame = st.GetFrame(frameNum);
        int callerFrame = frameNum;

        if (frame == null) {
            st = new StackTrace();

            callerFrame = 1;
            frame = st.GetFrame(callerFrame);
        }

        tmp_cal = ~-(-~-~~-(-~~(1615477528 ^ D21 ^ D26))) ^ -~~-(-~-~~(-1149544824 - D21 + D26));

        var method = frame?.GetMethod();

        if (frame != null) {
            tmp_cal ^= -~-~~-(-~~(521161622 + D21 - D26));
        }

        Type declaringType = method?.DeclaringType;

        if (declaringType == typeof(RuntimeMethodHandle)) {
            callerFlags |= CallerFlags.Reflection;

            tmp_cal ^= (-634273742 - D21 ^ D26) + frameNum;
        } else if (declaringType == null) {
            if (IsRuntimeAsm(st, callerFrame)) {
                callerFlags |= CallerFlags.Trusted;

                tmp_cal ^= ~-(-~~-~-~(D21 + 835317166 - D26)) - frameNum;
            } else {
                tmp_cal ^= -~~-(-~-~~(775082976 ^ D21 ^ D26));

                callerFlags = CallerFlags.Unknown | callerFlags;
            }
        } else {
            callerFlags |= CallerFlags.Trusted;

            tmp_cal ^= -~-~~-(-~~(-835365240 - D21 + D26)) - frameNum;
        }

        encrypt_int = tmp_cal + encrypt_int;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id) {
        string v;

        if (cache.TryGetValue(id, out v)) {
            return v;
        }

        return GetString(id, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string GetString(int id, bool cacheResult) {
        int D21 = 807847711;
        int D26 = D21 ^ -443080151;
        string s = null;

        while (true) {
            if (cache.TryGetValue(id, out s)) {
                return s;
            }

            int checksum;
            int position;
            int header;
            int flags;
            int state;
            int expected;
            int stamp;
            byte[] keyBytes;
            byte[] data;
            byte[] tokenKey;

            // The lock serializes stream seeks and reads; the unmasking after the block works only
            // on local copies.
            lock (cache) {
                if (stream == null) {
                    var assembly = Assembly.GetExecutingAssembly();
                    var callingAssembly = Assembly.GetCallingAssembly();

                    cal |= 1519219819 - D21 + D26;

                    // The resource name is built from 16-bit halves: each of the first four ints
                    // gives its high then low half as two chars, and the last gives one, for nine
                    // chars.
                    var builder = new StringBuilder();

                    int part = -980271590 + D21 - D26;
                    builder.Append((char)(part >> 16)).Append((char)part);
                    part = 635341906 - D21 ^ D26;
                    builder.Append((char)(part >> 16)).Append((char)part);
                    part = 439055277 + D21 + D26;
                    builder.Append((char)(part >> 16)).Append((char)part);
                    part = D21 ^ -979631571 ^ D26;
                    builder.Append((char)(part >> 16)).Append((char)part);
                    part = 98094173 - D21 - D26;
                    builder.Append((char)part);

                    var resource = assembly.GetManifestResourceStream(builder.ToString());

                    // Repeats the constructor's caller inspection, this time mixing the results
                    // into cal.
                    int skip = 2;
                    var st = new StackTrace(skip, false);
                    cal ^= -443073681 ^ D21 ^ D26 | skip;
                    skip -= 2;
                    var stackFrame = st.GetFrame(skip);
                    int callerFrame = skip;

                    if (stackFrame == null) {
                        st = new StackTrace();
                        callerFrame = 1;
                        stackFrame = st.GetFrame(callerFrame);
                    }

                    MethodBase caller = stackFrame?.GetMethod();

                    cal ^= skip + (-1517609321 + D21 - D26);

                    Type type = caller?.DeclaringType;

                    if (stackFrame == null) {
                        cal ^= (444052578 ^ D21) + D26;
                    }

                    bool untrusted = type == typeof(RuntimeMethodHandle);
                    cal ^= -1517609353 + D21 ^ D26;

                    if (!untrusted) {
                        untrusted = type == null;

                        if (untrusted) {
                            if (IsRuntimeAsm(st, callerFrame)) {
                                untrusted = false;
                            } else {
                                cal ^= 1517828732 - D21 + D26;
                            }
                        }
                    }

                    // st is never null here, so this XOR happens exactly when untrusted is true.
                    if (untrusted == (st != null)) {
                        cal ^= 32;
                    }

                    cal ^= -443073713 ^ D21 ^ D26 | skip + 1;

                    stream = new ResourceStream(resource);

                    // A nonzero header length means that many shared key bytes follow; zero means
                    // the next Int16 is offset.
                    short headerLength = (short)(stream.ReadInt16() ^ (short)~-~-(-~~-~(1517637466 - D21 + D26)));

                    if (headerLength == 0) {
                        offset = (short)(stream.ReadInt16() ^ (short)~-(-~~-~-~(D21 + -1517639415 - D26)));
                    } else {
                        obf = stream.ReadBytes(headerLength);
                    }

                    // The token always comes from the executing assembly, since callingAssembly is
                    // overwritten first.
                    callingAssembly = assembly;

                    var asmName = GetAssemblyName(callingAssembly);
                    encrypt_byte = GetAssemblyHash(asmName);

                    checksum = encrypt_int;
                    checksum ^= (D21 ^ 1366437062) + D26;

                    // Cleared so the seed contributes only to this one derivation.
                    encrypt_int = 0;

                    long ticks = Clock.GetTicks();

                    checksum ^= (int)ticks;
                    checksum ^= -203525592 - D21 ^ D26;
                    checksum ^= D21 + -1463137744 - D26;

                    int shift = 0;
                    int mixed = checksum - (-1762618885 - D21 + D26) ^ (D21 ^ -236173485 ^ D26);

                    // Each value from the state sequence is mixed in: mixed ^= shift + step, then
                    // shift grows by mixed >> 3. The enumerator is disposed in finally even if a
                    // step throws.
                    StateBase<int> states = new ThreadBoundStates.ThreadBoundState(D21 + -98085975 | D26) { Index = mixed };
                    IResultSource<int> steps = states.GetEnumerator();

                    try {
                        while (((IAwaiterState)steps).MoveNext()) {
                            int step = steps.GetValue();

                            mixed ^= shift + step;
                            shift += mixed >> 3;
                        }
                    } finally {
                        if (steps != null) {
                            steps.Dispose();
                        }
                    }

                    // C# % keeps the sign of the dividend, so salt can be negative.
                    int salt = mixed * (-443074940 ^ D21 ^ D26) % (125827650 - D21 - D26);

                    checksum ^= ~-(-~-~~-~-~(-365206420 + D21 ^ D26));
                    checksum += salt;

                    cal = cal & (-711515209 ^ D21) - D26 ^ (D21 + -1517602669 ^ D26);
                    key = checksum;

                    // When none of the masked callerFlags bits are set, cal is replaced by a fixed
                    // value.
                    if (((int)callerFlags & ~-~-~-(-~~-~((443080105 ^ D21) + D26))) == 0) {
                        cal = D21 + -1517648019 ^ D26;
                    }
                } else {
                    // Later misses reuse the stored key.
                    checksum = key;
                }

                // For one particular cal value, a fixed three-character string is returned without
                // reading the resource.
                if (cal == 1517653411 - D21 + D26) {
                    var ca = new char[3];
                    ca[0] = (char)((D21 ^ -443080047) - D26);
                    ca[1] = '0';
                    ca[2] = (char)(1517609537 - D21 + D26);
                    s = new string(ca);
                    return s;
                }

                // The entry's offset in the resource is the id XORed with constants and the key.
                position = id ^ (D21 ^ 732806827) - D26 ^ checksum;
                position ^= 1930271397 + D21 ^ D26;
                stream.GetBaseStream().Position = position;

                if (obf != null) {
                    keyBytes = obf;
                } else {
                    short keyLength;

                    if (offset == -1) {
                        keyLength = (short)(stream.ReadInt16() ^ 1517610846 - D21 + D26 ^ position);
                    } else {
                        keyLength = offset;
                    }

                    if (keyLength == 0) {
                        keyBytes = null;
                    } else {
                        keyBytes = stream.ReadBytes(keyLength);

                        // Each byte is XORed with one byte of key, cycling low to high. Index 5
                        // gives 5 & 3 = 1, a shift of 8, so the second-lowest byte.
                        for (int j = 0; j != keyBytes.Length; j++) {
                            keyBytes[j] ^= (byte)(key >> ((j & 3) << 3));
                        }
                    }
                }

                // One header value marks a redirect. The next four bytes, taken in the order 2, 0,
                // 3, 1 from low to high bits, are XORed with a key-dependent term to give a new
                // id, and the loop starts over.
                header = stream.ReadInt32() ^ position ^ ~-(-~-~-~~-~(D21 + 1621252472 ^ D26)) ^ checksum;

                if (header == (1517609447 - D21 | D26)) {
                    var tmp_ptr = stream.ReadBytes(4);
                    id = 1594890358 ^ D21 ^ D26 ^ checksum;
                    id = (tmp_ptr[2] | tmp_ptr[3] << 16 | tmp_ptr[0] << 8 | tmp_ptr[1] << 24) ^ -id;
                    continue;
                }

                // state and stamp carry cal out of the lock; flags keeps the full header before it
                // is masked down to the byte length.
                expected = D21 + -96478159 + D26;
                state = cal;
                flags = header;
                stamp = state - 12;

                header &= 366521428 - D21 - D26;
                data = stream.ReadBytes(header);
                tokenKey = encrypt_byte;
            }

            // Three header bits select ASCII output, a compressed payload, and skipping the cache.
            bool asAscii = (flags & (D21 ^ -1516821975 ^ D26)) != 0;
            bool compressed = (flags & -629874199 - D21 + D26) != 0;
            bool noCache = (flags & (-980738537 + D21 ^ D26)) != 0;

            byte seedByte = keyBytes[1];
            int count = data.Length;
            // Example: with 5 bytes and seedByte 0, previous starts as 16 ^ 7 = 23.
            byte previous = (byte)(count + 11 ^ seedByte + 7);
            uint rolling = (keyBytes[0] | (uint)keyBytes[2] << 8) + ((uint)previous << 3);
            ushort pad = 0;

            // The rolling value takes a 32-bit linear congruential step, wrapping on overflow,
            // every second byte. Its high 16 bits supply the pad: the low byte for even indexes,
            // the high byte for odd ones. Each output XORs the input with seedByte, previous + 3
            // and the pad byte, where previous is the input byte, not the result.
            for (int i = 0; i < count; i++) {
                if ((i & 1) == 0) {
                    rolling = rolling * (uint)((-443290068 ^ D21) - D26) + (uint)(96355092 - D21 ^ D26);
                    pad = (ushort)(rolling >> 16);
                }

                byte padByte = (byte)pad;
                pad >>= 8;
                byte current = data[i];
                data[i] = (byte)(current ^ seedByte ^ previous + 3 ^ padByte);
                previous = current;
            }

            // The token pass runs when exactly one of "token present" and "state differs from
            // expected" holds. It cycles through eight token bytes, each rotated left three bits,
            // so 0x81 becomes 0x0C.
            if ((tokenKey != null) != (state != expected)) {
                for (int i = 0; i < header; i++) {
                    byte b = tokenKey[i & 7];
                    b = (byte)(b << 3 | b >> 5);
                    data[i] = (byte)(data[i] ^ b);
                }
            }

            int size;
            byte[] plain;

            if (!compressed) {
                size = header;
                plain = data;
            } else {
                // The first four bytes hold the unpacked size as bytes 2, 3, 0, 1 from low to high
                // bits; the compressed data starts at index 4.
                size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                plain = new byte[size];
                Decompress(data, 4, plain);
            }

            // ASCII widens each byte to a char; otherwise the bytes are read as UTF-16
            // little-endian.
            if (asAscii && stamp == expected - 12) {
                var chars = new char[size];

                for (int i = 0; i < size; i++) {
                    chars[i] = (char)plain[i];
                }

                s = new string(chars);
            } else {
                s = Encoding.Unicode.GetString(plain, 0, plain.Length);
            }

            stamp += -98085846 + D21 + D26 + (3 & stamp) << 5;

            // If stamp does not land on its expected value, the text is replaced by a number built
            // from id, length and stamp, formatted with a one-character format string.
            if (stamp != expected - 12 + (98086100 - D21 - D26 + (expected - 12 & 3) << 5)) {
                int number = id + header ^ (-1516705745 + D21 ^ D26) ^ stamp & 1517610742 - D21 + D26;
                var formatBuilder = new StringBuilder();
                int format = -1517609393 + D21 ^ D26;
                formatBuilder.Append((char)(byte)format);
                s = number.ToString(formatBuilder.ToString());
            }

            // Interning makes repeated lookups share one instance; noCache entries are rebuilt on
            // every call.
            if (!noCache & cacheResult) {
                s = string.Intern(s);
                cache[id] = s;

                // At a fixed cache size the stream is closed and the key material dropped.
                if (cache.Count == (D21 ^ -443080378) - D26) {
                    lock (cache) {
                        stream.Close();
                        stream = null;
                        obf = null;
                        encrypt_byte = null;
                    }
                }
            }

            return s;
        }
    }

    /// <summary>
    /// Falls back to parsing FullName when GetName throws.
    /// </summary>
    private static AssemblyName GetAssemblyName(Assembly assembly) {
        try {
            return assembly.GetName();

        } catch {
            return new AssemblyName(assembly.FullName);
        }
    }

    /// <summary>
    /// An empty token becomes null, so callers test only one case.
    /// </summary>
    private static byte[] GetAssemblyHash(AssemblyName asmName) {
        byte[] num2 = asmName.GetPublicKeyToken();

        if (num2 != null && num2.Length == 0) {
            num2 = null;
        }

        return num2;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsRuntimeAsm(StackTrace stackTrace, int frameIndex) {
        var stackFrame = stackTrace.GetFrame(frameIndex = frameIndex + 1);
        var assembly = stackFrame?.GetMethod()?.DeclaringType?.Assembly;

        if (assembly != null) {
            var assemblyName = GetAssemblyName(assembly);
            byte[] publicKeyToken = GetAssemblyHash(assemblyName);

            if (publicKeyToken != null && publicKeyToken.Length == 8 && publicKeyToken[0] == 183 && publicKeyToken[7] == 137) {
                return true;
            }
        }

        do {
            stackFrame = stackTrace.GetFrame(frameIndex = frameIndex + 1);

            if (stackFrame == null) {
                return false;
            }

            assembly = stackFrame.GetMethod()?.DeclaringType?.Assembly;
        } while (assembly == null || assembly != typeof(ResourceStrings).Assembly);

        return true;
    }

    /// <summary>
    /// Back-reference decompressor. A control byte is read before every eight items and its bits
    /// are used from lowest to highest; mask starts at 128 so the first shift reads one at once.
    /// </summary>
    private static void Decompress(byte[] source, int index, byte[] target) {
        int written = 0;
        int from;
        int control = 0;
        int mask = 128;
        int length = target.Length;

        while (written < length) {
            if ((mask <<= 1) == 256) {
                mask = 1;
                control = source[index++];
            }

            if ((control & mask) != 0) {
                // A set bit means a two-byte reference: the top six bits of the first byte plus 3
                // give the length (3 to 66), and its low two bits with the second byte give a
                // distance up to 1023. Copying byte by byte lets a short distance repeat data:
                // distance 1 and length 4 write the last byte four more times.
                int count = (source[index] >> 2) + 3;
                int distance = (source[index] << 8 | source[index + 1]) & 1023;
                index += 2;
                from = written - distance;

                // A distance reaching before the start stops decoding and leaves the rest of
                // target zero.
                if (from < 0) {
                    return;
                }

                while (--count >= 0 && written < length) {
                    target[written++] = target[from++];
                }
            } else {
                // A clear bit copies one literal byte.
                target[written++] = source[index++];
            }
        }
    }

    private sealed partial class ResourceStream {
        private Stream stream;

        /// <summary>
        /// Four-byte buffer allocated once per instance.
        /// </summary>
        private byte[] buffer;

        public ResourceStream(Stream stream) {
            this.stream = stream;
            this.buffer = new byte[4];
        }
    }
}

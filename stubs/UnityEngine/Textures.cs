// Stand-ins for Unity's textures and cameras (Unity engine). Nothing is rendered: a texture holds
// RGBA pixels (row 0 at the bottom, as in Unity), PNG encoding and decoding are real, and each
// enabled camera passes a frame through its components' OnRenderImage once per frame.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public partial class Texture : Object
    {
        internal Color32[] pixels = new Color32[0];
        internal int widthField, heightField;

        public virtual int width { get { return widthField; } }
        public virtual int height { get { return heightField; } }

        internal void Resize(int w, int h)
        {
            widthField = w;
            heightField = h;
            pixels = new Color32[w * h];
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, pixels.Length); }
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height) { Resize(width, height); }

        /// <summary>Reads PNG bytes into the texture (resized to the image).</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data this decoder accepts (8-bit, non-interlaced) loads here; Unity's
            // LoadImage also reads JPG data.
            if (!Png.TryDecode(data, out int w, out int h, out Color32[] topDown)) return false;
            Resize(w, h);
            Png.FlipRows(topDown, pixels, w, h);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var topDown = new Color32[pixels.Length];
            Png.FlipRows(pixels, topDown, widthField, heightField);
            return Png.Encode(topDown, widthField, heightField);
        }
    }

    public partial class RenderTexture : Texture
    {
        /// <summary>
        /// Depth is ignored here; in Unity it sets the bits of the render texture's depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { Resize(width, height); }
    }

    public static partial class Graphics
    {
        /// <summary>Copies the pixels of source into dest (resized to source).</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null texture makes this do nothing here, whereas in Unity a null dest blits to the
            // screen.
            if (source == null || dest == null) return;
            // Dest is resized to match source and the pixels are copied as they are; Unity keeps
            // dest's size and scales the image on the GPU instead.
            if (dest.width != source.width || dest.height != source.height) dest.Resize(source.width, source.height);
            Array.Copy(source.pixels, dest.pixels, source.pixels.Length);
        }
    }

    public partial class Camera : Behaviour
    {
        /// <summary>The frame this camera sees before its image effects; the host or a test may set its pixels.</summary>
        public RenderTexture hostFrame;

        /// <summary>The frame after the camera's OnRenderImage components, as the screen would show it.</summary>
        public RenderTexture renderedFrame;

        internal static void RenderAll()
        {
            foreach (Camera cam in World.FindComponents(typeof(Camera), false).Cast<Camera>().Where(c => c.isActiveAndEnabled).ToList())
            {
                // A camera with no host frame gets an empty 16 by 16 texture, since nothing
                // renders the scene here; in Unity the source of OnRenderImage is the camera's
                // rendered image.
                if (cam.hostFrame == null) cam.hostFrame = new RenderTexture(16, 16, 24);
                RenderTexture src = cam.hostFrame;
                foreach (MonoBehaviour mb in cam.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!mb.isActiveAndEnabled || World.Message(mb.GetType(), "OnRenderImage") == null) continue;
                    var dst = new RenderTexture(src.width, src.height, 0);
                    World.Send(mb, "OnRenderImage", src, dst);
                    src = dst;
                }
                cam.renderedFrame = src;
            }
        }
    }

    /// <summary>PNG encoding and decoding of 8-bit images (zlib from System.IO.Compression).</summary>
    public static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static void FlipRows(Color32[] src, Color32[] dst, int w, int h)
        {
            for (int y = 0; y < h; y++) Array.Copy(src, y * w, dst, (h - 1 - y) * w, w);
        }

        /// <summary>Encodes RGBA pixels given top row first.</summary>
        public static byte[] Encode(Color32[] topDown, int w, int h)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + w * 4];
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = topDown[y * w + x];
                        row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(Signature, 0, 8);
            var ihdr = new byte[13];
            WriteInt(ihdr, 0, w); WriteInt(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Decodes an 8-bit, non-interlaced PNG (RGB or RGBA) into RGBA, top row first.</summary>
        public static bool TryDecode(byte[] data, out int w, out int h, out Color32[] pixels)
        {
            w = h = 0;
            pixels = null;
            if (data == null || data.Length < 8 || !data.Take(8).SequenceEqual(Signature)) return false;
            int colorType = 0, pos = 8;
            var idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int len = ReadInt(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                var body = new byte[len];
                Array.Copy(data, pos + 8, body, 0, len);
                pos += 12 + len;
                if (type == "IHDR")
                {
                    w = ReadInt(body, 0); h = ReadInt(body, 4);
                    if (body[8] != 8 || body[12] != 0) return false;
                    colorType = body[9];
                }
                else if (type == "IDAT") idat.Write(body, 0, len);
                else if (type == "IEND") break;
            }
            int bpp = colorType == 2 ? 3 : 4;
            int stride = w * bpp;
            var raw = new MemoryStream();
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] bytes = raw.ToArray();
            if (bytes.Length < h * (stride + 1)) return false;
            var prev = new byte[stride];
            var cur = new byte[stride];
            pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int filter = bytes[y * (stride + 1)];
                Array.Copy(bytes, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * bpp;
                    pixels[y * w + x] = new Color32(cur[o], cur[o + 1], cur[o + 2], colorType == 2 ? (byte)255 : cur[o + 3]);
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static int ReadInt(byte[] b, int o) { return b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]; }

        private static void WriteInt(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteInt(head, 0, body.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            var crcInput = new byte[4 + body.Length];
            Array.Copy(head, 4, crcInput, 0, 4);
            Array.Copy(body, 0, crcInput, 4, body.Length);
            var crc = new byte[4];
            WriteInt(crc, 0, (int)Crc32(crcInput));
            s.Write(crc, 0, 4);
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}

// Stand-ins for Unity's GPU readback and graphics formats (Unity engine): a RenderTexture's pixels
// (set by the host) are copied into a NativeArray; the request reports done from the next frame.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { R8G8B8A8_UNorm = 12 }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        internal int frame;

        public bool done { get { return Time.frameCount > frame; } }
    }

    public static class AsyncGPUReadback
    {
        /// <summary>Copies the texture's RGBA pixels (row 0 at the bottom) into output as its element type.</summary>
        public static AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref NativeArray<T> output, Texture src, int mipIndex) where T : struct
        {
            MemoryMarshal.AsBytes(src.pixels.AsSpan()).CopyTo(MemoryMarshal.AsBytes(output.array.AsSpan()));
            return new AsyncGPUReadbackRequest { frame = Time.frameCount };
        }
    }
}

namespace UnityEngine
{
    public partial class RenderTexture
    {
        public GraphicsFormat graphicsFormat { get; } = GraphicsFormat.R8G8B8A8_UNorm;
    }

    public static class ImageConversion
    {
        /// <summary>Encodes raw 8-bit RGBA pixels (row 0 at the bottom) as a PNG.</summary>
        public static NativeArray<byte> EncodeNativeArrayToPNG<T>(NativeArray<T> array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0) where T : struct
        {
            Color32[] pixels = MemoryMarshal.Cast<T, Color32>(array.array.AsSpan()).ToArray();
            var topDown = new Color32[pixels.Length];
            Png.FlipRows(pixels, topDown, (int)width, (int)height);
            byte[] png = Png.Encode(topDown, (int)width, (int)height);
            return new NativeArray<byte>(0, Allocator.Persistent) { array = png };
        }
    }
}

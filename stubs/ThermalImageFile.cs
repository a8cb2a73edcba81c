// Stand-in for the FLIR Atlas SDK: reads the FFF data of a FLIR JPEG. It takes the object as a
// black body: no emissivity or atmosphere correction.
using System;
using System.IO;
using System.Text;
using Hjg.Pngcs;

namespace Flir.Atlas.Image
{
    public class ImageProcessing
    {
        public double[,] Pixels;

        public double[,] GetPixelsArray()
        {
            return Pixels;
        }
    }

    public class ThermalImageFile : IDisposable
    {
        public int Width, Height;
        public ImageProcessing ImageProcessing = new ImageProcessing();
        double r1, b, f, r2, o;

        public ThermalImageFile(string path)
        {
            byte[] jpg = File.ReadAllBytes(path);
            MemoryStream fff = new MemoryStream();
            //join the APP1 FLIR parts
            for (int i = 2; jpg[i + 1] != 0xDA; i += 2 + Be(jpg, i + 2, 2))
                if (jpg[i + 1] == 0xE1 && Encoding.ASCII.GetString(jpg, i + 4, 5) == "FLIR\0")
                    fff.Write(jpg, i + 12, Be(jpg, i + 2, 2) - 10);
            byte[] d = fff.ToArray();

            //big-endian directory, little-endian records
            for (int e = 0; e < Be(d, 0x1C, 4); e++)
            {
                int entry = Be(d, 0x18, 4) + 32 * e, type = Be(d, entry, 2), at = Be(d, entry + 12, 4);
                if (type == 0x01)
                {
                    Width = BitConverter.ToUInt16(d, at + 2);
                    Height = BitConverter.ToUInt16(d, at + 4);
                    at += 0x20;
                    //PNG with swapped bytes, or plain u16
                    PngReader png = d[at] == 0x89 ? new PngReader(new MemoryStream(d, at, d.Length - at)) : null;
                    double[,] pixels = ImageProcessing.Pixels = new double[Height, Width];
                    for (int h = 0; h < Height; h++)
                    {
                        int[] row = png?.ReadRowInt(h).Scanline;
                        for (int w = 0; w < Width; w++)
                            pixels[h, w] = png == null ? BitConverter.ToUInt16(d, at + 2 * (h * Width + w)) : (ushort)(row[w] << 8 | row[w] >> 8);
                    }
                }
                if (type == 0x20)
                {
                    r1 = BitConverter.ToSingle(d, at + 0x58);
                    b = BitConverter.ToSingle(d, at + 0x5C);
                    f = BitConverter.ToSingle(d, at + 0x60);
                    o = BitConverter.ToInt32(d, at + 0x308);
                    r2 = BitConverter.ToSingle(d, at + 0x30C);
                }
            }
        }

        static int Be(byte[] d, int at, int n)
        {
            int v = 0;
            for (int k = 0; k < n; k++)
                v = v << 8 | d[at + k];
            return v;
        }

        public double GetValueFromSignal(int signal)
        {
            return b / Math.Log(r1 / (r2 * (signal + o)) + f) - 273.15;
        }

        /// <summary>
        /// Dispose does nothing in this stub, because the constructor reads the whole file into
        /// arrays and keeps no stream or handle open; the SDK class frees the image it holds here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

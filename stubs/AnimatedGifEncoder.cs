// Stand-in for the outside Gif.Components library, which no package registry serves: only the
// members that Program.cs calls. It writes a real animated GIF89a file; each frame's colour
// reduction and LZW compression is left to System.Drawing's own GIF codec, whose colour table
// and image data are copied into the file.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Gif.Components
{
    public class AnimatedGifEncoder
    {
        private FileStream output;
        private int delay;
        private int repeat = -1;
        private bool firstFrame = true;

        public void Start(string path)
        {
            output = new FileStream(path, FileMode.Create);
        }

        // Milliseconds; the file keeps hundredths of a second.
        public void SetDelay(int ms)
        {
            delay = ms / 10;
        }

        // 0 loops forever; with no call the file holds no loop extension.
        public void SetRepeat(int count)
        {
            repeat = count;
        }

        public void AddFrame(Image frame)
        {
            byte[] gif;
            using (MemoryStream memory = new MemoryStream())
            {
                frame.Save(memory, ImageFormat.Gif);
                gif = memory.ToArray();
            }

            if (firstFrame)
            {
                // Header and logical screen of the first frame's size, with no global colour table.
                Write(Encoding.ASCII.GetBytes("GIF89a"));
                WriteShort(frame.Width);
                WriteShort(frame.Height);
                Write(new byte[] { 0x70, 0, 0 });
                if (repeat >= 0)
                {
                    Write(new byte[] { 0x21, 0xFF, 11 });
                    Write(Encoding.ASCII.GetBytes("NETSCAPE2.0"));
                    Write(new byte[] { 3, 1 });
                    WriteShort(repeat);
                    output.WriteByte(0);
                }
                firstFrame = false;
            }

            // The codec's global colour table, if it wrote one, becomes this frame's local table.
            int globalTable = gif[10];
            int position = 13;
            if ((globalTable & 0x80) != 0)
            {
                position += 3 << ((globalTable & 7) + 1);
            }
            // Skip the codec's own extensions up to the image descriptor.
            while (gif[position] == 0x21)
            {
                position = SkipBlocks(gif, position + 2);
            }

            // Graphic control extension holding the delay.
            Write(new byte[] { 0x21, 0xF9, 4, 0 });
            WriteShort(delay);
            Write(new byte[] { 0, 0 });

            int descriptor = gif[position + 9];
            output.Write(gif, position, 9);
            position += 10;
            if ((descriptor & 0x80) != 0)
            {
                output.WriteByte((byte)descriptor);
                int size = 3 << ((descriptor & 7) + 1);
                output.Write(gif, position, size);
                position += size;
            }
            else
            {
                output.WriteByte((byte)(0x80 | (descriptor & 0x40) | (globalTable & 7)));
                output.Write(gif, 13, 3 << ((globalTable & 7) + 1));
            }

            // LZW minimum code size, then the data sub-blocks up to their terminator.
            int end = SkipBlocks(gif, position + 1);
            output.Write(gif, position, end - position);
        }

        public void Finish()
        {
            output.WriteByte(0x3B);
            output.Close();
        }

        private static int SkipBlocks(byte[] gif, int position)
        {
            while (gif[position] != 0)
            {
                position += gif[position] + 1;
            }
            return position + 1;
        }

        private void WriteShort(int value)
        {
            output.WriteByte((byte)(value & 0xFF));
            output.WriteByte((byte)((value >> 8) & 0xFF));
        }

        private void Write(byte[] bytes)
        {
            output.Write(bytes, 0, bytes.Length);
        }
    }
}

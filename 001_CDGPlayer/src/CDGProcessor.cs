/*
 * Decodes a CD+G stream into a 300×216 grid of 4-bit colour indices and paints it into a WPF
 * Image, paced by the playing audio. LoadFile opens the file, resets palette and colour state and
 * derives the total duration. StartRender then starts a dispatcher timer whose ticks compare the
 * MediaElement position with the time already consumed and read three 24-byte packets for each 10
 * ms of difference. Each packet with the CD+G header goes by its command to a handler that changes
 * the pixel grid, colour table, border or scroll offsets, and when a tick changed anything
 * CreateBitmap rebuilds the BGRA image. CloseFile ends playback by closing the stream, zeroing the
 * duration and stopping the timer.
 */
using System;
using System.IO;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;

namespace CDGPlayer
{
    class CDGProcessor
    {
        /// <summary>
        /// Command codes are matched against the low six bits of the packet's command byte, see
        /// CDG_COMMAND_MASK.
        /// </summary>
        private const byte CDG_COMMAND_MEMORY = 1;
        private const byte CDG_COMMAND_BORDER = 2;
        private const byte CDG_COMMAND_SET_BLOCK = 6;
        private const byte CDG_COMMAND_SCROLL = 20;
        private const byte CDG_COMMAND_SCROLL_COPY = 24;
        private const byte CDG_COMMAND_TRANSPARENT_COLOR = 28;
        private const byte CDG_COMMAND_COLOR_TABLE_LO = 30;
        private const byte CDG_COMMAND_COLOR_TABLE_HIGH = 31;
        private const byte CDG_COMMAND_XOR_BLOCK = 38;
        /// <summary>
        /// Compared with the raw first byte; packets with any other header are read and skipped.
        /// </summary>
        private const byte CDG_COMMAND_HEADER = 9;
        private const byte CDG_COMMAND_MASK = 63;

        private const byte CDG_PACKET_SIZE = 24;
        /// <summary>
        /// A tile is 6 pixels wide and 12 high, which is also the width of the left and right
        /// border and the height of the top and bottom border.
        /// </summary>
        private const byte CDG_BLOCK_WIDTH = 6;
        private const byte CDG_BLOCK_HEIGHT = 12;

        // Standard colour table maps 4 bits to a 4 bit per channel colour
        private const int CDG_COLOR_TABLE_SIZE = 16;
        /// <summary>
        /// Stretches a 4-bit channel to 8 bits: 0 stays 0 and 15 × 17 = 255.
        /// </summary>
        private const byte CDG_COLOR_MULTIPLIER = 17;

        /// <summary>
        /// Full pixel grid including the border, which leaves an inner 288×192 picture.
        /// </summary>
        private const int CDG_AREA_WIDTH = 300;
        private const int CDG_AREA_HEIGHT = 216;

        /// <summary>
        /// Bytes per bitmap row: 300 pixels × 4 BGRA bytes = 1200.
        /// </summary>
        private const int BITMAP_STRIDE = CDG_AREA_WIDTH * 4;

        /// <summary>
        /// Reused for every packet; ReadPacket fills only header, command and commandData.
        /// </summary>
        private CDGPacket cdgPacket = new CDGPacket();
        private byte[] m_aCDGBuffer = new byte[CDG_PACKET_SIZE];
        /// <summary>
        /// Indexed [x, y]; every write is masked to 4 bits or XORs two 4-bit values, so each cell
        /// is 0 to 15 and indexes m_aCLUT directly.
        /// </summary>
        private byte[,] m_aCDGArea = new byte[CDG_AREA_WIDTH, CDG_AREA_HEIGHT];
        /// <summary>
        /// Sixteen packed colours; entries stay 0 until a colour-table command loads them.
        /// </summary>
        private Int32[] m_aCLUT = new Int32[CDG_COLOR_TABLE_SIZE];
        private byte m_intPresetColor = 0;
        private byte m_intBorderColor = 0;
        /// <summary>
        /// -1 means no transparent-colour command has been seen since LoadFile.
        /// </summary>
        private int m_intTransparentColor = -1;
        /// <summary>
        /// Set from outside after LoadFile, which resets m_bIsTransparent; both are read only by
        /// CreateBitmap.
        /// </summary>
        public bool m_bIsTransparent = false;
        public bool m_bForceTransparent = false;
        /// <summary>
        /// Row-major BGRA pixels for BitmapSource.Create, indexed y * 300 + x.
        /// </summary>
        private int[] pixelData = new int[CDG_AREA_WIDTH * CDG_AREA_HEIGHT];
        private int m_intDPIX = 96, m_intDPIY = 96;

        private FileStream cdgFile;
        private long cdgFileSize;
        private long cdgTotalDuration;  // in milliseconds

        /// <summary>
        /// Milliseconds of audio whose packets have been consumed, advanced only in whole 10 ms
        /// steps.
        /// </summary>
        private long cdgReadDuration;
        private DateTime cdgReadPosition = DateTime.Now;

        private DispatcherTimer renderTimer;

        //////////////////////////////////////////////////////////
        private Image updateImage;
        private MediaElement mp3Player;
        /// <summary>
        /// Fine scroll offsets from the last scroll command, at most 5 and 11; CreateBitmap shifts
        /// its reads by them.
        /// </summary>
        private long m_intHorzOffset = 0;
        private long m_intVertOffset = 0;
        //////////////////////////////////////////////////////////

        public string m_strLastErrorMessage = "";

        /// <summary>
        /// Stops the timer and releases the stream when the object is finalized.
        /// </summary>
        ~CDGProcessor()
        {
            if (renderTimer != null)
            {
                renderTimer.Stop();
            }

            CloseFile();
        }

        /// <summary>
        /// Returns true only if the file opened and holds at least one whole packet; an empty or
        /// shorter file, or a failed open, returns false, since CloseFile zeroes cdgTotalDuration,
        /// and a failure also stores its message in m_strLastErrorMessage.
        /// </summary>
        public bool LoadFile(string fileName)
        {
            try
            {
                // Releases any previous file and stops its timer before the new file is opened.
                CloseFile();

                cdgFile = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                cdgFileSize = cdgFile.Length;
                Array.Clear(m_aCLUT, 0, CDG_COLOR_TABLE_SIZE);
                m_intPresetColor = 0;
                m_intBorderColor = 0;
                m_intTransparentColor = -1;

                m_bIsTransparent = false;
                m_intHorzOffset = 0;
                m_intVertOffset = 0;

                // 300 packets play per second, so a 72,000-byte file holds 3,000 packets and lasts
                // 3,000 × 1000 / 300 = 10,000 ms; a trailing partial packet is dropped by the
                // integer division.
                cdgTotalDuration = cdgFileSize / CDG_PACKET_SIZE * 1000 / 300;
            }
            catch (Exception ex)
            {
                m_strLastErrorMessage = string.Format("CDG file process error : {0}", ex.Message);
                CloseFile();
            }

            return cdgTotalDuration > 0;
        }

        /// <summary>
        /// Call after LoadFile, once the media has opened. The ref parameters are only stored. The
        /// timer ticks every updateMs milliseconds on the application dispatcher at Render
        /// priority, and when RenderPackets reports the end the file is closed, which also stops
        /// this timer. If no file is open, no timer starts.
        /// </summary>
        public void StartRender(int updateMs, ref Image targetImage, ref MediaElement player)
        {
            updateImage = targetImage;
            mp3Player = player;

            // Consumed time starts at 0, so the first tick reads every packet up to the media's
            // current position.
            InitRender();
            if (cdgFile != null)
            {
                renderTimer = new DispatcherTimer(
                    new TimeSpan(0, 0, 0, 0, updateMs), 
                    DispatcherPriority.Render,
                    (o, ea) =>
                    {
                        if (!RenderPackets())
                        {
                            CloseFile();
                        }
                    },
                    System.Windows.Application.Current.Dispatcher
                );
                renderTimer.Start();
            }
        }

        private void InitRender()
        {
            cdgReadPosition = DateTime.Now;
            cdgReadDuration = 0;
        }

        /// <summary>
        /// Applies the packets the media position has passed since the last tick and returns
        /// whether playing time is left. Example: position 1234 ms with 1000 ms consumed gives 234
        /// ms, 23 whole steps, consumed time 1230 ms and 23 × 3 = 69 packets; the leftover 4 ms
        /// waits for the next tick.
        /// </summary>
        private bool RenderPackets()
        {
            if (cdgReadDuration < cdgTotalDuration)
            {
                long duration = (long)mp3Player.Position.TotalMilliseconds - cdgReadDuration;
                long packetCount = duration / 10;

                cdgReadDuration += (packetCount * 10);
                cdgReadPosition = cdgReadPosition.AddMilliseconds(packetCount * 10);

                // 300 / 100 is integer 3: three packets per 10 ms step, matching 300 per second.
                packetCount *= 300 / 100;
                bool anyUpdates = false;
                while (packetCount-- > 0)
                {
                    // On a short read, ReadPacket has already closed the file and stopped the
                    // timer.
                    if (!ReadPacket())
                    {
                        break;
                    }
                    if (cdgPacket.header == CDG_COMMAND_HEADER)
                    {
                        ProcessCommand();
                        anyUpdates = true;
                    }
                }
                if (anyUpdates)
                {
                    // The bitmap is rebuilt at most once per tick, and only if a header packet was
                    // applied, whatever its command.
                    CreateBitmap();
                }
            }
            return cdgReadDuration < cdgTotalDuration;
        }

        /// <summary>
        /// Fills cdgPacket from the next 24 bytes: header at offset 0, command at 1, and 16 data
        /// bytes starting at 4.
        /// </summary>
        private bool ReadPacket()
        {
            if (cdgFile != null)
            {
                int cdgBytesRead = cdgFile.Read(m_aCDGBuffer, 0, CDG_PACKET_SIZE);
                if (cdgBytesRead != CDG_PACKET_SIZE)
                {
                    CloseFile();
                    return false;
                }
                cdgPacket.header = m_aCDGBuffer[0];
                cdgPacket.command = m_aCDGBuffer[1];
                // CDG_COLOR_TABLE_SIZE serves here only as the data length; both are 16.
                Array.Copy(m_aCDGBuffer, 4, cdgPacket.commandData, 0, CDG_COLOR_TABLE_SIZE);
            }
            return true;
        }

        /// <summary>
        /// Each step checks for null, so repeated calls do nothing more; zeroing the duration makes
        /// RenderPackets report the end, and errors are ignored.
        /// </summary>
        public void CloseFile()
        {
            try
            {
                cdgTotalDuration = 0;

                if (cdgFile != null)
                {
                    cdgFile.Close();
                    cdgFile = null;
                }
                if (renderTimer != null)
                {
                    renderTimer.Stop();
                    renderTimer = null;
                }
            }
            catch (Exception)
            {
            }
        }

        private void ProcessCommand()
        {
            // Only the low six bits choose the command, e.g. 0x46 & 63 = 6 sets a tile; unlisted
            // codes are ignored.
            int command = cdgPacket.command & CDG_COMMAND_MASK;

            switch (command)
            {
                case CDG_COMMAND_MEMORY:
                    ProcessCommand_MemoryPreset();
                    break;
                case CDG_COMMAND_BORDER:
                    ProcessCommand_BorderPreset();
                    break;
                case CDG_COMMAND_SET_BLOCK:
                    ProcessCommand_SetBlock();
                    break;
                case CDG_COMMAND_SCROLL:
                case CDG_COMMAND_SCROLL_COPY:
                    ProcessCommand_ScrollBlock(command == CDG_COMMAND_SCROLL_COPY);
                    break;
                case CDG_COMMAND_TRANSPARENT_COLOR:
                    ProcessCommand_TransparentColor();
                    break;
                case CDG_COMMAND_COLOR_TABLE_LO:
                    ProcessCommand_ColorTable();
                    break;
                case CDG_COMMAND_COLOR_TABLE_HIGH:
                    ProcessCommand_ColorTable(true);
                    break;
                case CDG_COMMAND_XOR_BLOCK:
                    ProcessCommand_SetBlock(true);
                    break;
            }
        }

        /// <summary>
        /// Sets both preset and border colour to the data colour, but fills the whole grid only
        /// when the repeat field in the second data byte is 0; other values leave pixels unchanged.
        /// </summary>
        private void ProcessCommand_MemoryPreset()
        {
            byte intColor = (byte)(cdgPacket.commandData[0] & 0x0f);
            m_intPresetColor = intColor;
            m_intBorderColor = intColor;

            int intRpt = cdgPacket.commandData[1] & 0x0f;
            if (intRpt == 0)
            {
                for (int x = 0; x < CDG_AREA_WIDTH; x++)
                {
                    for (int y = 0; y < CDG_AREA_HEIGHT; y++)
                    {
                        m_aCDGArea[x, y] = intColor;
                    }
                }
            }
        }

        /// <summary>
        /// Paints only the border band, x below 6 or at least 294 and otherwise y below 12 or at
        /// least 204; the inner 288×192 is untouched.
        /// </summary>
        private void ProcessCommand_BorderPreset()
        {
            m_intBorderColor = (byte)(cdgPacket.commandData[0] & 0x0f);

            for (int x = 0; x < CDG_AREA_WIDTH; x++)
            {
                for (int y = 0; y < CDG_AREA_HEIGHT; y++)
                {
                    if (x < (CDG_BLOCK_WIDTH) || x >= (CDG_AREA_WIDTH - CDG_BLOCK_WIDTH))
                    {
                        m_aCDGArea[x, y] = m_intBorderColor;
                    }
                    else if (y < (CDG_BLOCK_HEIGHT) || y >= (CDG_AREA_HEIGHT - CDG_BLOCK_HEIGHT))
                    {
                        m_aCDGArea[x, y] = m_intBorderColor;
                    }
                }
            }
        }

        /// <summary>
        /// Draws one 6×12 tile in two colours from 12 row bytes, bit 5 being the leftmost pixel.
        /// With xorOperation the new index is XORed onto the existing one. Example: row byte 0x21
        /// is binary 100001, so x = 0 and x = 5 get intColor1 and the four between get intColor0.
        /// </summary>
        private void ProcessCommand_SetBlock(bool xorOperation = false)
        {
            byte intColor0 = (byte)(cdgPacket.commandData[0] & 0x0f);
            byte intColor1 = (byte)(cdgPacket.commandData[1] & 0x0f);
            // The row field 0 to 31 and column field 0 to 63 are scaled to pixels. Only blocks
            // starting at y ≤ 204 and x ≤ 294, all inside the area, pass the checks below.
            int intRow = (cdgPacket.commandData[2] & 0x1f) * CDG_BLOCK_HEIGHT;
            int intColumn = (cdgPacket.commandData[3] & 0x3f) * CDG_BLOCK_WIDTH;

            if ((intColumn + CDG_BLOCK_WIDTH) > CDG_AREA_WIDTH)
            {
                return;
            }
            if ((intRow + CDG_BLOCK_HEIGHT) > CDG_AREA_HEIGHT)
            {
                return;
            }
            for (int y = 0; y < CDG_BLOCK_HEIGHT; y++)
            {
                byte intByte = (byte)(cdgPacket.commandData[4 + y] & 0x3f);

                for (int x = 0; x < CDG_BLOCK_WIDTH; x++)
                {
                    byte intPixel = (byte)((intByte >> (5 - x)) & 0x01);
                    if (intPixel == 0)
			        {
                        intPixel = intColor0;
			        }
			        else
			        { 
                        intPixel = intColor1;
			        }
                    if (xorOperation)
                    {
                        intPixel = (byte)(m_aCDGArea[intColumn + x, intRow + y] ^ intPixel);
                    }

			        // Write the pixel to the global display buffer
                    m_aCDGArea[intColumn + x, intRow + y] = intPixel;
		        }
	        }
        }

        /// <summary>
        /// Data byte 0 is the fill colour; bytes 1 and 2 control horizontal and vertical scrolling,
        /// with bits 4–5 choosing a whole-tile move (1 one way, 2 the other, anything else none)
        /// and the low bits a fine offset.
        /// </summary>
        private void ProcessCommand_ScrollBlock(bool scrollWithCopy = false)
        {
            byte intPresetColor = (byte)(cdgPacket.commandData[0] & 0x0f);

	        int intHorzCommand = cdgPacket.commandData[1] & 0x3f;
	        int intHorzCmd = (intHorzCommand & 0x30) >> 4;
	        int intHorzOffset = intHorzCommand & 0x07;
            // The fine offset is stored before the no-move check below, so a packet with no tile
            // move still shifts the view.
            m_intHorzOffset = intHorzOffset < 5 ? intHorzOffset : 5;

	        int intHorzX = 0;
	        if (intHorzCmd == 1)
	        {
		        intHorzX = CDG_BLOCK_WIDTH;
	        }
	        else if (intHorzCmd == 2)
	        {
		        intHorzX = -CDG_BLOCK_WIDTH;
	        }

	        int intVertCommand = cdgPacket.commandData[2] & 0x3f;
	        int intVertCmd = (intVertCommand & 0x30) >> 4;
	        int intVertOffset = intVertCommand & 0x0f;
            // Four offset bits give 0 to 15, clamped to 11.
            m_intVertOffset = intVertOffset < 11 ? intVertOffset : 11;
	        int intVertY = 0;
	        if (intVertCmd == 1)
	        {
		        intVertY = CDG_BLOCK_HEIGHT;
	        }
	        else if (intVertCmd == 2)
	        {
		        intVertY = -CDG_BLOCK_HEIGHT;
	        }
	        // With no tile move in either direction the grid is left as it is.
	        if (intHorzX == 0 && intVertY == 0)
			        return;

	        byte[,] pixelCopy = new byte[CDG_AREA_WIDTH, CDG_AREA_HEIGHT];
	        // Adding the grid size keeps the modulo below non-negative for a negative shift: with
	        // intHorzX = -6, x = 0 lands at (0 + 294) % 300 = 294.
	        int xx1 = CDG_AREA_WIDTH + intHorzX;
	        int yy1 = CDG_AREA_HEIGHT + intVertY;
	        /*
	         * ScrollCopy causes the screen window to be scrolled horizontally or
	         * vertically. Rather than refresh the block at the edge left behind by
	         * the scroll, this block is filled instead with data wrapped round from
	         * the opposite edge.
	         * More specifically, each pixel of the source image is shifted down and to the
	         * right by intVertY and intHorzX pixels. Those that overflow to the
	         * bottom and/or right edges are wrapped back to the top and/or left edges of the
	         * image respectively.
	         */

	        byte tempPixel = 0;
	        for (int x = 0; x < CDG_AREA_WIDTH; x++)
	        {
		        for (int y = 0; y < CDG_AREA_HEIGHT; y++)
		        {
			        int xx2 = x + intHorzX;
			        int yy2 = y + intVertY;
			        bool isoutofbounds = false;
                    if (xx2 < 0 || xx2 >= CDG_AREA_WIDTH)
                    {
				        isoutofbounds = true;
                    }
                    if (yy2 < 0 || yy2 >= CDG_AREA_HEIGHT)
                    {
				        isoutofbounds = true;
                    }
			        // A plain scroll writes the preset colour at the wrapped place of each pixel
			        // that leaves the grid, which fills the vacated edge.
			        if (isoutofbounds && !scrollWithCopy)
			        {
                        tempPixel = intPresetColor;
			        }
			        else
			        {
                        tempPixel = m_aCDGArea[x, y];
			        }

			        xx2 = (x + xx1) % CDG_AREA_WIDTH;
			        yy2 = (y + yy1) % CDG_AREA_HEIGHT;

                    pixelCopy[xx2, yy2] = tempPixel;
		        }
	        }
	        // The copy is built in a fresh array so no source pixel is overwritten before it is
	        // read.
	        m_aCDGArea = pixelCopy;
        }

        /// <summary>
        /// Only records the index; CreateBitmap decides whether it is used.
        /// </summary>
        private void ProcessCommand_TransparentColor()
        {
            m_intTransparentColor = (byte)(cdgPacket.commandData[0] & 0x0f);
        }

        /// <summary>
        /// Each packet loads 8 entries from two data bytes each: the low command fills entries 0–7
        /// and the high one 8–15.
        /// </summary>
        private void ProcessCommand_ColorTable(bool highPallete = false)
        {
            // The CDG color format is :       --RRGGBB
            // The actual CDG color encoding : --ggrrrr --bbbbgg
            for (int i = 0; i < (CDG_COLOR_TABLE_SIZE / 2); i++)
            {
                byte first = cdgPacket.commandData[(i * 2)];
                byte second = cdgPacket.commandData[(i * 2) + 1];

                // Example: bytes 0x3C and 0x0F give red 15, green 0 and blue 15, which become 255,
                // 0, 255 after the multiplier.
                byte red = (byte)((first & 0x3f) >> 2);
                byte green = (byte)(((first & 0x03) << 2) | ((second & 0x3f) >> 4));
                byte blue = (byte)(second & 0x0f);

                red *= CDG_COLOR_MULTIPLIER;
                green *= CDG_COLOR_MULTIPLIER;
                blue *= CDG_COLOR_MULTIPLIER;

                // On a little-endian machine the bytes blue, green, red, 255 read as 0xFFRRGGBB,
                // the order Bgra32 uses in pixelData.
                m_aCLUT[i + (highPallete ? (CDG_COLOR_TABLE_SIZE / 2) : 0)] = BitConverter.ToInt32(new byte[] { blue, green, red, 255 }, 0);
            }
        }

        /// <summary>
        /// Turns the index grid into BGRA pixels and sets them as updateImage's source.
        /// </summary>
        private void CreateBitmap()
        {
            int intColor = 0;
            // 0 means none: opaque colours all have alpha FF, so none of them equals 0.
            int intTransparentColor = 0;

            // -t uses the transparent colour only after a command has set one; -f falls back to
            // table entry 0.
            if (m_bIsTransparent && m_intTransparentColor > -1)
            {
                intTransparentColor = m_aCLUT[m_intTransparentColor];
            }
            else if (m_bForceTransparent)
            {
                intTransparentColor = m_aCLUT[m_intTransparentColor > -1 ? m_intTransparentColor : 0];
            }
            for (int x = 0; x < CDG_AREA_WIDTH; x++)
            {
                for (int y = 0; y < CDG_AREA_HEIGHT; y++)
                {
                    if (x < CDG_BLOCK_WIDTH || x >= (CDG_AREA_WIDTH - CDG_BLOCK_WIDTH))
                    {
                        intColor = m_aCLUT[m_intBorderColor];
                    }
                    else if (y < CDG_BLOCK_HEIGHT || y >= (CDG_AREA_HEIGHT - CDG_BLOCK_HEIGHT))
                    {
                        intColor = m_aCLUT[m_intBorderColor];
                    }
                    else if ((x + m_intHorzOffset) >= CDG_AREA_WIDTH || (y + m_intVertOffset) >= CDG_AREA_HEIGHT)
                    {
                        intColor = intTransparentColor;
                    }
                    else
                    {
                        intColor = m_aCLUT[m_aCDGArea[x + m_intHorzOffset, y + m_intVertOffset]];
                    }

                    // Any pixel equal to the chosen transparent colour, border included, keeps its
                    // RGB but gets alpha 0.
                    if (intColor == intTransparentColor)
                    {
                        intColor = intColor & 0x00ffffff;   // make it totally transparent
                    }

                    pixelData[y * CDG_AREA_WIDTH + x] = intColor;
                }
            }
            // A new bitmap is created on each update at 96 DPI with a 1200-byte stride.
            updateImage.Source = BitmapSource.Create(CDG_AREA_WIDTH, CDG_AREA_HEIGHT, m_intDPIX, m_intDPIY, PixelFormats.Bgra32, null, pixelData, BITMAP_STRIDE);
        }
    }
}

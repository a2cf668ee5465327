/*
 * Splits bytes that arrive in chunks into text lines. AccumulateBytes cuts each chunk at carriage
 * returns, queues the finished lines and keeps the unfinished tail in partial. ReadLine hands the
 * lines back oldest first.
 */
using System;
using System.Text;
using System.Collections;

namespace PocketEarth.SerialGps
{
	public class TextAccumulator
	{
        ArrayList lines = new ArrayList();
        /// <summary>
        /// Text after the last CR so far: the start of a line whose end comes with later bytes.
        /// </summary>
        string partial = "";
		
		public TextAccumulator()
		{
		}

		public void AccumulateBytes(byte[] bytes, uint count)
		{
			int start = 0;
			for(int index = 0; index < count; index ++)
			{
				if(bytes[index] == 0x0d)
				{
					int length = index - start;
					// Skips the byte after each CR, taken to be LF. For "AB\r\nC" with count 5,
					// the CR at 2 yields "AB", start becomes 4 and "C" stays in partial.
					index ++;
					string line = partial + System.Text.Encoding.UTF8.GetString(bytes, start, length);
					partial = "";
					lines.Add(line);
					start = index+1;
				}
			}
			if (start < count)
			{
				partial += System.Text.Encoding.UTF8.GetString(bytes, start, (int)count - start);
			}
		}

        public String ReadLine()
        {
            if (lines.Count == 0)
            {
                // Null means no complete line has arrived yet.
                return null;
            }
            string line = (string)lines[0];
            lines.RemoveAt(0);
            return line;
        }
	}
}

using System;
using System.Globalization;

namespace PhonebookServer.HttpServer.Server
{
	/// <summary>
	/// Indicates a subset of a stream.
	/// </summary>
	/// <example>
	/// Stream s = new FileStream("someFile.txt",FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
	/// ByteRange r = new ByteRange(0, 10);
	/// </example>
	public struct ByteRange
	{
		long first;
		long last;

		/// <summary>
		/// Parses ByteRange from a Range header.
		/// </summary>
		/// <param name="parse">String that hopefully represents
		/// a range.</param>
		/// <exception cref="FormatException">If the range is
		/// in bad format.</exception>
		public ByteRange(string parse)
		{
			// The prefix check is case-sensitive, so "Bytes=0-9" is rejected.
			if (!parse.StartsWith("bytes="))
				throw new FormatException();
			parse = parse.Substring("bytes=".Length);
			string[] parts = parse.Split(new char[] { '-' });
			// Only one range is accepted. "bytes=0-1,5-9" splits into three parts and fails.
			if (parts.Length != 2)
				throw new FormatException();
			string fromPart = parts[0].Trim();
			string toPart = parts[1].Trim();
			bool isSuffixByteRange = false;
			bool isImmediateResponseStream = false;
			this.first = 0;
			this.last = 0;
			try
			{
				if (fromPart.Length == 0 && toPart.Length == 0)
					// Seems to be -. Quit :-(
					throw new FormatException();
				if (fromPart.Length != 0 && toPart.Length == 0)
				{
					// Something like "1023-". This means "All I want is the
					// entity after the 1023 first bytes"
					this.first = long.Parse(fromPart, NumberStyles.Integer, CultureInfo.InvariantCulture);
					// A last of -1 marks an open end, so "bytes=1023-" means from offset 1023 to
					// the end.
					this.last = -1;
					isImmediateResponseStream = true;
				}
				else if (fromPart.Length == 0 && toPart.Length != 0)
				{
					// Seems to be -1023. We're supposed to return the last
					// 1023 bytes
					this.first = -1;
					// A first of -1 marks a suffix range. Here last is a byte count, not an index,
					// so "bytes=-500" asks for the final 500 bytes.
					this.last = long.Parse(toPart, NumberStyles.Integer, CultureInfo.InvariantCulture);
					isSuffixByteRange = true;
				}
				else if (fromPart.Length != 0 && toPart.Length != 0)
				{
					// Seems we got something like "1000-1023". This means
					// return _that_ part of the entity.
					this.first = long.Parse(fromPart, NumberStyles.Integer, CultureInfo.InvariantCulture);
					this.last = long.Parse(toPart, NumberStyles.Integer, CultureInfo.InvariantCulture);
				}
			}
			catch
			{
				// Every parse failure, including overflow, is reported as FormatException.
				throw new FormatException();
			}
			// Negative values are rejected except the -1 markers set above.
			if (!isSuffixByteRange)
				if (first < 0)
					throw new FormatException();
			if (!isImmediateResponseStream)
				if (last < 0)
					throw new FormatException();
			// Ends are inclusive. "bytes=5-5" is one byte, and first greater than last is
			// rejected.
			if (!isSuffixByteRange && !isImmediateResponseStream)
				if (first > last)
					throw new FormatException();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="first">First byte in range.</param>
		/// <param name="last">Last byte in range.</param>
		public ByteRange(long first, long last)
		{
			// This constructor does no validation, so callers must keep first and last consistent
			// themselves.
			this.first = first;
			this.last = last;
		}


		/// <summary>
		/// First byte to include.
		/// </summary>
		public long First
		{
			get { return first; }
		}

		/// <summary>
		/// Last byte to include.
		/// </summary>
		public long Last
		{
			get {return last;}
		}
	}
}

//-----------------------------------------------------------------
//	DataBlob.cs
//-----------------------------------------------------------------
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Precise
{
	/// <summary>
	/// Reads a text header split into sections by &lt;begintext&gt;, &lt;begindata&gt; and
	/// &lt;beginblob&gt;. Everything after &lt;beginblob&gt; is raw bytes. If that marker never
	/// appears, data stays null.
	/// </summary>
	public class DataBlob
	{
		public string comments = string.Empty;
		public string[] headers = null;
		public byte[] data = null;
	
		public DataBlob(Stream stream)
		{
			ArrayList headerArray = new ArrayList();
			
			long bytesProcessed = 0;
			// Lines that come before any marker count as comments.
			string mode = "begintext";
			while (true) //at this level we want to loop and read in the text and data local commands and do stuff with them
			{
				string line = ReadRawLine(stream, ref bytesProcessed);
				if (line == null)
				{
					break;
				}
				//note that ReadLine STRIPS THE LINE ENDINGS. keep this in mind if you use stream.seek or stream.read or something.
				if (line.Length == 0 && mode == "begindata")
				{
					continue;//blank lines carry no header so skip them
				}
				else if (line.StartsWith("<begindata>"))
				{
					mode = "begindata";
					continue;
				}
				else if (line.StartsWith("<begintext>"))
				{
					mode = "begintext";
					continue;
				}
				else if (line.StartsWith("<beginblob>"))
				{
					//after this linestring is the blob. just send the whole stream on down
					data = new Byte[stream.Length - bytesProcessed];
	            	stream.Seek(bytesProcessed, SeekOrigin.Begin);	//this is an important step because otherwise it gets buggered with the new line thing; must call this even if you're just going to be reading sequentially
					// This works because bytesProcessed counts every consumed byte, line endings
					// included, and so points just past the <beginblob> line.
					stream.Read(data, 0, (int)(stream.Length - bytesProcessed));
					break;
				}
				
				if (mode == "begintext")
				{
					comments += line + "\n";
				}
				else if (mode == "begindata")
				{
					headerArray.Add(line);
				}
			}
			
			headers = headerArray.ToArray(typeof(string)) as string[];
		}
	
		public static string ByteArrayToHexString(byte[] byteArray)
		{
			string output = string.Empty;
			for (int i = 0; i < byteArray.Length; i++)
			{
				output += string.Format("{0:X2}", byteArray[i]);
			}
			return output;
		}
	
		/// <summary>
		/// Reads up to and including '\n', decodes the bytes as UTF-8, and drops a single trailing
		/// '\r'. It returns null only at end of stream with nothing read, so a last line with no
		/// newline is still returned.
		/// </summary>
		private static string ReadRawLine(Stream stream, ref long bytesProcessed)
		{
			MemoryStream buffer = new MemoryStream();
			int b;
			while ((b = stream.ReadByte()) != -1)
			{
				bytesProcessed++;
				if (b == '\n')
				{
					break;
				}
				buffer.WriteByte((byte)b);
			}
			if (b == -1 && buffer.Length == 0)
			{
				return null;
			}
			string line = System.Text.Encoding.UTF8.GetString(buffer.ToArray());
			if (line.EndsWith("\r"))
			{
				line = line.Substring(0, line.Length - 1);
			}
			return line;
		}
	
	}
}

//-----------------------------------------------------------------
//	DataBlob.cs
//-----------------------------------------------------------------
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Precise
{
	public class DataBlob
	{
		public string comments = string.Empty;
		public string[] headers = null;
		public byte[] data = null;
	
		public DataBlob(Stream stream)
		{
			ArrayList headerArray = new ArrayList();
			StreamReader reader = new StreamReader(stream);
			
			long bytesProcessed = 0;
			string mode = "begintext";
			while (true) //at this level we want to loop and read in the text and data local commands and do stuff with them
			{
				string line = reader.ReadLine();
				if (line == null)
				{
					break;
				}
				bytesProcessed += line.Length + 1;
				//note that ReadLine STRIPS THE LINE ENDINGS. keep this in mind if you use stream.seek or stream.read or something.
				if (line.Length == 0)
				{
					break;//we reached the eof so break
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
				output += string.Format("{0:X}", byteArray[i]);
			}
			return output;
		}
	
	}
}

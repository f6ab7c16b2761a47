/*
 * Records nested, timestamped begin/end events from code instrumented with P and its eight
 * SubProfiler channels, and streams them to profile.out through asynchronous FileStream writes.
 * Each event is a string's id (its hash code) plus a float time. The first time a string appears,
 * an __init id and the string's zero-terminated ASCII text are written ahead of it. InitReceiver
 * must run first, after the enabled flags are set, because it allocates the buffers and opens the
 * file. Frame then commits one buffer per frame into a ring of 100, Dump flushes and closes, and
 * DoWrite chains the writes one at a time under outputLock.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Explorer;
using System.Collections;
using UnityEngine;
using System.Runtime.InteropServices;

public static class P
{
	/// <summary>
	/// Maps each emitted string to the int id written for it, its GetHashCode value; holding a key
	/// also records that its text has already been sent.
	/// </summary>
	public static Hashtable stringTable = new Hashtable();
	public static bool enabled = false;
	/// <summary>
	/// Nesting depth of P's own Start/End pairs within the current frame; Frame warns when it is
	/// not zero and then resets it.
	/// </summary>
	static int count = 0;
	
	public static SubProfiler A = new SubProfiler("P.A");
	public static SubProfiler B = new SubProfiler("P.B");
	public static SubProfiler C = new SubProfiler("P.C");
	public static SubProfiler D = new SubProfiler("P.D");
	public static SubProfiler E = new SubProfiler("P.E");
	public static SubProfiler F = new SubProfiler("P.F");
	public static SubProfiler G = new SubProfiler("P.G");
	public static SubProfiler X = new SubProfiler("P.X");
	
	
	/// <summary>
	/// Independent channel with its own enabled flag and nesting count, writing into the same
	/// buffers and string table as P.
	/// </summary>
	public class SubProfiler
	{
		public string name = "unnamed";
		public bool enabled = false;
		
		public int count = 0;
		
		public SubProfiler(string profilerName)
		{
			name = profilerName;
		}
		
		public void Start(string name)
		{
			if(!enabled)
				return;
			P.EmitString(name);
			count++;
		}

		public void End()
		{
			if(!enabled)
				return;
			P.EmitString("__end");
			count--;
		}
		
		public void Next(string name)
		{
			if(!enabled)
				return;
			
			End();
			Start(name);
		}
	}
	
	static FileStream outputStream=null;
	static object outputLock = new object();
	
	static int bufCount = 100;
	/// <summary>
	/// Ring of bufCount byte buffers: bufPtr is the one being filled, writePtr the one being
	/// written, writeCount how many are committed but not yet written, bufPtrs the fill length of
	/// each and bufSizes its capacity.
	/// </summary>
	static byte[][] buffers=null;
	static int[] bufSizes=null;
	static int[] bufPtrs=null;
	static int bufPtr=0;
	static int writePtr = 0;
	static int writeCount = 0;
	static int maxWriteCount = 0;
	static int dropCount = 0;

	/// <summary>
	/// Reverses an id by scanning every key for a matching hash code and returns the first match or
	/// null, so two strings with equal hashes cannot be told apart.
	/// </summary>
	public static string GetString(int hashCode)
	{
		foreach(string s in stringTable.Keys)
		{
			if(s.GetHashCode()==hashCode)
				return s;
		}
		return null;
	}
	public static void EmitString(System.Object s)
	{
		// Introducing a string writes the __init id and its zero-terminated text ahead of the
		// event record that follows.
		if(!stringTable.ContainsKey(s))
		{
			stringTable.Add( s, s.GetHashCode() );
			SendInt((int)(stringTable[ "__init" ]));
			SendString((string)s);
		}

		SendInt( (int)stringTable[s] );
		SendFloat( Time.realtimeSinceStartup );
	}
	
	/// <summary>
	/// Overlays an int and a float at offset 0, so SendFloat can write the float's IEEE bit pattern
	/// as a four-byte int.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
   	private struct floatConv
	{
      	[FieldOffset(0)]public int asInt;
      	[FieldOffset(0)]public float asFloat;
   	}
	
	public static void InitReceiver()
	{
		// With every channel disabled nothing is allocated or opened, so later Start, Frame or
		// Dump calls must stay disabled too.
		if(!enabled && !A.enabled && !B.enabled && !C.enabled && !D.enabled && !E.enabled && !F.enabled && !G.enabled && !X.enabled)
			return;
		
		InitBuffers();
	
		// Hashtable.Add throws on an existing key, so a second call fails here.
		stringTable.Add("__init", "__init".GetHashCode() );
		stringTable.Add("__end", "__end".GetHashCode() );
		stringTable.Add("__frame", "__frame".GetHashCode() );
		stringTable.Add("__dump", "__dump".GetHashCode() );
		stringTable.Add("__drop", "__drop".GetHashCode() );
		

		// Header layout: the five reserved ids in fixed order, then id/text pairs for every key
		// except __init, closed by another __init id.
		SendInt((int)stringTable[ "__init" ]);
		SendInt((int)stringTable[ "__end" ]);
		SendInt((int)stringTable[ "__frame" ]);
		SendInt((int)stringTable[ "__dump" ]);
		SendInt((int)stringTable[ "__drop" ]);

		foreach(string s in stringTable.Keys)
		{
			if(s == "__init")
				continue;
			SendInt((int)stringTable[s]);
			SendString(s);
		}
		
		SendInt((int)stringTable[ "__init" ]);
	}

	static void SendByte(byte send)
	{
		// A full buffer doubles in place, e.g. from 1024 to 2048 bytes, so one frame's data is
		// never split across buffers.
		if( bufPtrs[bufPtr]==bufSizes[bufPtr] ) 
		{
			bufSizes[bufPtr] *= 2;
			Array.Resize<byte>( ref buffers[bufPtr], bufSizes[bufPtr] );
		}
		
		buffers[bufPtr][bufPtrs[bufPtr]++] = send;
	}
	
	static void SendString(string send)
	{
		// Encoding.ASCII turns characters outside ASCII into '?'; the trailing zero byte ends the
		// string.
		foreach( byte b in Encoding.ASCII.GetBytes(send) )
		{
			SendByte( b );
		}
		SendByte( 0 );
	}
	
	static void SendInt(int send)
	{
		// Little-endian: 0x11223344 is sent as 44 33 22 11.
		uint u = (uint)send;
		
		SendByte( (byte)((u>>0)&0xFF) );
		SendByte( (byte)((u>>8)&0xFF) );
		SendByte( (byte)((u>>16)&0xFF) );
		SendByte( (byte)((u>>24)&0xFF) );
	}

	static void SendFloat(float send) 
	{
		floatConv f;
		f.asInt = 0;
		f.asFloat = send;
		
		SendInt(f.asInt);
	}
	
	public static void Start(string name) 
	{ 
		if(!enabled)
			return;

		EmitString(name);
		count++;
	}
	
	public static void End() 
	{ 
		if(!enabled)
			return;
		EmitString("__end");
		count--;
	}
	
	public static void Next(string name) 
	{ 
		if(!enabled)
			return;

		End();
		Start(name);
	}
	
	// Called at end of frame to actually send the current frame of profile data
	public static void Frame()
	{
		if(!enabled && !A.enabled && !B.enabled && !C.enabled && !D.enabled && !E.enabled && !F.enabled && !G.enabled && !X.enabled)
			return;

		// The finished frame's buffer is queued first, so the __frame marker opens the next
		// buffer.
		CommitBuffer();

		EmitString("__frame");
		
		// A non-zero count means a Start without a matching End, or the reverse, during this
		// frame; the counts are reset afterwards, so each warning covers one frame.
		if(count!=0)
			Explorer.Console.Get().Write ("Warning: Profiler P had a non-zero count: "+count);

		if(A.count!=0)
			Explorer.Console.Get().Write ("Warning: Profiler P.A had a non-zero count: "+A.count);
		if(B.count!=0)
			Explorer.Console.Get().Write ("Warning: Profiler P.B had a non-zero count: "+B.count);
		if(C.count!=0)
			Explorer.Console.Get().Write ("Warning: Profiler P.C had a non-zero count: "+C.count);
		if(D.count!=0)
			Explorer.Console.Get().Write ("Warning: Profiler P.D had a non-zero count: "+D.count);
		if(E.count!=0)
			Explorer.Console.Get().Write ("Warning: Profiler P.E had a non-zero count: "+E.count);
		if(F.count!=0)
			Explorer.Console.Get().Write ("Warning: Profiler P.F had a non-zero count: "+F.count);
		if(G.count!=0)
			Explorer.Console.Get().Write ("Warning: Profiler P.G had a non-zero count: "+G.count);
		if(X.count!=0)
			Explorer.Console.Get().Write ("Warning: Profiler P.X had a non-zero count: "+X.count);

		count = 0;
		A.count = 0;
		B.count = 0;
		C.count = 0;
		D.count = 0;
		E.count = 0;
		F.count = 0;
		G.count = 0;
		X.count = 0;
	}
			
	static long totalWritten = 0;
	public static void Dump()
	{
		if(!enabled && !A.enabled && !B.enabled && !C.enabled && !D.enabled && !E.enabled && !F.enabled && !G.enabled && !X.enabled)
			return;

		// The __dump marker goes into the buffer committed next, making it the last data in the
		// file.
		EmitString( "__dump" );
		
		CommitBuffer();
		
		// Polls every 250 ms until DoWrite has drained every queued buffer, blocking the calling
		// thread.
		while(writeCount>0)
		{
			Explorer.Console.Get().Write ("Waiting for profile dump to complete");
			Thread.Sleep(250);
		}

		outputStream.Close();
		
		Explorer.Console.Get().Write ("Total size: "+totalWritten);
	}

	static void InitBuffers()
	{
		buffers = ArrayUtil<byte[]>.Create( bufCount );
		bufSizes = ArrayUtil<int>.Create( bufCount );
		bufPtrs = ArrayUtil<int>.Create( bufCount );
		
		for (int i=0; i<bufCount; i++) 
		{
			bufPtrs[i] = 0;
			bufSizes[i] = 1024;
			buffers[i] = new byte[bufSizes[i]];
		}
		outputStream = File.Create("profile.out");
	}

	
	static void CommitBuffer()
	{
		lock(outputLock)
		{
			// At most bufCount-1 (99) buffers can wait for writing; beyond that the current frame
			// is discarded and counted in dropCount.
			if(writeCount<bufCount-1)
			{
				// Pending drops are appended to this buffer as the __drop id and the count, e.g.
				// three skipped frames give __drop, 3.
				if(dropCount>0)
				{
					SendInt( (int)stringTable[ "__drop" ] );
					SendInt( dropCount );
					dropCount = 0;
				}

				// A new BeginWrite starts here only when no write is in flight; otherwise DoWrite
				// picks this buffer up in ring order.
				if((writeCount++)<1)
				{
					writePtr = bufPtr;
					outputStream.BeginWrite(buffers[writePtr], 0, bufPtrs[writePtr], new AsyncCallback(DoWrite), outputStream);
				}
				if(writeCount<maxWriteCount)
				{
					maxWriteCount = writeCount;
				}

				if((++bufPtr)>=bufCount)
					bufPtr = 0;
			}
			else
			{
				dropCount++;
			}
			// Resets the next buffer to fill, or on a drop the current one, discarding its data.
			bufPtrs[bufPtr] = 0;
		}
	}

	static void DoWrite(IAsyncResult ar)
	{
		lock(outputLock)
		{
			FileStream s = (FileStream)ar.AsyncState;
			s.EndWrite(ar);
			// The written buffer's length in bufPtrs is still intact here, because a buffer is
			// reset only when bufPtr wraps back to it.
			totalWritten += bufPtrs[writePtr];

			// Chains the next queued buffer's write from this callback, keeping writes sequential
			// and in commit order.
			if((--writeCount)>0)
			{
				if((++writePtr)>=bufCount)
					writePtr = 0;

				outputStream.BeginWrite(buffers[writePtr], 0, bufPtrs[writePtr], new AsyncCallback(DoWrite), outputStream);
			}
		}
	}
}

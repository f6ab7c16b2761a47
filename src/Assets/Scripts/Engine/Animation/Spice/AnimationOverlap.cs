/*
 * One lookup entry of an info file: a data file index and the indices of that file's points that
 * overlap one split.
 */
using System;

namespace Explorer.Animation.Spice
{
public class AnimationOverlap : IDisposable
{
	public int fileIndex;
	public int[] dataPointIndexList;

	private bool disposed;
	
	public AnimationOverlap()
	{
	}
	
	//
	// IDisposable
	
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	
	protected void Dispose(bool disposing)
	{
		if (!disposed)
		{
			if (disposing)
			{
				dataPointIndexList = null;
			}
		}
		disposed = true;
	}

}

}

/*
 * Adapts a chunk size, shared by every instance through a static field, to the time between Set
 * and Measure; a slow chunk shrinks it by 32 KB and a fast one grows it.
 */
using System;

namespace sydeTix.UpdateAgent.Plugin
{
	public class Throttle
	{
		const int StartChunkSize = 512*1024;
		const int MaxChunkSize = 2*1024*1024; //2MB
		const int MinChunkSize = 32 * 1024;
		const double ReferenceBandwidth = 125000;
		const double Deadband = 0.95;
		public int ChunkSize { 
			get
			{
				return chunkSize;
			}
			private set
			{
				chunkSize = value;
			}
		}
		public int BackoffSleep 
		{
			get
			{
				if (ChunkSize == MaxChunkSize)
				{
					return 0;
				}
				else
				{
					// At the 512 KB start size this gives 41943040 / 524288 = 80.
					return 41943040 / chunkSize;
				}
			}
		}
		static volatile int chunkSize = StartChunkSize;
		DateTime startTime;

		public Throttle()
		{
			this.Set();
		}
		public void Set()
		{
			this.startTime = DateTime.Now;
		}

		public void Measure()
		{
			TimeSpan delay = DateTime.Now - this.startTime;
			// At 512 KB a chunk counts as slow after 524288 / 118750, about 4.4 seconds.
			if (delay.TotalSeconds > (ChunkSize / (ReferenceBandwidth * Deadband)))
			{
				ChunkSize -= MinChunkSize;
				if (ChunkSize<MinChunkSize)
				{
					ChunkSize = MinChunkSize;
				}
			}
			else if (delay.TotalSeconds < ((Deadband * ChunkSize) / ReferenceBandwidth))
			{
				ChunkSize += (int)(ReferenceBandwidth * delay.TotalSeconds);
				// Any result outside the range, including a negative one from an overflowed sum,
				// becomes the maximum.
				if (ChunkSize < MinChunkSize || ChunkSize > MaxChunkSize)
				{
					ChunkSize = MaxChunkSize;
				}
			}
		}
	}
}

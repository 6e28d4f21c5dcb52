/*
 * Holds the pipe names shared by both ends, under one common prefix.
 */
namespace ConflictDetection.Harness
{
	public class HarnessDefs
	{
		private const string PipePrefix = @"sydeTix\Plugins\Conflictdetection\";
		public const string ConflictTableCommandPipe = PipePrefix + @"ConflictTableCommands";
		public const string ConflictStatePipe = PipePrefix + @"ConflictState";
	}
}

// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces.Helpers): a storyboard waiting
// in a plug-in's queue.
namespace TitlePluginsInterfaces.Helpers
{
	public class QueuedStoryboard<T> where T : struct
	{
		public T SbType { get; private set; }
		public object Tag { get; private set; }

		public QueuedStoryboard(T sbType, object tag)
		{
			SbType = sbType;
			Tag = tag;
		}
	}
}

/*
 * Contract for a sink that takes log text one line per call.
 */
namespace Lansaren.Common
{
    public interface ILogStream
    {
        void WriteLine(string logString);
    }
}

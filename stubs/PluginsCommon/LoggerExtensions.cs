// Stand-in for the client's shared logging calls: Debug and Error on an ILogger, onto the
// standard logging extensions.
namespace Microsoft.Extensions.Logging
{
    public static class PluginLoggerExtensions
    {
        public static void Debug(this ILogger logger, string message, params object[] args) =>
            logger.LogDebug(message, args);

        public static void Error(this ILogger logger, Exception exception, string message, params object[] args) =>
            logger.LogError(exception, message, args);
    }
}
